/*
 * A dialog that mails one file as an attachment. The user fills in recipient, subject and body,
 * and Send builds an SmtpClient from MailServer and a message from MailFrom in the application
 * options. On success the form closes with OK. A missing field or a failure shows a message box
 * and leaves the form open so the user can correct it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Windows.Forms;
using Aoc;

namespace Solvelin.Ace.UI
{
	/// <summary>Sends a file by mail through the mail server the options name ("host:port").</summary>
	public class MailMessageForm : Form
	{
		readonly string m_Attachment;
		readonly TextBox m_To = new TextBox();
		readonly TextBox m_Subject = new TextBox();
		readonly TextBox m_Body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
		readonly Button m_Send = new Button { Text = "שלח" };
		readonly Button m_Cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel };

		public MailMessageForm(string attachmentFile)
		{
			m_Attachment = attachmentFile;
			Text = "שליחת פרישה";
			RightToLeft = RightToLeft.Yes;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(420, 260);
			m_Subject.Text = "פרישת מגמה 20/20";
			AddRow("אל", m_To, 12);
			AddRow("נושא", m_Subject, 42);
			AddRow("קובץ", new Label { Text = Path.GetFileName(attachmentFile), AutoSize = true }, 72);
			m_Body.SetBounds(12, 100, 396, 110);
			m_Send.SetBounds(236, 222, 80, 26);
			m_Cancel.SetBounds(328, 222, 80, 26);
			m_Send.Click += (s, e) => Send();
			Controls.AddRange(new Control[] { m_Body, m_Send, m_Cancel });
			AcceptButton = m_Send;
			CancelButton = m_Cancel;
		}

		void AddRow(string caption, Control c, int top)
		{
			// The caption label sits at the right (x 350) and the field spans from x 12, which
			// suits the right-to-left layout.
			Controls.Add(new Label { Text = caption, Location = new Point(350, top + 3), AutoSize = true });
			c.SetBounds(12, top, 330, 22);
			Controls.Add(c);
		}

		/// <summary>A missing address or mail server, or a refused message, is shown and the form stays.</summary>
		void Send()
		{
			var options = AceBase.ApplicationOptions as AceApplicationOptions;
			string server = options == null ? "" : options.MailServer;
			// Both checks come before any use of options. options.MailFrom below is reached only
			// when a non-empty server was read, which requires options to be non-null.
			if (m_To.Text.Trim() == "" || String.IsNullOrEmpty(server))
			{
				AceMessageBox.Show(this, Text, m_To.Text.Trim() == "" ? "חסרה כתובת נמען" : "לא הוגדר שרת דואר באפשרויות");
				return;
			}
			// "host" alone uses port 25, and "host:587" uses 587.
			string[] hostPort = server.Split(':');
			try
			{
				// Int32.Parse runs inside the try, so a port that is not a number is logged and
				// shown like any other send failure.
				using (var client = new SmtpClient(hostPort[0], hostPort.Length > 1 ? Int32.Parse(hostPort[1]) : 25))
				using (var mail = new MailMessage(options.MailFrom, m_To.Text.Trim(), m_Subject.Text, m_Body.Text))
				{
					mail.Attachments.Add(new Attachment(m_Attachment));
					client.Send(mail);
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "SendLayout");
				AceMessageBox.Show(this, Text, "שליחת הדואר נכשלה: " + e.Message);
				return;
			}
			// DialogResult is set only after a successful send, so the caller can tell a sent mail
			// from a cancelled one.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
