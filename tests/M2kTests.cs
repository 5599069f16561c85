/*
 * Tests importing an old .lay layout through the external m2k converter into the selected zone of
 * a started program. Convert sets the loader's private WorkingZone and then calls its private
 * StartM2k2Convert by reflection on a worker thread. That leaves the UI thread free to pump while
 * Ui.WaitFor polls the zone for the imported window. Lay writes the layout text into a fresh
 * folder next to a copy of the installed converter.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class M2kTests
	{
		/// <summary>What AutoLoadM2kLayout does once the .lay file and the converter's folder are chosen.</summary>
		static void Convert(MziZone zone, string lay, bool openFloat)
		{
			// This is the loader's shared instance, so the WorkingZone set here is the one the
			// conversion reads.
			var loader = M2kLayoutLoader.Instance;
			typeof(M2kLayoutLoader).GetProperty("WorkingZone", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(loader, zone);
			MethodInfo convert = typeof(M2kLayoutLoader).GetMethod("StartM2k2Convert", BindingFlags.NonPublic | BindingFlags.Instance);
			// The arguments are the folder holding the .lay file and its converter copy, the .lay
			// path, -1 and the float flag. It runs on its own thread so the UI thread keeps
			// pumping while results reach the zone.
			new Thread(() => convert.Invoke(loader, new object[] { Path.GetDirectoryName(lay), lay, -1, openFloat })).Start();
		}

		/// <summary>The converter shipped in the program's own m2k folder.</summary>
		static string InstalledConverter { get { return Path.Combine(Aoc.AceFile.Instance.RunDir, "m2k", "m2k.exe"); } }

		static string Lay(string text)
		{
			string dir = Path.Combine(Path.GetTempPath(), "m2k-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// the folder chosen for the conversion holds the converter
			File.Copy(InstalledConverter, Path.Combine(dir, "m2k.exe"));
			string lay = Path.Combine(dir, "old.lay");
			File.WriteAllText(lay, text);
			return lay;
		}

		/// <summary>
		/// Layout text with two tabs: three grid lines under the first and one under the second.
		/// </summary>
		const string TwoTabs = "tabindex=0\ntab=ראשון\ngrid=a,name\ngrid=b\ngrid=c\ntab=שני\ngrid=d\n";

		[Fact]
		public void ConvertedLayoutGivesAWindowWhoseFirstTabIsSplitEvenlyIntoItsGrids()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					MziZone zone = app.ZoneCollection.SelectedZone;
					string lay = Lay(TwoTabs), installed = InstalledConverter;
					// The converter found in the chosen folder runs, with none in the program's own m2k folder.
					File.Move(installed, installed + ".away");
					try
					{
						Convert(zone, lay, false);
						// Success shows as a second window with two pages, since the zone starts
						// with one window.
						Ui.WaitFor(() => zone.WindowViewCollection.Count == 2 && zone.WindowViewCollection[1].MziNotebook.PageViewCollection.Count == 2);
					}
					finally
					{
						// Restores the installed converter even when the wait times out, because
						// Lay in later tests copies it.
						File.Move(installed + ".away", installed);
					}
					MziNotebookView view = zone.WindowViewCollection[1];
					Assert.Equal("יבוא ממגמה 2000", view.Caption);
					Assert.Equal(new[] { "ראשון", "שני" }, view.MziNotebook.PageViewCollection.Select(v => v.MziPage.Caption));
					var panels = view.MziNotebook.PageViewCollection[0].MziPage.MziMesh.RootPanel.Panels().ToList();
					Assert.Equal(3, panels.Count);
					Assert.All(panels, p => Assert.IsType<TestGridControl>(p.MziControl));
					// The three grids share the first page's height evenly, within 2 pixels of
					// rounding.
					Assert.True(panels.Max(p => p.Height) - panels.Min(p => p.Height) <= 2);
					// A tab with a single grid places it directly in the mesh's splitter panel,
					// with no split.
					Assert.IsType<TestGridControl>(view.MziNotebook.PageViewCollection[1].MziPage.MziMesh.SplitterPanel.MziControl);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void WithOpenFloatTheGridsOpenInFrameWindows()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					MziZone zone = app.ZoneCollection.SelectedZone;
					Convert(zone, Lay(TwoTabs), true);
					Ui.WaitFor(() => zone.WindowViewCollection.Count == 2 && zone.WindowViewCollection[1].MziNotebook.PageViewCollection.Count == 2);
					MziMesh mesh = zone.WindowViewCollection[1].MziNotebook.PageViewCollection[0].MziPage.MziMesh;
					// With openFloat, each grid of the first tab gets its own frame window and the
					// page's panel stays empty.
					Assert.Equal(3, mesh.AceFrameWinCollection.Count);
					Assert.All(mesh.AceFrameWinCollection, f => Assert.IsType<TestGridControl>(f.MziSplitterPanel.MziControl));
					Assert.Null(mesh.SplitterPanel.MziControl);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void AFailingConverterShowsItsErrorCode()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					string message = null;
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, m => message = m);
					// The .lay file is deleted after its folder is prepared, so the converter runs
					// on missing input and fails.
					string lay = Lay("");
					File.Delete(lay);
					Convert(app.ZoneCollection.SelectedZone, lay, false);
					Ui.WaitFor(() => message != null);
					// The message carries error code 2 and a trailing space, and the failed import
					// adds no window to the zone.
					Assert.Equal("יבוא נכשל עם שגיאה 2 ", message);
					Assert.Single(app.ZoneCollection.SelectedZone.WindowViewCollection);
					StartTests.Exit(app);
				});
			}
		}
	}
}
