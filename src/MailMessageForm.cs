using System;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>Sends a file by mail.</summary>
	public class MailMessageForm : Form
	{
		public MailMessageForm(string attachmentFile)
		{
			throw new NotImplementedException();
		}
	}
}
