/*
 * Runs three UI scenarios on a started program connected to a TestCore and using a fresh user
 * folder: editing an alert from a menu command, registering the add-in, and reopening the chat
 * window. Each test runs inside Ui.Run, so the program and its dialogs live on the shared UI
 * thread, and queued Ui.Answer handlers fill in the dialogs as they appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aoc.CoreClient;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;
using Xunit;

namespace Ace.Tests
{
	public class ExtrasTests
	{
		[Fact]
		public void OpenAlertEditsTheTemplatesAlertOrANewOne()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					var edited = new System.Collections.Generic.List<Alert>();
					// Answers only the alert editor; for any other window it returns false, so it
					// stays queued. It records the editor's alert, types 30 into the Value control
					// and presses the accept button.
					Func<Form, bool> accept = f =>
					{
						var editor = f as AlertActionPerformer.AlertEditor;
						if (editor == null) return false;
						edited.Add(editor.Alert);
						Ui.All(f).First(c => c.Name == "Value").Text = "30";
						((Button)editor.AcceptButton).PerformClick();
						return true;
					};
					app.MenuCommand(null, "OpenAlert", "TEVA");
					Ui.Answer(accept);
					app.MenuCommand(null, "OpenAlert", "TEVA, Above");
					Ui.Answer(accept);
					app.MenuCommand(null, "OpenAlert", "POLI,above");
					// There are two recorded edits from three commands. The first editor held the
					// existing alert with id 1; the second held a new POLI alert built from
					// template above, with operator >.
					Assert.Equal(2, edited.Count);
					Assert.Equal(1, edited[0].Id);
					Assert.Equal("POLI", edited[1].ItemId);
					Assert.Equal("above", edited[1].TemplateId);
					Assert.Equal(">", edited[1].Operator);
					// The saved POLI alert carries the value typed into the editor and a new id,
					// not the id of the alert edited first.
					Alert saved = CoreClient.Instance.GetAlerts("POLI", false).Single();
					Assert.Equal(30, saved.Value);
					Assert.NotEqual(1, saved.Id);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void RegisteringRunsTheRegistratorInTheAddinFolder()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// Installing first puts the add-in into its folder, which the registration
					// below runs against.
					app.InstallExcelAddin();
					Assert.True(ExcelAddInUtil.IsAddinInstalled());
					// The Once button is pressed in whatever dialog RegisterAddin opens; the
					// handler waits in the queue until a window with that button appears.
					Ui.Answer(f => { var b = Ui.All(f).OfType<Button>().FirstOrDefault(x => x.Name == "Once"); if (b == null) return false; b.PerformClick(); return true; });
					app.MenuCommand(null, "RegisterAddin", "");
					string calls = Path.Combine(ExcelAddInUtil.GetAddinIstallFolder(), "adxregistrator.calls");
					// The registrator writes this file after it has run, so the test pumps
					// messages until the file exists.
					Ui.WaitFor(() => File.Exists(calls));
					// The expected contents are the install folder, a tab, then the arguments.
					// They show the registrator ran from the add-in folder with a per-user
					// install.
					Assert.Equal(ExcelAddInUtil.GetAddinIstallFolder() + "\t/install=AceExcelAddIn.dll /privileges=user", File.ReadAllText(calls).Trim());
					// After this registration the auto-register option is off.
					Assert.False(((AceApplicationOptions)app.Options).ExcelAddinAutoRegister);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void ASecondChatOpenReusesTheOpenChatWindow()
		{
			// The data file's empty ChatUrl gets a value, which makes the program report itself as
			// a chat server.
			using (var core = new TestCore(data => File.WriteAllText(data, File.ReadAllText(data).Replace("<P Name=\"ChatUrl\" Value=\"\" />", "<P Name=\"ChatUrl\" Value=\"CHAT\" />"))))
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					Assert.Equal(true, app.GetProperty("ischatserver"));
					AceApplication.OpenChatControl();
					AceApplication.OpenChatControl();
					var chats = app.ExtraWindowCollection.OfType<ChatControlWindow>().ToList();
					Assert.Single(chats);
					Assert.True(chats[0].Visible);
					chats[0].Close();
					// Once the window is closed, opening again creates a new window instead of
					// reusing the closed one.
					AceApplication.OpenChatControl();
					ChatControlWindow reopened = app.ExtraWindowCollection.OfType<ChatControlWindow>().Last();
					Assert.NotSame(chats[0], reopened);
					Assert.True(reopened.Visible);
					StartTests.Exit(app);
				});
			}
		}
	}
}
