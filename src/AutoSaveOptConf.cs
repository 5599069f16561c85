/*
 * A modal settings dialog that edits an AutoSaveOptions object. The caller assigns Options before
 * showing the form; the Shown handler copies those options into the controls, and the OK button
 * copies the controls back only after the save folder is found to exist. Two radio buttons choose
 * between an exact save time (no end time) and a start/end range, and each enables only its own
 * panel. Colours and font follow the application skin and are reapplied whenever the skin changes.
 * After the dialog closes, the caller reads DialogResult and the edited Options.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Solvelin.Ace.UI
{
    public partial class AutoSaveOptConf : Form
    {
        /// <summary>
        /// Backing field for Options; it stays null until the caller assigns it, and InitValues and
        /// SaveValues both read it.
        /// </summary>
        AutoSaveOptions m_Options;

        /// <summary>
        /// The skin is applied after InitializeComponent, because ApplyDrawStyle needs the controls
        /// to exist.
        /// </summary>
        public AutoSaveOptConf()
        {
            InitializeComponent();
            MziGui.Application.CurrentSkinChanged += new SkinEventHandler(HandleCurrentSkinChanged);
            OnSkinChanged();
        }

        void HandleCurrentSkinChanged(object sender, EventArgs e)
        {
            OnSkinChanged();
        }

        /// <summary>
        /// Fetches the "MessageBox" draw style and sets it on the form and its direct child
        /// controls. Controls nested inside the group boxes and panels get no direct call.
        /// </summary>
        void OnSkinChanged()
        {
            DrawStyle ds = MziGui.Application.GetDrawStyle("MessageBox");
            ApplyDrawStyle(this, ds);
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

        /// <summary>
        /// Both radio handlers have the same body. Checking one radio unchecks the other, so each
        /// panel's Enabled ends up matching whichever radio is now checked.
        /// </summary>
        private void m_RangeTimeRadio_CheckedChanged(object sender, EventArgs e)
        {
            m_ExactTimePanel.Enabled = m_ExactTimeRadio.Checked;
            m_RangeTimePanel.Enabled = m_RangeTimeRadio.Checked;
        }

        private void m_ExactTimeRadio_CheckedChanged(object sender, EventArgs e)
        {
            m_ExactTimePanel.Enabled = m_ExactTimeRadio.Checked;
            m_RangeTimePanel.Enabled = m_RangeTimeRadio.Checked;
        }

        /// <summary>
        /// Values load on Shown rather than in the constructor, so an Options object assigned after
        /// construction is the one displayed.
        /// </summary>
        private void AutoSaveOptConf_Shown(object sender, EventArgs e)
        {
            InitValues();
        }

        public AutoSaveOptions Options
        {
            get
            {
                return this.m_Options;
            }
            set
            {
                this.m_Options = value;
            }
        }

        /// <summary>
        /// With no Options, OK is disabled and the controls keep their designer defaults.
        /// </summary>
        void InitValues()
        {
            if (Options == null)
            {
                m_OkButton.Enabled = false;
                return;
            }

            m_OkButton.Enabled = true;

            // A missing end time is how exact mode is stored, so its presence alone picks the
            // radio.
            bool isExact = !Options.EndTime.HasValue;
            this.m_ExactTimeRadio.Checked = isExact;
            this.m_RangeTimeRadio.Checked = !isExact;

            // A missing start or end time falls back to the current time.
            DateTime startTime = Options.StartTime.HasValue ? 
                Options.StartTime.Value : DateTime.Now;

            DateTime endTime = Options.EndTime.HasValue ? 
                Options.EndTime.Value : DateTime.Now;

            // The start time fills both the exact picker and the range-start picker, so switching
            // modes keeps the same start.
            this.m_ExactTimePicker.Value = startTime;
            this.m_RangeStartPicker.Value = startTime;
            this.m_RangeEndPicker.Value = endTime;

            TimeSpan interval = new TimeSpan(0, 30, 0);

            if (Options.Interval.HasValue)
                interval = Options.Interval.Value;

            // Only the Hours, Minutes and Seconds parts reach the picker. A 26-hour interval
            // therefore shows as 02:00:00, and the 30-minute default shows as 00:30:00.
            this.m_IntervalPicker.Value = new DateTime(
                DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, interval.Hours, interval.Minutes, interval.Seconds);

            this.m_OutFolderText.Text = Options.AutoSaveFolder;
            this.m_DefaultFileTypeCbox.SelectedItem = Options.DefaultFileType;
            this.m_FileNameTimeChk.Checked = Options.TimeFileName;
            // Each checkbox mirrors one flag bit of SaveDay.
            this.m_SundayChk.Checked = ((Options.SaveDay & AutoSaveDay.Sunday) != 0);
            this.m_MondayChk.Checked = ((Options.SaveDay & AutoSaveDay.Monday) != 0);
            this.m_ThursdayChk.Checked = ((Options.SaveDay & AutoSaveDay.Thursday) != 0);
            this.m_WednesdayChk.Checked = ((Options.SaveDay & AutoSaveDay.Wednesday) != 0);
            this.m_TuesdayChk.Checked = ((Options.SaveDay & AutoSaveDay.Tuesday) != 0);
            this.m_FridayChk.Checked = ((Options.SaveDay & AutoSaveDay.Friday) != 0);
            this.m_SaturdayChk.Checked = ((Options.SaveDay & AutoSaveDay.Saturday) != 0);
        }

        /// <summary>
        /// Preselects the folder resolved from the current text. If the dialog is not confirmed,
        /// the text is left as it was; on OK, the chosen full path replaces it.
        /// </summary>
        private void m_OpenFolderButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                string selectedFolder = AutoSaveManager.Instance.GetSaveFolderFullPath(m_OutFolderText.Text);
                if (selectedFolder != null)
                {
                    dlg.SelectedPath = selectedFolder;
                }

                DialogResult res = dlg.ShowDialog();
                if (res != DialogResult.OK)
                    return;

                m_OutFolderText.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Returns false before changing any field when the folder is missing, so Options stays as
        /// it was and the form stays open.
        /// </summary>
        bool SaveValues()
        {
            if (Options == null)
            {
                Options = new AutoSaveOptions();
            }

            string outFolder = AutoSaveManager.Instance.GetSaveFolderFullPath(m_OutFolderText.Text);
            // The resolved full path is checked here, but the raw text is what gets stored below.
            // Directory.Exists returns false for null or empty input.
            if (!Directory.Exists(outFolder))
            {
                AceMessageBox.Show("שמירה אוטומטית", "מחיצת שמירה לא קיימת");
                return false;
            }

            Options.AutoSaveFolder = m_OutFolderText.Text;
            // A stored type that is not in the list selects nothing; it is then kept as it is.
            if (m_DefaultFileTypeCbox.SelectedItem != null)
                Options.DefaultFileType = m_DefaultFileTypeCbox.SelectedItem.ToString();

            // If neither radio is checked, both times are left unchanged.
            if (m_ExactTimeRadio.Checked)
            {
                Options.EndTime = null;
                Options.StartTime = m_ExactTimePicker.Value;
            }
            else if (m_RangeTimeRadio.Checked)
            {
                Options.EndTime = m_RangeEndPicker.Value;
                Options.StartTime = m_RangeStartPicker.Value;
            }

            // The picker's time of day is the interval. Anything under 30 seconds is raised, for
            // example 00:00:10 becomes 00:00:30.
            TimeSpan interval = m_IntervalPicker.Value.TimeOfDay;
            if (interval.TotalSeconds < 30)
            {
                interval = new TimeSpan(0, 0, 30);
            }
            Options.Interval = interval;

            Options.TimeFileName = m_FileNameTimeChk.Checked;

            // new AutoSaveDay() is the zero value. Each checked day ORs in its flag, so with no
            // days checked SaveDay is stored as zero.
            AutoSaveDay saveDay = new AutoSaveDay();
            if (m_SundayChk.Checked)
                saveDay |= AutoSaveDay.Sunday;
            if (m_MondayChk.Checked)
                saveDay |= AutoSaveDay.Monday;
            if (m_ThursdayChk.Checked)
                saveDay |= AutoSaveDay.Thursday;
            if (m_WednesdayChk.Checked)
                saveDay |= AutoSaveDay.Wednesday;
            if (m_TuesdayChk.Checked)
                saveDay |= AutoSaveDay.Tuesday;
            if (m_FridayChk.Checked)
                saveDay |= AutoSaveDay.Friday;
            if (m_SaturdayChk.Checked)
                saveDay |= AutoSaveDay.Saturday;
            Options.SaveDay = saveDay;
            
            return true;
        }

        /// <summary>
        /// SaveValues is not called, so Options keeps whatever it held before the dialog opened.
        /// </summary>
        private void m_CancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The form closes with OK only after SaveValues succeeds.
        /// </summary>
        private void m_OkButton_Click(object sender, EventArgs e)
        {
            if (!SaveValues())
                return;

            this.DialogResult = DialogResult.OK;
            Close();
        }
    }
}
