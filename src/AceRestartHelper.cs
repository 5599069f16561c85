using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Aoc;
using Aoc.CoreClient;

namespace Solvelin.Ace.UI
{
	/// <summary>Restarts the client and ends the processes attached to it (the local core).</summary>
	public class AceRestartHelper
	{
		public string UserFilesFolder { get; set; }

		/// <summary>Asks the local core to shut down; true when it did or none answers.</summary>
		public bool CloseAttachedProcess()
		{
			var options = AceBase.ApplicationOptions as AceApplicationOptions;
			string url = options == null || String.IsNullOrEmpty(options.LocalCoreUrl) ? CoreUrlHelper.GetTCPLocalUrl() : options.LocalCoreUrl;
			if (!CoreClient.Instance.TestConnection(url)) return true;
			try
			{
				return CoreClient.Request(url, 3000, "SHUTDOWN") == "OK";
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "CloseAttachedProcess");
				return false;
			}
		}

		/// <summary>The user's options are written before the restart.</summary>
		public void SaveUserFiles()
		{
			var options = AceBase.ApplicationOptions;
			if (options != null) options.SaveOptions();
		}

		/// <summary>Starts the client again with this one's command line (without -l/-lay when <paramref name="ignoreLay"/>) and <paramref name="cmd"/>, and ends this one.</summary>
		public void RerunAce(string cmd, bool ignoreLay)
		{
			var args = Environment.GetCommandLineArgs().Skip(1).ToList();
			if (ignoreLay)
			{
				foreach (string opt in new[] { "-l", "-lay" })
				{
					int i = args.IndexOf(opt);
					if (i >= 0) args.RemoveRange(i, Math.Min(2, args.Count - i));
				}
			}
			string line = String.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)) + (String.IsNullOrEmpty(cmd) ? "" : " " + cmd);
			Logger.WriteInfo("Restart: {0} {1}", Assembly.GetEntryAssembly().Location, line);
			Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, line) { UseShellExecute = false });
			// The bar goes first: its tray icon must not be left to a finalizer at exit.
			if (MziGui.Application != null && MziGui.Application.AceBar != null) MziGui.Application.AceBar.Dispose();
			Environment.Exit(0);
		}
	}
}
