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

		public void UpdateAceOptions()
		{
			throw new NotImplementedException();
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

		void OnNewUpgradeFile(string path)
		{
			throw new NotImplementedException();
		}

		public void Cleanup()
		{
			if (m_Watcher == null) return;
			m_Watcher.Dispose();
			m_Watcher = null;
		}
	}
}
