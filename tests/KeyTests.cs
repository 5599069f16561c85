/*
 * Drives the item chooser through the program's key handling. Function keys sent to the first
 * notebook open chooser frames in given modes, and typing in a chooser filters the core's items.
 * Keys go straight to ProcessMziKey with an empty Message, so no real key events are needed.
 */
using System.Linq;
using System.Windows.Forms;
using Aoc.CoreClient;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class KeyTests
	{
		[Fact]
		public void KeysInANotebookOpenTheItemChooserInTheirMode()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					MziNotebook notebook = app.ZoneCollection.SelectedZone.WindowViewCollection[0].MziNotebook;
					MziMesh mesh = notebook.PageViewCollection[0].MziPage.MziMesh;
					var m = new Message();
					// ProcessMziKey returns true for each of these four keys and false for F2,
					// which it does not handle.
					foreach (Keys key in new[] { Keys.F9, Keys.F3, Keys.Control | Keys.F, Keys.F6 }) Assert.True(app.ProcessMziKey(notebook, ref m, key));
					Assert.False(app.ProcessMziKey(notebook, ref m, Keys.F2));
					var modes = mesh.AceFrameWinCollection.Select(f => ((ItemChooser)f.MziSplitterPanel.MziControl).CurrentMode.ToString()).ToList();
					// Four keys were handled but only three frames exist, so one of those keys
					// acts without opening a chooser.
					Assert.Equal(new[] { "FrameMode", "FindMode", "GridChaingMode" }, modes);
					Assert.True(app.ProcessMziKey(notebook, ref m, Keys.F10));
					Assert.Equal(4, mesh.AceFrameWinCollection.Count);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void TheChooserListsMatchingItemsUpToTheLimit()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					MziNotebook notebook = app.ZoneCollection.SelectedZone.WindowViewCollection[0].MziNotebook;
					var m = new Message();
					app.ProcessMziKey(notebook, ref m, Keys.F9);
					var chooser = (ItemChooser)notebook.PageViewCollection[0].MziPage.MziMesh.AceFrameWinCollection.Last().MziSplitterPanel.MziControl;
					chooser.SearchBox.Text = "teva";
					Assert.Equal(new[] { "TEVA", "TEVA.NY", "TEVA.EU" }, chooser.Results.Select(i => i.Symbol));
					chooser.SearchBox.Text = "בנק";
					Assert.Equal(new[] { "POLI", "LUMI", "DSCT" }, chooser.Results.Select(i => i.Symbol));
					// Lowering the core client's result limit to 2 cuts the list to the first two
					// matches. The trailing space changes the box's text so the search runs again.
					CoreClient.Instance.MaxItemSearchResult = 2;
					chooser.SearchBox.Text = "בנק ";
					Assert.Equal(new[] { "POLI", "LUMI" }, chooser.Results.Select(i => i.Symbol));
					StartTests.Exit(app);
				});
			}
		}
	}
}
