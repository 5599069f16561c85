using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>Shown while a long job (the M2k conversion) runs.</summary>
	public class ProgressWin : Form
	{
		static ProgressWin s_Instance;

		/// <summary>A new window once the previous one was closed.</summary>
		public static ProgressWin Instance
		{
			get
			{
				if (s_Instance == null || s_Instance.IsDisposed) s_Instance = new ProgressWin();
				return s_Instance;
			}
		}

		ProgressWin()
		{
			Text = "מבצע...";
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 60);
			Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill, MarqueeAnimationSpeed = 30 });
		}
	}
}
