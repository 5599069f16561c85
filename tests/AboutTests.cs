/*
 * Starts the client against a TestCore under a TestUser and checks what it shows about the core:
 * the About form's fields, and the tray text and icons once the core stops. Each test runs its
 * steps inside Ui.Run and ends by exiting the app.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aoc.CoreClient;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class AboutTests
	{
		[Fact]
		public void AboutShowsTheCoresValuesAndTheFirstEnabledProvider()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					Func<Form, string, string> text = (f, name) => Ui.All(f).First(c => c.Name == name).Text;
					string hist = null, provider = null, url = null, root = null, rss = null;
					Ui.Answer(f =>
					{
						if (!(f is AceAbout)) return false;
						// The provider text arrives after the form opens, so the handler waits for
						// it before reading any field. Forms other than AceAbout get false.
						Ui.WaitFor(() => text(f, "m_Yahoo").StartsWith("גוגל"));
						hist = text(f, "m_HistServer");
						provider = text(f, "m_Yahoo");
						url = text(f, "m_coreURL");
						root = text(f, "m_CoreRoot");
						rss = text(f, "m_RSSServer");
						f.Close();
						return true;
					});
					// The asserts below rely on this call returning after the handler above has
					// read the fields and closed the form.
					app.ShowAboutForm();
					Assert.Equal("Data Source=" + Path.Combine(Path.GetDirectoryName(core.DataFile), "db", "post"), hist);
					Assert.StartsWith("גוגל - פעיל - עדכון אחרון ב-", provider);
					Assert.Equal(core.Url, url);
					Assert.Equal("default", root);
					Assert.Equal("rss/news.xml", rss);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void TrayTextTellsWhenTheCoreStops()
		{
			using (new TestUser(null))
			{
				// The core is left out of a using block because the test disposes it partway
				// through to make the client lose it. Its URL reaches the client through the saved
				// options and ACE_CORE_URL, since TestUser gets null.
				var core = new TestCore();
				var options = AceApplicationOptions.Load();
				options.LocalCoreUrl = core.Url;
				options.SaveOptions();
				Environment.SetEnvironmentVariable("ACE_CORE_URL", core.Url);
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					var bar = (MziMainForm)app.AceBar;
					Ui.WaitFor(() => bar.TrayText != null && bar.TrayText.StartsWith("מחובר לשרת הנתונים"));
					core.Dispose();
					Ui.WaitFor(() => bar.TrayText.StartsWith("נותק משרת הנתונים"));
					Assert.Equal(new[] { "__disconnect1.ico", "__disconnect2.ico" }, bar.TrayIcons);
					StartTests.Exit(app);
				});
			}
		}
	}
}
