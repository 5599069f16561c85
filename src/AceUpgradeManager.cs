using System;
using System.IO;
using Aoc;

namespace Solvelin.Ace.UI
{
	/// <summary>Watches the download folder for the client's upgrade file.</summary>
	public class AceUpgradeManager
	{
		static readonly AceUpgradeManager s_Instance = new AceUpgradeManager();
		public static AceUpgradeManager Instance { get { return s_Instance; } }

		const string MarkerFile = "upgraded.flag";
		string m_Folder, m_UpgradeFile, m_ProcessName;
		AceRestartHelper m_Restart;
		FileSystemWatcher m_Watcher;

		public void Initialize(string processName, string folder, string upgradeFile, AceRestartHelper restart)
		{
			m_ProcessName = processName;
			m_Folder = folder;
			m_UpgradeFile = upgradeFile;
			m_Restart = restart;
		}

		/// <summary>This start follows an upgrade (its marker is in the user folder).</summary>
		public bool IsAfterUpgrade
		{
			get { return File.Exists(Path.Combine(AceFile.Instance.UserAppData, MarkerFile)); }
		}

		/// <summary>The first start after an upgrade writes the options in the new version's form and forgets the upgrade.</summary>
		public void UpdateAceOptions()
		{
			var options = AceBase.ApplicationOptions;
			if (options != null) options.SaveOptions();
			File.Delete(Path.Combine(AceFile.Instance.UserAppData, MarkerFile));
		}

		public void StartListenToNewUpgFiles()
		{
			Cleanup();
			if (m_Folder == null || !Directory.Exists(m_Folder)) return;
			m_Watcher = new FileSystemWatcher(m_Folder, m_UpgradeFile);
			m_Watcher.Created += (s, e) => OnNewUpgradeFile(e.FullPath);
			m_Watcher.Changed += (s, e) => OnNewUpgradeFile(e.FullPath);
			m_Watcher.EnableRaisingEvents = true;
		}

		bool m_Asking;

		/// <summary>Asks (on the bar's thread) whether to restart now; Yes applies the upgrade.</summary>
		void OnNewUpgradeFile(string path)
		{
			var bar = MziGui.Application == null ? null : MziGui.Application.AceBar;
			if (bar == null || bar.IsDisposed || m_Asking) return;
			m_Asking = true;
			bar.BeginInvoke((Action)(() =>
			{
				try
				{
					if (File.Exists(path) && AceMessageBox.Show(bar, AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, "שדרוג " + m_ProcessName,
						"גירסה חדשה התקבלה. לאתחל עכשיו ולהתקין אותה?") == AceMessageBoxResult.Yes) ApplyUpgrade(path);
				}
				finally
				{
					m_Asking = false;
				}
			}));
		}

		/// <summary>The upgrade's files go into the program folder, the next start is marked as after an upgrade, and the client restarts.</summary>
		public void ApplyUpgrade(string path)
		{
			Logger.WriteInfo("Upgrade from {0}", path);
			m_Restart.UserFilesFolder = AceFile.Instance.RunDir;
			m_Restart.SaveUserFiles();
			Solvelin.Ace.Util.UpgradeManager.ExtractZip(path, AceFile.Instance.RunDir);
			File.Delete(path);
			File.WriteAllText(Path.Combine(AceFile.Instance.UserAppData, MarkerFile), DateTime.Now.ToString("o"));
			m_Restart.RerunAce("", false);
		}

		public void Cleanup()
		{
			if (m_Watcher == null) return;
			m_Watcher.Dispose();
			m_Watcher = null;
		}
	}
}
