/*
 * Holds the client's settings as a tree. AceApplicationOptions carries the top-level values, and
 * through Part it holds four child sections: layouts, spreads, file cleanup and auto-save. Every
 * setter goes through the base class's SetValue. Every string setter turns null into an empty
 * string, so readers get "" and never null. Load reads the file named by OptionsFileName from the
 * user data folder, and the field initializers give the values a new instance starts with.
 */
using System;
using System.IO;
using Aoc.Web;

namespace Solvelin.Ace.UI
{
	public enum BrowserOptions { None, Chrome, WebKit }
	public enum SaveOnExit { Never, Always, Prompt }
	public enum FadeOnExit { No, Immediate, Gradual }
	public enum TradingModeOptions { Nothing, Demo, Real }

	/// <summary>The options of this application, kept in the user's AceOptions.xml.</summary>
	public class AceApplicationOptions : MziApplicationOptions
	{
		/// <summary>
		/// Only a file name. Load joins it to the user data folder of AceFile, so each user has a
		/// separate copy.
		/// </summary>
		public const string OptionsFileName = "AceOptions.xml";

		/// <summary>
		/// Strings start empty rather than null, and their setters keep them that way. Callers such
		/// as MailMessageForm can therefore test them with String.IsNullOrEmpty without a separate
		/// null check.
		/// </summary>
		string m_UserId = "", m_Password = "", m_IISUrl = "", m_LocalCoreUrl = "", m_RemoteCoreUrl = "", m_OldAppType = "", m_HelpUrl = "";
		/// <summary>
		/// MailFrom starts with a sender address, so MailMessageForm has one even when nothing sets
		/// it. Assigning null still stores "".
		/// </summary>
		string m_MailServer = "", m_MailFrom = "ace@localhost";
		bool m_RemoteCoreOnly, m_IsInternetCore, m_ShowLoader, m_HookKeys, m_ExcelAddinAutoRegister, m_ProvidentFunds, m_LazyLoading;
		/// <summary>
		/// The three update intervals start at 500, 1000 and 2000: local, then remote, then
		/// internet connections, each slower than the last.
		/// </summary>
		int m_TokenDuration = 60, m_LocalDataUpdateInterval = 500, m_RemoteDataUpdateInterval = 1000, m_InternetDataUpdateInterval = 2000;
		WebProxyMode m_WebProxyMode;
		BrowserOptions m_BrowserOptions;
		/// <summary>
		/// FadeOnExit starts at Gradual. BrowserOptions starts at None and TradingMode at Nothing,
		/// their zero members, because those fields have no initializer.
		/// </summary>
		FadeOnExit m_FadeOnExit = FadeOnExit.Gradual;
		TradingModeOptions m_TradingMode;

		public AceApplicationOptions()
		{
			// Each section is created once here and passed through Part, and the value Part gives
			// back is stored. The section properties have private setters, so these instances last
			// as long as the object and callers change them in place.
			LayoutOptions = Part(new LayoutOptions());
			SpreadOptions = Part(new SpreadOptions());
			FileCleanupOptions = Part(new FileCleanupOptions());
			AutoSaveOptions = Part(new AutoSaveOptions());
		}

		/// <summary>The options in the user's folder, or the defaults.</summary>
		public static AceApplicationOptions Load()
		{
			// The first use of AceFile.Instance decides the user data folder. The generic Load of
			// the base class does the reading, typed to this class.
			return Load<AceApplicationOptions>(Path.Combine(Aoc.AceFile.Instance.UserAppData, OptionsFileName));
		}

		public string UserId { get { return m_UserId; } set { SetValue(ref m_UserId, value ?? ""); } }
		/// <summary>XOR-encoded with AceApplication.PasswordKey.</summary>
		public string Password { get { return m_Password; } set { SetValue(ref m_Password, value ?? ""); } }
		public bool RemoteCoreOnly { get { return m_RemoteCoreOnly; } set { SetValue(ref m_RemoteCoreOnly, value); } }
		public bool IsInternetCore { get { return m_IsInternetCore; } set { SetValue(ref m_IsInternetCore, value); } }
		public string IISUrl { get { return m_IISUrl; } set { SetValue(ref m_IISUrl, value ?? ""); } }
		public string LocalCoreUrl { get { return m_LocalCoreUrl; } set { SetValue(ref m_LocalCoreUrl, value ?? ""); } }
		public string RemoteCoreUrl { get { return m_RemoteCoreUrl; } set { SetValue(ref m_RemoteCoreUrl, value ?? ""); } }
		/// <summary>Minutes a sign-in token of a remote core lasts.</summary>
		public int TokenDuration { get { return m_TokenDuration; } set { SetValue(ref m_TokenDuration, value); } }
		public bool ShowLoader { get { return m_ShowLoader; } set { SetValue(ref m_ShowLoader, value); } }
		public int LocalDataUpdateInterval { get { return m_LocalDataUpdateInterval; } set { SetValue(ref m_LocalDataUpdateInterval, value); } }
		public int RemoteDataUpdateInterval { get { return m_RemoteDataUpdateInterval; } set { SetValue(ref m_RemoteDataUpdateInterval, value); } }
		public int InternetDataUpdateInterval { get { return m_InternetDataUpdateInterval; } set { SetValue(ref m_InternetDataUpdateInterval, value); } }
		public WebProxyMode WebProxyMode { get { return m_WebProxyMode; } set { SetValue(ref m_WebProxyMode, value); } }
		public string OldAppType { get { return m_OldAppType; } set { SetValue(ref m_OldAppType, value ?? ""); } }
		public bool HookKeys { get { return m_HookKeys; } set { SetValue(ref m_HookKeys, value); } }
		public BrowserOptions BrowserOptions { get { return m_BrowserOptions; } set { SetValue(ref m_BrowserOptions, value); } }
		public FadeOnExit FadeOnExit { get { return m_FadeOnExit; } set { SetValue(ref m_FadeOnExit, value); } }
		public bool ExcelAddinAutoRegister { get { return m_ExcelAddinAutoRegister; } set { SetValue(ref m_ExcelAddinAutoRegister, value); } }
		public TradingModeOptions TradingMode { get { return m_TradingMode; } set { SetValue(ref m_TradingMode, value); } }
		public bool ProvidentFunds { get { return m_ProvidentFunds; } set { SetValue(ref m_ProvidentFunds, value); } }
		public string HelpUrl { get { return m_HelpUrl; } set { SetValue(ref m_HelpUrl, value ?? ""); } }
		public bool LazyLoading { get { return m_LazyLoading; } set { SetValue(ref m_LazyLoading, value); } }
		/// <summary>"host:port" of the mail server SendLayout sends through.</summary>
		public string MailServer { get { return m_MailServer; } set { SetValue(ref m_MailServer, value ?? ""); } }
		public string MailFrom { get { return m_MailFrom; } set { SetValue(ref m_MailFrom, value ?? ""); } }

		public LayoutOptions LayoutOptions { get; private set; }
		public SpreadOptions SpreadOptions { get; private set; }
		public FileCleanupOptions FileCleanupOptions { get; private set; }
		public AutoSaveOptions AutoSaveOptions { get; private set; }

		/// <summary>The skin of that file is used again from the program's copy.</summary>
		public void SetSkinFileName(string fileName)
		{
			// Only the bare name is kept: a path ending in "Blue.xml" gives "Blue".
			string name = Path.GetFileNameWithoutExtension(fileName);
			// When the name is already the current skin, the change event is raised directly with
			// it, so listeners still hear of the file. Any other name is simply assigned to
			// CurrentSkin.
			if (name == CurrentSkin) OnPropertyChanged("CurrentSkin", name);
			else CurrentSkin = name;
		}
	}

	public class LayoutOptions : MziOptionsPart
	{
		int m_MaxNumOfFiles = 10;
		bool m_SaveLayoutBackups = true;
		/// <summary>
		/// At exit the user is asked by default whether to save the layout, and backups are kept,
		/// up to 10 files.
		/// </summary>
		SaveOnExit m_SaveOnExit = SaveOnExit.Prompt;

		/// <summary>Backups kept in Layouts\Backup.</summary>
		public int MaxNumOfFiles { get { return m_MaxNumOfFiles; } set { SetValue(ref m_MaxNumOfFiles, value); } }
		public bool SaveLayoutBackups { get { return m_SaveLayoutBackups; } set { SetValue(ref m_SaveLayoutBackups, value); } }
		public SaveOnExit SaveOnExit { get { return m_SaveOnExit; } set { SetValue(ref m_SaveOnExit, value); } }
	}

	public class SpreadOptions : MziOptionsPart
	{
		/// <summary>
		/// A new instance starts with NicDuration 30 and SpreadRequestsCount 50, and
		/// CopySpreadFileToLayout starts false.
		/// </summary>
		int m_NicDuration = 30, m_SpreadRequestsCount = 50;
		bool m_CopySpreadFileToLayout;

		public int NicDuration { get { return m_NicDuration; } set { SetValue(ref m_NicDuration, value); } }
		public int SpreadRequestsCount { get { return m_SpreadRequestsCount; } set { SetValue(ref m_SpreadRequestsCount, value); } }
		public bool CopySpreadFileToLayout { get { return m_CopySpreadFileToLayout; } set { SetValue(ref m_CopySpreadFileToLayout, value); } }
	}

	public class FileCleanupOptions : MziOptionsPart
	{
		/// <summary>
		/// The default pattern is relative and uses a backslash. By the summary of Files, patterns
		/// are taken under the user folder.
		/// </summary>
		string m_Files = @"Logs\*.log";
		bool m_IncludeSubDirectories;
		/// <summary>
		/// IncludeSubDirectories starts false, and MaxDays starts at 30.
		/// </summary>
		int m_MaxDays = 30;

		/// <summary>';'-separated patterns under the user folder.</summary>
		public string Files { get { return m_Files; } set { SetValue(ref m_Files, value ?? ""); } }
		public bool IncludeSubDirectories { get { return m_IncludeSubDirectories; } set { SetValue(ref m_IncludeSubDirectories, value); } }
		public int MaxDays { get { return m_MaxDays; } set { SetValue(ref m_MaxDays, value); } }
	}
}
