using System;
using System.Windows.Forms;
using System.Drawing;
using Aoc;

namespace Solvelin.Ace.UI
{
    public struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public uint TotalPhysical;
        public uint AvailablePhysical;
        public uint TotalPageFile;
        public uint AvailablePageFile;
        public uint TotalVirtual;
        public uint AvailableVirtual;
    }

    public class MainForm : Form
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public MainForm()
        {
            this.Size = this.MinimumSize;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            // set its location above the top of desktop so it will not be seen completely
            // even if taskbar will recover..
            this.Location = new Point(0, GetSmallestTop() - Height);

            string appIcon = "2020.ico";
            string appName = "Ace Main Window";

            try
            {
                // The icon is looked up as a manifest resource next to AceApplication; a missing
                // resource only logs.
                this.Icon = new Icon(typeof(AceApplication), appIcon);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "Failed to set app's mainform icon");
            }

            this.Text = appName;
            this.ShowInTaskbar = false;
        }

        int GetSmallestTop()
        {
            // go over the screens, and find the smallest top value
            int smallestTop = int.MaxValue;
            foreach (Screen s in Screen.AllScreens)
            {
                // The screen's own top, so a top taskbar that hides does not uncover the form.
                if (s.Bounds.Top < smallestTop) smallestTop = s.Bounds.Top;
            }
            return smallestTop;
        }

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                // tool window style
                CreateParams hParams;
                hParams = base.CreateParams;
                // 0x80 is WS_EX_TOOLWINDOW, which keeps the form out of the Alt+Tab list.
                hParams.ExStyle |= 0x80;
                return hParams;
            }
        }
    }
}
