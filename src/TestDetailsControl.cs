using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Aoc.Core;
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Control showing details of an item, for testing
    /// </summary>
    [TypeConverter(typeof(MziControlTypeConverter))]
    // NOTE: In order to make MziControl.ResolveMziControls be able to discover your controls you need to:
    // 1. Add MziControlAttribute attribute to every mzi control you define in your assembly.
    // 2. For reuasbility, you can use MziMzxAttribute to point to existing mzx file.
    // 3. If you want your controls to be location-aware, please derive from LocationAwareMziControl (or implement ILocationAwareControl).
    // 4. If you want your controls to be deploy-time configured, please derive from DeployableMziControl (or implement IDeployableControl).
    // 5. If you want your controls to contain additional properties, please define them as properties with MziPropertyAttribute.
    [MziControl("TestDetailsControl", "Simple Details control for testing", "", MziControlUsage.All, "כלים")]
    public class TestDetailsControl : AceRTControlBase
    {
        Label m_Label;
        Label m_LabelName;
        Label label1;
        Label m_LabelLast;
        System.Windows.Forms.Timer m_Timer;

        // private vars for properties.
        string m_Item = string.Empty;
        Color m_BackColor = Color.Blue;
        /// <summary>
        /// constructor
        /// </summary>
        public TestDetailsControl()
        {

            // this init all visual componenets
            InitializeComponent();

            // if control is running in the ui designer (vs) do not init
            if (InDesignMode) return;

            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Interval = 200;
            m_Timer.Enabled = true;
            m_Timer.Tick += new EventHandler(HandleGuiTimer);
        }

        private void InitializeComponent()
        {
            this.m_Label = new System.Windows.Forms.Label();
            this.m_LabelName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_LabelLast = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_Label
            // 
            this.m_Label.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_Label.AutoSize = true;
            this.m_Label.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.m_Label.ForeColor = System.Drawing.Color.Black;
            this.m_Label.Location = new System.Drawing.Point(3, 63);
            this.m_Label.Name = "m_Label";
            this.m_Label.Padding = new System.Windows.Forms.Padding(10);
            this.m_Label.Size = new System.Drawing.Size(445, 49);
            this.m_Label.TabIndex = 0;
            this.m_Label.Text = "Dummy control for testing purposes";
            this.m_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_Label.SizeChanged += new System.EventHandler(this.m_Label_SizeChanged);
            this.m_Label.Click += new System.EventHandler(this.Label_Click);
            // 
            // m_LabelName
            // 
            this.m_LabelName.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_LabelName.Location = new System.Drawing.Point(345, 15);
            this.m_LabelName.Name = "m_LabelName";
            this.m_LabelName.Size = new System.Drawing.Size(66, 23);
            this.m_LabelName.TabIndex = 1;
            this.m_LabelName.Text = "Name";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.Location = new System.Drawing.Point(279, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 23);
            this.label1.TabIndex = 2;
            this.label1.Text = "שער";
            // 
            // m_LabelLast
            // 
            this.m_LabelLast.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_LabelLast.Location = new System.Drawing.Point(183, 14);
            this.m_LabelLast.Name = "m_LabelLast";
            this.m_LabelLast.Size = new System.Drawing.Size(66, 24);
            this.m_LabelLast.TabIndex = 3;
            this.m_LabelLast.Text = "Rate";
            // 
            // TestDetailsControl
            // 
            this.Controls.Add(this.m_LabelLast);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_Label);
            this.Controls.Add(this.m_LabelName);
            this.Name = "TestDetailsControl";
            this.Size = new System.Drawing.Size(424, 150);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        string GetValue(string field)
        {
            // The item and field are looked up by name on every call, so renaming Item takes
            // effect on the next tick.
            object val = CoreClient.GetData(this.CoreClient.GetItem(Item), this.CoreClient.GetField(field), null);
            // A missing value is shown as the literal text "Null".
            if (val == null) return "Null";
            return val.ToString();
        }

        /// <summary>
        /// Polls every 200 ms rather than subscribing; runs only outside the designer because the
        /// timer is created only there.
        /// </summary>
        void HandleGuiTimer(object sender, EventArgs e)
        {
            m_LabelName.Text = GetValue("Name");
            m_LabelLast.Text = GetValue("lasttrade");
        }

        #region MZI_PROPERTIES

        // NOTE: any property you want to be saved, please mark it as Saveable.
        [Saveable]
        [GlobalizedCategory("Properties")]
        [MziProperty]
        [GlobalizedDisplayName("Item")]
        public string Item
        {
            get
            {
                return m_Item;
            }

            set
            {
                // Setting the same value does not mark the control dirty.
                if (m_Item == value) return;
                m_Item = value;
                SetLabelText("Item " + m_Item);

                // NOTE: whenever a piropery is changed, mark the control as dirty, so designer will detect the changes
                // and save them.
                OnPropertyChanged();
            }
        }

        [GlobalizedCategory("Properties")]
        [GlobalizedDisplayName("Background Color")]
        [MziProperty]
        [Saveable]
        public Color FillColor
        {
            get
            {
                return m_BackColor;
            }

            set
            {
                // Equals compares color components and name, so a named color and an equal ARGB
                // value count as different.
                if (m_BackColor.Equals(value)) return;
                m_BackColor = value;
                Invalidate();
                OnPropertyChanged();
            }
        }

        #endregion


        private void m_Label_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the label centered horizontally and 15 pixels above vertical center, e.g.
            // height 150 and label 49 gives top (150 - 49 - 30) / 2 = 35.
            m_Label.Left = (Width - m_Label.Width) / 2;
            m_Label.Top = (Height - m_Label.Height - 30) / 2;
        }

        private void Label_Click(object sender, EventArgs e)
        {
            OnLabelClick();
        }

        protected virtual void OnLabelClick()
        {
            Color c = this.FillColor;
            // perfrom cycle, unuseful, but has a visible effect :)
            FillColor = Color.FromArgb((c.R + 31) % 256, (c.G + 61) % 256, (c.B + 97) % 256);
        }

        public override string ToString()
        {
            return "פרטי נייר";
        }

        #region Private methods

        protected virtual void SetLabelText(string text)
        {
            m_Label.Text = text;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush sb = new SolidBrush(m_BackColor))
            {
                // Fills the whole client area with the fill color instead of the default
                // background.
                g.FillRectangle(sb, this.ClientRectangle);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            m_Label.Left = (Width - m_Label.Width) / 2;
            m_Label.Top = (Height - m_Label.Height - 30) / 2;
            base.OnResize(e);
        }

        #endregion

        #region IMziControl Members

        public override string Caption
        {
            get
            {
                return "חלון פרטי נייר לבדיקה";
            }
        }

        override public object Clone()
        {
            TestDetailsControl ctrl = base.Clone() as TestDetailsControl;
            // Fill color is copied explicitly onto the clone; Item is left to base.Clone.
            ctrl.FillColor = FillColor; // copy old properties
            return ctrl;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Disposing the timer keeps it from ticking into disposed labels.
            if (disposing && m_Timer != null)
            {
                m_Timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }

}
