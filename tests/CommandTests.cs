/*
 * Runs client menu commands against a TestCore and checks the messages and effects they produce.
 * FolderMessage answers the box that OpenFolder shows for a folder it cannot open, so the path in
 * its text shows how core:, CoreUser:, %AppData% and %core% parameters expanded.
 */
using System;
using System.IO;
using System.Linq;
using Aoc;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class CommandTests
	{
		/// <summary>The message OpenFolder shows for a folder that is not there tells how the parameter expanded.</summary>
		static string FolderMessage(AceApplication app, string parm)
		{
			string message = null;
			Ui.AnswerMessageBox(AceMessageBoxResult.Ok, m => message = m);
			app.MenuCommand(null, "OpenFolder", parm);
			return message;
		}

		[Fact]
		public void FolderParametersExpandThroughTheCore()
		{
			// The core's data file is rewritten to give user demo a Home property, which
			// CoreUser:Home then expands to.
			using (var core = new TestCore(f => File.WriteAllText(f, File.ReadAllText(f).Replace("Name=\"demo\"", "Name=\"demo\" Home=\"users/demo\""))))
			using (var user = new TestUser(core.Url))
			{
				var options = AceApplicationOptions.Load();
				// Logging in as demo makes CoreUser: read that user's properties.
				options.UserId = "demo";
				options.SaveOptions();
				string coreDir = Path.GetDirectoryName(core.DataFile);
				string coreExe = Path.Combine(AceFile.Instance.RunDir, "..", "core", "core.exe");
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// For example, core:SamplesFolder;/missing becomes the core folder's
					// common/missing. An unknown user property yields the error text itself in
					// place of a path.
					Assert.Equal("לא ניתן לפתוח מחיצת " + Path.Combine(coreDir, "common/missing"), FolderMessage(app, "core:SamplesFolder;/missing"));
					Assert.Equal("!error!no user property nosuch", FolderMessage(app, "CoreUser:NoSuch;"));
					Assert.Equal("לא ניתן לפתוח מחיצת " + Path.Combine(coreDir, "users/demo/missing"), FolderMessage(app, "CoreUser:Home;/missing"));
					Assert.Equal("לא ניתן לפתוח מחיצת " + Path.Combine(user.Folder, "missing"), FolderMessage(app, "%AppData%/missing"));
					// With core.exe moved aside, %core% cannot be resolved and stays as typed in
					// the message. The finally block moves the file back for later tests.
					File.Move(coreExe, coreExe + ".away");
					try
					{
						Assert.Equal("לא ניתן לפתוח מחיצת %core%/x", FolderMessage(app, "%core%/x"));
					}
					finally
					{
						File.Move(coreExe + ".away", coreExe);
					}
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void StartFileOfAMissingFileSaysSoAndAnnoyingWindowsClearOnYes()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					string message = null;
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, m => message = m);
					app.MenuCommand(null, "StartFile", "no-such-file.txt");
					Assert.Equal("קובץ לא קיים: no-such-file.txt", message);

					// With two names listed, the AnnoyingWindows prompt's text holds the count
					// '2', and answering Yes empties the list.
					app.Options.AnnoyingMessages.AddRange(new[] { "delete-page", "close-window" });
					Ui.AnswerMessageBox(AceMessageBoxResult.Yes, m => message = m);
					AocMenuManager.Instance.Dispatch("", "AnnoyingWindows", "", null);
					Assert.Contains("'2'", message);
					Assert.Empty(app.Options.AnnoyingMessages);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void CopySamplesAsksTheCoreToCopyItsSampleFiles()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				string target = Path.Combine(Path.GetDirectoryName(core.DataFile), "common");
				// Deleting the common folder first makes the check below depend on the copy this
				// command asks for.
				if (Directory.Exists(target)) Directory.Delete(target, true);
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					AocMenuManager.Instance.Dispatch("", "CopySamplesFiles", "", null);
					Assert.True(File.Exists(Path.Combine(target, "sample-portfolio.csv")));
					StartTests.Exit(app);
				});
			}
		}
	}
}
