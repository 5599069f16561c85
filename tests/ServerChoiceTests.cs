/*
 * Tests the FindCoreUrl dialog, which picks how the program reaches its core: a remote address, an
 * internet sign-in, or the local core. It also covers refusals and hub discovery. When TestUser
 * gets no core URL, the dialog opens during start, so those answers are queued before Start; other
 * tests open it with OpenFindCoreWindow. AnswerFindCore, Remote and Internet fill the dialog's
 * named controls as a user would, and queued answers take the windows in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aoc.CoreClient;
using Microsoft.Win32;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;
using Xunit;

namespace Ace.Tests
{
	public class ServerChoiceTests
	{
		/// <summary>Fills the server dialog as a user would and presses OK.</summary>
		static void AnswerFindCore(Action<Func<string, Control>> fill)
		{
			// Returns false for any other window, so the handler waits in the queue until the
			// server dialog is the newest window.
			Ui.Answer(f =>
			{
				if (!(f is FindCoreUrl)) return false;
				Func<string, Control> c = name => Ui.All(f).First(x => x.Name == name);
				fill(c);
				((Button)c("m_OkBtn")).PerformClick();
				return true;
			});
		}

		static void Remote(Func<string, Control> c, string address, string user)
		{
			((RadioButton)c("m_RemoteConnectRadio")).Checked = true;
			c("m_IPList").Text = address;
			c("m_UserTxt").Text = user;
		}

		static void Internet(Func<string, Control> c, string signIn, string user, string password)
		{
			((RadioButton)c("m_InternetConnectRadio")).Checked = true;
			((CheckBox)c("m_AdvanceInternet")).Checked = true;
			// The sign-in address goes into m_IISUrlTxt and the internet URL box is emptied; the
			// reconnect test below fills that box with another core.
			c("m_IISUrlTxt").Text = signIn;
			c("m_InternetUrlTxt").Text = "";
			c("m_UserTxt").Text = user;
			c("m_PasswordTxt").Text = password;
		}

		/// <summary>A core that refuses every named user: too many users are connected.</summary>
		static TestCore CoreWithNoRoomForUsers()
		{
			// Before the core starts, MaxUsers in its data copy goes from 3 to 0, so named users
			// are refused.
			return new TestCore(data => File.WriteAllText(data, File.ReadAllText(data).Replace("MaxUsers=\"3\"", "MaxUsers=\"0\"")));
		}

		static string HostPort(string url) { return url.Substring("net.tcp://".Length); }

		[Fact]
		public void RemoteAddressIsPrefixedPingedAndStored()
		{
			using (var core = new TestCore())
			using (new TestUser())
			{
				Ui.Run(() =>
				{
					// Queued before Start because, with no core URL stored, the dialog opens
					// during start.
					AnswerFindCore(c => Remote(c, HostPort(core.Url), "demo"));
					AceApplication app = StartTests.Start();
					var o = (AceApplicationOptions)app.Options;
					Assert.Equal(core.Url, CoreClient.Instance.CoreUrl);
					Assert.Equal(core.Url, o.RemoteCoreUrl);
					Assert.True(o.RemoteCoreOnly);
					Assert.Equal("demo", o.UserId);
					// The chosen URL is also written to the registry under CoreClient.
					Assert.Equal(core.Url, AceRegistry.ReadFromRegistry("CoreClient", "CoreUrl"));
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void InternetSignInGivesTheCoreAddressAndThePasswordIsStoredEncoded()
		{
			using (var core = new TestCore())
			using (new TestUser())
			{
				Ui.Run(() =>
				{
					AnswerFindCore(c => Internet(c, HostPort(core.Url), "demo", "demo"));
					AceApplication app = StartTests.Start();
					var o = (AceApplicationOptions)app.Options;
					Assert.Equal(core.Url, CoreClient.Instance.CoreUrl);
					Assert.True(o.IsInternetCore);
					Assert.Equal("http://" + HostPort(core.Url), o.IISUrl);
					// Options store the XOR encoding of the typed password, not the plain text.
					Assert.Equal(AceApplication.XorStringWithPassword("demo", AceApplication.PasswordKey), o.Password);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void LocalModeStartsTheLocalCore()
		{
			using (new TestUser())
			{
				Ui.Run(() =>
				{
					AnswerFindCore(c => ((RadioButton)c("m_LocalConnectRadio")).Checked = true);
					AceApplication app = StartTests.Start();
					var o = (AceApplicationOptions)app.Options;
					Assert.Equal(CoreUrlHelper.GetTCPLocalUrl(), CoreClient.Instance.CoreUrl);
					Assert.Equal(CoreUrlHelper.GetTCPLocalUrl(), o.LocalCoreUrl);
					Assert.False(o.RemoteCoreOnly);
					// Ending the program must also stop the local core it started; the loop below
					// allows five seconds for the connection to go away.
					app.ExitAll();
					app.FinalCleanup();
				});
				var until = DateTime.Now.AddSeconds(5);
				while (CoreClient.Instance.TestConnection(CoreUrlHelper.GetTCPLocalUrl()) && DateTime.Now < until) System.Threading.Thread.Sleep(100);
				Assert.False(CoreClient.Instance.TestConnection(CoreUrlHelper.GetTCPLocalUrl()));
			}
		}

		[Fact]
		public void RefusalsAreShownAndTheDialogStays()
		{
			using (var core = CoreWithNoRoomForUsers())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					var seen = new List<string>();
					// Five attempts in order: a blank user, a user refused for lack of room, an
					// unreachable port, a wrong password and an unapproved user. Each attempt
					// shows a message box and leaves the dialog open for the next answer, until
					// Cancel closes it.
					AnswerFindCore(c => Remote(c, HostPort(core.Url), " "));
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, seen.Add);
					AnswerFindCore(c => Remote(c, HostPort(core.Url), "demo"));
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, seen.Add);
					AnswerFindCore(c => Remote(c, "localhost:1", "demo"));
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, seen.Add);
					AnswerFindCore(c => Internet(c, HostPort(core.Url), "demo", "wrong"));
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, seen.Add);
					AnswerFindCore(c => Internet(c, HostPort(core.Url), "guest", "guest"));
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, seen.Add);
					Ui.Answer(f => f is FindCoreUrl && ClickCancel(f));
					// Returns only after the queued answers have run, because the dialog's modal
					// loop runs on this thread and the answers are posted into it.
					app.OpenFindCoreWindow();
					Assert.Equal(new[] { "שם משתמש חסר", "לא ניתן להתחבר לשרת\nיותר מדי משתמשים מחוברים", "לא ניתן להתחבר לשרת",
						"לא ניתן להתחבר, שם משתמש/סיסמה שגויים", "לא ניתן להתחבר, משתמש לא מאושר" }, seen);
					// After the refusals and Cancel, the core URL in use is still the one from
					// start.
					Assert.Equal(core.Url, CoreClient.Instance.CoreUrl);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void AFailedReconnectIsToldAndCancellingTheDialogThenEndsIt()
		{
			using (var core = new TestCore())
			using (var full = CoreWithNoRoomForUsers())
			using (new TestUser(core.Url))
			{
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					var boxes = new List<string>();
					Func<Form, bool> box = f =>
					{
						// Matches the standard message box by its type name; the reconnect failure
						// is expected to show one.
						if (!f.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox")) return false;
						boxes.Add(f.Text);
						Ui.All(f).OfType<Button>().First().PerformClick();
						return true;
					};
					AnswerFindCore(c =>
					{
						Internet(c, HostPort(core.Url), "demo", "demo");
						// The sign-in points at the working core but the internet URL points at
						// the full one, so the reconnect fails with a message box.
						c("m_InternetUrlTxt").Text = HostPort(full.Url);
					});
					Ui.Answer(box);
					// After the box the dialog reopens, and this Cancel is expected to end it
					// there.
					Ui.Answer(f => f is FindCoreUrl && ClickCancel(f));
					// Were the dialog reopened once more, a second box comes first, then this answer ends the loop.
					Ui.Answer(box);
					// This answer is expected to stay unused; Run clears leftover answers when its
					// action ends.
					AnswerFindCore(c => Internet(c, HostPort(core.Url), "demo", "demo"));
					app.OpenFindCoreWindow();
					// Exactly one box proves the dialog was not reopened a second time.
					Assert.Equal(new[] { "שגיאה" }, boxes);
					StartTests.Exit(app);
				});
			}
		}

		/// <summary>
		/// Always returns true, so in an &amp;&amp; chain it answers a window only after the type
		/// test has passed.
		/// </summary>
		static bool ClickCancel(Form f)
		{
			((Button)Ui.All(f).First(x => x.Name == "m_CancelBtn")).PerformClick();
			return true;
		}

		[Fact]
		public void HubsFromRegistryAndThubcomGiveEachUrlOnce()
		{
			string Hub(string line)
			{
				string dir = Path.Combine(Path.GetTempPath(), "hub" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
				File.WriteAllText(Path.Combine(dir, "thubip.tcp"), line);
				return dir;
			}
			string registryHub = Hub("127.0.0.1 a\n"), sameUrl = Hub("127.0.0.1 b\n"), other = Hub("x\ncore=net.tcp://localhost:4999\n");
			string ini = Path.Combine(Aoc.AceFile.Instance.RunDir, "thubcom.ini");
			using (new TestUser())
			{
				// One hub comes from a machine registry value, and thubcom.ini in the run folder
				// lists the other two as hub= lines.
				Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BizGraph\TradingHub", "root", registryHub);
				File.WriteAllLines(ini, new[] { "hub=" + sameUrl, "hub=" + other });
				try
				{
					List<IPItem> hubs = CoreUrlHelper.GetAvailableThubPaths();
					// The registry hub comes first, then the ini hubs in order, each URL once and
					// paired with the folder it was found in.
					Assert.Equal(new[] { "net.tcp://127.0.0.1:4070 on " + registryHub, "net.tcp://localhost:4999 on " + other }, hubs.Select(h => h.ToString()));
				}
				finally
				{
					// Removes the ini file and the whole registry tree written above, even when
					// the assert fails.
					File.Delete(ini);
					Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\BizGraph");
				}
			}
		}
	}
}
