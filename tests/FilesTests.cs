/*
 * Tests two file jobs of a started program. A daily zip dropped into ClientDown is unpacked into
 * the run folder, and its menu file adds a menu to the main bar; log files past an age limit are
 * deleted after start. Both tests wait with Ui.WaitFor because the work happens after start. The
 * first test restores the run folder's menu file, which extraction overwrites.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aoc;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class FilesTests
	{
		[Fact]
		public void ADailyZipDroppedIntoClientDownIsExtractedAndItsMenusLoad()
		{
			// menu is the run folder's menu file that the zip's entry replaces; daily is the drop
			// location the program watches.
			string runDir = AceFile.Instance.RunDir, menu = Path.Combine(runDir, "AocMenu2.xml"), daily = Path.Combine(runDir, "ClientDown", "m20daily.zip");
			string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
			using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
			using (var w = new StreamWriter(z.CreateEntry("AocMenu2.xml").Open()))
			{
				w.Write("<AocMenu><Menu Text=\"יומי\"><Item Text=\"יציאה\" Command=\"ExitClient\"/></Menu></AocMenu>");
			}
			// AocMenu2.xml is kept aside because extraction overwrites it; the finally block puts
			// it back and removes the dropped zip.
			File.Copy(menu, menu + ".keep", true);
			try
			{
				// Before the core starts, its data copy loses the m20daily.zip entry, so the bar
				// starts without the daily menu, as asserted next.
				using (var core = new TestCore(data => File.WriteAllText(data, File.ReadAllText(data).Replace("<File Name=\"m20daily.zip\" Folder=\"daily\" />", ""))))
				using (new TestUser(core.Url))
				{
					Ui.Run(() =>
					{
						AceApplication app = StartTests.Start();
						var bar = (MziMainForm)app.AceBar;
						Assert.DoesNotContain("יומי", bar.MenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Select(i => i.Text));
						// Copying under a side name and then moving it in makes the zip appear
						// whole in one step, so the watcher never sees a half-written file.
						File.Copy(zip, daily + ".copy", true);
						if (File.Exists(daily)) File.Delete(daily);
						File.Move(daily + ".copy", daily);
						Ui.WaitFor(() => bar.MenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Any(i => i.Text == "יומי"));
						StartTests.Exit(app);
					});
				}
			}
			finally
			{
				File.Copy(menu + ".keep", menu, true);
				File.Delete(menu + ".keep");
				File.Delete(daily);
			}
		}

		[Fact]
		public void TheCleanerDeletesOnlyOldMatchingFiles()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				string logs = Path.Combine(user.Folder, "Logs");
				Directory.CreateDirectory(logs);
				Func<string, int, string> make = (name, days) =>
				{
					string f = Path.Combine(logs, name);
					File.WriteAllText(f, name);
					File.SetLastWriteTime(f, DateTime.Now.AddDays(-days));
					return f;
				};
				// The files are 40 and 20 days old, plus a 40-day file with a different extension.
				// Only old.log may go, so the cleaner filters by both age and extension.
				string old = make("old.log", 40), recent = make("recent.log", 20), other = make("old.txt", 40);
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// Deletion happens after start, so the test pumps messages until the old file
					// is gone.
					Ui.WaitFor(() => !File.Exists(old));
					Assert.True(File.Exists(recent));
					Assert.True(File.Exists(other));
					StartTests.Exit(app);
				});
			}
		}
	}
}
