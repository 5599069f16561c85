/*
 * Shows a connection dialog where the user picks a local, remote or internet data server and
 * enters a user name and password, and on OK checks and saves those choices. The Load handler
 * first calls InitControlVisibility to reset the controls, then AfterLoad to refill them from the
 * AceApplicationOptions object the caller supplied. Radio_CheckedChanged keeps one panel visible
 * per mode. m_OkBtn_Click builds the URLs, checks the input, tests the connection for internet and
 * remote modes, and writes the results to the public properties and back into the same options
 * object. Callers read Result, not Form.DialogResult, to learn how the dialog ended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Solvelin.Ace.Web;
using Aoc.CoreClient;
using Aoc.Web;

namespace Solvelin.Ace.UI
{
	public struct IPItem
	{
		public string IP;
		public string Path;
		public IPItem(string ip, string path)
		{
			this.IP = ip;
			this.Path = path;
		}
		public override string ToString()
		{
			return string.Format("{0} on {1}", IP, Path);
		}
	}

	public class FindCoreUrl : Form
	{
		private const int CP_NOCLOSE_BUTTON = 0x200;
		
		AceApplicationOptions m_Options;

		private System.ComponentModel.IContainer components = null;
		private Button m_OkBtn;
		private TextBox m_UserTxt;
		private Label m_UserLabel;
		private Label m_PassLabel;
		private TextBox m_PasswordTxt;
		private GroupBox groupBox1;
		private Panel m_InternetPanel;
		private TextBox m_InternetUrlTxt;
		private CheckBox m_AdvanceInternet;
		private Panel m_RemotePanel;
		private Button m_FindBtn;
		private Label label1;
		private ComboBox m_IPList;
		private RadioButton m_InternetConnectRadio;
		private RadioButton m_RemoteConnectRadio;
		private TextBox m_IISUrlTxt;
		private Label m_IISLabel;
		private RadioButton m_LocalConnectRadio;
		private Panel m_LocalPanel;
		private Button m_CancelBtn;
		private Label m_DualLabel;

		/// <summary>
		/// The close box is suppressed (see CreateParams), so when Cancel is disabled, OK is the
		/// only way to close the dialog.
		/// </summary>
		public bool EnableCancelButton {
			get {
				return m_CancelBtn.Enabled;
			}
			set {
				m_CancelBtn.Enabled = value;
			}
		}
		/// <summary>
		/// AfterLoad tolerates a null value, but m_OkBtn_Click uses it with no null check, so it
		/// must be set before OK is pressed.
		/// </summary>
		public AceApplicationOptions AceOptions
		{
			get { return m_Options; }
			set { m_Options = value; }
		}
		/// <summary>
		/// Read in the Load handler, so it must be set before the form is shown; when false, the
		/// local radio is hidden and never preselected.
		/// </summary>
		public bool LocalHostSupported { get; set; }
		public FindCoreUrl()
		{
			InitializeComponent();
			DrawStyle siteStyle = MziGui.Application.GetDrawStyle(this);
			DrawStyle.ApplyDrawStyle(this, siteStyle);
		}
		public string CoreUrl { get; private set; }
		public string IISUrl { get; private set; }
		public string UserId { get; private set; }
		public string Password { get; private set; }
		public bool IsInternet { get; private set; }
		public bool IsLocal { get; private set; }
		/// <summary>
		/// Stays None until OK succeeds or Cancel is pressed; it is separate from
		/// Form.DialogResult.
		/// </summary>
		public DialogResult Result { get; private set; }

		private void FindCoreUrl_Load(object sender, EventArgs e)
		{
			InitControlVisibility();
			AfterLoad();
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// Adding the Win32 CS_NOCLOSE class style disables the window's close box, so the
				// dialog can only end through the buttons.
				cp.ClassStyle = cp.ClassStyle | CP_NOCLOSE_BUTTON;
				return cp;
			}
		}
		/// <summary>
		/// Runs after InitControlVisibility, so stored options override the reset defaults.
		/// Checking the radios and the Advanced box fires their CheckedChanged handlers, which
		/// update panel visibility.
		/// </summary>
		void AfterLoad()
		{
			Result = DialogResult.None;
			m_IISUrlTxt.Text = CoreUrlHelper.GetDefaultIISUrl();
			if (m_Options != null)
			{
				if (!string.IsNullOrEmpty(m_Options.IISUrl))
				{
					// Advanced mode opens only when the stored server URL differs from the default
					// one.
					m_AdvanceInternet.Checked = m_Options.IISUrl != CoreUrlHelper.GetDefaultIISUrl();
					m_IISUrlTxt.Text = m_Options.IISUrl;

				}
				if (!string.IsNullOrEmpty(m_Options.RemoteCoreUrl))
				{
					m_IPList.Text = m_Options.RemoteCoreUrl;
					if (m_Options.IsInternetCore)
						m_InternetUrlTxt.Text = m_Options.RemoteCoreUrl;
				}
				m_UserTxt.Text = m_Options.UserId;
				// The stored password goes through the same XorStringWithPassword call and key
				// that m_OkBtn_Click uses when saving it.
				m_PasswordTxt.Text = AceApplication.XorStringWithPassword(m_Options.Password, AceApplication.PasswordKey);
				m_InternetConnectRadio.Checked = m_Options.IsInternetCore;
				IsInternet = m_InternetConnectRadio.Checked;
				if (!IsInternet)
				{
					// Local is preselected only if it is supported and the last saved choice was
					// not remote-only, which m_OkBtn_Click records as !IsLocal.
					m_LocalConnectRadio.Checked = LocalHostSupported && !m_Options.RemoteCoreOnly;
					m_RemoteConnectRadio.Checked = !m_LocalConnectRadio.Checked;
				}
			}
			// When the user name is empty outside local mode, the Windows login name is used.
			if (string.IsNullOrEmpty(m_UserTxt.Text) && !m_LocalConnectRadio.Checked)
			{ 
				m_UserTxt.Text = Environment.UserName;
			}
		}
				
		private void m_OkBtn_Click(object sender, EventArgs e)
		{
			IsInternet = m_InternetConnectRadio.Checked;
			IsLocal = m_LocalConnectRadio.Checked;
			string coreUrl = "";
			string iisUrl = "";
            bool hosted = IsLocal;
			string desc = "";
				

			Cursor oldCursor = this.Cursor;
			if (IsInternet)
			{
				coreUrl = m_InternetUrlTxt.Text;
				if (coreUrl != "" && !coreUrl.ToLower().StartsWith("net.tcp://"))
					coreUrl = "net.tcp://" + coreUrl;
				iisUrl = m_IISUrlTxt.Text;
				if (iisUrl == "")
				{
					iisUrl = CoreUrlHelper.GetDefaultIISUrl();
				}
				if (iisUrl != (Aoc.rx)(Aoc.rx_i)"^https?://")
					iisUrl = "http://" + iisUrl;

			}
			else if (IsLocal)
			{
				// Local mode sends no user name; it was cleared here and is later saved as empty.
				m_UserTxt.Text = "";
				coreUrl = CoreUrlHelper.GetTCPLocalUrl();
				if (!AceApplication.TryStartServer() && !hosted)
				{
					oldCursor = this.Cursor;
					this.Cursor = Cursors.WaitCursor;
					int waitIntervalms = 200;
					DateTime start = DateTime.Now;
					int attempt = 1;
					bool connected = false;
						while ((DateTime.Now - start).TotalSeconds < 20)
					{
						Aoc.Logger.WriteVerbose("Try to connect to {0} - try {1}", coreUrl, attempt++);
						if (Aoc.CoreClient.CoreClient.Instance.TestConnection(coreUrl))
						{
							connected = true;
							break;
						}
						System.Threading.Thread.Sleep(waitIntervalms);
					}
					if (!connected)
					{
						Aoc.Logger.WriteError("Fail to connect to Local core");
					}
					this.Cursor = oldCursor;

				}
			}
			else
			{
				object item = m_IPList.SelectedItem;
				if (item is IPItem)
				{
					coreUrl = ((IPItem)item).IP;
					desc = item.ToString();
				}
				else
				{
					coreUrl = m_IPList.Text;
					if (coreUrl == (Aoc.rx)(Aoc.rx_i)"^(.+)\\s+on")
						coreUrl = Aoc.rx.D1;
				}
				if (coreUrl != "" && !coreUrl.ToLower().StartsWith("net.tcp://"))
					coreUrl = "net.tcp://" + coreUrl;
			}
			// In internet mode the server URL cannot end up empty after the default is applied, so
			// in practice this rejects a remote address that is still empty.
			if ((IsInternet && string.IsNullOrEmpty(iisUrl)) ||
				(!IsInternet && !IsLocal && String.IsNullOrEmpty(coreUrl)))
			{
				AceMessageBox.Show(this, "פרטי התחברות שגויים", "כתובת שרת לא חוקית");
				return;
			}
			// Because && binds tighter than ||, the blank and hyphen checks apply only outside
			// local mode, while IsValidFileName applies to every mode, including the empty local
			// name.
			if (!IsLocal && (m_UserTxt.Text.Trim() == "" || m_UserTxt.Text.Contains("-"))
			   || !Aoc.AceFile.IsValidFileName(m_UserTxt.Text))
			{
				string message = "שם משתמש מכיל תוים לא חוקיים";
				if (m_UserTxt.Text.Trim() == "")
					message = "שם משתמש חסר";
				AceMessageBox.Show("פרטי משתמש שגויים", message);
				return;
			}
			oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			string clientVer = Assembly.GetEntryAssembly().GetName().Version.ToString();	
			string clientName = MziGui.Application.Name;
			if (IsInternet)
			{
				string error = "";

				AocDealerHelper dealerHelper = new AocDealerHelper( AceOptions.WebProxyMode);
				var parms = new Dictionary<string, string>();
				string token;

				token = dealerHelper.GetToken(iisUrl,
					m_UserTxt.Text, m_PasswordTxt.Text, "ace", "", ref parms);
				
				 
				// A null token, or one starting with "!error!", counts as failure. The message
				// comes from ConnectionError, falls back to a generic text, and is translated
				// before display.
				if ((token == null || token.StartsWith("!error!")))
				{
					error = dealerHelper.ConnectionError;
					if (string.IsNullOrEmpty(error))
					{
						error = "לא ניתן להתחבר לשרת";
					}
					string hebError = AceApplication.TranslateWebErrorToHeb(error);
					this.Cursor = oldCursor;
					AceMessageBox.Show(
						this,
						"מגמה 20/20 - תקלת התחברות לשרת אינטרנט", 
						hebError);

					return;
				}
			}
			else if (!hosted)
			{
				//for remote core
				string error = "לא ניתן להתחבר לשרת";
				string pingError = null;
				try
				{
					// Remote mode only; hosted is true for local mode, so no ping is made there.
					// Two known ping error strings are replaced with local-language text, and any
					// other text is appended as it is after a newline.
					if (!Aoc.CoreClient.CoreClient.Instance.PingCoreUrl(coreUrl, m_UserTxt.Text, clientName, clientVer, ref pingError))
					{
						this.Cursor = oldCursor;
						if (!string.IsNullOrEmpty(pingError))
						{
							string addError = pingError;
							if (pingError == "!error!PRM!Too Many Users Connected")
							{
								addError = "יותר מדי משתמשים מחוברים";
							}
							else if (pingError == "!error!INV!Invalid empty user")
							{
								addError = "שם משתמש לא חוקי";
							}
							error += "\n" + addError;
						}

						this.Cursor = oldCursor;
						AceMessageBox.Show(this, "התחברות לשרת", error);
						return;
					}
				}
				catch
				{
					this.Cursor = oldCursor;
					AceMessageBox.Show(this, "התחברות לשרת", error);
					return;
				}
			}

			CoreUrl = coreUrl;
			UserId = m_UserTxt.Text;
			Password = m_PasswordTxt.Text;
            IISUrl = iisUrl;
			// Internet mode saves both URLs; local and remote modes save their own core URL and
			// clear IISUrl.
			if (IsInternet)
			{
				m_Options.IISUrl = IISUrl;
				m_Options.RemoteCoreUrl = CoreUrl;
			}
			else if (IsLocal)
			{
				m_Options.LocalCoreUrl = CoreUrl;
				m_Options.IISUrl = "";
			}
			else
			{
				m_Options.RemoteCoreUrl = CoreUrl;
				m_Options.IISUrl = "";
			}

			m_Options.UserId = UserId;
			m_Options.Password = AceApplication.XorStringWithPassword(Password, AceApplication.PasswordKey);
			m_Options.IsInternetCore = IsInternet;
			m_Options.RemoteCoreOnly = !IsLocal;
			// The description is kept when it already starts with "<CoreUrl> on". Otherwise it
			// comes from the selected list item, or from the cache lookup.
			if (!(m_Options.RemoteCoreDescription.StartsWith(CoreUrl + " on")))
			{
				if (string.IsNullOrEmpty(desc))
					desc = GetCacheUrlDesc(CoreUrl);
				m_Options.RemoteCoreDescription = desc;
			}
			this.Cursor = oldCursor;
			Result = DialogResult.OK;
			Close();
		}
		
		private void m_CancelBtn_Click(object sender, EventArgs e)
		{
			Result = DialogResult.Cancel;
			Close();
		}
		
		private void m_FindBtn_Click(object sender, EventArgs e)
		{
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			BindAvailablePaths();
			this.Cursor = oldCursor;
		}
		/// <summary>
		/// Clears both the items and the typed text, then selects the first result. If nothing is
		/// found, the list stays empty.
		/// </summary>
		void BindAvailablePaths()
		{
			
			List<IPItem> list = CoreUrlHelper.GetAvailableThubPaths();
			m_IPList.Items.Clear();
			m_IPList.Text = "";
			for (int i = 0; i < list.Count; i++)
			{
				m_IPList.Items.Add(list[i]);
			}
			if (m_IPList.Items.Count > 0)
			{
				m_IPList.SelectedIndex = 0;
			}
		}
		string GetCacheUrlDesc(string coreUrl)
		{
			List<IPItem> l = CoreUrlHelper.LastThubListChache;
			for (int i = 0; i < l.Count; i++)
			{
				if (coreUrl.Contains(l[i].IP))
					return l[i].ToString();
			}
			return coreUrl;
		}

		/// <summary>
		/// One checkbox shows or hides all the advanced internet fields together, and fills an
		/// empty server box with the default URL.
		/// </summary>
		private void m_AdvanceInternet_CheckedChanged(object sender, EventArgs e)
		{
			m_InternetUrlTxt.Visible = m_IISLabel.Visible = m_DualLabel.Visible = m_IISUrlTxt.Visible = m_AdvanceInternet.Checked;
			if (m_IISUrlTxt.Text == "")
				m_IISUrlTxt.Text = CoreUrlHelper.GetDefaultIISUrl();
		}
		
		void InitControlVisibility()
		{
			// Checking remote clears the local radio, which starts checked, because radios in the
			// same group box exclude each other.
			m_RemoteConnectRadio.Checked = true;
			m_LocalConnectRadio.Visible = LocalHostSupported;
			m_LocalPanel.Visible = m_LocalConnectRadio.Checked;
			m_RemotePanel.Visible = m_RemoteConnectRadio.Checked;
			m_InternetPanel.Visible = m_InternetConnectRadio.Checked;
			m_PassLabel.Visible = m_PasswordTxt.Visible = m_InternetPanel.Visible;
			m_UserTxt.Visible = m_UserLabel.Visible = !m_LocalPanel.Visible;
			m_AdvanceInternet.Checked = false;

			m_InternetUrlTxt.Visible = m_AdvanceInternet.Checked = false;
			m_IISLabel.Visible = false;
			m_DualLabel.Visible = false;
			m_IISUrlTxt.Visible = false;
		}

		/// <summary>
		/// Shared by all three radios. The password appears only for internet mode, and the user
		/// name is hidden only for local mode.
		/// </summary>
		private void Radio_CheckedChanged(object sender, EventArgs e)
		{
			m_RemotePanel.Visible = m_RemoteConnectRadio.Checked;
			m_InternetPanel.Visible = m_InternetConnectRadio.Checked;
			m_LocalPanel.Visible = m_LocalConnectRadio.Checked;
			m_PassLabel.Visible = m_PasswordTxt.Visible = m_InternetPanel.Visible;
			m_UserTxt.Visible = m_UserLabel.Visible = !m_LocalPanel.Visible;
		}

		private void m_UserTxt_TextChanged(object sender, EventArgs e)
		{
			// Replacing the text fires this handler again, but no hyphen remains, so the recursion
			// stops after one pass.
			if (m_UserTxt.Text.Contains("-"))
			{
				System.Media.SystemSounds.Beep.Play();
				m_UserTxt.Text = m_UserTxt.Text.Replace("-", "");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The three mode panels share the same location and size, so they overlap and visibility
		/// alone decides which one shows.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_OkBtn = new Button();
			this.m_UserTxt = new TextBox();
			this.m_UserLabel = new Label();
			this.m_PassLabel = new Label();
			this.m_PasswordTxt = new TextBox();
			this.groupBox1 = new GroupBox();
			this.m_InternetPanel = new Panel();
			this.m_IISLabel = new Label();
			this.m_IISUrlTxt = new TextBox();
			this.m_InternetUrlTxt = new TextBox();
			this.m_RemotePanel = new Panel();
			this.m_FindBtn = new Button();
			this.label1 = new Label();
			this.m_IPList = new ComboBox();
			this.m_LocalPanel = new Panel();
			this.m_LocalConnectRadio = new RadioButton();
			this.m_InternetConnectRadio = new RadioButton();
			this.m_RemoteConnectRadio = new RadioButton();
			this.m_AdvanceInternet = new CheckBox();
			this.m_CancelBtn = new Button();
			this.m_DualLabel = new Label();
			this.groupBox1.SuspendLayout();
			this.m_InternetPanel.SuspendLayout();
			this.m_RemotePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_OkBtn
			// 
			this.m_OkBtn.Location = new Point(357, 114);
			this.m_OkBtn.Name = "m_OkBtn";
			this.m_OkBtn.Size = new Size(60, 23);
			this.m_OkBtn.TabIndex = 4;
			this.m_OkBtn.Text = "אשר";
			this.m_OkBtn.UseVisualStyleBackColor = true;
			this.m_OkBtn.Click += new EventHandler(this.m_OkBtn_Click);
			// 
			// m_UserTxt
			// 
			this.m_UserTxt.Location = new Point(142, 114);
			this.m_UserTxt.Name = "m_UserTxt";
			this.m_UserTxt.RightToLeft = RightToLeft.No;
			this.m_UserTxt.Size = new Size(70, 20);
			this.m_UserTxt.TabIndex = 5;
			this.m_UserTxt.TextChanged += new EventHandler(this.m_UserTxt_TextChanged);
			// 
			// m_UserLabel
			// 
			this.m_UserLabel.AutoSize = true;
			this.m_UserLabel.Location = new Point(218, 117);
			this.m_UserLabel.Name = "m_UserLabel";
			this.m_UserLabel.Size = new Size(46, 13);
			this.m_UserLabel.TabIndex = 6;
			this.m_UserLabel.Text = "משתמש";
			// 
			// m_PassLabel
			// 
			this.m_PassLabel.AutoSize = true;
			this.m_PassLabel.Location = new Point(96, 117);
			this.m_PassLabel.Name = "m_PassLabel";
			this.m_PassLabel.Size = new Size(40, 13);
			this.m_PassLabel.TabIndex = 8;
			this.m_PassLabel.Text = "סיסמה";
			// 
			// m_PasswordTxt
			// 
			this.m_PasswordTxt.Location = new Point(20, 114);
			this.m_PasswordTxt.Name = "m_PasswordTxt";
			this.m_PasswordTxt.RightToLeft = RightToLeft.No;
			this.m_PasswordTxt.Size = new Size(70, 20);
			this.m_PasswordTxt.TabIndex = 7;
			this.m_PasswordTxt.UseSystemPasswordChar = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_InternetPanel);
			this.groupBox1.Controls.Add(this.m_RemotePanel);
			this.groupBox1.Controls.Add(this.m_LocalPanel);
			this.groupBox1.Controls.Add(this.m_LocalConnectRadio);
			this.groupBox1.Controls.Add(this.m_InternetConnectRadio);
			this.groupBox1.Controls.Add(this.m_RemoteConnectRadio);
			this.groupBox1.Controls.Add(this.m_AdvanceInternet);
			this.groupBox1.Location = new Point(4, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(421, 105);
			this.groupBox1.TabIndex = 12;
			this.groupBox1.TabStop = false;
			// 
			// m_InternetPanel
			// 
			this.m_InternetPanel.Controls.Add(this.m_DualLabel);
			this.m_InternetPanel.Controls.Add(this.m_IISLabel);
			this.m_InternetPanel.Controls.Add(this.m_IISUrlTxt);
			this.m_InternetPanel.Controls.Add(this.m_InternetUrlTxt);
			this.m_InternetPanel.Location = new Point(8, 36);
			this.m_InternetPanel.Name = "m_InternetPanel";
			this.m_InternetPanel.Size = new Size(405, 60);
			this.m_InternetPanel.TabIndex = 13;
			// 
			// m_IISLabel
			// 
			this.m_IISLabel.AutoSize = true;
			this.m_IISLabel.Location = new Point(367, 11);
			this.m_IISLabel.Name = "m_IISLabel";
			this.m_IISLabel.Size = new Size(29, 13);
			this.m_IISLabel.TabIndex = 4;
			this.m_IISLabel.Text = "שרת";
			// 
			// m_IISUrlTxt
			// 
			this.m_IISUrlTxt.Location = new Point(8, 8);
			this.m_IISUrlTxt.Name = "m_IISUrlTxt";
			this.m_IISUrlTxt.RightToLeft = RightToLeft.No;
			this.m_IISUrlTxt.Size = new Size(336, 20);
			this.m_IISUrlTxt.TabIndex = 3;
			// 
			// m_InternetUrlTxt
			// 
			this.m_InternetUrlTxt.Location = new Point(8, 34);
			this.m_InternetUrlTxt.Name = "m_InternetUrlTxt";
			this.m_InternetUrlTxt.RightToLeft = RightToLeft.No;
			this.m_InternetUrlTxt.Size = new Size(336, 20);
			this.m_InternetUrlTxt.TabIndex = 2;
			// 
			// m_RemotePanel
			// 
			this.m_RemotePanel.Controls.Add(this.m_FindBtn);
			this.m_RemotePanel.Controls.Add(this.label1);
			this.m_RemotePanel.Controls.Add(this.m_IPList);
			this.m_RemotePanel.Location = new Point(8, 36);
			this.m_RemotePanel.Name = "m_RemotePanel";
			this.m_RemotePanel.RightToLeft = RightToLeft.Yes;
			this.m_RemotePanel.Size = new Size(405, 60);
			this.m_RemotePanel.TabIndex = 12;
			// 
			// m_FindBtn
			// 
			this.m_FindBtn.Location = new Point(350, 27);
			this.m_FindBtn.Name = "m_FindBtn";
			this.m_FindBtn.Size = new Size(45, 21);
			this.m_FindBtn.TabIndex = 5;
			this.m_FindBtn.Text = "חפש";
			this.m_FindBtn.UseVisualStyleBackColor = true;
			this.m_FindBtn.Click += new EventHandler(this.m_FindBtn_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(252, 8);
			this.label1.Name = "label1";
			this.label1.Size = new Size(95, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "כתובות אפשריות";
			// 
			// m_IPList
			// 
			this.m_IPList.FormattingEnabled = true;
			this.m_IPList.Location = new Point(8, 27);
			this.m_IPList.Name = "m_IPList";
			this.m_IPList.RightToLeft = RightToLeft.No;
			this.m_IPList.Size = new Size(336, 21);
			this.m_IPList.TabIndex = 3;
			// 
			// m_LocalPanel
			// 
			this.m_LocalPanel.Location = new Point(8, 36);
			this.m_LocalPanel.Name = "m_LocalPanel";
			this.m_LocalPanel.RightToLeft = RightToLeft.Yes;
			this.m_LocalPanel.Size = new Size(405, 60);
			this.m_LocalPanel.TabIndex = 17;
			// 
			// m_LocalConnectRadio
			// 
			this.m_LocalConnectRadio.AutoSize = true;
			this.m_LocalConnectRadio.Checked = true;
			this.m_LocalConnectRadio.Location = new Point(322, 13);
			this.m_LocalConnectRadio.Name = "m_LocalConnectRadio";
			this.m_LocalConnectRadio.Size = new Size(81, 17);
			this.m_LocalConnectRadio.TabIndex = 16;
			this.m_LocalConnectRadio.TabStop = true;
			this.m_LocalConnectRadio.Text = "שרת מקומי";
			this.m_LocalConnectRadio.UseVisualStyleBackColor = true;
			this.m_LocalConnectRadio.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
			// 
			// m_InternetConnectRadio
			// 
			this.m_InternetConnectRadio.AutoSize = true;
			this.m_InternetConnectRadio.Location = new Point(160, 13);
			this.m_InternetConnectRadio.Name = "m_InternetConnectRadio";
			this.m_InternetConnectRadio.Size = new Size(68, 17);
			this.m_InternetConnectRadio.TabIndex = 15;
			this.m_InternetConnectRadio.Text = "אינטרנט";
			this.m_InternetConnectRadio.UseVisualStyleBackColor = true;
			this.m_InternetConnectRadio.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
			// 
			// m_RemoteConnectRadio
			// 
			this.m_RemoteConnectRadio.AutoSize = true;
			this.m_RemoteConnectRadio.Location = new Point(234, 13);
			this.m_RemoteConnectRadio.Name = "m_RemoteConnectRadio";
			this.m_RemoteConnectRadio.Size = new Size(82, 17);
			this.m_RemoteConnectRadio.TabIndex = 14;
			this.m_RemoteConnectRadio.Text = "שרת מרוחק";
			this.m_RemoteConnectRadio.UseVisualStyleBackColor = true;
			this.m_RemoteConnectRadio.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
			// 
			// m_AdvanceInternet
			// 
			this.m_AdvanceInternet.AutoSize = true;
			this.m_AdvanceInternet.Location = new Point(16, 14);
			this.m_AdvanceInternet.Name = "m_AdvanceInternet";
			this.m_AdvanceInternet.Size = new Size(61, 17);
			this.m_AdvanceInternet.TabIndex = 1;
			this.m_AdvanceInternet.Text = "מתקדם";
			this.m_AdvanceInternet.UseVisualStyleBackColor = true;
			this.m_AdvanceInternet.CheckedChanged += new EventHandler(this.m_AdvanceInternet_CheckedChanged);
			// 
			// m_CancelBtn
			// 
			this.m_CancelBtn.Location = new Point(286, 114);
			this.m_CancelBtn.Name = "m_CancelBtn";
			this.m_CancelBtn.Size = new Size(60, 23);
			this.m_CancelBtn.TabIndex = 13;
			this.m_CancelBtn.Text = "בטל";
			this.m_CancelBtn.UseVisualStyleBackColor = true;
			this.m_CancelBtn.Click += new EventHandler(this.m_CancelBtn_Click);
			// 
			// m_DualLabel
			// 
			this.m_DualLabel.AutoSize = true;
			this.m_DualLabel.Location = new Point(359, 37);
			this.m_DualLabel.Name = "m_DualLabel";
			this.m_DualLabel.Size = new Size(39, 13);
			this.m_DualLabel.TabIndex = 6;
			this.m_DualLabel.Text = "דואלי";
			// 
			// FindCoreUrl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(431, 150);
			this.Controls.Add(this.m_CancelBtn);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.m_OkBtn);
			this.Controls.Add(this.m_PasswordTxt);
			this.Controls.Add(this.m_PassLabel);
			this.Controls.Add(this.m_UserTxt);
			this.Controls.Add(this.m_UserLabel);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindCoreUrl";
			this.RightToLeft = RightToLeft.Yes;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "חיפוש כתובת שרת נתונים";
			this.TopMost = true;
			this.Load += new EventHandler(this.FindCoreUrl_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.m_InternetPanel.ResumeLayout(false);
			this.m_InternetPanel.PerformLayout();
			this.m_RemotePanel.ResumeLayout(false);
			this.m_RemotePanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
