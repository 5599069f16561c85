/*
 * These tests cover saving and loading single zones and switching between zones. Data resolves
 * test files under the Data folder of RunDir. The first test starts from the Full.ace layout given
 * by "-lay". It saves the selected zone, loads it twice, and then checks that a full layout is
 * refused as a zone. Args is reset in finally so that later starts get no layout argument. The
 * second test checks that NewZone selects the new zone and that only the selected zone's window is
 * visible.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Aoc;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class ZoneTests
	{
		static string Data(string name) { return Path.Combine(AceFile.Instance.RunDir, "Data", name); }

		[Fact]
		public void SavedZoneLoadedTwiceGivesTwoNewZonesWithFreshIdsAndNumberedCaptions()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					Args.Init(new[] { "-lay", Data("Full.ace") });
					try
					{
						AceApplication app = StartTests.Start();
						string file = Path.Combine(user.Folder, "zone.ace");
						// SaveZone is non-public, so it is called through reflection with the zone
						// and the target path.
						typeof(AceApplication).GetMethod("SaveZone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { app.ZoneCollection.SelectedZone, file });
						app.LoadSingleZone(file);
						app.LoadSingleZone(file);
						var zones = app.ZoneCollection.ToList();
						// Full.ace gives zones "א" and "ב". The saved copy of "א" is loaded twice
						// and numbered "א1" and "א2".
						Assert.Equal(new[] { "א", "ב", "א1", "א2" }, zones.Select(z => z.Caption));
						Assert.Equal(4, zones.Select(z => z.Id).Distinct().Count());
						// The zone loaded last becomes the selected one.
						Assert.Same(zones[3], app.ZoneCollection.SelectedZone);
						// This takes the control in the first panel of the first page of each
						// zone's first window.
						var shown = zones.Select(z => z.WindowViewCollection[0].MziNotebook.PageViewCollection[0].MziPage.MziMesh.SplitterPanel.MziControl).ToList();
						Assert.All(shown.Skip(2), c => Assert.Equal("TEVA", ((TestDetailsControl)c).Item));
						// The original and both copies must get distinct control ids. shown[1]
						// belongs to zone "ב" and is left out.
						Assert.Equal(3, new[] { shown[0], shown[2], shown[3] }.Select(c => c.Id).Distinct().Count());

						string message = null;
						Ui.AnswerMessageBox(AceMessageBoxResult.Ok, m => message = m);
						app.LoadSingleZone(Data("Full.ace"));
						Assert.Contains("This file is not a zone layout", message);
						// The count stays at 4, showing the refused file added no zone.
						Assert.Equal(4, app.ZoneCollection.Count);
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
		public void NewZoneIsSelectedAndSwitchingShowsOnlyTheSelectedZonesWindows()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					MziZone first = app.ZoneCollection.SelectedZone;
					Aoc.AocMenuManager.Instance.Dispatch("", "NewZone", "", null);
					MziZone added = app.ZoneCollection.SelectedZone;
					Assert.NotSame(first, added);
					Assert.True(added.WindowViewCollection[0].Window.Visible);
					Assert.Single(added.WindowViewCollection[0].MziNotebook.PageViewCollection);
					Assert.False(first.WindowViewCollection[0].Window.Visible);
					// Adding a zone marks the layout dirty.
					Assert.True(app.Dirty);
					app.ZoneCollection.SelectedZone = first;
					Assert.True(first.WindowViewCollection[0].Window.Visible);
					Assert.False(added.WindowViewCollection[0].Window.Visible);
					StartTests.Exit(app);
				});
			}
		}
	}
}
