/*
 * Shows an about dialog listing the application version, build kind and the servers and databases
 * the core client reports, all read from the CoreClient singleton. The Load handler does one-time
 * setup: it hooks skin changes, registers the dialog as a core client user and fills the static
 * labels. After that, a one-second timer calls SetDataServersInfo again while the dialog is
 * visible. ProcessResult takes XML from the core client, marshals it onto the UI thread and shows
 * the first enabled external provider. Dispose stops the timer and undoes both registrations.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Aoc.Core;
using Aoc.Core.Notifier;
using AceBase;
using MziGui;
using Aoc.Misc;
using Aoc.CoreClient;
using Aoc;
using Solvelin.Ace.Core.Init;
using System.Xml.Linq;

namespace Solvelin.Ace.UI
{
    public class AceAbout : About, ICoreInfoUser
    {
        private ToolTip m_ToolTip;
        private enum ShowState { Expanded, Collapsed };
        private ShowState m_ShowState;
        private Timer m_Timer;
        /// <summary>
        /// Cached by each SetDataServersInfo pass so the history label's hover tooltip can say
        /// whether the database is on the network or local without querying the core again.
        /// </summary>
        private bool m_IsUseHistConnection = false;

        /// <summary>
        /// Guards the subscriptions and registration in AceAbout_Load so they happen once per
        /// instance, which keeps Dispose's single unsubscribe balanced.
        /// </summary>
        private bool first_time = true;

        private System.ComponentModel.IContainer components;
        private Label m_VersionLabel;
        private Label m_Version;
        private Label m_Config;
        private Label m_ConfigLabel;
        private Label m_RSSServer;
        private Label m_RSSServerLabel;
        private Label m_HistServer;
        private Label label3;
        private Label m_PozServer;
        private Label m_PozServerLabel;
        private Label m_CoreRoot;
        private Label label5;
        private Label m_coreURL;
        private Label label6;
        private Label m_StatisticUpd;
        private Label label7;
        private Label label4;
        private Label m_Aocday;
        private Button m_ExpandBtn;
        private Label label8;
        private Label m_Yahoo;


        // Constructor
        public AceAbout()
        {
            InitializeComponent();
            SetStatus("לא מחובר");
            m_ToolTip = new ToolTip();
            Load += AceAbout_Load;
            UpdateShowState();
            // The timer starts here, before the form is shown; m_Timer_Tick skips its work until
            // the dialog is visible.
            InitTimer();
        }

        private void InitTimer()
        {
            m_Timer = new Timer();
            // Milliseconds, so the server fields and update counters refresh about once a second.
            m_Timer.Interval = 1000;
            m_Timer.Tick += m_Timer_Tick;
            m_Timer.Start();
        }

        private void m_Timer_Tick(object sender, EventArgs e)
        {
            // A Windows Forms timer ticks on the UI thread, so the labels can be set directly; the
            // check avoids polling the core client while the dialog is hidden or gone.
            if (IsDisposed || !Visible)
                return;
            SetDataServersInfo();
        }

        private void AceAbout_Load(object sender, EventArgs e)
        {
            // Stops the designer from reaching the CoreClient singleton and the skin manager.
            if (DesignMode)
                return;
            if (first_time)
            {
                OnSkinChanged();
                MziGui.Application.CurrentSkinChanged += HandleCurrentSkinChanged;
                CoreClient.Instance.RegisterCoreClientUser(this);
                SetCompileKind();
                SetVersionLabel();
                // Overwrites the designer's placeholder caption with the running application's
                // caption.
                m_VersionLabel.Text = "גירסת " + MziGui.Application.Caption;
                first_time = false;
                // Placeholder until ProcessResult delivers provider information.
                m_Yahoo.Text = "לא קיים";
            }
            SetDataServersInfo();
        }


        public void SetStatus(string descr)
        {
            SetConnectionStatus(descr);
        }



        void HandleCurrentSkinChanged(object sender, EventArgs e)
        {
            OnSkinChanged();
        }

        void OnSkinChanged()
        {
            // With no current skin the colors and fonts already set are left unchanged.
            if (AceSkinManager.Instance.CurrentSkin == null)
                return;
            DrawStyle ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
            ApplyDrawStyle(this, ds);
            // Only direct children are restyled; controls nested inside them keep their own style.
            foreach (Control c in Controls)
            {
                ApplyDrawStyle(c, ds);
            }
        }


        void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }

        private void SetCompileKind()
        {
            // Fixed value that replaces the designer's "Debug" text no matter how the assembly was
            // built.
            string kind = "Release";
            m_Config.Text = kind;
        }

        private void SetVersionLabel()
        {
            var ver = MziGui.Application.Version;
            m_Version.Text = Misc.GetVersionString(ver);
        }

        private void SetDataServersInfo()
        {
            // Connection status
            string url = CoreClient.Instance.GetCoreProperty("CoreRoot");
            if (string.IsNullOrEmpty(url))
                url = "None";
            string ucoreurl = ApplicationOptions.RemoteCoreDescription;
            if (string.IsNullOrEmpty(ucoreurl) || !ucoreurl.StartsWith(CoreClient.Instance.CoreUrl))
                ucoreurl = CoreClient.Instance.CoreUrl;
            if (string.IsNullOrEmpty(ucoreurl))
                ucoreurl = "None";

            // Aocday

            string aocday = GetAocDayDBConnection();
            if (string.IsNullOrEmpty(aocday))
                aocday = "None";

            // Hist DB Connection
            string hist = GetHistDBConnection();
            m_IsUseHistConnection = IsUseNetHistConnection();


            string rsspath = CoreClient.Instance.GetRssUrl();

            if (string.IsNullOrEmpty(rsspath))
                rsspath = "None";

            string loginpos = CoreClient.Instance.GetCoreProperty("AccountTypeName");
            // An account type matching "toren" at the start in any case, e.g. "TorenX", becomes
            // "TorenX : " plus the TorenURL property; any other type gets the account connection
            // string appended instead.
            if (string.IsNullOrEmpty(loginpos))
                loginpos = "None";
            else if (Regex.IsMatch(loginpos, "^toren", RegexOptions.IgnoreCase))
                loginpos += " : " + CoreClient.Instance.GetCoreProperty("TorenURL");
            else
                loginpos += " : " + CoreClient.Instance.GetCoreProperty("AccountConnectionString");
            // The caption of label5 and the value of m_CoreRoot are chosen together: an IIS URL
            // wins, then TCP mode with its server (or "default"), and otherwise the CoreRoot
            // property.
            if (!string.IsNullOrEmpty(CoreClient.Instance.IISUrl))
            {
                label5.Text = "שרת אינטרנט";

                m_CoreRoot.Text = CoreClient.Instance.IISUrl;
            }
            else if (CoreClient.Instance.M2KConnectionMode == "tcp")
            {
                label5.Text = "כתובת שרת MTCPSERV";
                var svr = CoreClient.Instance.M2KTcpServe;
                if (string.IsNullOrEmpty(svr))
                    svr = "default";
                m_CoreRoot.Text = svr;
            }
            else
            {
                label5.Text = "בסיס שרת THUB";
                m_CoreRoot.Text = url;
            }
            m_coreURL.Text = ucoreurl;
            m_HistServer.Text = hist;
            m_RSSServer.Text = rsspath;
            m_PozServer.Text = loginpos;
            m_Aocday.Text = aocday;
            // Renders the core client's counters, for example 5 updates, 2 refreshes and 3 active
            // clusters as "U 5 / R 2 / C 3".
            m_StatisticUpd.Text = string.Format("U {0} / R {1} / C {2}", CoreClient.Instance.ClusterUpdCount,
                CoreClient.Instance.ClusterRefreshCount, CoreClient.Instance.ActiveClustersCount);
        }


        private string GetHistDBConnection()
        {
            string hist = CoreClient.Instance.GetCoreProperty("HistDBConnection");
            if (string.IsNullOrEmpty(hist))
                return "None";
            // A value that starts with "data source =" (any case, optional spaces) is not shown as
            // stored; the core path for EScope.Post is shown in its place with a "Data Source="
            // prefix. Any other connection text is shown unchanged.
            if (Regex.IsMatch(hist.ToLower(), @"^data source\s*=\s*"))
            {
                hist = CoreClient.Instance.GetCorePath(EScope.Post);
                return "Data Source=" + hist;
            }
            return hist;
        }

        private string GetAocDayDBConnection()
        {
            string connection = CoreClient.Instance.GetCoreProperty("AocDayDBConnection");
            if (string.IsNullOrEmpty(connection))
                return "None";
            // Same rule as GetHistDBConnection, and it also substitutes the EScope.Post core path.
            if (Regex.IsMatch(connection.ToLower(), @"^data source\s*=\s*"))
            {
                connection = CoreClient.Instance.GetCorePath(EScope.Post);
                return "Data Source=" + connection;
            }
            return connection;
        }

        private bool IsUseNetHistConnection()
        {
            string val = CoreClient.Instance.GetCoreProperty("UseNetHistConnection");
            bool res = false;
            // A missing or unparsable property counts as local; TryParse accepts "True" or "true",
            // but "1" or "yes" yield false.
            if (!bool.TryParse(val, out res))
                res = false;
            return res;
        }

        private void m_HistServer_MouseHover(object sender, EventArgs e)
        {
            // Builds the tooltip from the label's current text and the flag cached in the last
            // refresh, so the network/local indicator follows the timer.
            var str = string.Format("{0}\nמחובר לבסיס נתונים {1}", m_HistServer.Text, m_IsUseHistConnection ? "ברשת" : "מקומי");
            m_ToolTip.SetToolTip(m_HistServer, str);
        }


        private void m_RSSServer_MouseHover(object sender, EventArgs e)
        {
            m_ToolTip.SetToolTip(m_RSSServer, m_RSSServer.Text);
        }

        private void m_PozServer_MouseHover(object sender, EventArgs e)
        {
            m_ToolTip.SetToolTip(m_PozServer, m_PozServer.Text);
        }

        private void m_ExpandBtn_Click(object sender, EventArgs e)
        {
            // Flips between the two states, then asks UpdateShowState to apply the new one.
            if (m_ShowState == ShowState.Expanded)
                m_ShowState = ShowState.Collapsed;
            else
                m_ShowState = ShowState.Expanded;
            UpdateShowState();
        }

        private void UpdateShowState()
        {
        }



        public void ProcessResult(XElement elm)
        {
            // A null result is ignored and the provider label keeps its previous text.
            if (elm == null)
                return;

            Action act = () =>
            {
                SetExtProviderInfo(elm);
            };
            // Invoke marshals onto the thread that owns the application bar and blocks the caller
            // until SetExtProviderInfo has finished there.
            MziGui.Application.AceBar.Invoke(act);
        }

        void SetExtProviderInfo(XElement elm)
        {
            try
            {
                // We wait for the first provider that have "Enabled" True attribute
                string[] providers = { "yahoo", "google" };
                string provider = null;
                string status = "";
                string update = "";
                // The order is the priority: an enabled "yahoo" element is shown even when
                // "google" is enabled too.
                foreach (var it in providers)
                {
                    if (GetProviderInfo(elm, it, out status, out update))
                    {
                        provider = it;
                        break;
                    }
                }

                // No enabled provider element resets the label to the same placeholder set in
                // AceAbout_Load.
                if (provider == null)
                {
                    m_Yahoo.Text = "לא קיים";
                    return;
                }
                switch (provider.ToLower())
                {
                    case "yahoo":
                        provider = "יאהו";
                        break;    
                    case "google":
                        provider = "גוגל";
                        break;
                }
                m_Yahoo.Text = provider + " - " + status;
                // The last-update part is appended only when the provider element has an
                // Updates/Time attribute.
                if(update != "")
                    m_Yahoo.Text += " - עדכון אחרון ב-" + update;
            }
            catch (Exception e)
            {
                // Any failure while reading the XML is logged and swallowed, so the label keeps
                // whatever it showed before.
                Logger.WriteException(e);
                return;
            }
        }

        private bool GetProviderInfo(XElement elm, string provider, out string status, out string update)
        {
            status = "";
            update = "";
            // XML element names are case-sensitive, so only lowercase "yahoo" or "google" children
            // are found.
            var pr = elm.Element(provider);
            
            if(pr == null)
                return false;
            var enbl = pr.Attribute("Enabled");
            // Only a missing attribute or the exact text "False" disables the provider; "false" or
            // any other value counts as enabled.
            if(enbl == null || enbl.Value == "False")
                return false;

            var stat = pr.Attribute("Status");
            if(stat == null)
                status = "לא ידוע";
            else
            {
                status = stat.Value;
                // Known status names are mapped to Hebrew captions; any other value is shown as
                // received.
                switch(status)
                {
                    case "Disabled":
                        status = "לא פעיל";
                        break;
                    case "Uninitialized":
                        status = "לא מאותחל";
                        break;
                    case "Initialized":
                        status = "מאותחל";
                        break;
                    case "Connected":
                        status = "פעיל";
                        break;
                    case "Disconnected":
                        status = "מנותק";
                        break;
                    case "Blocked":
                        status = "חסום";
                        break;
                }
            }
            update = "";
            var upd = pr.Element("Updates");
            if(upd != null)
            {
                var u = upd.Attribute("Time");
                if(u != null)
                    update = u.Value;
            }
            return true;
        }


        public void OnConnected()
        {
            
        }

        public void OnPermissions()
        {
            
        }

        public string LastValue { get; set; }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not held in components, so it is stopped explicitly here to end the
                // ticks.
                m_Timer.Stop();
                if (components != null)
                {
                    components.Dispose();
                }
                // The application-wide skin event would otherwise keep a reference to this dialog
                // after it closes.
                MziGui.Application.CurrentSkinChanged -= HandleCurrentSkinChanged;
                CoreClient.Instance.UnRegisterCoreClientUser(this);
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_VersionLabel = new System.Windows.Forms.Label();
            this.m_Version = new System.Windows.Forms.Label();
            this.m_Config = new System.Windows.Forms.Label();
            this.m_ConfigLabel = new System.Windows.Forms.Label();
            this.m_RSSServer = new System.Windows.Forms.Label();
            this.m_RSSServerLabel = new System.Windows.Forms.Label();
            this.m_HistServer = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_PozServer = new System.Windows.Forms.Label();
            this.m_PozServerLabel = new System.Windows.Forms.Label();
            this.m_CoreRoot = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.m_coreURL = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.m_StatisticUpd = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_Aocday = new System.Windows.Forms.Label();
            this.m_ExpandBtn = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.m_Yahoo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_ContinueBtn
            // 
            this.m_ContinueBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.m_ContinueBtn.Location = new System.Drawing.Point(283, 60);
            this.m_ContinueBtn.Size = new System.Drawing.Size(77, 25);
            this.m_ContinueBtn.Text = "סגור";
            this.m_ContinueBtn.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = false;
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new System.Drawing.Point(193, 9);
            this.label1.Size = new System.Drawing.Size(138, 16);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(359, 220);
            this.label2.Size = new System.Drawing.Size(219, 16);
            // 
            // m_LoadedAssembliesLV
            // 
            this.m_LoadedAssembliesLV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LoadedAssembliesLV.BackColor = System.Drawing.SystemColors.Control;
            this.m_LoadedAssembliesLV.Location = new System.Drawing.Point(15, 241);
            this.m_LoadedAssembliesLV.Size = new System.Drawing.Size(560, 226);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 316;
            // 
            // m_AceFinanceStatusLbl
            // 
            this.m_AceFinanceStatusLbl.Location = new System.Drawing.Point(448, 43);
            this.m_AceFinanceStatusLbl.Size = new System.Drawing.Size(130, 16);
            this.m_AceFinanceStatusLbl.Text = "סטטוס שרת נתונים";
            // 
            // m_AceFinanceStatusValueLbl
            // 
            this.m_AceFinanceStatusValueLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.m_AceFinanceStatusValueLbl.AutoSize = true;
            this.m_AceFinanceStatusValueLbl.Location = new System.Drawing.Point(12, 43);
            this.m_AceFinanceStatusValueLbl.Size = new System.Drawing.Size(52, 14);
            this.m_AceFinanceStatusValueLbl.Text = "Uknown";
            // 
            // m_VersionLabel
            // 
            this.m_VersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_VersionLabel.Location = new System.Drawing.Point(461, 26);
            this.m_VersionLabel.Name = "m_VersionLabel";
            this.m_VersionLabel.Size = new System.Drawing.Size(117, 16);
            this.m_VersionLabel.TabIndex = 7;
            this.m_VersionLabel.Text = "גירסת מגמה 20/20";
            // 
            // m_Version
            // 
            this.m_Version.AutoSize = true;
            this.m_Version.Location = new System.Drawing.Point(12, 26);
            this.m_Version.Name = "m_Version";
            this.m_Version.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_Version.Size = new System.Drawing.Size(59, 14);
            this.m_Version.TabIndex = 8;
            this.m_Version.Text = "Unknown";
            // 
            // m_Config
            // 
            this.m_Config.AutoSize = true;
            this.m_Config.Location = new System.Drawing.Point(12, 94);
            this.m_Config.Name = "m_Config";
            this.m_Config.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_Config.Size = new System.Drawing.Size(43, 14);
            this.m_Config.TabIndex = 10;
            this.m_Config.Text = "Debug";
            // 
            // m_ConfigLabel
            // 
            this.m_ConfigLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ConfigLabel.Location = new System.Drawing.Point(465, 94);
            this.m_ConfigLabel.Name = "m_ConfigLabel";
            this.m_ConfigLabel.Size = new System.Drawing.Size(113, 16);
            this.m_ConfigLabel.TabIndex = 9;
            this.m_ConfigLabel.Text = "סוג קומפילציה";
            // 
            // m_RSSServer
            // 
            this.m_RSSServer.AutoSize = true;
            this.m_RSSServer.Location = new System.Drawing.Point(12, 128);
            this.m_RSSServer.Name = "m_RSSServer";
            this.m_RSSServer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_RSSServer.Size = new System.Drawing.Size(67, 14);
            this.m_RSSServer.TabIndex = 14;
            this.m_RSSServer.Text = "RSS Server";
            this.m_RSSServer.MouseHover += new System.EventHandler(this.m_RSSServer_MouseHover);
            // 
            // m_RSSServerLabel
            // 
            this.m_RSSServerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_RSSServerLabel.Location = new System.Drawing.Point(465, 128);
            this.m_RSSServerLabel.Name = "m_RSSServerLabel";
            this.m_RSSServerLabel.Size = new System.Drawing.Size(113, 16);
            this.m_RSSServerLabel.TabIndex = 13;
            this.m_RSSServerLabel.Text = "RSS";
            // 
            // m_HistServer
            // 
            this.m_HistServer.AutoSize = true;
            this.m_HistServer.Location = new System.Drawing.Point(12, 111);
            this.m_HistServer.Name = "m_HistServer";
            this.m_HistServer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_HistServer.Size = new System.Drawing.Size(66, 14);
            this.m_HistServer.TabIndex = 12;
            this.m_HistServer.Text = "Hist Server";
            this.m_HistServer.MouseHover += new System.EventHandler(this.m_HistServer_MouseHover);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point(465, 111);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(113, 16);
            this.label3.TabIndex = 15;
            this.label3.Text = "שרתי נתונים";
            // 
            // m_PozServer
            // 
            this.m_PozServer.AutoSize = true;
            this.m_PozServer.Location = new System.Drawing.Point(12, 145);
            this.m_PozServer.Name = "m_PozServer";
            this.m_PozServer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_PozServer.Size = new System.Drawing.Size(65, 14);
            this.m_PozServer.TabIndex = 17;
            this.m_PozServer.Text = "Poz Server";
            this.m_PozServer.MouseHover += new System.EventHandler(this.m_PozServer_MouseHover);
            // 
            // m_PozServerLabel
            // 
            this.m_PozServerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_PozServerLabel.Location = new System.Drawing.Point(465, 145);
            this.m_PozServerLabel.Name = "m_PozServerLabel";
            this.m_PozServerLabel.Size = new System.Drawing.Size(113, 16);
            this.m_PozServerLabel.TabIndex = 16;
            this.m_PozServerLabel.Text = "חשבונות";
            // 
            // m_CoreRoot
            // 
            this.m_CoreRoot.AutoSize = true;
            this.m_CoreRoot.Location = new System.Drawing.Point(12, 77);
            this.m_CoreRoot.Name = "m_CoreRoot";
            this.m_CoreRoot.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_CoreRoot.Size = new System.Drawing.Size(36, 14);
            this.m_CoreRoot.TabIndex = 19;
            this.m_CoreRoot.Text = "None";
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.Location = new System.Drawing.Point(465, 77);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(113, 16);
            this.label5.TabIndex = 18;
            this.label5.Text = "בסיס שרת THUB";
            // 
            // m_coreURL
            // 
            this.m_coreURL.AutoSize = true;
            this.m_coreURL.Location = new System.Drawing.Point(12, 60);
            this.m_coreURL.Name = "m_coreURL";
            this.m_coreURL.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_coreURL.Size = new System.Drawing.Size(59, 14);
            this.m_coreURL.TabIndex = 21;
            this.m_coreURL.Text = "Unknown";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.Location = new System.Drawing.Point(461, 60);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(117, 16);
            this.label6.TabIndex = 20;
            this.label6.Text = "כתובת שרת נתונים";
            // 
            // m_StatisticUpd
            // 
            this.m_StatisticUpd.AutoSize = true;
            this.m_StatisticUpd.Location = new System.Drawing.Point(12, 203);
            this.m_StatisticUpd.Name = "m_StatisticUpd";
            this.m_StatisticUpd.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_StatisticUpd.Size = new System.Drawing.Size(59, 14);
            this.m_StatisticUpd.TabIndex = 24;
            this.m_StatisticUpd.Text = "Unknown";
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.Location = new System.Drawing.Point(461, 203);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(117, 16);
            this.label7.TabIndex = 23;
            this.label7.Text = "סטטיסטיקה עדכונים";
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.Location = new System.Drawing.Point(465, 162);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(113, 16);
            this.label4.TabIndex = 25;
            this.label4.Text = "Aocday";
            // 
            // m_Aocday
            // 
            this.m_Aocday.AutoSize = true;
            this.m_Aocday.Location = new System.Drawing.Point(12, 162);
            this.m_Aocday.Name = "m_Aocday";
            this.m_Aocday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_Aocday.Size = new System.Drawing.Size(86, 14);
            this.m_Aocday.TabIndex = 26;
            this.m_Aocday.Text = "Aocday Server";
            // 
            // m_ExpandBtn
            // 
            this.m_ExpandBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.m_ExpandBtn.FlatAppearance.BorderSize = 0;
            this.m_ExpandBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_ExpandBtn.Location = new System.Drawing.Point(193, 60);
            this.m_ExpandBtn.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.m_ExpandBtn.Name = "m_ExpandBtn";
            this.m_ExpandBtn.Size = new System.Drawing.Size(77, 25);
            this.m_ExpandBtn.TabIndex = 22;
            this.m_ExpandBtn.Text = "הרחב";
            this.m_ExpandBtn.UseVisualStyleBackColor = true;
            this.m_ExpandBtn.Visible = false;
            this.m_ExpandBtn.Click += new System.EventHandler(this.m_ExpandBtn_Click);
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label8.Location = new System.Drawing.Point(461, 178);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(117, 16);
            this.label8.TabIndex = 27;
            this.label8.Text = "ספק נתונים חיצוני";
            // 
            // m_Yahoo
            // 
            this.m_Yahoo.AutoSize = true;
            this.m_Yahoo.Location = new System.Drawing.Point(12, 180);
            this.m_Yahoo.Name = "m_Yahoo";
            this.m_Yahoo.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_Yahoo.Size = new System.Drawing.Size(40, 14);
            this.m_Yahoo.TabIndex = 28;
            this.m_Yahoo.Text = "yahoo";
            // 
            // AceAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(590, 479);
            this.Controls.Add(this.m_Yahoo);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.m_ExpandBtn);
            this.Controls.Add(this.m_Aocday);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_StatisticUpd);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.m_coreURL);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_CoreRoot);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_PozServer);
            this.Controls.Add(this.m_PozServerLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_RSSServer);
            this.Controls.Add(this.m_RSSServerLabel);
            this.Controls.Add(this.m_HistServer);
            this.Controls.Add(this.m_Config);
            this.Controls.Add(this.m_ConfigLabel);
            this.Controls.Add(this.m_Version);
            this.Controls.Add(this.m_VersionLabel);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AceAbout";
            this.ShowInTaskbar = false;
            this.Controls.SetChildIndex(this.m_VersionLabel, 0);
            this.Controls.SetChildIndex(this.m_Version, 0);
            this.Controls.SetChildIndex(this.m_ConfigLabel, 0);
            this.Controls.SetChildIndex(this.m_Config, 0);
            this.Controls.SetChildIndex(this.m_HistServer, 0);
            this.Controls.SetChildIndex(this.m_RSSServerLabel, 0);
            this.Controls.SetChildIndex(this.m_RSSServer, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.m_PozServerLabel, 0);
            this.Controls.SetChildIndex(this.m_PozServer, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.m_CoreRoot, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.m_coreURL, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.m_StatisticUpd, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.m_Aocday, 0);
            this.Controls.SetChildIndex(this.m_ExpandBtn, 0);
            this.Controls.SetChildIndex(this.m_LoadedAssembliesLV, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.m_ContinueBtn, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.m_AceFinanceStatusLbl, 0);
            this.Controls.SetChildIndex(this.m_AceFinanceStatusValueLbl, 0);
            this.Controls.SetChildIndex(this.label8, 0);
            this.Controls.SetChildIndex(this.m_Yahoo, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
