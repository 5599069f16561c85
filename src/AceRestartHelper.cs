using System;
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

		public void SaveUserFiles()
		{
			throw new NotImplementedException();
		}

		public void RerunAce(string cmd, bool ignoreLay)
		{
			throw new NotImplementedException();
		}
	}
}
