/*
 * Tests how layout files are saved and loaded on a started program. A full sample layout survives
 * save and load unchanged, backup copies are trimmed to the configured count, and an older-version
 * layout is set aside and replaced by the default. Each test uses a temporary user folder, whose
 * Layouts folder receives Layout.ace and its Backup copies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aoc;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class LayoutTests
	{
		/// <summary>
		/// Sample layouts stored in the run folder's Data folder.
		/// </summary>
		static string Data(string name) { return Path.Combine(AceFile.Instance.RunDir, "Data", name); }

		[Fact]
		public void SaveThenLoadKeepsZonesWindowsPagesSplitsAndControls()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				string saved = Path.Combine(user.Folder, "Layouts", "Layout.ace");
				Ui.Run(() =>
				{
					// The -lay argument makes start load Full.ace. Args is reset in finally so
					// later tests start with no arguments.
					Args.Init(new[] { "-lay", Data("Full.ace") });
					try
					{
						AceApplication app = StartTests.Start();
						app.SaveLayout(true, null);
						string first = File.ReadAllText(saved);
						// Saving writes a pruned form, so none of these ids may reach Layout.ace;
						// the round trip below compares pruned with pruned.
						foreach (string pruned in new[] { "zone_d", "book_d1", "page_d1", "ctrl_4", "ctrl_9" }) Assert.DoesNotContain(pruned, first);

						// This reloads the file just saved, not Full.ace, which checks that what
						// saving kept is enough to rebuild zones, windows, pages, splits and
						// controls.
						app.LoadLayout(false);
						Assert.Equal(new[] { "א", "ב" }, app.ZoneCollection.Select(z => z.Caption));
						MziZone a = app.ZoneCollection.SelectedZone;
						Assert.Equal("zone_a", a.Id);
						Assert.Equal(new Rectangle(40, 100, 600, 400), a.WindowViewCollection[0].Bounds);
						MziNotebook book = a.WindowViewCollection[0].MziNotebook;
						Assert.Equal(new[] { "ראשון", "שני" }, book.PageViewCollection.Select(v => v.MziPage.Caption));
						MultiSplitter root = book.PageViewCollection[0].MziPage.MziMesh.RootPanel;
						Assert.Equal(2, root.MziPanelCollection.Count);
						// The root splitter has two panels, and the second holds a nested splitter
						// of two, so nested splits survive the round trip.
						Assert.Equal(2, ((MultiSplitter)root.MziPanelCollection[1].Control).MziPanelCollection.Count);
						var details = (TestDetailsControl)root.MziPanelCollection[0].MziControl;
						Assert.Equal("TEVA", details.Item);
						Assert.Equal(ColorTranslator.FromHtml("#123456"), details.FillColor);
						MziFrameWin frame = book.PageViewCollection[1].MziPage.MziMesh.AceFrameWinCollection.Single();
						Assert.Equal("POLI", ((TestDetailsControl)frame.MziSplitterPanel.MziControl).Item);
						// One extra window is restored, and lazy loading is on after the load.
						Assert.Single(app.ExtraWindowCollection);
						Assert.True(app.LazyLoading);

						app.SaveLayout(true, null);
						// A second save must match the first exactly, so a load followed by a save
						// neither loses nor adds anything.
						Assert.Equal(first, File.ReadAllText(saved));
						StartTests.Exit(app);
					}
					finally
					{
						Args.Init(new string[0]);
					}
				});
			}
		}

		[Fact]
		public void BackupsAreTrimmedToMaxNumOfFiles()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				var options = AceApplicationOptions.Load();
				// This setting caps the Backup folder at two files.
				options.LayoutOptions.MaxNumOfFiles = 2;
				options.SaveOptions();
				string backups = Path.Combine(user.Folder, "Layouts", "Backup");
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					var names = new List<string>();
					for (int i = 0; i < 4; i++)
					{
						app.SaveLayout(true, null);
						// Max takes the newest name, so backup names must sort in save order. The
						// 1.1 s pause between saves keeps successive names distinct.
						names.Add(Directory.GetFiles(backups).Max());
						Ui.Pump(1100);
					}
					// Trimming may lag behind the save, so the test waits until two files remain;
					// they must be the last two saved.
					Ui.WaitFor(() => Directory.GetFiles(backups).Length == 2);
					Assert.Equal(names.Skip(2), Directory.GetFiles(backups).OrderBy(f => f));
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void OldLayoutIsMovedToPrvAndTheDefaultLoads()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				string layouts = Path.Combine(user.Folder, "Layouts");
				Directory.CreateDirectory(layouts);
				// Layout.ace is built from Empty.ace with its version lowered to 1 and its caption
				// changed, so the old layout can be told apart from the default.
				File.WriteAllText(Path.Combine(layouts, "Layout.ace"), File.ReadAllText(Path.Combine(AceFile.Instance.RunDir, "Layouts", "Empty.ace"))
					.Replace("LayoutVersion=\"2\"", "LayoutVersion=\"1\"").Replace("Caption=\"ראשי\"", "Caption=\"ישן\""));
				Ui.Run(() =>
				{
					string message = null;
					// The notice about the set-aside layout is a message box shown during start,
					// so its answer is queued before Start.
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, m => message = m);
					AceApplication app = StartTests.Start();
					Assert.Contains("הפרישה הקודמת נשמרה", message);
					// The old file now carries a .prv suffix, the default caption has loaded, and
					// LoadPrevVersionLayout brings the old caption back.
					Assert.True(File.Exists(Path.Combine(layouts, "Layout.ace.prv")));
					Assert.Equal("ראשי", app.ZoneCollection.SelectedZone.Caption);
					Assert.True(app.HasPrevVersionLayout);
					app.LoadPrevVersionLayout();
					Assert.Equal("ישן", app.ZoneCollection.SelectedZone.Caption);
					StartTests.Exit(app);
				});
			}
		}
	}
}
