/*
 * Checks helpers that need no running program. It covers how a hub folder's thubip.tcp file yields
 * a core URL, which URLs count as the local TCP core, that the password XOR undoes itself, and how
 * web sign-in errors map to fixed Hebrew messages. Each case builds its input inline and compares
 * it with a fixed expected value.
 */
using System.IO;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class CoreUrlHelperTests
	{
		static string Hub(string content)
		{
			// A GUID-named folder under temp keeps each call's hub apart, so the five calls in the
			// first test never read one another's file.
			string dir = Path.Combine(Path.GetTempPath(), "hub-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// With null content the folder has no thubip.tcp, which is the missing-file case the
			// last assert checks.
			if (content != null) File.WriteAllText(Path.Combine(dir, "thubip.tcp"), content);
			return dir;
		}

		[Fact]
		public void ThubCoreUrl_ComesFromTheCoreLineElseTheFirstLinesAddress()
		{
			// A core= line wins over the first line, spaces around '=' are allowed, and the URL
			// comes back lowercased. Without such a line, the first line's address gets port 4070.
			Assert.Equal("net.tcp://hub.example:5000", CoreUrlHelper.GetThubCoreUrl(Hub("127.0.0.1 hub\r\n\r\ncore = NET.TCP://Hub.Example:5000\r\n")));
			Assert.Equal("net.tcp://127.0.0.1:4070", CoreUrlHelper.GetThubCoreUrl(Hub("127.0.0.1 hub\nname=x\n")));
			Assert.Null(CoreUrlHelper.GetThubCoreUrl(Hub("core=net.tcp://h:1\n")));
			Assert.Null(CoreUrlHelper.GetThubCoreUrl(Hub("")));
			Assert.Null(CoreUrlHelper.GetThubCoreUrl(Hub(null)));
		}

		[Fact]
		public void OnlyLocalhostTcpUrlsAreLocal()
		{
			Assert.True(CoreUrlHelper.IsTCPLocalUrl("net.tcp://localhost:4070"));
			// Only the host name localhost counts, and a port is required: both the loopback
			// address and a URL with no port give false.
			Assert.False(CoreUrlHelper.IsTCPLocalUrl("net.tcp://127.0.0.1:4070"));
			Assert.False(CoreUrlHelper.IsTCPLocalUrl("net.tcp://localhost"));
			Assert.False(CoreUrlHelper.IsTCPLocalUrl(null));
		}

		[Fact]
		public void XorWithPasswordTwiceGivesTheInput()
		{
			// The NotEqual matters because an identity function would also pass the round trip.
			string once = AceApplication.XorStringWithPassword("secret-pass", AceApplication.PasswordKey);
			Assert.NotEqual("secret-pass", once);
			Assert.Equal("secret-pass", AceApplication.XorStringWithPassword(once, AceApplication.PasswordKey));
		}

		[Fact]
		public void WebErrorsAreTranslated()
		{
			Assert.Equal("", AceApplication.TranslateWebErrorToHeb(null));
			Assert.Equal("לא ניתן להתחבר, שם משתמש לא קיים", AceApplication.TranslateWebErrorToHeb("!error!USR!No Such User"));
			Assert.Equal("לא ניתן להתחבר, שם משתמש/סיסמה שגויים", AceApplication.TranslateWebErrorToHeb("Bad user/password"));
			Assert.Equal("לא ניתן להתחבר, משתמש לא מאושר", AceApplication.TranslateWebErrorToHeb("!error!ROL!x"));
			// A 404 keeps its status code, followed by a trailing space. Unmatched text gets a
			// prefix, a newline and the message lowercased.
			Assert.Equal("לא ניתן להתחבר, שרת לא חוקי 404 ", AceApplication.TranslateWebErrorToHeb("The remote server returned (404)"));
			Assert.Equal("שגיאה בהתחברות לשרת\nsomething", AceApplication.TranslateWebErrorToHeb("Something"));
		}
	}
}
