/*
 * Checks the test controls a client shows on the first page of its selected zone against a
 * TestCore: the grid's rows and cross-thread cell updates, the details control's texts, colour
 * cycling and clone, and placing a registered control in a panel. Shown returns the first control
 * of a given type held by the page's panels. Each test starts the app inside Ui.Run, waits for the
 * core's data where it needs it, and exits the app.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Aoc.Core;
using Aoc.CoreClient;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class ControlTests
	{
		/// <summary>The control of that type the selected zone's first page shows.</summary>
		static T Shown<T>(AceApplication app)
		{
			MziPage page = app.ZoneCollection.SelectedZone.WindowViewCollection[0].MziNotebook.PageViewCollection[0].MziPage;
			// It looks through the panels Panels() gives from the root panel; First throws if none
			// holds a control of type T.
			return page.MziMesh.RootPanel.Panels().Select(p => p.MziControl).OfType<T>().First();
		}

		[Fact]
		public void GridGetsItsClustersRowsAndRecognisesTheBranchHeader()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					TestGridControl grid = Shown<TestGridControl>(app);
					// The expected rows come straight from the core's data file: the cluster whose
					// Name matches the grid's cluster, one child element per row.
					XElement cluster = XDocument.Load(core.DataFile).Root.Element("Clusters").Elements()
						.First(c => (string)c.Attribute("Name") == grid.Cluster.Name);
					var rows = cluster.Elements().ToList();
					DataGridView view = Ui.All(grid).OfType<DataGridView>().First();
					// Waiting for a cell Tag in row 1 as well as the count makes sure cell data
					// has arrived, not just empty rows.
					Ui.WaitFor(() => view.RowCount == rows.Count && view.Rows[1].Cells[1].Tag != null);
					// Row 0 is the branch header, whose Special cell holds an ItemHeader with the
					// row's Text as Symbol. Row 1 is an item row whose name cell shows the item's
					// Name.
					var header = (Celldata)view.Rows[0].Cells["Special"].Tag;
					Assert.Equal((string)rows[0].Attribute("Text"), Assert.IsType<ItemHeader>(header.Item).Symbol);
					var name = (Celldata)view.Rows[1].Cells["name"].Tag;
					Assert.Equal((string)rows[1].Attribute("Item"), name.Item.Symbol);
					Assert.Equal(name.Item.Name, name.Value);
					// The first three columns are frozen and the fourth is not.
					Assert.Equal(new[] { true, true, true, false }, view.Columns.Cast<DataGridViewColumn>().Take(4).Select(c => c.Frozen));

					// An update from another thread with an unchanged row count reaches the grid on its own thread.
					int uiThread = Thread.CurrentThread.ManagedThreadId;
					var invalidatedOn = new List<int>();
					view.Invalidated += (s, e) => invalidatedOn.Add(Thread.CurrentThread.ManagedThreadId);
					// RowsCount is unchanged. The cell set at row 2, column 3 is read back at view
					// row 1, column 2, so the update's indexes are one more than the view's.
					var update = new ClusterUpdates { RowsCount = view.RowCount, Cells = new[] { new ClusterCellUpdate { RowIndex = 2, ColumnIndex = 3, Item = name.Item, Value = -1.5 } } };
					var worker = new Thread(() => grid.OnClusterUpdate(update));
					worker.Start();
					Ui.WaitFor(() => !worker.IsAlive);
					Assert.Equal(-1.5, ((Celldata)view.Rows[1].Cells[2].Tag).Value);
					Assert.NotEmpty(invalidatedOn);
					// Every Invalidated call must come from the UI thread, as the recorded thread
					// ids show.
					Assert.All(invalidatedOn, t => Assert.Equal(uiThread, t));
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void DetailsShowNameAndLastTradeNullForAMissingItemAndAClickCyclesTheColour()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					TestDetailsControl details = Shown<TestDetailsControl>(app);
					Func<string[]> texts = () => Ui.All(details).OfType<Label>().Select(l => l.Text).ToArray();
					Ui.WaitFor(() => texts().Contains("טבע"));
					// Besides the name, some label must parse as an invariant-culture number.
					Assert.Contains(texts(), t => Double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double _));
					details.Item = "NO-SUCH";
					// For an item the core does not have, exactly two labels read Null.
					Ui.WaitFor(() => texts().Count(t => t == "Null") == 2);

					Color before = details.FillColor;
					Label label = Ui.All(details).OfType<Label>().First(l => l.Text == "Item NO-SUCH");
					// OnClick is protected, so reflection raises the label's click as a user click
					// would.
					typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { EventArgs.Empty });
					// Each click adds 31, 61 and 97 to red, green and blue, wrapping at 256; for
					// example, red 240 becomes (240+31)%256 = 15.
					Assert.Equal(Color.FromArgb((before.R + 31) % 256, (before.G + 61) % 256, (before.B + 97) % 256), details.FillColor);

					// The clone keeps Item and FillColor but gets its own Id.
					var copy = (TestDetailsControl)details.Clone();
					Assert.Equal("NO-SUCH", copy.Item);
					Assert.Equal(details.FillColor, copy.FillColor);
					Assert.NotEqual(details.Id, copy.Id);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void APanelPlacesARegisteredControlAndOpensItsProperties()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// Loading the test controls' assembly lets GetMziControlDescription find
					// TestDetailsControl by its full type name.
					AceControlsManager.Instance.LoadFrom(typeof(TestDetailsControl).Assembly);
					MziSplitterPanel panel = app.ZoneCollection.SelectedZone.WindowViewCollection[0].MziNotebook.PageViewCollection[0].MziPage.MziMesh.SplitterPanel;
					IMziControl placed = panel.PlaceControl(AceControlsManager.Instance.GetMziControlDescription(typeof(TestDetailsControl).FullName));
					// Placing a control makes it the panel's control, adds it to LoadedControls,
					// opens the object browser on it and marks the app dirty.
					Assert.Same(placed, panel.MziControl);
					Assert.Contains(placed, app.LoadedControls);
					Assert.Same(placed, app.ObjectBrowser.Target);
					Assert.True(app.ObjectBrowser.Visible);
					Assert.True(app.Dirty);
					// Splitting at the panel's centre makes its Control a MultiSplitter, and the
					// placed control then uses the context menu of the first new panel.
					panel.SplitAtPoint(new Point(panel.Width / 2, panel.Height / 2), Orientation.Vertical);
					Assert.Same(((MultiSplitter)panel.Control).MziPanelCollection[0].ContextMenuStrip, ((Control)placed).ContextMenuStrip);
					StartTests.Exit(app);
				});
			}
		}
	}
}
