/*
 * These tests switch and reset skins through the menu dispatcher on an application started by
 * StartTests.Start, with each test inside a TestCore and TestUser scope and run through Ui.Run.
 * The first test counts CurrentSkinChanged events and compares the draw style and bar colors
 * before and after choosing Night. It also checks which menu entry is marked. The second test
 * first makes user copies of the skin, then dispatches ResetSkin and expects the copies and the
 * isuserskin flag to be gone.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aoc;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class SkinTests
	{
		[Fact]
		public void SwitchingSkinRaisesTheEventChangesTheStyleAndTheMenuMarksIt()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					int raised = 0;
					app.CurrentSkinChanged += (s, e) => raised++;
					var names = app.GetSkinsMenuInfo().Select(i => (string)i["text"]).ToList();
					// The skin id in "skinid(n)" is the entry's position in the skins menu, so it
					// is looked up by its text.
					int night = names.IndexOf("Night");
					// This precondition makes sure the later equality really shows a change and
					// not the default style.
					Assert.NotEqual(ColorTranslator.FromHtml("#202830"), app.GetDrawStyle("").BackColor);
					AocMenuManager.Instance.Dispatch("", "skinid(" + night + ")", "", null);
					Assert.Equal(1, raised);
					Assert.Equal(ColorTranslator.FromHtml("#202830"), app.GetDrawStyle("").BackColor);
					// The marked entry is found by its image Tag, and comparing the whole sequence
					// means that only Night is marked.
					Assert.Equal(new[] { "Night" }, app.GetSkinsMenuInfo().Where(i => (string)((Image)i["image"]).Tag == "check.png").Select(i => (string)i["text"]));
					Assert.Equal(ColorTranslator.FromHtml("#202830"), app.AceBar.BackColor);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void ResetSkinRemovesTheUsersCopies()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// This handler is registered before StyleCR so that any form it shows is
					// confirmed through its first OK button. It returns false for forms that have
					// none.
					Ui.Answer(f =>
					{
						var ok = Ui.All(f).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK);
						if (ok == null) return false;
						ok.PerformClick();
						return true;
					});
					app.MenuCommand(null, "StyleCR", "");
					Assert.True(app.MenuClick("", "ReloadHtmlSource", ""));
					string skins = Path.Combine(user.Folder, "Skins");
					Assert.True(File.Exists(Path.Combine(skins, "Classic.skin")));
					// The css folder must hold exactly one file, so the later Assert.Empty shows
					// the reset removed it.
					Assert.Single(Directory.GetFiles(Path.Combine(skins, "css")));
					Assert.Equal(true, app.GetProperty("isuserskin"));
					AocMenuManager.Instance.Dispatch("", "ResetSkin", "", null);
					Assert.False(File.Exists(Path.Combine(skins, "Classic.skin")));
					Assert.Empty(Directory.GetFiles(Path.Combine(skins, "css")));
					Assert.Equal(false, app.GetProperty("isuserskin"));
					StartTests.Exit(app);
				});
			}
		}
	}
}
