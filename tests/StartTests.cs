/*
 * These are the start and exit helpers shared by the other test classes, plus startup tests. Exit
 * calls ExitClient and then FinalCleanup. The cache test runs two sessions against the same
 * TestUser folder and edits coreobjects.ace between them.
 */
using System.IO;
using System.Xml;
using Aoc.CoreClient;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class StartTests
	{
		/// <summary>Program.Main's steps up to the message loop (a new process has no controls yet).</summary>
		public static AceApplication Start()
		{
			AceControlsManager.Instance.LoadedControls.Clear();
			var app = new AceApplication(AceApplicationOptions.Load());
			app.InitGui();
			return app;
		}

		public static void Exit(AceApplication app)
		{
			app.ExitClient();
			app.FinalCleanup();
		}

		[Fact]
		public void StartsConnectedAndShowsTheLayoutsNotebook()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = Start();
					Assert.Equal(core.Url, CoreClient.Instance.CoreUrl);
					MziNotebookView view = app.ZoneCollection.SelectedZone.WindowViewCollection[0];
					Assert.True(view.Window.Visible);
					Assert.Equal("דף 1", view.MziNotebook.PageViewCollection[0].MziPage.Caption);
					var bar = (MziMainForm)app.AceBar;
					// The tray text is polled because it may still be null just after start, and
					// only its prefix is checked.
					Ui.WaitFor(() => bar.TrayText != null && bar.TrayText.StartsWith("מחובר לשרת הנתונים"));
					Exit(app);
					// Exit must hide the main bar, and the reference taken before exiting allows
					// this check.
					Assert.False(bar.Visible);
				});
			}
		}

		[Fact]
		public void ItemsCacheSavedOnExitIsHandedToTheCoreClientOnTheNextStart()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = Start();
					CoreClient.Instance.GetItem("TEVA");
					Exit(app);
				});
				// The cache is read outside Ui.Run, after the first session's Exit has written it.
				string cache = Path.Combine(user.Folder, "coreobjects.ace");
				var doc = new XmlDocument();
				doc.Load(cache);
				Assert.NotNull(doc.SelectSingleNode("Cache/Items/Item[.='TEVA']"));
				// This item was never requested through GetItem, so if it shows up after the
				// restart it can only have come from the edited file.
				doc.SelectSingleNode("Cache/Items").AppendChild(doc.CreateElement("Item")).InnerText = "NOT-YET-ASKED";
				doc.Save(cache);
				Ui.Run(() =>
				{
					AceApplication app = Start();
					Assert.Contains("NOT-YET-ASKED", CoreClient.Instance.GetCachedItems());
					Exit(app);
				});
			}
		}
	}
}
