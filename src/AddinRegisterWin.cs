using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>Asks whether to register the Excel add-in now and at every start (Yes), now only (No), or not (Cancel).</summary>
	public class AddinRegisterWin : Form
	{
		readonly Button m_Always = new Button { Text = "בכל הפעלה", DialogResult = DialogResult.Yes, Name = "Always" };
		readonly Button m_Once = new Button { Text = "עכשיו בלבד", DialogResult = DialogResult.No, Name = "Once" };
		readonly Button m_Cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel, Name = "Cancel" };

		public AddinRegisterWin()
		{
			Text = "רישום תוסף אקסל";
			RightToLeft = RightToLeft.Yes;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(330, 100);
			Controls.Add(new Label { Text = "לרשום את תוסף האקסל?", Bounds = new Rectangle(12, 12, 306, 40) });
			m_Always.SetBounds(226, 62, 92, 26);
			m_Once.SetBounds(120, 62, 92, 26);
			m_Cancel.SetBounds(14, 62, 92, 26);
			Controls.AddRange(new Control[] { m_Always, m_Once, m_Cancel });
			CancelButton = m_Cancel;
		}

		/// <summary>Registering at every start is the choice the dialog offers first.</summary>
		public bool ExcelAddinAutoRegister
		{
			get { return AcceptButton == m_Always; }
			set { AcceptButton = value ? m_Always : m_Once; }
		}
	}
}
