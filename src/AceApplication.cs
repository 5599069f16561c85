using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Solvelin.AIEBrowser;
using Solvelin.Ace.Util;
using Aoc;
using Aoc.Core;
using Aoc.Core.Curve;
using Aoc.CoreClient;
using Aoc.Misc;
using Aoc.Windows;
using rx = Aoc.rx;
using Timer = System.Windows.Forms.Timer;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Serves as the application for the UI framework and receives core-client callbacks
	/// (OnConnected, OnCoreLoginError and the others) and core-file notifications
	/// (OnNotifyCoreFile). The constructor stores this instance in AceBase.Application, so other
	/// code reaches it through that static.
	/// </summary>
	public class AceApplication : MziObjectNoId, IApplication, ICoreMainClient, ICoreFileNotifyUser
	{
		const int WM_COPYDATA = 74;
		const int WM_MAINTENANCE = 122;

		#region delegates
		private delegate void VoidDelegateBool(bool b);
		#endregion

		#region methods
		/// <summary>
		/// Files with a LayoutVersion attribute below this trigger a keep-or-exit prompt in
		/// LoadFileToXmlElement.
		/// </summary>
		private const int m_MinSupportedLayoutVersion = 1;
		/// <summary>
		/// Written into every saved layout and zone file through LayoutVersion. InitGui moves older
		/// files aside to ".prv" and loads the next candidate file instead.
		/// </summary>
		private const int m_CurrentLayoutVersion = 2;
		/// <summary>
		/// Name of the user XML file that LoadCacheObjects reads at construction and SaveCacheItems
		/// rewrites when the main form closes.
		/// </summary>
		private const string CoreCacheFileName = "coreobjects.ace";

		/// <summary>
		/// Built lazily on first read from the user app-data folder plus LayoutDir, then cached in
		/// m_UserLayoutFolder. It is the start folder of the open and save dialogs.
		/// </summary>
		public string UserLayoutFolder
		{
			get
			{
				if (String.IsNullOrEmpty(m_UserLayoutFolder))
				{
					m_UserLayoutFolder = Path.Combine(AceFile.Instance.UserAppData, LayoutDir);
				}
				return m_UserLayoutFolder;
			}
		}

		/// <summary>
		/// Recomputed on every read. It is the folder that m_SystemWatcher prunes and that
		/// SaveLayout copies timestamped backups into.
		/// </summary>
		private string LayoutBackupFolder
		{
			get { return Path.Combine(UserLayoutFolder, "Backup"); }
		}

		/// <summary>
		/// The order of steps matters here. Options and handlers come first, cached symbols are
		/// handed to CoreClient, timers and watchers start, and only then are connection values
		/// resolved and InitCoreClient called. InitCoreClient does not return until a connection
		/// succeeds or the process exits.
		/// </summary>
		public AceApplication(AceApplicationOptions options)
		{
			Logger.WriteVerbose("AceApplication init");

			Trace.Assert(options != null);

			// Set before anything else so that code called later in this constructor can reach the
			// application through AceBase.
			AceBase.Application = this;
			m_StartTime = System.DateTime.Now;
			this.m_Options = options;
			MziGui.PageLeftEdgeToolbars = true;
			MziGui.NewPageWithFloatingWindow = true;
			MziGui.AllowFramewinCrossings = true;
			MziGui.SplitterPanelInfoText = "לפתיחת חלונות חדשים F10 לחץ על ";

			// "-l" names a layout relative to RunDir. A missing file is silently ignored, which
			// leaves LayoutFilePath null so GetLayoutFileName falls back to Layout.ace.
			if (Args.bopt("-l"))
			{
				string layName = Args.Opt["-l"];
				var layPath = Path.Combine(AceFile.Instance.RunDir, layName);
				if (File.Exists(layPath))
				{
					LayoutFilePath = layPath;
				}
			}

			if (Args.bopt("-debugimg"))
			{
				ImageLoader.Debug = true;
			}

			// Every options property change writes the options file through SaveOptions. Changes
			// that carry extra info are also forwarded to MziGui as AfterOptionsSet events.
			this.m_Options.PropertyChanged += new EventHandler(HandleOptionsPropertyChanged);
			this.m_Options.PropertyChangedWithInfo += new PropertChangedEventHandler(HandleOptionsPropertyWithInfo);
			SkinManager.CurrentSkinChanged += new SkinEventHandler(HandleCurrentSkinChanged);
			OnAceApplicationEvent(AceApplicationEventType.BeforeLoadCurve, null, null);
			m_Options.LayoutOptions.PropertyChanged += HandleLayoutOptionsPropertyChanged;

			// Runs before InitCoreClient, so CoreClient already knows which items and fields to
			// cache when it initializes.
			LoadCacheObjects();

			AceBase.LoadItemTypeTemplates();

			AutoSaveManager.Instance.Initialize(m_Options.AutoSaveOptions);

			// Both timers are WinForms timers started before the main form exists.
			// HandleApplicationTimer returns early until InitGui has created m_AppBar.
			InitApplicationTimer();
			InitPopupNewsTimer();
			InitFilesCleanup();

			// ensure the layout backup folder exists under the user application data folder
			AceFile.Instance.CreateUserFolder(null, LayoutBackupFolder);

			if (!String.IsNullOrEmpty(LayoutBackupFolder))
			{
				// Only size changes in the backup folder raise ReallyChanged. Each event deletes
				// at most one surplus backup in HandleSystemWatcherChanged.
				m_SystemWatcher = new AceFileSystemWatcher();
				m_SystemWatcher.Path = LayoutBackupFolder;
				m_SystemWatcher.NotifyFilter = NotifyFilters.Size;
				m_SystemWatcher.ReallyChanged += HandleSystemWatcherChanged;
				m_SystemWatcher.EnableRaisingEvents = true;
			}

			// Inits the core client
			bool remoteOnly = m_Options.RemoteCoreOnly;
			// Becomes true only when TryStartServer reports that it started a local core, or when
			// the user picks a local core in the dialog. Together with remoteOnly, it decides
			// whether SwitchCoresThread runs.
			bool local = false;
			string userid = m_Options.UserId;
			// The options hold the password XOR-encoded with PasswordKey. Applying the same XOR
			// again restores the original characters, because (a ^ k) ^ k == a.
			string password = XorStringWithPassword(m_Options.Password, PasswordKey);

			m_CoreFilesWatcher = CoreFilesWatcher.Instance;
			// Watches the ClientDown download folder for all files. OnNotifyCoreFile later
			// receives notifications from this watcher.
			m_CoreFilesWatcher.Initialize(ClientDown, "*.*");

			string iisUrl = "";
			bool useIIS = m_Options.IsInternetCore;
			// An empty IIS URL option falls back to the helper's default URL. The check is exact
			// equality with "", so a null option is not replaced here.
			if (useIIS)
			{
				iisUrl = m_Options.IISUrl;
				if (iisUrl == "")
				{
					iisUrl = CoreUrlHelper.GetDefaultIISUrl();
				}
			}
			// Local core URL by default. Remote-only and internet modes both switch to the remote
			// URL.
			String coreUrl = m_Options.LocalCoreUrl;
			if (remoteOnly || useIIS)
			{
				coreUrl = m_Options.RemoteCoreUrl;
			}
			CoreClient.Instance.SetRemoteTokenDuration(m_Options.TokenDuration);
			CoreClient.Instance.SpreadNicDuration = m_Options.SpreadOptions.NicDuration;

			// The dialog is needed in internet mode when the IIS URL or user id is empty.
			// Otherwise it is needed when the core URL is empty, or when remote-only mode has no
			// user id. Example: remoteOnly true, a core URL set and userid "" gives true.
			bool needFindCoreDialog = false;
			if (useIIS)
			{
				needFindCoreDialog = String.IsNullOrEmpty(iisUrl) || String.IsNullOrEmpty(userid);
			}
			else
			{
				needFindCoreDialog = String.IsNullOrEmpty(coreUrl) || (remoteOnly && (String.IsNullOrEmpty(userid)));
			}
			if (needFindCoreDialog)
			{
				// OK replaces every connection value and sets remoteOnly to the opposite of the
				// dialog's IsLocal. Cancel blanks coreUrl, and that empty value still goes to
				// InitCoreClient, which then fails and shows the dialog again.
				FindCoreUrl ret = CoreUrlHelper.ShowFindCoreUrlForm(m_Options, IsSupportLocalCore());
				if (ret.Result == DialogResult.OK)
				{
					userid = ret.UserId;
					password = ret.Password;
					coreUrl = ret.CoreUrl;
					iisUrl = ret.IISUrl;
					useIIS = ret.IsInternet;
					local = ret.IsLocal;
					remoteOnly = !ret.IsLocal;
				}
				else
				{
					coreUrl = "";
				}
			}
			else
			{
				// The splash screen is started only on the no-dialog path, so it never covers the
				// find-core form.
				if (m_Options.ShowLoader)
				{
					StartSplashScreen();
				}

				if (!useIIS)
				{
					// Only a TCP local URL probes or starts the local core. Internet mode and
					// remote URLs skip TryStartServer.
					if (CoreUrlHelper.IsTCPLocalUrl(coreUrl))
					{
						local = TryStartServer();
					}
				}
			}

			// The local flag passed here comes from the shape of the URL, not from the `local`
			// variable, so a local URL counts as local even when the core was already running.
			SetClientUpdateInterval(CoreUrlHelper.IsTCPLocalUrl(coreUrl), useIIS);

			// The interval choice is applied in order and the last match wins. Example: useIIS
			// true with coreUrl equal to RemoteCoreUrl first takes the remote interval, then the
			// internet interval overrides it.
			int updateInterval = m_Options.LocalDataUpdateInterval;
			if (coreUrl == m_Options.RemoteCoreUrl)
			{
				updateInterval = m_Options.RemoteDataUpdateInterval;
			}
			if (useIIS)
			{
				updateInterval = m_Options.InternetDataUpdateInterval;
			}

			// Blocks until CoreClient.Initialize succeeds. The process exits with code 98 if the
			// user cancels the retry dialog.
			InitCoreClient(userid, password, iisUrl, coreUrl, updateInterval);

			Logger.WriteVerbose("AceApplication after init core client");

			// Stores the final connection values, including any chosen in the dialog, for other
			// modules that read the CoreClient registry section.
			WriteConnectionDataToRegistry(iisUrl, coreUrl, userid, password);

			CoreClient.Instance.RegisterCoreClientUser(this);
			CurveDataManager.Instance.CoreClient = CoreClient.Instance;
			AcePopupManager.Instance.Initialize();

			Logger.WriteVerbose("AceApplication init done");

			// The thread runs only when the client is not on a confirmed local core and remote is
			// not forced. It is a background thread, so it does not keep the process alive on
			// exit.
			if (!local && !remoteOnly)
			{
				// Switch to local if it becomes available.
				Thread aThread = new Thread(SwitchCoresThread) { IsBackground = true, Name = "SwitchCoreThread" };
				aThread.Start();
			}
		}

		/// <summary>
		/// Shared by Exit, RestartApplication, RestartM2k and the upgrade manager to close attached
		/// processes and relaunch.
		/// </summary>
		readonly AceRestartHelper m_AceRestart = new AceRestartHelper();
		/// <summary>
		/// A relative path, resolved against the current directory whenever FileExist2020 and
		/// DeleteFile2020 use it.
		/// </summary>
		string m_2020FnamePath = @"..\..\2020";

		[System.Runtime.InteropServices.DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Static, and assigned only in CreateMainForm. OnNewAceDaily and OpenFolderForMenu
		/// dereference it without a null check, so they are only valid after InitGui.
		/// </summary>
		static MziMainForm m_AppBar;
		ObjectBrowser m_ObjectBrowser;
		/// <summary>
		/// Backing field for Dirty. It changes only through the setter, which ignores writes while
		/// a layout is loading.
		/// </summary>
		bool m_Dirty;
		DateTime m_StartTime;
		AceApplicationOptions m_Options;
		AceFileSystemWatcher m_SystemWatcher;


		#region Application Timer

		/// <summary>
		/// WinForms timer alias, so its Tick handler runs on the UI thread.
		/// </summary>
		Timer m_ApplicationTimer;
		private string LayoutFilePath;
		private string m_UserLayoutFolder;
		private CoreFilesWatcher m_CoreFilesWatcher;
		/// <summary>
		/// Created once on first use and reused for every BeginInvoke of DoAceDaily.
		/// </summary>
		private VoidDelegateVoid m_OnNewAceDaily;
		private FileInfoUser m_AceDailyUser;

		/// <summary>
		/// Expects the layout
		/// &lt;Cache&gt;&lt;Items&gt;&lt;Item/&gt;…&lt;/Items&gt;&lt;Fields&gt;&lt;Field/&gt;…&lt;/Fields&gt;&lt;/Cache&gt;
		/// that SaveCacheItems writes. A missing or unreadable file returns without logging, and
		/// empty lists are not passed to CoreClient.
		/// </summary>
		private void LoadCacheObjects()
		{
			XmlDocument doc = new XmlDocument();
			bool success = AceFile.Instance.TryReadUserXmlFile(null, doc, CoreCacheFileName);
			if (!success)
			{
				return;
			}
			List<string> cachedItems = ReadCacheSymbols(doc, "Cache/Items/Item");
			if (cachedItems.Count > 0)
			{
				CoreClient.Instance.SetItemsToCache(cachedItems);
			}

			List<string> cachedFields = ReadCacheSymbols(doc, "Cache/Fields/Field");
			if (cachedFields.Count > 0)
			{
				CoreClient.Instance.SetFieldsToCache(cachedFields);
			}
			Logger.WriteInfo("Loaded {0} items, {1} fields to cache from file {2}", cachedItems.Count, cachedFields.Count, CoreCacheFileName);
		}

		/// <summary>
		/// Returns an empty list when nothing matches. Elements with empty text are skipped, and
		/// duplicates are kept in document order.
		/// </summary>
		private List<string> ReadCacheSymbols(XmlDocument doc, String xpath)
		{
			List<string> symbols = new List<string>();
			XmlNodeList nl = doc.SelectNodes(xpath);
			if (nl == null)
			{
				return symbols;
			}
			foreach (XmlNode node in nl)
			{
				string symbol = node.InnerText;
				if (!string.IsNullOrEmpty(symbol))
				{
					symbols.Add(symbol);
				}
			}
			return symbols;
		}

		/// <summary>
		/// Called only from m_AppBar_Closing when the close goes through. A failed write is logged
		/// and does not block exit.
		/// </summary>
		private void SaveCacheItems()
		{
			IEnumerable<string> items = CoreClient.Instance.GetCachedItems();
			IEnumerable<string> fields = CoreClient.Instance.GetCachedFields();

			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Cache");
			WriteCacheSymbols(doc, root, "Items", "Item", items);
			WriteCacheSymbols(doc, root, "Fields", "Field", fields);

			// The root is attached only after both sections are built, since an XmlDocument
			// accepts just one document element.
			doc.AppendChild(root);
			if (!AceFile.Instance.TryWriteUserXmlFile(null, doc, CoreCacheFileName))
			{
				Logger.WriteError("unable to save items cache file {0}", CoreCacheFileName);
			}
		}

		private void WriteCacheSymbols(XmlDocument doc, XmlElement root, string sectionName, string symbolName, IEnumerable<string> symbols)
		{
			XmlElement section = doc.CreateElement(sectionName);
			foreach (String symbol in symbols)
			{
				XmlElement symbolElement = doc.CreateElement(symbolName);
				symbolElement.InnerText = symbol;
				section.AppendChild(symbolElement);
			}
			root.AppendChild(section);
		}

		/// <summary>
		/// Each failed Initialize shows the translated last error (or a generic message), then
		/// opens the find-core dialog. OK retries with the new values, and Cancel ends the process
		/// with exit code 98. The retry keeps the original updInterval, but reapplies
		/// SetClientUpdateInterval from the dialog's flags.
		/// </summary>
		private void InitCoreClient(string userid, string password, string iisUrl, string coreUrl, int updInterval)
		{
			if (CoreClient.Instance.SpreadHelper != null && m_Options.SpreadOptions != null)
			{
				CoreClient.Instance.SpreadHelper.ReqFromCoreCount = m_Options.SpreadOptions.SpreadRequestsCount;
			}
			CoreClient.Instance.WebProxyMode = m_Options.WebProxyMode;
			while (!CoreClient.Instance.Initialize(iisUrl, coreUrl, userid, password, this.Name, Version.ToString(), updInterval, ClientDown))
			{
				Logger.WriteError("Failed to init CoreClient");
				String iisError = TranslateWebErrorToHeb(CoreClient.Instance.GetInternetConnectionLastError());
				if (string.IsNullOrEmpty(iisError))
				{
					iisError = "שגיאה פנימית בחיבור לשרת";
				}
				MessageBox.Show(iisError,"מגמה 20/20 - תקלת תקשורת לשרת משתמשים",MessageBoxButtons.OK,MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				Logger.WriteInfo("Opening FindCore dialog");
				FindCoreUrl ret = CoreUrlHelper.ShowFindCoreUrlForm(m_Options, IsSupportLocalCore());
				if (ret.Result == DialogResult.OK)
				{
					userid = ret.UserId;
					password = ret.Password;
					coreUrl = ret.CoreUrl;
					iisUrl = ret.IISUrl;
					SetClientUpdateInterval(ret.IsLocal, ret.IsInternet);
				}
				else
				{
					Logger.WriteError("exiting due to init error");
					System.Environment.Exit(98);
				}
			}
		}

		/// <summary>
		/// Lowercases the error and returns the message for the first substring that matches,
		/// checked in the order below. Null or empty returns "", which callers replace with their
		/// own text. Example: "The remote server returned an error: (404) Not Found." matches
		/// "(404)". Text that matches nothing is appended, lowercased, after a generic prefix.
		/// </summary>
		public static string TranslateWebErrorToHeb(string error)
		{
			if (string.IsNullOrEmpty(error))
			{
				return "";
			}
			string err = error.ToLower();
			if (err.Contains("the remote name could not be resolved"))
			{
				return "לא ניתן להתחבר, כתובת שרת לא חוקית \nDNS ERROR ";
			}
			if (err.Contains("(404)"))
			{
				return "לא ניתן להתחבר, שרת לא חוקי 404 ";
			}
			if (err.Contains("no such user"))
			{
				return "לא ניתן להתחבר, שם משתמש לא קיים";
			}
			if (err.Contains("bad user/password"))
			{
				return "לא ניתן להתחבר, שם משתמש/סיסמה שגויים";
			}
			if (err.Contains("!rol!"))
			{
				return "לא ניתן להתחבר, משתמש לא מאושר";
			}
			return "שגיאה בהתחברות לשרת\n" + err;
		}

		/// <summary>
		/// The password is XOR-encoded before it goes into the registry, the same transform the
		/// constructor undoes when it reads it from the options.
		/// </summary>
		private void WriteConnectionDataToRegistry(string iis, string uri, string userid, string password)
		{
			// save data to registry - core client used by other modules
			string sec = "CoreClient";
			AceRegistry.SaveToRegistry(sec, "IISUrl", iis);
			AceRegistry.SaveToRegistry(sec, "CoreUrl", uri);
			AceRegistry.SaveToRegistry(sec, "User", userid);
			AceRegistry.SaveToRegistry(sec, "Password", XorStringWithPassword(password, PasswordKey));
		}

		/// <summary>
		/// The single key used both to encode and to decode the stored passwords.
		/// </summary>
		public static String PasswordKey = "XOR_KEY_PLACEHOLDER";

		/// <summary>
		/// XORs each character of s with the key character at i % key length, so the result is as
		/// long as s. Example: a 5-character s with a 3-character key uses key indices 0,1,2,0,1.
		/// Calling it twice with the same key returns the input, and an empty s returns "".
		/// </summary>
		public static String XorStringWithPassword(String s, String password)
		{
			String res = "";
			for (int i = 0; i < s.Length; i++)
			{
				int j = i % password.Length;
				char x = password[j];
				char y = s[i];
				x = (char)(x ^ y);
				res = res + x;
			}
			return res;
		}

		/// <summary>
		/// Waits 5 seconds before every check. It stops at once if the client is already on the
		/// local URL; otherwise it keeps polling until TestConnection succeeds and then switches
		/// with ChangeCore. LocalCoreUrl is re-read on each pass, so an option change is picked up,
		/// and if the local core never answers the loop never ends.
		/// </summary>
		private void SwitchCoresThread()
		{
			// wait some time to ensure core is up and reachable
			int sleepTime = 5000;
			string localCore;
			do
			{
				Thread.Sleep(sleepTime);
				localCore = m_Options.LocalCoreUrl;
				if (CoreClient.Instance.CoreUrl == localCore)
				{
					Logger.WriteInfo("CoreClient is already connected to local core {0} OK", localCore);
					return;
				}
			} while(!CoreClient.Instance.TestConnection(localCore));

			Logger.WriteInfo("Switching core from {0} to {1}", CoreClient.Instance.CoreUrl, localCore);
			CoreClient.Instance.ChangeCore(localCore);
		}

		private void OnNewAceDaily()
		{
			if (m_OnNewAceDaily == null)
			{
				m_OnNewAceDaily = DoAceDaily;
			}

			// Core-file notifications can arrive off the UI thread. In that case DoAceDaily is
			// posted to the main form's thread and this call returns without waiting.
			if (m_AppBar.InvokeRequired)
			{
				m_AppBar.BeginInvoke(m_OnNewAceDaily);
				return;
			}
			DoAceDaily();
		}

		private void DoAceDaily()
		{
			Logger.WriteInfo("Daily file update");
			LoadMenus();
		}

		/// <summary>
		/// Compares the file name case-insensitively and ignores every other downloaded file. It
		/// unzips the daily archive over RunDir, then reloads the menus on the UI thread.
		/// </summary>
		public void OnNotifyCoreFile(FileInfo fi)
		{
			// This is called by the core client whenever a file has been successfully downloaded from the server
			// Now we can extract files ,save and load them
			if(fi == null || String.Compare(fi.Name, DailyFileName, true) != 0)
			{
				return;
			}

			String zipFile = Path.Combine(ClientDown, DailyFileName);
			if (!File.Exists(zipFile))
			{
				Logger.WriteError("Daily file is not exist.");
				return;
			}

			// Extraction writes into the program folder itself, so menu files replaced by the
			// archive are the ones LoadMenus reads next.
			UpgradeManager.ExtractZip(zipFile, AceFile.Instance.RunDir);

			OnNewAceDaily();
		}

		private string DailyFileName
		{
			get { return "m20daily.zip"; }
		}

		private String ClientDown
		{
			get
			{
				return Path.Combine(AceFile.Instance.RunDir, "ClientDown");
			}
		}

		/// <summary>
		/// Two registrations are needed. The FileInfoUser makes CoreClient track the daily file in
		/// ClientDown, and registering this object with the watcher routes the download to
		/// OnNotifyCoreFile. InitGui calls this only after creating ClientDown.
		/// </summary>
		private void ListenToAceDaily()
		{
			m_AceDailyUser = new FileInfoUser(null, DailyFileName, ClientDown);
			CoreClient.Instance.RegisterCoreClientUser(m_AceDailyUser);
			CoreFilesWatcher.Instance.RegisterNotifyUser(this);
		}

		/// <summary>
		/// A failed load throws AceException. During InitGui the exception leaves InitGui, and its
		/// finally block still closes the splash screen.
		/// </summary>
		private void LoadMenus()
		{
			if(!AocMenuManager.Instance.LoadMenus())
			{
				throw new Aoc.AceException("Unable to load menus file");
			}
		}

		private void HandleSystemWatcherChanged(object sender, FileSystemEventArgs e)
		{
			// clean up old backup files

			// collect backup files from the user files
			List<FileInfo> backupFiles = AceFile.Instance.GetUserFiles(null, true, @"Layouts\Backup");
			// Ordered by AceFile.FileTimeComparer, and index 0 is treated as the oldest.
			backupFiles.Sort(new AceFile.FileTimeComparer());

			// Deletes a single file per change event. Example: MaxNumOfFiles 10 with 12 backups
			// deletes one, and the 11 that remain wait for the next size change.
			if (backupFiles.Count <= m_Options.LayoutOptions.MaxNumOfFiles)
				return;

			// remove the oldest
			if ( backupFiles.Count > 0 ) 
				backupFiles[0].Delete();
		}

		private void HandleLayoutOptionsPropertyChanged(object sender, EventArgs e)
		{
		}
		#endregion

		public void OpenProgramFolder()
		{
			OpenFolder(AceFile.Instance.RunDir);
		}

		public void OpenApplicationDataFolder()
		{
			OpenFolder(AceFile.Instance.UserAppData);
		}

		public void OpenThubAceFolder()
		{
			string cmd = "openthubacefolder";

			Logger.WriteInfo("Send Command: {0}", cmd);

			CoreClient.Instance.ProviderCommand(cmd);
		}

		/// <summary>
		/// A folder string that starts with "!error" carries an error text from the core and is
		/// shown verbatim. Any other string must name an existing directory. Process.Start on a
		/// directory path opens it in the shell, and any exception it throws is ignored.
		/// </summary>
		private void OpenFolder(String folder)
		{
			string err = null;
			if (folder != null && folder.StartsWith("!error"))
			{
				err = folder;
			}
			else if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				err = String.Format("לא ניתן לפתוח מחיצת {0}", folder);
			}
			if ( err != null )
			{
				AceMessageBox.Show("שגיאה", err);
				return;
			}
			try
			{
				System.Diagnostics.Process.Start(folder);
			}
			catch
			{
			}

		}


		/// <summary>
		/// Expands placeholders first, then resolves core:/coreuser: segments. A resolved value is
		/// turned into a path by GetCorePath, and an "!error" result is passed on so OpenFolder
		/// displays it. The wait cursor is restored even when an exception is swallowed.
		/// </summary>
		public void OpenFolderForMenu(string parm)
		{
			if (String.IsNullOrEmpty(parm))
			{
				return;
			}
			Cursor c = m_AppBar.Cursor;
			m_AppBar.Cursor = Cursors.WaitCursor;
			try
			{
				// Example: "%rundir%\logs" becomes RunDir followed by "\logs". The path that comes
				// back is lowercase except for the substituted values.
				String folder = GetFolderRealName(parm);
				String prop;
				if (GetPropertyFromCore(folder, out prop))
				{
					folder = CoreClient.Instance.GetCorePath(prop);
				}
				else if (prop.StartsWith("!error"))
				{
					folder = prop;
				}
				OpenFolder(folder);
			}
			catch
			{
			}
			m_AppBar.Cursor = c;
		}

		string GetFolderRealName(string s)
		{
			// Lowercasing first lets the placeholders match in any case, but the fixed parts of
			// the path are returned in lowercase.
			s = s.ToLower();
			s = s.Replace("%appdata%", AceFile.Instance.UserAppData);
			s = s.Replace("%rundir%", AceFile.Instance.RunDir);
			s = s.Replace("%user%", m_Options.UserId);
			string corePath = GetLocalCorePath();
			if (corePath != null)
			{
				corePath = Path.GetDirectoryName(corePath);
			}
			// %core% becomes the folder that holds the local core executable. It is left untouched
			// when no local core is installed.
			if (corePath != null) s = s.Replace("%core%", corePath);
			return s;
		}

		/// <summary>
		/// Runs at most five passes (i &lt; 5). Each pass appends the value from GetCoreProperty or
		/// GetCoreUserProperty to pre. A value that starts with "!error" ends the method with false
		/// and that text in prop. If no pass runs, it returns false with prop left empty.
		/// </summary>
		bool GetPropertyFromCore(String s, out String prop)
		{
			prop = "";
			s = s.ToLower();
			int i = 0;
			String pre = "";
			while (i < 5 && (s == (rx)(rx_i)@"^(core:)(.*);" || s == (rx)(rx_i)@"^(coreuser:)(.*);"))
			{
				if (i == 0)
				{
					pre += rx.Pre;
				}
				i++;
				String val;
				if (rx.D1 == "core:")
				{
					val = CoreClient.Instance.GetCoreProperty(rx.D2);
				}
				else
				{
					val = CoreClient.Instance.GetCoreUserProperty(rx.D2);
				}
				if (val.StartsWith("!error"))
				{
					prop = val;
					return false;
				}
				pre += val;
				s = rx.Post;
			}
			// After at least one pass, the remaining text is appended to the resolved values and
			// returned in prop with true.
			if (i == 0) return false;
			pre += s;
			prop = pre;
			return true;
		}

		public void CopySamplesFiles()
		{
			string cmd = "copysamplesfiles";

			Logger.WriteInfo("Send Command: {0}", cmd);

			CoreClient.Instance.ProviderCommand(cmd);
		}

		public string LayoutDir
		{
			get { return "Layouts"; }
		}

		/// <summary>
		/// Runs only when Mdi\Layout.ace exists. A current Layout.ace is first moved to a backup
		/// named with the "yyyy.MM.dd-HH.mm.ss" timestamp pattern; otherwise the target path is
		/// built in the user layout folder. Any failure is only logged.
		/// </summary>
		private void CopyMdiLayout(string layoutDir)
		{
			try
			{
				String srcDir = Path.Combine(layoutDir, "Mdi");

				String mdiLayFile = AceFile.Instance.GetFile(null, srcDir, "Layout.ace");

				if (String.IsNullOrEmpty(mdiLayFile))
				{
					return;
				}

				String curLayFile = AceFile.Instance.GetFile(null, layoutDir, "Layout.ace");

				if (!String.IsNullOrEmpty(curLayFile))
				{
					string backupSuffix = DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss");
					string fBackup = Path.Combine(AceFile.Instance.UserAppData, layoutDir, String.Format("layout{0}.ace", backupSuffix));
					Logger.WriteInfo("Backbup layout file from {0} to {1}", curLayFile, fBackup);
					File.Move(curLayFile, fBackup);
				}
				else
				{
					// copy to current layout dir if not exist
					curLayFile = Path.Combine(AceFile.Instance.UserAppData, layoutDir, "Layout.ace");
				}

				// File.Copy does not overwrite, and it can run here because the earlier Move has
				// already taken the old file away.
				File.Copy(mdiLayFile, curLayFile);

			}
			catch (Exception e)
			{
				Logger.WriteException(e, "fail to copy/load mdi layout file");
			}
		}

		/// <summary>
		/// install.inf in the current directory marks the first run after installation and is
		/// deleted whatever happens next. On a single-screen machine with no user Layout.ace (none
		/// found, or only a system copy), it copies LayOneScn.ace in as the user's Layout.ace.
		/// </summary>
		private void CheckFirstRunAfterInstall()
		{
			string isFile = "install.inf";
			if (!File.Exists(isFile))
			{
				return;
			}
			try
			{
				File.Delete(isFile);
			}
			catch 
			{
				Logger.WriteError("fail to delete {0} file", isFile);
			}
			// With several monitors the marker is still consumed, but the default multi-screen
			// layout is left as it is.
			if (Screen.AllScreens.Length > 1)
			{
				return;
			}
			String fLayout = AceFile.Instance.GetFile(null, LayoutDir, "Layout.ace");
			// A layout that exists outside the system path means the user already has a layout of
			// their own.
			if (!String.IsNullOrEmpty(fLayout) && !AceFile.Instance.IsSysPath(fLayout))
			{
				// already not first run
				return;
			}
			// copy the single screen layout LayOneScn.ace to the user layout folder as Layout.ace
			string fSrc = Path.Combine(AceFile.Instance.AceAppData, LayoutDir, "LayOneScn.ace");
			string fDest = Path.Combine(AceFile.Instance.UserAppData, LayoutDir, "Layout.ace");
			Logger.WriteInfo("Screens={0}: Copy default Layout {0} to {1}", fSrc, fDest);
			
			try
			{
				File.Copy(fSrc, fDest);
			}
			catch
			{
				Logger.WriteError("fail to copy file {0} to {1}", fSrc, fDest);
			}
		}

		/// <summary>
		/// Picks the first of: the "-l" file, then Layout.ace as found by AceFile.GetFile, then
		/// empty.ace. When none exists, the Trace.Assert fires and an empty value is returned.
		/// </summary>
		private string GetLayoutFileName()
		{
			string layoutFilePath = LayoutFilePath;
			string layoutDir = LayoutDir;

			// An older Mdi application type copies the Mdi layout into place first, so that the
			// GetFile lookup below finds it as Layout.ace.
			if (m_Options.OldAppType == "Mdi")
			{
				Logger.WriteInfo("Mdi AppType exist - use Mdi layout file");
				CopyMdiLayout(layoutDir);
			}

			if (String.IsNullOrEmpty(layoutFilePath))
			{
				layoutFilePath = AceFile.Instance.GetFile(null, layoutDir, "Layout.ace");
			}
			if (String.IsNullOrEmpty(layoutFilePath))
			{
				layoutFilePath = AceFile.Instance.GetFile(null, layoutDir, "empty.ace");
			}
			Trace.Assert(!String.IsNullOrEmpty(layoutFilePath), "No layout file was found");
			return layoutFilePath;
		}

		/// <summary>
		/// The spread-file option is forced on only for this save and then restored, so the mailed
		/// layout includes the spreadsheet file. The mail dialog gets the file that
		/// GetLayoutFileName resolves.
		/// </summary>
		public void SendLayout()
		{
			bool copy = m_Options.SpreadOptions.CopySpreadFileToLayout;
			if (!copy)
			{
				m_Options.SpreadOptions.CopySpreadFileToLayout = true;
			}
			SaveLayout(true, null);
			if (!copy)
			{
				m_Options.SpreadOptions.CopySpreadFileToLayout = false;
			}
			string fName = GetLayoutFileName();

			MailMessageForm mailDialog = new MailMessageForm(fName);
			mailDialog.ShowDialog();
		}

		/// <summary>
		/// Rewrites the MziControl attribute of control views through three fixed paths: panels in
		/// a MultiSplitter panel collection, a single splitter control, and frame windows. Ids
		/// missing from idmap stay unchanged. The paths use literal type names, so renaming those
		/// types breaks the lookup.
		/// </summary>
		private void FixupPageControls(XmlElement page, Dictionary<string,string> idmap)
		{
			XmlNodeList anl = page.SelectNodes("MziMesh/Solvelin.Ace.UI.MziMesh/RootPanel/Solvelin.Ace.UI.MultiSplitter/MziPanelCollection/Solvelin.Ace.UI.MziPanelCollection/Solvelin.Ace.UI.MziSplitterPanel/Control/Solvelin.Ace.UI.MziArticle/ControlViewCollection/Solvelin.Ace.UI.MziControlViewCollection/Solvelin.Ace.UI.MziControlView");
			foreach (XmlNode an in anl)
			{
				XmlElement cnt = an as XmlElement;
				if (cnt == null) continue;
				string oldId = cnt.GetAttribute("MziControl");
				if (idmap.ContainsKey(oldId))
				{
					string id = idmap[oldId];
					cnt.SetAttribute("MziControl", id);
				}
			}

			anl = page.SelectNodes("MziMesh/Solvelin.Ace.UI.MziMesh/RootPanel/Solvelin.Ace.UI.MultiSplitter/Control/Solvelin.Ace.UI.MziSplitterPanel/Control/Solvelin.Ace.UI.MziArticle/ControlViewCollection/Solvelin.Ace.UI.MziControlViewCollection/Solvelin.Ace.UI.MziControlView");
			foreach (XmlNode an in anl)
			{
				XmlElement cnt = an as XmlElement;
				if (cnt == null) continue;
				string oldId = cnt.GetAttribute("MziControl");
				if (idmap.ContainsKey(oldId))
				{
					string id = idmap[oldId];
					cnt.SetAttribute("MziControl", id);
				}
			}

			anl = page.SelectNodes("MziMesh/Solvelin.Ace.UI.MziMesh/AceFrameWinCollection/Solvelin.Ace.UI.MziFrameWinCollection/Solvelin.Ace.UI.MziFrameWin/MziSplitterPanel/Solvelin.Ace.UI.MziSplitterPanel/Control/Solvelin.Ace.UI.MziArticle/ControlViewCollection/Solvelin.Ace.UI.MziControlViewCollection/Solvelin.Ace.UI.MziControlView");
			foreach (XmlNode an in anl)
			{
				XmlElement cnt = an as XmlElement;
				if (cnt == null) continue;
				string oldId = cnt.GetAttribute("MziControl");
				if (idmap.ContainsKey(oldId))
				{
					string id = idmap[oldId];
					cnt.SetAttribute("MziControl", id);
				}
			}

		}

		/// <summary>
		/// Renumbers every id in sequence and keeps the old-to-new pairs in idmap. Controls come
		/// first, then pages (whose control views are fixed through FixupPageControls), then
		/// notebooks with their page views, then the zone notebook references. Each section relies
		/// on ids mapped by the sections before it. A missing section stops the remaining steps.
		/// </summary>
		private void DetailsFixupIds(XmlElement el)
		{
			Dictionary<string, string> idmap = new Dictionary<string, string>(); // old id to new id

			int controlNumber = 1;
			int pageNumber = 1;
			int notebookNumber = 1;

			// LoadedControls
			XmlNode n = el.SelectSingleNode("LoadedControls/Solvelin.Ace.UI.MziControlCollection");
			if (n == null)
			{
				// details file saved from a application type that did not have any controls
				return;
			}
			foreach (XmlNode pfn in n.ChildNodes)
			{
				XmlElement pf = pfn as XmlElement;
				if (pf == null) continue;
				string id = pf.GetAttribute("Id");
				// Example: the third control gets "@DCTRL_0003". Dictionary.Add throws
				// ArgumentException when the same old id shows up twice, whether in one section or
				// in two.
				string newid = "@DCTRL_" + (controlNumber++).ToString("0000");
				idmap.Add(id, newid);
				pf.SetAttribute("Id", newid);
			}

			// PageCollection
			n = el.SelectSingleNode("PageCollection/Solvelin.Ace.UI.MziPageCollection");
			if (n == null)
			{
				// details file saved from a application type that did not have any controls
				return;
			}

			foreach (XmlNode pn in n)
			{
				XmlElement p = pn as XmlElement;
				if (p == null) continue;
				string id = p.GetAttribute("Id");
				string newid = "@DPAGE_" + (pageNumber++).ToString("0000");
				idmap.Add(id, newid);
				p.SetAttribute("Id", newid);

				XmlNode mesh = p.SelectSingleNode("MziMesh/Solvelin.Ace.UI.MziMesh");
				if (mesh != null)
				{
					// remove link to control - will default to the left top
					mesh.Attributes.RemoveNamedItem("ActivePanelId");
				}

				// The page's own id is already in idmap here, and its controls were mapped in the
				// earlier pass.
				FixupPageControls(p, idmap);

			}

			// WindowCollection
			n = el.SelectSingleNode("WindowCollection/Solvelin.Ace.UI.MziNotebookCollection");
			if (n == null)
			{
				// details file saved from a application type that did not have any controls
				return;
			}
			foreach (XmlNode bn in n)
			{
				XmlElement b = bn as XmlElement;
				if (b == null) continue;
				string id = b.GetAttribute("Id");
				string newid = "@DBOOK_" + (notebookNumber++).ToString("0000") ;
				idmap.Add(id, newid);
				b.SetAttribute("Id", newid);
				XmlNodeList bpvl = b.SelectNodes("PageViewCollection/Solvelin.Ace.UI.MziPageViewCollection/Solvelin.Ace.UI.MziPageView");
				foreach (XmlNode bp in bpvl)
				{
					XmlElement bpv = bp as XmlElement;
					if (bpv == null) continue;
					string oldid = bpv.GetAttribute("MziPage");
					if (idmap.ContainsKey(oldid)) 
					{
						bpv.SetAttribute("MziPage", idmap[oldid]);
					}
				}
			}

			// Zones
			n = el.SelectSingleNode("ZoneCollection/Solvelin.Ace.UI.MziZoneCollection");
			if (n == null)
			{
				// details file saved from a application type that did not have any controls
				return;
			}
			XmlNodeList zel = n.SelectNodes("Solvelin.Ace.UI.MziZone/WindowViewCollection/Solvelin.Ace.UI.MziNotebookViewCollection/Solvelin.Ace.UI.MziNotebookView");
			foreach (XmlNode zeln in zel)
			{
				XmlElement ze = zeln as XmlElement;
				if (ze == null) continue;
				string oldmz = ze.GetAttribute("MziNotebook");
				if (idmap.ContainsKey(oldmz))
				{
					ze.SetAttribute("MziNotebook", idmap[oldmz]);
				}
			}

		}

		public void OpenAlertsList()
		{
			AlertActionPerformer.Instance.OpenStatusControl();
		}

		/// <summary>
		/// The template name is lowercased before the comparison with TemplateId. On the first
		/// match the editor gets that alert's id and a null template name; otherwise it gets -1 and
		/// the lowercased template name.
		/// </summary>
		public void OpenAlert(string itemId, string templateName)
		{
			templateName = templateName.ToLower();
			Alert[] al = CoreClient.Instance.GetAlerts(itemId, false);
			int alertId = -1;
			for (int i = 0; i < al.Length; i++)
			{
				if (al[i].TemplateId == templateName)
				{
					alertId = al[i].Id;
					break;
				}
			}
			if (alertId != -1)
			{
				templateName = null;
			}
			AlertActionPerformer.Instance.OpenEditor(itemId, alertId, templateName);
		}

		public void OpenAlertsOccurredLog()
		{
			AlertActionPerformer.Instance.OpenOccurredLogControl();
		}

		/// <summary>
		/// Clears the command manager's undo list, then forces a full collection and waits for
		/// finalizers. LayoutFromFile calls this between clearing the old layout and loading the
		/// new one.
		/// </summary>
		public void FreeMemory()
		{
			
			AceCommandManager.Clear();

			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}


		public object GetObjectToStyle()
		{	
			return null;
		}

		/// <summary>
		/// Counts the prompts the user has hidden. When there are some, it offers to clear that
		/// list so the prompts show again; otherwise it only explains that there are none.
		/// </summary>
		public void AnnoyingWindows()
		{
			int n = Options.AnnoyingMessages.Count;
			StringBuilder sb = new StringBuilder("חלונות מציקים הם חלונות המציגים שאלות.");
			sb.Append("\n");
			sb.Append("כגון: \"האם אתה בטוח?\"");
			sb.Append("\n");
			if ( n > 0 )
			{
				sb.AppendFormat("{0} '{1}' {2}.", "יש במערכת כרגע", n, "חלונות מסוג זה שהוסתרו");
				sb.Append("\n");
				sb.Append("האם להחזיר אותם להצגה?");

				AceMessageBoxResult res = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, "חלונות מציקים", sb.ToString());

				if (res == AceMessageBoxResult.Yes)
				{
					Options.AnnoyingMessages.Clear();
				}
			}
			else
			{
				sb.Append("כרגע אין חלונות מסוג זה במערכת.");
				AceMessageBox.Show("חלונות מציקים", sb.ToString());
			}

		}

		public void LoadM2kLayout()
		{
			int m2kPeriod = -1;
			bool onlyTimeBar = false;
			M2kLayoutLoader.Instance.LoadM2kLayout(ZoneCollection.SelectedZone, m2kPeriod, onlyTimeBar);
		}

		public void AutoLoadM2kLayout()
		{
			int m2kPeriod = -1;
			bool onlyTimeBar = false;
			M2kLayoutLoader.Instance.AutoLoadM2kLayout(ZoneCollection.SelectedZone, m2kPeriod, onlyTimeBar);
		}

		/// <summary>
		/// Throws AceException when no core executable is found. Otherwise it runs the core
		/// minimized with "-runcheck" and waits 500 ms. It returns true only when the process exits
		/// within that time with code 1. A process still running after 500 ms, or exit code 0,
		/// gives false.
		/// </summary>
		public static bool TryStartServer()
		{
			string localCore = GetLocalCorePath();
			if (String.IsNullOrEmpty(localCore))
			{
				throw new Aoc.AceException("Cant find a Core to run");
			}
			ProcessStartInfo psi = new ProcessStartInfo(localCore);
			FileInfo fi = new FileInfo(localCore);
			psi.WorkingDirectory = fi.Directory.FullName;
			psi.WindowStyle = ProcessWindowStyle.Minimized;
			psi.Arguments = "-runcheck";
			// Disposing the Process object releases its handle but does not stop the core process.
			using (Process pr = Process.Start(psi))
			{
				bool exited = pr.WaitForExit(500);
				if (exited)
				{
					int ec = pr.ExitCode;
					Logger.WriteInfo("Local server retc={0}", ec);
					// 0 - error, server already running
					// 1 - ok, server not running
					if (ec == 1)
					{
						return true;
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Uses ..\core\core.exe next to the application base. When the base is a bin\debug or
		/// bin\release folder, it instead builds a path under AceCore\AceCoreServer for that
		/// configuration. It returns null unless the file exists.
		/// </summary>
		static string GetLocalCorePath()
		{
			string coreFile = @"core.exe";
			string appBase = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			string path = Path.Combine(appBase, @"..\core", coreFile);
			if (appBase == (rx)(rx_i)@"bin\\(debug|release)\\?$")
			{
				// if we are runningn VS in form: %F0%\bin\debug\
				string config = rx.D0.ToLower();
				path = Path.Combine(rx.Pre, @"..\AceCore\AceCoreServer", config, coreFile); 
			}
			if (File.Exists(path))
			{
				return path;
			}
			return null;
		}

		public static bool IsCoreInstalled()
		{
			string localCore = GetLocalCorePath();
			return !String.IsNullOrEmpty(localCore);
		}

		bool IsSupportLocalCore()
		{
			return IsCoreInstalled();
		}

		/// <summary>
		/// Set by SaveLayoutBegin and cleared by SaveLayoutEnd inside OnAceApplicationEvent.
		/// </summary>
		bool m_SavingLayout = false;
		/// <summary>
		/// Indicates whether the application is currently saving a layout file
		/// </summary>
		public bool SavingLayout
		{
			get
			{
				return m_SavingLayout;
			}
		}

		/// <summary>
		/// Updates the saving flag before notifying, so handlers already see SavingLayout set to
		/// the new value. Handlers run on the caller's thread.
		/// </summary>
		public void OnAceApplicationEvent(AceApplicationEventType eventType, object data, object data1)
		{
			if ( eventType == AceApplicationEventType.SaveLayoutBegin ) 
			{ 
				m_SavingLayout = true;				
			}

			if (eventType == AceApplicationEventType.SaveLayoutEnd)
			{
				m_SavingLayout = false;
			}

			if (m_AceApplicationEvent != null)
			{
				AceApplicationEventArgs eventArgs = new AceApplicationEventArgs(eventType, data, data1);

				m_AceApplicationEvent(this, eventArgs);
			}
		}


		Image m_AppImage;
		public Image Image
		{
			get { return m_AppImage; }
		}

		Icon m_AppIcon;
		public Icon Icon
		{
			get { return m_AppIcon; }
		}

		/// <summary>
		/// The step order is required. Screens are recorded, the first-run check runs, and the
		/// layout file is resolved and version-checked before the main form exists. Controls and
		/// menus are registered before LayoutFromXmlElement so saved control types can be created.
		/// The finally block closes the splash screen whether or not an exception escapes.
		/// </summary>
		internal void InitGui()
		{
			try
			{
				SetLayoutScreens();
				CheckFirstRunAfterInstall();
				string layoutFilePath = GetLayoutFileName();
				// "-lay" overrides any other layout. A relative value is taken from RunDir, and a
				// missing file throws.
				if (Args.bopt("-lay"))
				{
					String lay = Args.Opt["-lay"];
					layoutFilePath = lay;
					if (!Path.IsPathRooted(layoutFilePath))
					{
						layoutFilePath = Path.Combine(AceFile.Instance.RunDir, layoutFilePath);
					}
					if (!File.Exists(layoutFilePath))
					{
						throw new Aoc.AceException("Unable to find layout file (-lay) '{0}'", lay);
					}
				}
				int layoutVersion;
				XmlElement doc = LoadFileToXmlElement(layoutFilePath, out layoutVersion);
				if (doc == null) return;

				// Example: a version-1 file loaded without "-lay" is renamed to ".prv", the next
				// candidate (Layout.ace or empty.ace) is loaded, and an explanatory message
				// appears after the layout is built.
				bool showChangeLayoutMessage = layoutVersion < m_CurrentLayoutVersion && !Aoc.Args.bopt("-lay");
				if (showChangeLayoutMessage)
				{
					// When the move fails (for example for a system-path file), the old document
					// is kept and the message is not shown.
					if (MoveOldLayout(layoutFilePath))
					{
						layoutFilePath = GetLayoutFileName();
						doc = LoadFileToXmlElement(layoutFilePath, out layoutVersion);
						if (doc == null) return;
					}
					else
					{
						showChangeLayoutMessage = false;
					}
				}

				try
				{
					m_AppImage = ImageLoader.Load("2020.png");
					m_AppIcon = ImageLoader.LoadIcon("2020.ico");
				}
				catch (Exception e)
				{
					Logger.WriteException(e, "failed to load app image/icon");
				}

				CreateMainForm();
				// From here until the AppLoaded event, Dirty ignores writes, so building the
				// layout does not mark it changed.
				m_IsLoading = true;

				m_AppBar.SetTrayInfo("__disconnect1.ico", "לא מחובר");

				InitBrowser();

				if (m_Options.HookKeys) InterceptKeys.Initialize();

				// Control types are registered from the main form's assembly, from AceBase's
				// assembly and from the entry assembly, before the DLL-based controls in
				// LoadControls.
				AceControlsManager.Instance.LoadFrom(m_AppBar.GetType().Assembly);
				System.Reflection.Assembly aceBaseAss = System.Reflection.Assembly.GetAssembly(typeof(AceBase));
				AceControlsManager.Instance.LoadFrom(aceBaseAss);
				AceControlsManager.Instance.LoadFrom(System.Reflection.Assembly.GetEntryAssembly());

				// update dlls proc points
				ParamTreeHelper.Instance.UpdateCoreClientParams();
				LoadControls();

				LoadSkins();

				AocMenuManager.Instance.MenuFileName = "AocMenu2.xml";
				LoadMenus();

				m_AppBar.Closing += new System.ComponentModel.CancelEventHandler(m_AppBar_Closing);

				LayoutFromXmlElement(doc);

				// Application.Exit only asks the message loop to end, so the rest of this method
				// still runs.
				if (m_MziNotebookCollection.Count == 0)
				{
					Logger.WriteError("Error loading layout - no notebooks");
					AceMessageBox.Show("שגיאה", "תקלה בטעינת תצורה");
					Application.Exit();
				}

				m_ObjectBrowser = new ObjectBrowser();
				m_ObjectBrowser.Closing += new System.ComponentModel.CancelEventHandler(HandleObjectBrowserClosing);
				m_ZoneCollection.PropertyChanged += new EventHandler(m_ZoneCollection_PropertyChanged);

				m_ZoneCollection.SelectedZone = m_SelectedZone;

				if (showChangeLayoutMessage)
				{
					AceMessageBox.Show(m_AppBar, AceMessageBoxButtons.Ok, AceMessageBoxResult.Ok,
									   "פרישת מגמה 20/20",
									   "נטענה פרישת הגירסה החדשה.\nהפרישה הקודמת נשמרה.\nלטעינת הפרישה הישנה בחר בתפריט \"פרישה - טען פרישה מגירסה קודמת\"");
				}

				/*
				 * Making sure the boundries are ok
				 */
				AdjustLayoutToScreen(true);

				ExtraWindowCollection.ShowWindows();

				// The alert performer starts after 2000 ms for an internet core and after 500 ms
				// otherwise.
				int startupTime = (m_Options.IsInternetCore ? 2000 : 500); // msec
				AlertActionPerformer.Instance.Start(startupTime);

				Dirty = false;

				m_IsLoading = false; OnAceApplicationEvent(AceApplicationEventType.AppLoaded, null, null);

				// ClientDown must exist before the daily-file listener and the upgrade manager
				// watch it.
				string daily = ClientDown;
				TryCreateDirectory(daily);
				ListenToAceDaily();

				if (m_Options.ExcelAddinAutoRegister)
				{
					Logger.WriteInfo("Auto AddinRegister");
					DoAddinRegister(true);
				}

				// The upgrade manager gets the process name, the download folder, the startup
				// upgrade archive name and the restart helper. Options are updated once right
				// after an upgrade, before it listens for new upgrade files.
				string aceproc = "AceClient";
				string startup = @"m20upg.zip";
				AceUpgradeManager.Instance.Initialize(aceproc, daily, startup, m_AceRestart);
				if (AceUpgradeManager.Instance.IsAfterUpgrade)
				{
					AceUpgradeManager.Instance.UpdateAceOptions();
				}
				AceUpgradeManager.Instance.StartListenToNewUpgFiles();
			}
			finally
			{
				// close splash screen (client window may have not initialize yet)
				AceApplication.StopSplashScreen();
			}
		}

		/// <summary>
		/// The main bar starts visible but at zero size and hidden from the taskbar, and it shows
		/// its caption as a tray balloon for 2000 ms. Creation time is logged.
		/// </summary>
		private void CreateMainForm()
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			m_AppBar = new MziMainForm();
			// Visible is set before the size and caption, so the form's handle exists when the
			// tray info is set later in InitGui.
			m_AppBar.Visible = true;
			m_AppBar.Size = new Size(0, 0);
			m_AppBar.Text = Caption;
			try
			{
				m_AppBar.Icon = ImageLoader.LoadIcon("2020.ico");
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "failed to load appbar icon");
			}
			m_AppBar.ShowInTaskbar = false;
			m_AppBar.SetTrayBalloon(Caption, 2000);
			long t = sw.ElapsedMilliseconds;
			sw.Stop();
			Logger.WriteInfo("== AppBar creation took {0} msecs ==", t);
		}

		/// <summary>
		/// WEBCHROME is the default. WEBKIT is chosen only when the browser option is None and the
		/// installed Internet Explorer is version 9 or later.
		/// </summary>
		private void InitBrowser()
		{
			Solvelin.AIEBrowser.aiefarm.BROWSER_TYPE bt = aiefarm.BROWSER_TYPE.WEBCHROME;
			bool isIE9OrOver = Aoc.Misc.Misc.IsExplorer9_Or_Later;
			if (m_Options.BrowserOptions == BrowserOptions.None)
			{
				if (isIE9OrOver)
				{
					bt = aiefarm.BROWSER_TYPE.WEBKIT;
				}
			}
			
			aiefarm.Initialize("", bt);
		}

		/// <summary>
		/// Returns false on any exception. An existing directory counts as success, because
		/// CreateDirectory does nothing in that case.
		/// </summary>
		static bool TryCreateDirectory(string dir)
		{
			try
			{
				Directory.CreateDirectory(dir);
			}
			catch
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Uses TimeSpan.Hours, so whole days are dropped. Example: 1 day 2 h 3 m 4 s formats as
		/// "02:03:04".
		/// </summary>
		static string GetTimeSpanString(TimeSpan ts)
		{
			return string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
		}

		/// <summary>
		/// The two fixed DLLs load without a try block, so their failures reach InitGui. Each DLL
		/// in the Controls folder (top level only) is loaded in its own try and failures are only
		/// logged. ControlsLoaded is raised at the end.
		/// </summary>
		void LoadControls()
		{
			Logger.WriteInfo("Loading controls...");
			string aceControls = Path.Combine(AceFile.Instance.RunDir, "AceControls.Dll");
			this.AceControlsManager.LoadFrom(aceControls);

			string spreadSheetControl = Path.Combine(AceFile.Instance.RunDir, "SpreadSheetControl.Dll");
			this.AceControlsManager.LoadFrom(spreadSheetControl);

			string controlsFolder = Path.Combine(AceFile.Instance.RunDir, "Controls");
			if (Directory.Exists(controlsFolder))
			{
				string[] fileList = Directory.GetFiles(controlsFolder, "*.dll", SearchOption.TopDirectoryOnly);
				Logger.WriteInfo("{0} dlls found in folder {1}", fileList.Length, controlsFolder);
				foreach (string fileName in fileList)
				{
					try
					{
						this.AceControlsManager.LoadFrom(fileName);
					}
					catch (Exception e)
					{
						Logger.WriteError("Failed to load controls from {0}. {1}", fileName, e.Message);
					}
				}
			}
			else
			{
				Logger.WriteInfo("0 dlls found in folder {0}", controlsFolder);
			}

			Logger.WriteInfo("Done loading controls.");
			OnAceApplicationEvent(AceApplicationEventType.ControlsLoaded, null, null);

		}

		void LoadSkins()
		{
			var currentSkin = AceSkinManager.Instance.CurrentSkin;
		}

		/// <summary>
		/// Any property change in the zone collection marks the layout as unsaved, except while
		/// loading.
		/// </summary>
		void m_ZoneCollection_PropertyChanged(object sender, EventArgs e)
		{
			Dirty = true;
		}

		bool m_Closing;

		/// <summary>
		/// Sequence: flag closing, save options, let BeforeExit handlers cancel, suspend popups,
		/// save or prompt according to SaveOnExit, then shut services down or resume popups.
		/// m_Closing is cleared whenever a cancel happens, and PromptSaveLayout reads it to decide
		/// whether desktop alerts stay suspended.
		/// </summary>
		void m_AppBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_Closing = true;
			SaveOptions();
			// BeforeExit handlers receive the form's own CancelEventArgs, so setting Cancel there
			// keeps the application open.
			if (BeforeExit != null)
			{
				BeforeExit(this, e);
			}

			if (e.Cancel)
			{
				m_Closing = false;
				return;
			}

			AcePopupManager.Instance.SuspendUpdates();

			// Always saves without asking, Prompt asks (only when not loading), and any other
			// value closes without saving.
			switch (m_Options.LayoutOptions.SaveOnExit)
			{

				case SaveOnExit.Always:
					SaveLayout(true, null);
					break;

				case SaveOnExit.Prompt:
					if (m_Options.FadeOnExit != FadeOnExit.No)
					{
						if (m_Options.FadeOnExit == FadeOnExit.Immediate)
						{
							Dimmer.Immediate = true;
						}
						else
						{
							Dimmer.Immediate = false;
						}
						Dimmer.Start(null, AceBar);
					}
					if (!IsLoading)
					{
						PromptSaveLayout(e, false);
					}
					break;
			}

			if (e.Cancel)
			{
				m_Closing = false;
			}

			// The shutdown order ends with disconnecting from the core after local services are
			// stopped and the cache file is written.
			if (m_Closing)
			{
				aiefarm.End();
				SaveCacheItems();
				AceMessagesManager.Instance.StopUpdate();
				AcePopupManager.Instance.AbortUpdate();
				AceFile.Instance.ClearTempFolders(null);
				if (InterceptKeys.IsInitialized)
				{
					InterceptKeys.Dispose();
				}
				CoreClient.Instance.DisconnectFromCore();
				CoreClient.Instance.EndUpdates();
				CoreClient.Instance.SetDisconnectedOnExit();
			}
			else
			{
				AcePopupManager.Instance.ResumeUpdates();
			}
		}

		/// <summary>
		/// In silent-exit mode nothing is asked and nothing is saved. Yes saves (through a dialog
		/// when saveAs is true), Cancel sets e.Cancel, and No does nothing.
		/// </summary>
		private void PromptSaveLayout(CancelEventArgs e, bool saveAs)
		{
			// The dialog is owned by the dimming overlay when one is active, so it shows above the
			// dimmed screen; otherwise AceBar owns it.
			if (SilentExit) return;
			string msg = Locale.GetString("האם תרצה לשמור את הפרישה?");
			SuspendDesktopAlerts = true;
			Form dimForm = Dimmer.DimForm;
			if (dimForm == null)
			{
				dimForm = AceBar;
			}
			AceMessageBoxResult res = AceMessageBox.Show(dimForm, AceMessageBoxButtons.YesNoCancel, AceMessageBoxResult.Yes, Locale.GetString("שמירת פרישה"), msg);
			Dimmer.Stop();
			switch (res)
			{
				case AceMessageBoxResult.Yes:
					if (saveAs)
					{
						SaveLayoutAs(true);
					}
					else
					{
						SaveLayout(true, null);
					}
					break;
				case AceMessageBoxResult.Cancel:
					e.Cancel = true;
					break;
				case AceMessageBoxResult.No:
					break;
			}
			// Desktop alerts stay suspended only when the application is actually closing;
			// otherwise they are turned back on.
			if (!m_Closing || e.Cancel)
			{
				SuspendDesktopAlerts = false;
			}
		}

		public event System.ComponentModel.CancelEventHandler BeforeExit;

		/// <summary>
		/// Created on first use and reused for every later ShowMachineStateForm call.
		/// </summary>
		MachineState m_MachineState;

		public void ShowMachineStateForm()
		{
			if (m_MachineState == null)
			{
				m_MachineState = new MachineState();
			}
			m_MachineState.ShowDialog();
		}

		AceAbout m_About = new AceAbout();

		public void ShowAboutForm()
		{
			m_About.ShowDialog();
		}

		public void ShowMaintenanceForm()
		{
		}

		/// <summary>
		/// Asks to save the current layout through a save-as dialog, and Cancel aborts the load.
		/// After loading, every zone is fitted to the current screens without asking.
		/// </summary>
		public void LoadEmptyLayout()
		{
			string layoutDir = LayoutDir;
			String f = AceFile.Instance.GetFile(null, layoutDir, "Empty.ace");
			Trace.Assert(!String.IsNullOrEmpty(f), "Fail to load Empty.ace layout file");

			CancelEventArgs ce = new CancelEventArgs();
			PromptSaveLayout(ce, true);
			if (ce.Cancel) return;
			Logger.WriteInfo("Start loading Empty layout");
			OnAceApplicationEvent(AceApplicationEventType.BeforeLoadLayout, null, null);
			LayoutFromFile(f);
			OnAceApplicationEvent(AceApplicationEventType.AfterLoadLayout, null, null);
			// The list is filled from the LayoutScreens of the newly loaded layout, one entry per
			// connected monitor.
			List<AceScreen> layLis = new List<AceScreen>();
			CompareLayoutAndScreens(layLis);
			foreach (MziZone z in ZoneCollection)
			{
				z.AdjustLayoutToScreen(layLis);
			}
		}

		/// <summary>
		/// Any exception while loading the chosen file is discarded. The BeforeLoadLayout event may
		/// then have no matching AfterLoadLayout.
		/// </summary>
		public void LoadLayoutFromFile()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "ACE files (*.ace)|*.ace|All files (*.*)|*.*";
			ofd.InitialDirectory = UserLayoutFolder;
			ofd.Title = "בחר קובץ תצורה";
			ofd.FilterIndex = 0;
			ofd.RestoreDirectory = true;

			if (ofd.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			String fName = ofd.FileName;
			try
			{
				OnAceApplicationEvent(AceApplicationEventType.BeforeLoadLayout, null, null);
				LayoutFromFile(fName);
				OnAceApplicationEvent(AceApplicationEventType.AfterLoadLayout, null, null);
			}
			catch
			{
			}
		}

		public void LoadDefaultLayout()
		{
			String bas = Path.Combine(AceFile.Instance.AceAppData, LayoutDir);
			// Multi-monitor machines get Layout.ace and single-monitor machines get LayOneScn.ace,
			// both from the shared application data folder rather than the user folder.
			String name = Screen.AllScreens.Length > 1 ? "Layout.ace" : "LayOneScn.ace";
			String f = Path.Combine(bas, name);
			if (!File.Exists(f))
			{
				AceMessageBox.Show("תצורה", "שאיגה בטעינת תצורה");
			}
			else
			{
				try
				{
					OnAceApplicationEvent(AceApplicationEventType.BeforeLoadLayout, null, null);
					LayoutFromFile(f);
					OnAceApplicationEvent(AceApplicationEventType.AfterLoadLayout, null, null);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns a file name that LoadFileToXmlElement resolves later. forceUseEmpty gives
		/// "Empty.ace". If Layout.ace cannot be found, or an explicit "-l" path is missing, it also
		/// gives "Empty.ace". Otherwise it returns the "-l" path if one is set, or "Layout.ace".
		/// </summary>
		public string GetLayoutFileName(bool forceUseEmpty)
		{
			string layoutFilePath = LayoutFilePath;
			Keys mod = Control.ModifierKeys;
			String fname = "Layout.ace";

			bool noUserLayoutFile = String.IsNullOrEmpty(layoutFilePath);
			// Example: "-l" pointing at an existing file while no Layout.ace exists anywhere still
			// ends with Empty.ace, because the lookup on the next line also sets noFile.
			bool noFile = forceUseEmpty || (!noUserLayoutFile && !File.Exists(layoutFilePath));
			noFile = noFile || (!AceFile.Instance.FileExists(null, LayoutDir, fname));
			if (noFile)
			{
				// default layout
				if (!forceUseEmpty)
				{
					Logger.WriteInfo("Layout file {0} does not exist. Using a default one", layoutFilePath);
				}
				layoutFilePath = "Empty.ace";
				noUserLayoutFile = false;
			}
			if (noUserLayoutFile)
			{
				// use the layout from configuration dir
				layoutFilePath = fname;
			}
			return layoutFilePath;
		}

		public void LoadLayout(bool forceUseEmpty)
		{
			string layoutFilePath = GetLayoutFileName(forceUseEmpty);
			OnAceApplicationEvent(AceApplicationEventType.BeforeLoadLayout, null, null);
			LayoutFromFile(layoutFilePath);
			OnAceApplicationEvent(AceApplicationEventType.AfterLoadLayout, null, null);
		}


		/// <summary>
		/// This file is produced when MoveOldLayout renames a user Layout.ace during InitGui.
		/// HasPrevVersionLayout and the "hasprevlayout" property report whether it exists.
		/// </summary>
		private string GetPrevVersionLayoutFileName()
		{
			return Path.Combine(UserLayoutFolder, "Layout.ace.prv");
		}

		public bool HasPrevVersionLayout
		{
			get
			{
				return File.Exists(GetPrevVersionLayoutFileName());
			}
		}

		public void LoadPrevVersionLayout()
		{
			String fName = GetPrevVersionLayoutFileName();
			if (!File.Exists(fName))
			{
				Logger.WriteError("LoadPrevVersionLayout() - file {0} not found", fName);
				return;
			}
			try
			{
				OnAceApplicationEvent(AceApplicationEventType.BeforeLoadLayout, null, null);
				LayoutFromFile(fName);
				OnAceApplicationEvent(AceApplicationEventType.AfterLoadLayout, null, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes zones whose IsDefinitionZone attribute is exactly "True" (case-sensitive), then
		/// prunes what no longer has a reference through RemoveOrphanControls. Nothing is pruned
		/// when no such zone exists.
		/// </summary>
		private void RemoveDetailsZoneFromElement(XmlElement el)
		{
			XmlElement zcn = (XmlElement)el.SelectSingleNode("ZoneCollection/Solvelin.Ace.UI.MziZoneCollection");
			if (zcn == null)
			{
				return;
			}
			// Matches are collected first and removed afterwards, so the ChildNodes list is not
			// modified while it is being iterated.
			HashSet<XmlNode> dzone = new HashSet<XmlNode>();

			foreach (XmlNode zn in zcn.ChildNodes)
			{
				XmlElement z = zn as XmlElement;
				if (z != null)
				{
					string def = z.GetAttribute("IsDefinitionZone");
					if (def == "True")
					{
						dzone.Add(zn);
					}
				}
			}
			if (dzone.Count == 0) return;
			foreach (XmlNode zn in dzone)
			{
				zcn.RemoveChild(zn);
			}

			// remove unused controls
			RemoveOrphanControls(el);
		}

		XmlElement m_BarTickerXml;
		public XmlElement BarTickerXml
		{
			get { return m_BarTickerXml; }
		}

		/// <summary>
		/// Adds to the current page, notebook and zone collections rather than replacing them;
		/// LayoutFromFile clears zones beforehand. Any exception is logged and turned into false.
		/// The order controls, ticker template, screens, pages, notebooks, extra windows, zones
		/// follows the references between them.
		/// </summary>
		private bool LayoutFromXmlElement(XmlElement layoutEl)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			try
			{
				RemoveDetailsZoneFromElement(layoutEl);
				Logger.WriteInfo("Starting loading layout...");
				
				// The root must carry LazyLoading as "True" or "False". A missing attribute gives
				// "", which Convert.ToBoolean rejects with FormatException, caught below so the
				// method returns false.
				LazyLoading = Convert.ToBoolean(layoutEl.GetAttribute("LazyLoading"));

				// Load common controls
				long t0 = sw.ElapsedMilliseconds;
				XmlElement loadedControlsNode = (XmlElement)layoutEl.SelectSingleNode("LoadedControls/Solvelin.Ace.UI.MziControlCollection");
				MziControlCollection loadedControls = new MziControlCollection();
				loadedControls.LoadFromElement(loadedControlsNode);

				long t1 = sw.ElapsedMilliseconds - t0;

				// Load the Bar-Ticker template
				m_BarTickerXml = layoutEl.SelectSingleNode("BarTickerTemplate/Solvelin.Ace.UI.MziObjectTemplate/Data/Solvelin.Ace.UI.BarTicker") as XmlElement;
				long t2 = sw.ElapsedMilliseconds - t0 - t1;

				// Load the layout screens
				XmlElement layoutScreensElement = (XmlElement)layoutEl.SelectSingleNode("LayoutScreens/Solvelin.Ace.UI.AceScreenCollection");
				if (layoutScreensElement != null)
				{
					m_LayoutScreens.LoadFromElement(layoutScreensElement);
				}
				long t3 = sw.ElapsedMilliseconds - t0 - t1 - t2;

				XmlElement pgEl = (XmlElement)layoutEl.SelectSingleNode("PageCollection/Solvelin.Ace.UI.MziPageCollection");
				if (pgEl != null)
				{
					// Load pages
					MziPageCollection pages = new MziPageCollection();
					pages.LoadFromElement(pgEl);

					
					// A page id already added is logged and skipped, so only the first page with
					// that id enters the collection.
					HashSet<String> ids = new HashSet<string>();
					// Include all the pages into page collection
					foreach (MziPage p in pages)
					{
						// Note: this kind of id checks patches a problem with loading layout from a different application
						// Normally we need only one page per application, but the application with loaded layout may have a bug
						if (ids.Contains(p.Id))
						{
							Aoc.Logger.WriteError("LayoutFromXmlElement(): Duplicate Page Id: {0}", p.Id);
						}
						else
						{
							ids.Add(p.Id);
							m_AcePageCollection.Add(p);
						}
					}
				}
				long t4 = sw.ElapsedMilliseconds - t0 - t1 - t2 - t3;

				// Load notebooks
				XmlElement ntbEl = (XmlElement)layoutEl.SelectSingleNode("WindowCollection/Solvelin.Ace.UI.MziNotebookCollection");
				if (ntbEl != null)
				{
					MziNotebookCollection notebooks = new MziNotebookCollection();
					notebooks.LoadFromElement(ntbEl);

					// Include all the notebooks into notebook collection
					foreach (MziNotebook n in notebooks)
					{
						m_MziNotebookCollection.Add(n);
					}
				}
				long t5 = sw.ElapsedMilliseconds - t0 - t1 - t2 - t3 - t4;

				// Load extra windows
				XmlElement extraWindowEl = (XmlElement)layoutEl.SelectSingleNode("ExtraWindowCollection/Solvelin.Ace.UI.ExtraWindowCollection");
				// Extra windows from the previous layout are closed and removed before any are
				// loaded.
				ExtraWindowCollection.CloseAndClearAll();
				if (extraWindowEl != null)
				{
					ExtraWindowCollection extraWindows = new ExtraWindowCollection();
					extraWindows.LoadFromElement(extraWindowEl);

					foreach (ExtraWindow w in extraWindows)
					{
						ExtraWindowCollection.Add(w);
					}
				}

				long t6 = sw.ElapsedMilliseconds - t0 - t1 - t2 - t3 - t4 - t5;

				ExtraWindowCollection.ShowWindows();

				// Load the zones
				MziZone selectedZone = null;
				m_SelectedZone = null;
				XmlElement zoneCollectionEl = (XmlElement)layoutEl.SelectSingleNode("ZoneCollection/Solvelin.Ace.UI.MziZoneCollection");
				if (zoneCollectionEl != null)
				{
					String selected = zoneCollectionEl.GetAttribute("SelectedZone");
					foreach (XmlNode winViewColNode in zoneCollectionEl.ChildNodes)
					{
						// Zones beyond MaxAllowedZones are not loaded. With 99999 as the limit,
						// this only matters for very large files.
						if (m_ZoneCollection.Count >= MaxAllowedZones)
						{
							break;
						}
						MziZone z = new MziZone();
						z.LoadFromElement(winViewColNode as XmlElement);
						m_ZoneCollection.Add(z);
						// The zone whose id equals the SelectedZone attribute becomes selected.
						// With no match, m_SelectedZone stays null.
						if (z.Id == selected)
						{
							selectedZone = z;
						}
					}
					if (selectedZone != null)
					{
						m_SelectedZone = selectedZone;
					}
				}
				long t7 = sw.ElapsedMilliseconds - t0 - t1 - t2 - t3 - t4 - t5 - t6;
				long t8 = sw.ElapsedMilliseconds;
				sw.Stop();
				Logger.WriteInfo("Layout finished {0}... AppBar {1},LoadedControls {2}, BarTickerTemplate {3} LayoutScreens {4} PageCollection {5}, WindowCollection {6}, ZoneCollection {7}, ExtraWindow {8}", t8, t0, t1, t2, t3, t4, t5, t7, t6);

				if (m_ZoneCollection != null && m_SelectedZone != null)
				{
					m_ZoneCollection.SelectedZone = m_SelectedZone;
				}			
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// A relative name is prefixed with LayoutDir before AceFile reads it. A failed read shows
		/// a message and returns null. A missing or non-numeric LayoutVersion parses as 0, which is
		/// below the minimum and triggers the version prompt.
		/// </summary>
		private XmlElement LoadFileToXmlElement(string layoutFilePath, out int layoutVersion)
		{
			layoutVersion = -1;
			// if the laayout file is not a full path - get it from the user configuration folder
			if (!Path.IsPathRooted(layoutFilePath))
			{
				layoutFilePath = Path.Combine(LayoutDir, layoutFilePath);
			}

			XmlDocument doc = new XmlDocument();
			bool success = AceFile.Instance.TryReadUserXmlFile(null, doc, layoutFilePath);
			if (!success)
			{
				AceMessageBox.Show("שגיאה", "Failed to load XML layout file {0}.", layoutFilePath);
				return null;
			}

			String lver = doc.DocumentElement.GetAttribute("LayoutVersion");
			// The result of TryParse is ignored. A failed parse leaves layoutVersion at 0 rather
			// than the -1 set above.
			Int32.TryParse(lver, out layoutVersion);
			if (layoutVersion < m_MinSupportedLayoutVersion)
			{
				StringBuilder msg = new StringBuilder();
				msg.Append("ישנה בעיה עם הפרישה שהתוכנה מנסה לטעון.");
				msg.Append("\r\n"); msg.Append("גירסת " + Caption + " הנוכחית דורשת שהפרישה תהיה מגירסה " + m_MinSupportedLayoutVersion + " לפחות");
				msg.Append("\r\n"); msg.Append("בחר כן אם אתה רוצה להמשיך להשתמש בגירסה שלך");
				msg.Append("\r\n"); msg.Append("בחר לא אם תרצה לסגור את האפליקציה ולבחון את הבעיה");
				StopSplashScreen();
				var ret = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.No,
					"בעיית גירסה", msg.ToString());
				// No asks the application to exit. Yes keeps the file, and the element is returned
				// either way.
				if (ret == AceMessageBoxResult.No)
				{
					Exit();
				}
			}
			return doc.DocumentElement;
		}

		/// <summary>
		/// Refuses system-path layouts and logs instead. Otherwise it renames the file by appending
		/// ".prv". File.Move fails when the ".prv" target already exists, and that failure is
		/// logged and returns false.
		/// </summary>
		private bool MoveOldLayout(string fileName)
		{
			String oldName = fileName;
			if (!Path.IsPathRooted(oldName))
			{
				oldName = Path.Combine(LayoutDir, oldName);
			}
			if (AceFile.Instance.IsSysPath(oldName))
			{
				Logger.WriteError("Cant move old layout to .prv. Old layout is system layout! ({0})", oldName);
				return false;
			}

			// Example: Layouts\Layout.ace becomes Layouts\Layout.ace.prv, the name
			// GetPrevVersionLayoutFileName looks for.
			String newName = oldName + ".prv";
			Logger.WriteInfo("Moving old version file: {0} to {1}", oldName, newName);
			try
			{
				File.Move(oldName, newName);
				return true;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, String.Format("Failed to move old layout file from {0} to {1}", oldName, newName));
				return false;
			}
		}

		/// <summary>
		/// m_IsLoading is held for the whole load. A root named AceZoneLayout is a single-zone
		/// export and is added next to the current zones instead of replacing the layout.
		/// </summary>
		private void LayoutFromFile(string layoutFilePath)
		{
			m_IsLoading = true;
			int layoutVersion;
			XmlElement doc = LoadFileToXmlElement(layoutFilePath, out layoutVersion);
			if (doc != null)
			{
				if (doc.Name == "AceZoneLayout")
				{
					LoadSingleZone(layoutFilePath);
				}
				else
				{
					try
					{
						// The old layout is cleared, memory freed and clusters refreshed before
						// the new XML is applied.
						ClearAllLayout();
						FreeMemory();
						CoreClient.Instance.RefreshAllClusters();
						UnhookSystemEventUserPreferenceChangedEvent.UnhookObject(null);

						if (!LayoutFromXmlElement(doc))
						{
							AceMessageBox.Show("שגיאה", "Failed to load XML layout file {0}", layoutFilePath);
						}
					}
					catch (Exception e)
					{
						Logger.WriteException(e);
						// If an exception leaves the application with no notebooks, the user is
						// told and the application exits.
						if (m_MziNotebookCollection.Count == 0)
						{
							AceMessageBox.Show("שגיאה", "תקלה בטעינת תצורה");
							Application.Exit();
						}
					}
				}
			}
			m_IsLoading = false;
		}

		/// <summary>
		/// return 0 if all bounds equal, 1 if AceScreen count is not equal., 2 if AceScreen bounds not equal
		/// </summary>
		/// <param name="layList">unequal AceScreen list</param>
		/// <returns></returns>
		int CompareLayoutAndScreens(List<AceScreen> layList)
		{
			Screen[] screens = Screen.AllScreens;
			AceScreenCollection layoutScreens = LayoutScreens;
			int diffs = 0;
			for (int i = 0; i < screens.Length; i++)
			{
				// When there are more monitors than saved screens, the last saved screen stands in
				// for the extra ones. Example: 3 monitors and 2 saved screens compares monitor 2
				// with saved screen 1.
				AceScreen layScreen = (i < layoutScreens.Count) ? layoutScreens[i] : layoutScreens[(layoutScreens.Count - 1)];
				Screen actScreen = screens[i];
				// A size mismatch sets 1 and keeps it. A working-area mismatch sets 2 only while
				// no difference has been found yet, so a later size mismatch still changes 2 into
				// 1.
				if (actScreen.Bounds.Width != layScreen.Bounds.Width || actScreen.Bounds.Height != layScreen.Bounds.Height)
				{
					diffs = 1;
				}
				if (diffs == 0 && !actScreen.WorkingArea.Equals(layScreen.WorkingArea))
				{
					diffs = 2;
				}
				layList.Add(layScreen);
			}
			return diffs;
		}

		/// <summary>
		/// At startup it acts only on a resolution mismatch (1) and fits the zones without asking.
		/// Other calls ask first and save a backup layout before changing anything; a failed backup
		/// cancels the change. Exceptions are logged.
		/// </summary>
		public void AdjustLayoutToScreen(bool onInit)
		{
			try
			{
				List<AceScreen> layList = new List<AceScreen>();
				int diffs = CompareLayoutAndScreens(layList);
				if (onInit && diffs != 1) return;

				string screenStr = "מסך";
				if (Screen.AllScreens.Length > 1)
				{
					screenStr = "מסכים";
				}

				string question;
				if ( diffs == 1)
				{
					question = String.Format("הפרישה אינה תואמת את הרזולוציה של ה{0}. האם לנסות לתקן?", screenStr);
				}
				else if (diffs == 2)
				{
					question = String.Format("הפרישה אינה תואמת את גודל שולחן העבודה של {0}. האם לנסות לתקן?", screenStr);
				}
				else
				{
					question = String.Format("הפרישה מותאמת ל{0}. האם להמשיך ולבצע תיקון אטומטי?", screenStr);
				}

				string title = "התאמת פרישת החלונות ל" + screenStr;
				// The splash screen is closed first so the question is not hidden behind it.
				if (!onInit)
				{
					StopSplashScreen();
					AceMessageBoxResult res = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, title, question);

					if (res == AceMessageBoxResult.Yes)
					{
						string f = SaveBackupLayout(true);
						if (String.IsNullOrEmpty(f)) return;
					}
					else
					{
						return;
					}

				}

				foreach (MziZone z in ZoneCollection)
				{
					z.AdjustLayoutToScreen(layList);
				}
			}
			catch (Exception e)
			{
				Aoc.Logger.WriteException(e, "Failed to  AdjustLayoutToScreen");
			}
		}


		/// <summary>
		/// Finds the top-level window titled "AceSplashScreen" and posts WM_CLOSE to it.
		/// PostMessage returns without waiting, so the splash may still be on screen briefly
		/// afterwards.
		/// </summary>
		public static void StopSplashScreen()
		{
			IntPtr hw = Win32.FindWindow(null, "AceSplashScreen");
			if (hw == IntPtr.Zero)
			{
				return;
			}
			PostMessage(hw, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
		}

		public const int WM_CLOSE = 0x0010;

		/// <summary>
		/// Launches SplashScreen.exe from RunDir when it exists. It is skipped under a debugger,
		/// and the new process is not tracked.
		/// </summary>
		public static void StartSplashScreen()
		{
			// do not start splash screen in debug mode
			if (Debugger.IsAttached)
			{
				return;
			}
			String splashScreenProgram = Path.Combine(AceFile.Instance.RunDir, @"SplashScreen.exe");
			if (File.Exists(splashScreenProgram))
			{
				Process.Start(splashScreenProgram);
			}

		}


		/// <summary>
		/// Prunes the layout XML from the top down. Notebooks that no zone view references are
		/// removed. Pages that no kept notebook references are removed. Controls not required by a
		/// kept page, and repeated control ids after the first, are removed.
		/// </summary>
		static void RemoveOrphanControls(XmlElement layoutEl)
		{
			XmlNode zel = layoutEl.SelectSingleNode("ZoneCollection/Solvelin.Ace.UI.MziZoneCollection");
			if (zel == null)
			{
				return;
			}
			// Ids of the notebooks referenced from each zone's notebook views. Empty attributes
			// are ignored.
			HashSet<String> bookIds = new HashSet<string>();
			foreach (XmlNode zoneNode in zel.ChildNodes)
			{
				XmlNode wvn = zoneNode.SelectSingleNode("WindowViewCollection/Solvelin.Ace.UI.MziNotebookViewCollection");
				if (wvn != null)
				{
					foreach (XmlNode viewNode in wvn.ChildNodes)
					{
						XmlElement wve = viewNode as XmlElement;
						if (wve != null)
						{
							String bookId = wve.GetAttribute("MziNotebook");
							if (!String.IsNullOrEmpty(bookId))
							{
								bookIds.Add(bookId);
							}
						}

					}
				}
			}

			// Remove not needed MziNotebooks
			XmlNode bn = layoutEl.SelectSingleNode("WindowCollection/Solvelin.Ace.UI.MziNotebookCollection");
			HashSet<XmlElement> unusedBooks = new HashSet<XmlElement>();
			HashSet<String> pids = new HashSet<String>(); // used pages
			if (bn != null)
			{
				
				// Page ids are gathered only from notebooks that are kept, so pages that only
				// removed notebooks used are dropped next.
				foreach (XmlNode bookNode in bn.ChildNodes)
				{
					XmlElement b = bookNode as XmlElement;
					if ( b != null)
					{
						string bid = b.GetAttribute("Id");
						if (!bookIds.Contains(bid))
						{
							Logger.WriteInfo("Notebook {0} not needed and will not be saved", bid);
							unusedBooks.Add(b);
						}
						else
						{
							XmlNodeList pn = b.SelectNodes("PageViewCollection/Solvelin.Ace.UI.MziPageViewCollection/Solvelin.Ace.UI.MziPageView");
							foreach (XmlNode pv in pn)
							{
								XmlElement p = pv as XmlElement;
								if (p != null)
								{
									string pid = p.GetAttribute("MziPage");
									if (!String.IsNullOrEmpty(pid))
									{
										pids.Add(pid);
									}
								}
							}
						}
					}
				}
				foreach (XmlNode n in unusedBooks)
				{
					bn.RemoveChild(n);
				}
			}

			// remove unused pages
			XmlNode pc = layoutEl.SelectSingleNode("PageCollection/Solvelin.Ace.UI.MziPageCollection");
			HashSet<XmlNode> unusedp = new HashSet<XmlNode>();
			HashSet<String> cids = new HashSet<String>(); // all controls needed for all pages
			// Each kept page loses its DrawnPanelCollection and adds its required control ids to
			// cids through SetRequiredControlsFromPage.
			if (pc != null)
			{
				foreach (XmlNode pcn in pc.ChildNodes)
				{
					XmlElement pce = pcn as XmlElement;
					String pid = pce.GetAttribute("Id");

					if (pids.Contains(pid))
					{
						XmlNode drawnPanels = pce.SelectSingleNode("DrawnPanelCollection");
						if (drawnPanels != null)
						{
							pce.RemoveChild(drawnPanels);
						}
						MziControlCollection.SetRequiredControlsFromPage(pce, cids);
					}
					else
					{
						unusedp.Add(pce);
						Logger.WriteInfo("Page {0} is not used and will not be saved", pid);
					}
				}
				foreach (XmlNode p in unusedp)
				{
					pc.RemoveChild(p);
				}
			}


			// Remove unused controls
			XmlNode lc = layoutEl.SelectSingleNode("LoadedControls/Solvelin.Ace.UI.MziControlCollection");
			List<XmlElement> unusedc = new List<XmlElement>();
			HashSet<String> cdone = new HashSet<String>();
			if (lc != null)
			{
				// A control is removed when no kept page needs it, or when an earlier element
				// already carried the same id.
				foreach (XmlNode lcn in lc.ChildNodes)
				{
					XmlElement lce = lcn as XmlElement;
					if (lce != null)
					{
						String lcid = lce.GetAttribute("Id");
						if (!cids.Contains(lcid))
						{
							unusedc.Add(lce);
							Logger.WriteInfo("Control {0} is not used and will not be saved", lcid);
						}
						else if (cdone.Contains(lcid))
						{
							unusedc.Add(lce);
							Logger.WriteWarning("Control {0} already present in LoadedControls. Will not be saved", lcid);
						}
						else
						{
							cdone.Add(lcid);
						}
					}
				}
				foreach (XmlNode c in unusedc)
				{
					lc.RemoveChild(c);
				}
			}
		}

		public void ErrorMessage(string message, string sender, string subject
			)
		{
		}

		public void ErrorMessage(string message)
		{
			ErrorMessage(message, this.Caption, "שגיאה");
		}

		void HandleObjectBrowserTrayItemDoubleClick(object sender, System.EventArgs e)
		{
			ShowPropertiesForObject(this);
		}

		/// <summary>
		/// Cancels the close and hides the browser instead, so the same instance stays available
		/// for the Show methods below.
		/// </summary>
		void HandleObjectBrowserClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			m_ObjectBrowser.Hide();
		}
		#endregion

		#region properties

		/// <summary>
		/// Exposes the static main form created in CreateMainForm; it is null before InitGui.
		/// </summary>
		[Saveable]
		[GlobalizedDisplayName("מגמה 20/20 בר")]
		[AceObject]
		public XMziBar AceBar
		{
			get { return m_AppBar; }
		}

		public bool SilentMode { get; set; }


		[AceObject]
		[DisplayName("סביבה")]
		public AceEnvironment General
		{
			get
			{
				return AceEnvironment.Instance;
			}
		}

		[Saveable]
		[DependsOn("WindowCollection")]
		public MziZoneCollection ZoneCollection
		{
			get
			{
				return m_ZoneCollection;
			}
		}

		MziZoneCollection m_ZoneCollection = new MziZoneCollection();
		MziZone m_SelectedZone;

		#endregion

		#region overrides

		public override string ToString()
		{
			return Caption;
		}

		#endregion

		#region methods
		VoidDelegateBool m_ExitDelegate;
		bool m_OnExitMethod;

		public void Exit()
		{
			Exit(IsLocalServer);
		}

		/// <summary>
		/// With no live form it raises ApplicationExit, optionally closes attached processes and
		/// exits. From another thread it posts itself to the UI thread. On the UI thread, Close
		/// runs m_AppBar_Closing, and only if the form is no longer visible afterwards (the close
		/// was not cancelled) does it raise ApplicationExit and exit.
		/// </summary>
		public void Exit(bool coreExit)
		{
			if ( m_AppBar == null || m_AppBar.Disposing || m_AppBar.IsDisposed)
			{
				OnAceApplicationEvent(AceApplicationEventType.ApplicationExit, null, null);
				if (coreExit)
				{
					m_AceRestart.CloseAttachedProcess();
				}
				Application.Exit();
				return;
			}
			// Created once and reused for marshalling through BeginInvoke.
			if (m_ExitDelegate == null) m_ExitDelegate = Exit;

			if (m_AppBar.InvokeRequired)
			{
				m_AppBar.BeginInvoke(m_ExitDelegate, coreExit);
				return;
			}

			m_OnExitMethod = true;
			m_AppBar.Close();
			// A cancelled close leaves the form visible, so this branch is skipped and the
			// application keeps running.
			if (!m_AppBar.Visible)
			{
				SuspendDesktopAlerts = true;
				OnAceApplicationEvent(AceApplicationEventType.ApplicationExit, null, null);
				if (coreExit && IsLocalServer)
				{
					m_AceRestart.CloseAttachedProcess();
				}
				Application.Exit();
			}

			m_OnExitMethod = false;
		}

		public void ProviderCommand(Object s)
		{
			String cmd = s as String;
			if (cmd == null) return;
			Logger.WriteVerbose("ProviderCommand {0}", cmd);
			CoreClient.Instance.ProviderCommand(cmd);
		}

		/// <summary>
		/// Disconnects before asking for new connection data and keeps offering the dialog until
		/// ReinitConnection succeeds. Cancel returns while the client is still disconnected, and
		/// the registry is written only after a successful reconnect.
		/// </summary>
		public void OpenFindCoreWindow()
		{
			FindCoreUrl ret = CoreUrlHelper.ShowFindCoreUrlForm(m_Options, IsSupportLocalCore());
			if (ret.Result == DialogResult.OK)
			{
				CoreClient.Instance.DisconnectFromCore();
				SetClientUpdateInterval(ret.IsLocal, ret.IsInternet);
				while (!CoreClient.Instance.ReinitConnection(ret.IISUrl, ret.CoreUrl, ret.UserId, "ace", ret.Password))
				{
					String iisError = TranslateWebErrorToHeb(CoreClient.Instance.GetInternetConnectionLastError());
					MessageBox.Show(iisError, "שגיאה", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
					ret = CoreUrlHelper.ShowFindCoreUrlForm(m_Options, IsSupportLocalCore());
					if (ret.Result != DialogResult.OK) return;
				}
				WriteConnectionDataToRegistry(ret.IISUrl, ret.CoreUrl, ret.UserId, ret.Password);
			}
		}

		/// <summary>
		/// A local core gets 500 ms updates, 100 ms forced updates and 100 search results. Any
		/// other core gets 1000 and 500 ms, with 50 results for remote and 20 for internet.
		/// Example: a remote non-internet core gives 1000 / 500 / 50.
		/// </summary>
		void SetClientUpdateInterval(bool local, bool isInternet)
		{
			int interval = 500;
			int forceInterval = 100;
			if (!local)
			{
				// remote or internet
				interval = 1000;
				forceInterval = 500;
			}
			AocHistUser.CoreUpdateInterval = interval;
			AocItemTradesClient.CoreUpdateInterval = interval;
			AocHistUser.ForceUpdateInterval = forceInterval;
			int maxItemCount = 50;
			if (local)
			{
				maxItemCount = 100;
			}
			else
			{
				if (isInternet)
				{
					maxItemCount = 20;
				}
			}
			CoreClient.Instance.MaxItemSearchResult = maxItemCount;

		}

		/// <summary>
		/// Unknown commands are ignored. "OpenAlert" needs parm as exactly two comma-separated
		/// parts, item id then template, each trimmed.
		/// </summary>
		public void MenuCommand(Object sender, String cmd, String parm)
		{
			switch (cmd)
			{
				case "CopySamplesFiles":
				case "CopySamplesToCommon":
					CopySamplesFiles();
					break;
				case "OpenThubAceFolder":
					OpenThubAceFolder();
					break;
				case "DefineParameter":
					DefineParameter();
					break;
				case "OpenAlertsList":
					OpenAlertsList();
					break;
				case "OpenAlert":
					if (String.IsNullOrEmpty(parm)) break;
					String[] par = parm.Split(new[] { ',' });
					if (par.Length != 2) break;
					OpenAlert(par[0].Trim(), par[1].Trim());
					break;
				case "OpenAlertsOccurredLog":
					OpenAlertsOccurredLog();
					break;
				case "RunLocalCore":
					// Returns, doing nothing, in remote-only mode.
					if (m_Options.RemoteCoreOnly) return;
					TryStartServer();
					break;

				case "OpenFindCoreWindow":
					OpenFindCoreWindow();
					break;

				case "OpenInflationSetDialog":
					AceBase.OpenInflationSetDialog();
					break;

				case "OpenChatControl":
					OpenChatControl();
					break;

				case "LoadDefaultLayout":
					LoadDefaultLayout();
					break;
				case "LoadPrevVersionLayout":
					LoadPrevVersionLayout();
					break;
				case "OpenFolder":
					if (!String.IsNullOrEmpty(parm))
					{
						OpenFolderForMenu(parm);
					}
					break;
				case "MachineState":
					ShowMachineStateForm();
					break;
				case "LoadM2kLayout":
					LoadM2kLayout();
					break;
				case "AutoLoadM2kLayout":
					AutoLoadM2kLayout();
					break;
				case "PortfolioSnapshot":
					{
						// The target is the frame window of a splitter panel, otherwise a
						// notebook, otherwise the sender itself if it is a Control.
						MziSplitterPanel mzs = sender as MziSplitterPanel;
						MziNotebook mzb = sender as MziNotebook;
						Control c = mzs != null ? MziFrameWin.GetAceFrameWin(mzs) : mzb;
						if (c == null) c = sender as Control;
						DetailsWindow.Instance.Show(c, null, DetailsWindowType.Snapothot,  false);
						break;
					}
				case "StartFile":
					StartFileCommand(parm);
					break;
				case "RegisterAddin":
					StartAddinRegister();
					break;
				case "OpenItemChooser":
					OpenItemChooserMenuCmd(parm);
					break;
				case "Style":
					ShowStyleDialog(sender);
					break;
				case "StyleCR":
					ShowColorRefDialog(sender);
					break;
				case "ResetSkin":
					DeleteUserSkinFile();
					break;
				case "ExpandItem":
				case "ExpandItemAlt":
				{
					MziSplitterPanel mzs = sender as MziSplitterPanel;
					MziNotebook mzb = sender as MziNotebook;
					Control c = mzs != null ? MziFrameWin.GetAceFrameWin(mzs) : mzb;
					if (c == null) c = sender as Control;
					AceBase.ExpandItem(c, parm, cmd == "ExpandItemAlt");
					break;
				}
			}
		}

		/// <summary>
		/// Deletes the user copy of the current skin file and every .css file in the user Skins\css
		/// folder. Each failure is logged. Then the bare skin file name is handed back to the
		/// options.
		/// </summary>
		void DeleteUserSkinFile()
		{
			String fname = AceSkinManager.Instance.CurrentSkin.SkinPath;
			fname = Path.GetFileName(fname);
			bool success = AceFile.Instance.TryDelUserFile(null, "Skins", fname);
			if (!success)
			{
				Logger.WriteWarning("Failed to delete user skin file {0}", fname);
			}
			try
			{
				String spath = Path.Combine(AceFile.Instance.UserAppData, "Skins\\css");
				foreach (String f in Directory.EnumerateFiles(spath, "*.css"))
				{
					File.Delete(f);
				}
			}
			catch(Exception e)
			{
				Logger.WriteException(e, "Failed to delete user css file(s)");
			}
			m_Options.SetSkinFileName(fname);
		}

		String GetUserSkinPath()
		{
			String fname = AceSkinManager.Instance.CurrentSkin.SkinPath;
			fname = Path.GetFileName(fname);
			return Path.Combine(AceFile.Instance.UserAppData, "Skins", fname);
		}

		/// <summary>
		/// Matching is case-insensitive. Null, empty or unrecognized text maps to FrameMode.
		/// </summary>
		ItemChooserMode StringToItemChooserMode(String s)
		{
			if (String.IsNullOrEmpty(s)) return ItemChooserMode.FrameMode;
			switch (s.ToLower())
			{
				case "gridchainmode":
					return ItemChooserMode.GridChaingMode;
				case "findmode":
					return ItemChooserMode.FindMode;
				case "selectmode":
					return ItemChooserMode.SelectMode;
				default:
					return ItemChooserMode.FrameMode;
			}
		}

		public void OpenItemChooserMenuCmd(string parm)
		{
			MziMesh mzm = MziControlHelper.GetMeshAtPoint(Cursor.Position);
			if (mzm == null) return;
			MziPage mzp = MziPage.GetPage(mzm);
			if (mzp == null) return;
			OpenItemChooser(mzp, StringToItemChooserMode(parm));
		}

		/// <summary>
		/// Builds a dynamic menu entry for "RunLocalCore" only and returns null for every other
		/// parm.
		/// </summary>
		public AocAttribsList GetMenu(String parm)
		{
			if (parm != "RunLocalCore")
			{
				return null;
			}
			AocAttribsList l = new AocAttribsList();
			Dictionary<String, Object> a = new Dictionary<string, object>();
			a.Add("name", "RunLocalCore");
			a.Add("command", "RunLocalCore");
			a.Add("text", "הפעל שרת נתונים מחדש");
			Image img = ImageLoader.Load("restart.png", true);
			a.Add("image", img);
			bool enabled = !m_Options.IsInternetCore && !m_Options.RemoteCoreOnly;
			// Available only when the options allow a local core and no process named "core" is
			// running.
			a.Add("available", enabled && CanRunLocalCore());
			l.Add(a);
			return l;
		}

		/// <summary>
		/// Keys match case-insensitively. Null, empty and unknown keys return null, and boolean
		/// results come back boxed.
		/// </summary>
		public Object GetProperty(String prop)
		{
			if (String.IsNullOrEmpty(prop))
			{
				return null;
			}
			switch (prop.ToLower())
			{
				case "isinternetserver":
					return m_Options.IsInternetCore;
				case "islocalserver":
					return IsLocalServer;
				case "isremoteserver":
					return !m_Options.IsInternetCore && m_Options.RemoteCoreOnly;
				case "hasprevlayout":
					return HasPrevVersionLayout;
				case "singlescreen":
					return LayoutScreens.Count <= 1;
				case "canrestartm2k":
					return this.CanRestartM2k;
				case "fileexist2020":
					return this.FileExist2020;
				case "ischatserver":
					return !String.IsNullOrEmpty(CoreClient.Instance.GetChatUrl());
				case "istrading":
					return m_Options.TradingMode != TradingModeOptions.Nothing;
				case "isuserskin":
					return File.Exists(GetUserSkinPath());
				case "hasprovident":
					return m_Options.ProvidentFunds;
				default:
					return null;
			}
		}

		/// <summary>
		/// Derived from the options alone, not from the URL the client is actually connected to.
		/// </summary>
		public bool IsLocalServer
		{
			get { return !m_Options.IsInternetCore && !m_Options.RemoteCoreOnly; }
		}

		/// <summary>
		/// Any running process named "core" counts as a local core already running.
		/// </summary>
		private bool CanRunLocalCore()
		{
			if (m_Options.RemoteCoreOnly)
			{
				return false;
			}
			return Process.GetProcessesByName("core").Length == 0;
		}

		/// <summary>
		/// Cancel aborts. Yes turns automatic registration on, and any other result turns it off;
		/// registration then runs either way.
		/// </summary>
		void StartAddinRegister(bool silent = false)
		{
			if (AceBar == null) return;
			AddinRegisterWin w = new AddinRegisterWin();

			w.ExcelAddinAutoRegister = m_Options.ExcelAddinAutoRegister;
			DialogResult res = w.ShowDialog(AceBar);
			if (res == DialogResult.Cancel) return;
			m_Options.ExcelAddinAutoRegister = (res == DialogResult.Yes);
			DoAddinRegister(silent);
		}

		/// <summary>
		/// Needs the add-in folder together with AceExcelAddIn.dll and adxregistrator.exe in it.
		/// The current directory is switched to that folder for the registrator run and then
		/// restored. silent suppresses the message boxes but not the logging.
		/// </summary>
		private void DoAddinRegister(bool silent = false)
		{
			Logger.WriteInfo("AddinRegistry: Do AddinRegistry");
			String addinFolder = ExcelAddInUtil.GetAddinIstallFolder();
			if (addinFolder == null || !Directory.Exists(addinFolder))
			{
				return;
			}

			String addinRegProgram = "adxregistrator.exe";
			if (!File.Exists(Path.Combine(addinFolder, "AceExcelAddIn.dll"))
				|| !File.Exists(Path.Combine(addinFolder, addinRegProgram)))
			{
				Logger.WriteError("AddinRegistry: AceExcelAddIn.dll file not found");
				if (!silent)
				{
					StopSplashScreen();
					AceMessageBox.Show("שגיאה", "חסרים קבצים לתוסף אקסל");
				}
				return;
			}

			// If reading the current directory fails, the restore at the end falls back to RunDir.
			String oldDir = AceFile.Instance.RunDir;
			try
			{
				oldDir = Directory.GetCurrentDirectory();
				Directory.SetCurrentDirectory(addinFolder);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "AddinRegistry: fail to change dir to " + addinFolder);
				if (!silent)
				{
					StopSplashScreen();
					AceMessageBox.Show("שגיאה", "שאיאה בהרצת רישום תוסף אקסל");
				}
				Directory.SetCurrentDirectory(AceFile.Instance.RunDir);
				return;
			}
			// Registers the add-in DLL for the current user only.
			String prmstr = "/install=\"AceExcelAddIn.dll\" /privileges=user";
			try
			{
				int er = Aoc.Misc.Misc.RunSilentProg(addinRegProgram, prmstr, false);
				Logger.WriteInfo("AddinRegistry: {0} ret={1}", addinRegProgram, er);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "AddinRegistry: fail to run adxregistrator program");
				if (!silent)
				{
					StopSplashScreen();
					AceMessageBox.Show("שגיאה", "שאיאה בהרצת רישום תוסף אקסל");
				}
			}
			Directory.SetCurrentDirectory(oldDir);
		}

		/// <summary>
		/// A relative path is taken from RunDir, and a missing file is reported to the user.
		/// Process.Start opens the file with its associated program, and failures are only logged.
		/// </summary>
		private void StartFileCommand(String file)
		{
			if (String.IsNullOrEmpty(file))
			{
				return;
			}
			string filePath = file;
			if (!Path.IsPathRooted(filePath))
			{
				filePath = Path.Combine(AceFile.Instance.RunDir, filePath);
			}
			if (!File.Exists(filePath))
			{
				AceMessageBox.Show("מגמה 2020", String.Format("קובץ לא קיים: {0}", file));
				return;
			}
			try
			{
				Process.Start(filePath);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, String.Format("could not start file {0} from command line", file));
			}
		}

		public override System.Xml.XmlElement GetXmlElement(System.Xml.XmlDocument doc)
		{
			return InternalGetXmlElement(doc);
		}

		/// <summary>
		/// Writes attributes, zones, notebooks referenced by zones, open extra windows, pages
		/// referenced by those notebooks, controls those pages need, then layout screens. Each step
		/// filters on ids collected in the step before it, so the order cannot change.
		/// </summary>
		XmlElement InternalGetXmlElement(XmlDocument doc)
		{
			XmlElement root = doc.CreateElement("Solvelin.Ace.UI.AceApplication");

			root.SetAttribute("LazyLoading", LazyLoading.ToString());
			root.SetAttribute("Version", Version.ToString());
			root.SetAttribute("LayoutVersion", Convert.ToString(LayoutVersion));

			XmlElement zel = doc.CreateElement("ZoneCollection");
			// Element names come from the runtime type full names, which the loader's XPath
			// expressions match literally.
			XmlElement zcn = doc.CreateElement(m_ZoneCollection.GetType().FullName);
			if (ZoneCollection.SelectedZone != null)
			{
				zcn.SetAttribute("SelectedZone", ZoneCollection.SelectedZone.Id);
			}
			zel.AppendChild(zcn);
			root.AppendChild(zel);

			if (m_ZoneCollection == null)
			{
				return root;
			}

			HashSet<String> bookids = new HashSet<string>();

			foreach (MziZone zone in m_ZoneCollection)
			{
				zcn.AppendChild(zone.GetXmlElement(doc));
				foreach (MziNotebookView dv in zone.WindowViewCollection)
				{
					if (dv.MziNotebook != null)
					{
						bookids.Add(dv.MziNotebook.Id);
					}
				}
			}

			// WindowCollection
			XmlElement wl = doc.CreateElement("WindowCollection");
			XmlElement wcl = doc.CreateElement(m_MziNotebookCollection.GetType().FullName);
			wl.AppendChild(wcl);
			root.AppendChild(wl);
			HashSet<String> pageids = new HashSet<string>();
			// Notebooks not referenced by any zone view are left out of the saved file.
			foreach (MziNotebook win in m_MziNotebookCollection)
			{
				if (!bookids.Contains(win.Id))
				{
					continue;
				}
				wcl.AppendChild(win.GetXmlElement(doc));
				foreach (MziPageView mp in win.PageViewCollection)
				{
					if (mp.MziPage != null)
					{
						pageids.Add(mp.MziPage.Id);
					}
				}
			}

			// Extra windows
			XmlElement ewl = doc.CreateElement("ExtraWindowCollection");
			XmlElement ewcl = doc.CreateElement(ExtraWindowCollection.GetType().FullName);
			ewl.AppendChild(ewcl);
			root.AppendChild(ewl);
			// Closed extra windows are not saved.
			foreach (ExtraWindow window in ExtraWindowCollection)
			{
				if (window.WindowStatus == ExtraWindow.Status.Closed)
				{
					continue;
				}
				ewcl.AppendChild(window.GetXmlElement(doc));
			}

			// PageCollection
			XmlElement pgl = doc.CreateElement("PageCollection");
			XmlElement pgcl = doc.CreateElement(PageCollection.GetType().FullName);
			HashSet<String> cids = new HashSet<string>();

			HashSet<String> pagesdone = new HashSet<string>();

			// Only pages shown in a saved notebook are written. A repeated page id is logged and
			// skipped.
			foreach (MziPage pg in PageCollection)
			{
				if (!pageids.Contains(pg.Id))
				{
					continue;
				}
				if (pagesdone.Contains(pg.Id))
				{
					Aoc.Logger.WriteWarning("InternalGetXmlElement(): Duplicate page id {0}", pg.Id);
					continue;
				}
				pagesdone.Add(pg.Id);
				
				XmlElement pe = pg.GetXmlElement(doc);
				MziControlCollection.SetRequiredControlsFromPage(pe, cids);
				pgcl.AppendChild(pe);
			}
			pgl.AppendChild(pgcl);
			root.AppendChild(pgl);
		
			// LoadedControls
			XmlElement ctrp = doc.CreateElement("LoadedControls");
			XmlElement ctrl = doc.CreateElement(LoadedControls.GetType().FullName);
			ctrp.AppendChild(ctrl);
			// Controls that return null XML are skipped.
			foreach (IMziControl c in LoadedControls)
			{
				if (!cids.Contains(c.Id))
				{
					continue;
				}
				XmlElement cel = c.GetXmlElement(doc);
				if (cel != null)
				{
					ctrl.AppendChild(cel);
				}
			}
			root.AppendChild(ctrp);

			// LayoutScreens
			XmlElement lst = doc.CreateElement("LayoutScreens");
			// Current screens were recorded by SetLayoutScreens before saving, so the file holds
			// the monitor setup it was saved on.
			lst.AppendChild(LayoutScreens.GetXmlElement(doc));
			root.AppendChild(lst);
			return root;
		}


		/// <summary>
		/// SaveLayoutBegin is raised before serializing, and each return path after it raises
		/// SaveLayoutEnd. With no path given, it writes LayoutDir\Layout.ace.
		/// </summary>
		public void SaveLayout(bool cleanOrphans, string layoutFilePath)
		{

			NotifyMessage n = new NotifyMessage("שומר פרישה");

			// Maximized controls are restored and jump-outs closed first, so the serialized
			// geometry is the normal layout.
			MziGui.RestoreMaximizedMziControl();
			MziGui.CloseAllJumpouts();
			n.Refresh();

			// Free memory
			CollectMemory();

			// Update layout screens
			SetLayoutScreens();

			if (String.IsNullOrEmpty(layoutFilePath)){
				layoutFilePath = LayoutDir + @"\Layout.ace";
			}
			
			OnAceApplicationEvent(AceApplicationEventType.SaveLayoutBegin, null, null);
			XmlDocument doc = new XmlDocument();
			XmlElement root = null;
			try
			{
				root = GetXmlElement(doc);
			}
			catch (Exception e)
			{
				OnAceApplicationEvent(AceApplicationEventType.SaveLayoutEnd, null, null);
				n.Close();
				NotifySaveFailure(e);
				return;
			}
			doc.AppendChild(root);

			// The options decide whether AceFile keeps its own backups when overwriting.
			bool success = AceFile.Instance.TryWriteUserXmlFile(null, doc, layoutFilePath, m_Options.LayoutOptions.SaveLayoutBackups);

			if (!success)
			{
				OnAceApplicationEvent(AceApplicationEventType.SaveLayoutEnd, null, null);
				n.Close();
				NotifySaveFailure(new Aoc.AceException("Unable to save layout file {0}.", layoutFilePath));
				return;
			}

			// A timestamped copy goes into the Backup folder. Its size change wakes the watcher,
			// which prunes old backups.
			String bt = DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss");
			String backupFile = Path.Combine(LayoutBackupFolder, String.Format("layout{0}.ace", bt));
			if(AceFile.Instance.TryCopyFile(null, layoutFilePath, backupFile))
			{
				Logger.WriteInfo("Backup layout file (to {0})", Path.GetFileName(backupFile));
			}
			else
			{
				Logger.WriteInfo("Layout fail to backup file.");
			}
			// Dirty is cleared only after a successful write.
			Dirty = false;
			OnAceApplicationEvent(AceApplicationEventType.SaveLayoutEnd, null, null);
			n.Close();
		}

		/// <summary>
		/// With no file name it asks for one. The file must exist and have an AceZoneLayout root.
		/// Each failure leaves a single error text that is shown at the end.
		/// </summary>
		public void LoadSingleZone(string filename)
		{
			if (String.IsNullOrEmpty(filename))
			{
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Filter = "ACE files (*.ace)|*.ace|All files (*.*)|*.*";
				ofd.InitialDirectory = UserLayoutFolder;
				ofd.Title = "בחר קובץ תצורה";
				ofd.FilterIndex = 0;
				ofd.RestoreDirectory = true;

				if (ofd.ShowDialog() != DialogResult.OK)
				{
					return ;
				}

				filename = ofd.FileName;
			}
	
			if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
				return ;
			
			Logger.WriteInfo("Loading zone {0}", filename);
			XmlDocument doc = new XmlDocument();
			String err = String.Empty;
			bool ok = AceFile.Instance.TryReadUserXmlFile(null, doc, filename);
			if (!ok)
			{
				err = "Failed to read zone file";
			}
			else if (doc.DocumentElement.Name != "AceZoneLayout")
			{
				err = String.Format("{0} \nThis file is not a zone layout", filename);
			}
			else
			{
				try
				{
					if (!ZoneFromXmlElement(doc.DocumentElement))
					{
						err = "Failed to load single zone layout";
					}
				}
				catch (Exception e)
				{
					err = "Exception while loading zone layout";
					Logger.WriteException(e);
				}
			}
			if (err != String.Empty)
			{
				AceMessageBox.Show("שגיאה", err);
			}
		}

		/// <summary>
		/// Tries cap, then cap1, cap2 and so on, up to 100 attempts, and returns null when all are
		/// taken. Example: with "Main" and "Main1" present, the second pass sets "Main2", which is
		/// free and is returned.
		/// </summary>
		string GetUniqueZoneCaption(string cap)
		{
			// Get existing zone captions
			HashSet<String> czones = new HashSet<string>();
			foreach (MziZone z in m_ZoneCollection)
			{
				czones.Add(z.Caption);
			}
			int n = 0;
			string sc = cap;
			for (int i=0; i < 100; i++)
			{
				n++;
				if (!czones.Contains(sc))
				{
					return sc;
				}
				sc = cap + n.ToString();
			}
			return null;
		}


		/// <summary>
		/// Tries "prefix_" plus a random number from 0 to 99999, for example "ctrl_4821", until the
		/// id is not in allids, and throws after 10000 tries. It does not add the id to allids, so
		/// callers do that themselves.
		/// </summary>
		string GetUniqueId(Random rand, string prefix, HashSet<String> allids)
		{
			int count = 0;
			string newid;
			do
			{
				count++;
				if (count > 10000)
				{
					Aoc.AceLogger.WriteCriticalError("Something very wrong! - Unable to find unique id");
					throw new Aoc.AceException("Impossible to find unique Id");
				}
				int rn = (int)(rand.NextDouble() * 100000);
				newid = prefix + "_" + rn.ToString();
			} 
			while (allids.Contains(newid));
			return newid;
		}


		/// <summary>
		/// Imports an exported zone next to the current ones. Every id that could collide is
		/// reassigned, and references inside the XML are rewritten before any object is built.
		/// Controls, then pages and notebooks are loaded and added, then the zone, which becomes
		/// selected. A missing page or notebook section returns false before anything is added.
		/// </summary>
		bool ZoneFromXmlElement(XmlElement root)
		{
			XmlElement proto = (XmlElement)root.SelectSingleNode("Solvelin.Ace.UI.MziZone"); 
			if (proto == null)
			{
				return false;
			}

			// One Random instance serves all the ids in one import, so ids generated within the
			// same tick do not repeat a seed.
			Random rand = new Random();
			// Get existing zone ids
			HashSet<String> zoneIds = new HashSet<string>();
			foreach (MziZone z in m_ZoneCollection)
			{
				zoneIds.Add(z.Id);
			}
			string newid = GetUniqueId(rand, "zone", zoneIds);
			// set the zone's new id;
			proto.SetAttribute("Id", newid);

			// A null caption (when 100 numbered variants are taken) aborts the import.
			string sc = proto.GetAttribute("Caption");
			sc = GetUniqueZoneCaption(sc);
			if (sc == null)
			{
				Aoc.Logger.WriteError("No unique zone caption can be found!");
				return false;
			}
			proto.SetAttribute("Caption", sc);

			// The zone takes those controls ...
			string oldid;
			// Existing control ids are gathered first, so new control ids cannot collide with
			// loaded controls.
			XmlElement cel = (XmlElement)root.SelectSingleNode("LoadedControls/Solvelin.Ace.UI.MziControlCollection");
			HashSet<String> ctr = new HashSet<string>();
			foreach (IMziControl c in LoadedControls)
			{
				ctr.Add(c.Id);
			}
			Dictionary<String,String> ctrids = new Dictionary<string, string>();
			MziControlCollection cctrl = new MziControlCollection();
			
			{
				if (cel != null)
				{
					foreach (XmlNode ctn in cel.ChildNodes)
					{
						XmlElement c = ctn as XmlElement;
						if (c != null)
						{
							oldid = c.GetAttribute("Id");
							newid = GetUniqueId(rand, "ctrl", ctr);
							ctr.Add(newid);
							// Only the first mapping for a repeated old control id is kept, but
							// every element still gets a new id of its own.
							if (!ctrids.ContainsKey(oldid))
							{
								ctrids.Add(oldid, newid);
							}
							c.SetAttribute("Id", newid);
						}
					}
				}
				// ... and those pages
				XmlNode pgn = root.SelectSingleNode("PageCollection/Solvelin.Ace.UI.MziPageCollection"); 
				if (pgn == null)
				{
					return false;
				}
				HashSet<String> pgs = new HashSet<string>();
				foreach (MziPage p in this.PageCollection)
				{
					pgs.Add(p.Id);
				}
				foreach (XmlNode cctn in pgn)
				{
					XmlElement cct = cctn as XmlElement;
					if (cct != null)
					{
						oldid = cct.GetAttribute("Id");
						// Page ids share ctrids with controls, so FixupPageControls below can map
						// control references inside the page.
						newid = GetUniqueId(rand, "page", pgs);
						pgs.Add(newid);
						ctrids.Add(oldid, newid);
						cct.SetAttribute("Id", newid);

						XmlNode mesh = cct.SelectSingleNode("MziMesh/Solvelin.Ace.UI.MziMesh");
						if (mesh != null)
						{
							// remove link to control - will default to the left top
							mesh.Attributes.RemoveNamedItem("ActivePanelId");
						}

						// Controls were mapped in the loop above, so control references inside
						// this page can be rewritten now.
						FixupPageControls(cct, ctrids);

					}
				}

				// ... and these notebooks (aka windows) 
				XmlNode ntbp = root.SelectSingleNode("WindowCollection/Solvelin.Ace.UI.MziNotebookCollection"); 
				if (ntbp == null)
				{
					return false;
				}
				HashSet<String> books = new HashSet<string>();
				foreach (MziNotebook b in this.m_MziNotebookCollection)
				{
					books.Add(b.Id);
				}
				foreach (XmlNode nctn in ntbp)
				{
					XmlElement nct = nctn as XmlElement;
					if (nct != null)
					{
						oldid = nct.GetAttribute("Id");
						// Notebook page views are remapped to the new page ids added to ctrids
						// above.
						newid = GetUniqueId(rand, "book", books);
						books.Add(newid);
						ctrids.Add(oldid, newid);
						nct.SetAttribute("Id", newid);
						XmlNodeList bpvl = nct.SelectNodes("PageViewCollection/Solvelin.Ace.UI.MziPageViewCollection/Solvelin.Ace.UI.MziPageView");
						foreach (XmlNode bp in bpvl)
						{
							XmlElement bpv = bp as XmlElement;
							if (bpv == null) continue;
							string oldmp = bpv.GetAttribute("MziPage");
							if (ctrids.ContainsKey(oldmp))
							{
								bpv.SetAttribute("MziPage", ctrids[oldmp]);
							}
						}
					}
				}

				// The zone's notebook views switch to the new notebook ids.
				XmlNodeList zel = root.SelectNodes("Solvelin.Ace.UI.MziZone/WindowViewCollection/Solvelin.Ace.UI.MziNotebookViewCollection/Solvelin.Ace.UI.MziNotebookView");
				foreach (XmlNode zeln in zel)
				{
					XmlElement ze = zeln as XmlElement;
					if (ze == null) continue;
					string oldmz = ze.GetAttribute("MziNotebook");
					if (ctrids.ContainsKey(oldmz))
					{
						ze.SetAttribute("MziNotebook", ctrids[oldmz]);
					}
				}
			}

			// add control colection
			{
				// Controls load only after all their ids have been rewritten in the XML.
				if (cel != null)
				{
					cctrl.LoadFromElement(cel);
				}
			}

			{
				// Load pages
				XmlElement pge = (XmlElement)root.SelectSingleNode("PageCollection/Solvelin.Ace.UI.MziPageCollection");
				MziPageCollection pgc = new MziPageCollection();
				pgc.LoadFromElement(pge);

				// Include all the pages into page collection
				foreach (MziPage mp in pgc)
				{
					m_AcePageCollection.Add(mp);
				}
			}

			{
				// Load notebooks
				XmlElement ntb = (XmlElement)root.SelectSingleNode("WindowCollection/Solvelin.Ace.UI.MziNotebookCollection");
				MziNotebookCollection nbc = new MziNotebookCollection();
				nbc.LoadFromElement(ntb);

				// Include all the notebooks into notebook collection
				foreach (MziNotebook mb in nbc)
				{
					m_MziNotebookCollection.Add(mb);
				}
			}

			// The zone is built last, because its notebook views refer to notebooks that must
			// already be in the collection.
			MziZone newZone = new MziZone();
			newZone.LoadFromElement(proto);
			m_ZoneCollection.Add(newZone);
			m_ZoneCollection.SelectedZone = newZone;
			return true;
		}

		/// <summary>
		/// Suggests a file name made from a fixed prefix and the zone caption, and refuses to save
		/// into the system folder.
		/// </summary>
		public void SaveCurrentZone()
		{
			MziZone z = ZoneCollection.SelectedZone;
			if (z == null)
			{
				return;
			}
			string fx = "אזור_" + z.Caption + ".ace";
			SaveFileDialog ofd = new SaveFileDialog();
			ofd.Filter = "ACE files (*.ace)|*.ace|All files (*.*)|*.*";
			ofd.InitialDirectory = UserLayoutFolder;
			ofd.FileName = fx;
			ofd.Title = "בחר קובץ בו תשמר הפרישה";
			ofd.OverwritePrompt = true;	
			ofd.FilterIndex = 0;
			ofd.RestoreDirectory = true;

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				fx = ofd.FileName;
				if (String.IsNullOrEmpty(fx))
				{
					return;
				}
				if (AceFile.Instance.IsSysPath(fx))
				{
					String msg = "לא ניתן לשמור קבצים למחיצת " + AceFile.Instance.RunDir;
					AceMessageBox.Show(this.Caption, msg);
					return;
				}
				SaveZone(z, fx);
			}
		}

		/// <summary>
		/// Mirrors InternalGetXmlElement for a single zone under an AceZoneLayout root, without
		/// extra windows or layout screens. Here a duplicate page id throws, and the catch turns it
		/// into a save-failure message.
		/// </summary>
		void SaveZone(MziZone z, string filename)
		{
			Logger.WriteInfo("Saving zone {0}: ", z.Caption);
			NotifyMessage n = new NotifyMessage("שומר אזור " + z.Caption);
			MziGui.RestoreMaximizedMziControl();
			MziGui.CloseAllJumpouts();
			n.Refresh();
			// Free memory
			CollectMemory();
			XmlDocument doc = new XmlDocument();

			// The root name marks a single-zone file for LayoutFromFile and LoadSingleZone.
			XmlElement root = doc.CreateElement("AceZoneLayout");
			try
			{
				root.SetAttribute("Caption", z.Caption);
				root.SetAttribute("LayoutVersion", Convert.ToString(LayoutVersion));
				XmlElement zel = z.GetXmlElement(doc);
				root.AppendChild(zel);

				HashSet<String> bookids = new HashSet<string>();
				foreach (MziNotebookView dv in z.WindowViewCollection)
				{
					if (dv.MziNotebook != null)
					{
						bookids.Add(dv.MziNotebook.Id);
					}
				}

				// WindowCollection
				XmlElement wl = doc.CreateElement("WindowCollection");
				XmlElement wcl = doc.CreateElement(m_MziNotebookCollection.GetType().FullName);
				wl.AppendChild(wcl);
				root.AppendChild(wl);
				HashSet<String> pageids = new HashSet<string>();
				foreach (MziNotebook win in m_MziNotebookCollection)
				{
					if (!bookids.Contains(win.Id)) continue;
					wcl.AppendChild(win.GetXmlElement(doc));
					foreach (MziPageView mp in win.PageViewCollection)
					{
						if (mp.MziPage != null)
						{
							pageids.Add(mp.MziPage.Id);
						}
					}
				}

				// PageCollection
				XmlElement pgl = doc.CreateElement("PageCollection");
				XmlElement pgcl = doc.CreateElement(PageCollection.GetType().FullName);
				HashSet<String> cids = new HashSet<string>();

				HashSet<String> pagesdone = new HashSet<string>();

				foreach (MziPage pg in PageCollection)
				{
					if (!pageids.Contains(pg.Id))
					{
						continue;
					}
					if (pagesdone.Contains(pg.Id))
					{
						throw new Aoc.AceException("Duplicate page id {0}", pg.Id);
					}
					pagesdone.Add(pg.Id);
					XmlElement pe = pg.GetXmlElement(doc);
					MziControlCollection.SetRequiredControlsFromPage(pe, cids);
					pgcl.AppendChild(pe);
				}
				pgl.AppendChild(pgcl);
				root.AppendChild(pgl);

				// LoadedControls
				XmlElement ctrp = doc.CreateElement("LoadedControls");
				XmlElement ctrl = doc.CreateElement(LoadedControls.GetType().FullName);
				ctrp.AppendChild(ctrl);
				foreach (IMziControl c in LoadedControls)
				{
					if (!cids.Contains(c.Id))
					{
						continue;
					}
					XmlElement cel = c.GetXmlElement(doc);
					ctrl.AppendChild(cel);

				}
				root.AppendChild(ctrp);
			}
			catch (Exception e)
			{
				n.Close();
				NotifySaveFailure(e);
				return;
			}
			doc.AppendChild(root);

			bool success = AceFile.Instance.TryWriteUserXmlFile(null, doc, filename);

			if (!success)
			{
				n.Close();
				NotifySaveFailure(new Aoc.AceException("Unable to save layout file {0}.", filename));
			}
			n.Close();
		}

		/// <summary>
		/// Logs the exception and shows its full text to the user.
		/// </summary>
		private static void NotifySaveFailure(Exception ex)
		{
			Aoc.Logger.WriteException(ex,"Failed to save layout file");
			AceMessageBox.Show("בעייה בטיפול בקבצים", "Unable to save layout file.\n" + ex.ToString());
		}

		/// <summary>
		/// Writes a timestamped copy of the current layout into LayoutDir and returns its file
		/// name, or null on failure. AdjustLayoutToScreen relies on the null to cancel changes.
		/// </summary>
		public string SaveBackupLayout(bool cleanOrphans)
		{
			MziGui.RestoreMaximizedMziControl();
			MziGui.CloseAllJumpouts();
			CollectMemory();
			String bt = DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss");
			String fname = String.Format("layout{0}.ace", bt);
			OnAceApplicationEvent(AceApplicationEventType.SaveLayoutBegin, null, null);
			XmlDocument doc = new XmlDocument();
			XmlElement root = GetXmlElement(doc);
			doc.AppendChild(root);

			// Storing backup or default layout file in user's configuration folder -> ~/Apllication data/Layouts
			bool success = AceFile.Instance.TryWriteUserXmlFile(null, doc, LayoutDir, fname);

			if (!success)
			{
				OnAceApplicationEvent(AceApplicationEventType.SaveLayoutEnd, null, null);
				AceMessageBox.Show("בעייה בטיפול בקבצים", "Unable to save backup for layout file.\n");
				return null;
			}
			Dirty = false;
			OnAceApplicationEvent(AceApplicationEventType.SaveLayoutEnd, null, null);
			return fname;
		}

		/// <summary>
		/// An empty dialog name falls back to LayoutDir\Layout.ace. A path in the system folder is
		/// refused.
		/// </summary>
		public void SaveLayoutAs(bool cleanOrphans)
		{
			SaveFileDialog ofd = new SaveFileDialog();
			ofd.Filter = "ACE files (*.ace)|*.ace|All files (*.*)|*.*";
			ofd.InitialDirectory = UserLayoutFolder;
			ofd.Title = "בחר קובץ בו תשמר הפרישה";
			ofd.OverwritePrompt = true;
			ofd.FilterIndex = 0;
			ofd.RestoreDirectory = true;

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				string f = ofd.FileName;
				if (String.IsNullOrEmpty(f))
				{
					f = LayoutDir + @"\Layout.ace";
				}
				if (AceFile.Instance.IsSysPath(f))
				{
					String msg = "לא ניתן לשמור קבצים למחיצת " + AceFile.Instance.RunDir;
					AceMessageBox.Show(this.Caption, msg);
					return;
				}
				SaveLayout(cleanOrphans, f);
			}

		}
		#endregion

		#region options
		void HandleOptionsPropertyChanged(object sender, System.EventArgs e)
		{
			SaveOptions();
		}
		void HandleOptionsPropertyWithInfo(object sender, PropertyEventArgs e)
		{
			MziGui.OnAceApplicationEvent(AceApplicationEventType.AfterOptionsSet, e.Name, e.Value);
		}

		/// <summary>
		/// A failed options save shows a message, except in silent-exit mode where it is only
		/// logged.
		/// </summary>
		public void SaveOptions()
		{
			bool ok = m_Options.SaveOptions();
			if (!ok)
			{
				if (!SilentExit)
				{
					AceMessageBox.Show("בעייה בטיפול בקבצים", "Unable to save options file");
				}
				else
				{
					Logger.WriteInfo("Unable to save options file.\n", "בעייה בטיפול בקבצים");

				}
			}
		}

		#endregion

		#region Zones
		public void NewZone()
		{
			NewZoneCommand com = new NewZoneCommand();
			AceCommandManager.AddToUndoList(com, true);
		}

		#endregion

		#region Pages and Windows

		[Saveable]
		[DependsOn("PageCollection")]
		public MziNotebookCollection WindowCollection
		{
			get
			{
				return m_MziNotebookCollection;
			}
		}

		MziNotebookCollection m_MziNotebookCollection = new MziNotebookCollection();

		[Saveable]
		[DependsOn("LoadedControls")]
		public MziPageCollection PageCollection
		{
			get
			{
				return m_AcePageCollection;
			}
		}

		MziPageCollection m_AcePageCollection = new MziPageCollection();

		bool m_SilentExit = false;
		public ExtraWindowCollection ExtraWindowCollection
		{
			get { return m_ExtraWindowCollection; }
		}

		ExtraWindowCollection m_ExtraWindowCollection = new ExtraWindowCollection();


		#endregion

		#region History

		[AceObject]
		[GlobalizedDisplayName("סייר האובייקטים")]
		public ObjectBrowser ObjectBrowser
		{
			get { return m_ObjectBrowser; }
		}

		/// <summary>
		/// Lets an object choose what the property browser shows. A parameterless method named
		/// GetObjectForProperties (public or not) is called when present; otherwise the object
		/// itself is used. Null gives null.
		/// </summary>
		private object GetObjectForProperties(object c)
		{
			if (c == null)
			{
				return null;
			}
			if (c == this)
			{
				return this;
			}
			System.Reflection.MethodInfo mi = c.GetType().GetMethod("GetObjectForProperties",
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (mi == null)
			{
				return c;
			}
			// Invoke passes no arguments, so only a parameterless method can be called this way.
			return mi.Invoke(c, null);
		}

		/// <summary>
		/// Sends the browser to the chosen object and opens it at the mouse position.
		/// </summary>
		public void ShowPropertiesForObject(object aceObject)
		{
			object obj = GetObjectForProperties(aceObject);
			m_ObjectBrowser.Navigate(obj);
			m_ObjectBrowser.Show(Control.MousePosition);
		}

		public void ShowPropertyForObject(object aceObject, System.Reflection.PropertyInfo pi)
		{
			m_ObjectBrowser.Visible = false;
			m_ObjectBrowser.NavigateAndShow(aceObject, pi, Control.MousePosition);
		}

		public void ShowObjectBrowser()
		{
			m_ObjectBrowser.Show(Control.MousePosition);
		}


		#endregion

		#region calculator
		public void AddCalculator()
		{

		}

		public void ShowFormulas()
		{

		}
		#endregion 

		#region editable fields
		public void AddEditableField()
		{

		}
		#endregion

		#region Sql connections

		public string GetServerConnectionString(string dbName)
		{
			return null;
		}

		public void OpenConnectionStringDialog(string dbName)
		{
		}

		#endregion

		#region Excel addin
		public void InstallExcelAddin()
		{
			if (ExcelAddInUtil.IsAddinInstalled())
			{
				AceMessageBoxResult res = AceMessageBox.Show(AceBar, AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, "התקנת תוסף לאקסל", "תוסף התוכנה כבר קיים,להתקין שוב?");
				if (res != AceMessageBoxResult.Yes)
				{
					return;
				}
			}
			ExcelAddInUtil.InstallAddin();
		}
		#endregion

		public static void ConverExcelDDEToAce()
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			DialogResult ret = dlg.ShowDialog();
			if (ret != DialogResult.OK) return;
			String prog = "mdde2acewin.exe";
			if (!File.Exists(prog))
			{
				AceMessageBox.Show("שגיאה", "לא ניתן להריץ את תוכנית ההמרה");
				return;
			}
			String prm = String.Format(@"-dir ""{0}""", dlg.SelectedPath);
			Logger.WriteInfo("Start program {0}", prm);
			Process.Start(prog, prm);			
		}


		#region ICoreClientUser Members

		public AceCommandManager AceCommandManager
		{
			get { return AceCommandManager.Instance; }
		}
		#endregion

		#region IThinkDotNetClientUser Members

		/// <summary>
		/// Writes are dropped while IsLoading is true, so building a layout does not mark it
		/// changed.
		/// </summary>
		public bool Dirty
		{
			get { return m_Dirty; }
			set
			{
				if (IsLoading) return;
				m_Dirty = value;
			}
		}
		#endregion

		#region Help

		public void ProvideHelp()
		{
			System.Diagnostics.Process.Start(m_Options.HelpUrl);
		}
	
		#endregion

		#region controls

		[GlobalizedDisplayName("כתבות")]
		public AceControlsManager  AceControlsManager
		{
			get
			{
				return Solvelin.Ace.UI.AceControlsManager.Instance;
			}
			internal set
			{
			}
		}

		#endregion

		#region Skins

		[GlobalizedDisplayName("סגנונות")]
		public AceSkinManager SkinManager
		{
			get { return AceSkinManager.Instance; }
		}
		#endregion

		#region Options

		/// <summary>
		/// Stored in the options and written as the LazyLoading attribute of the saved layout root,
		/// which LayoutFromXmlElement reads back.
		/// </summary>
		[GlobalizedDisplayName("טעינה עצלה")]
		[Saveable]
		public bool LazyLoading
		{
			get
			{
				return m_Options.LazyLoading;
			}
			set
			{
				m_Options.LazyLoading = value;
			}
		}

		public bool SilentExit
		{
			get { return m_SilentExit; }
			set { m_SilentExit = value; }
		}

		[GlobalizedDisplayName("אפשרויות")]
		[AceObject]
		public MziApplicationOptions Options
		{
			get
			{
				return m_Options;
			}
		}
		#endregion

		#region enviroment
		public override string Caption
		{
			get { return "מגמה 20/20"; }
		}

		public string ShortCaption
		{
			get { return "20/20"; }
		}


		public string Name
		{
			get { return "Ace"; }
		}


		public int MaxAllowedNotebooks
		{
			get
			{
				return 99999;
			}
		}

		public int MaxAllowedZones
		{
			get
			{
				return 99999;
			}
		}

		public MaximizeType MaximizeMode
		{
			get
			{
				return MaximizeType.None;
			}
			set
			{
			}
		}

		public bool AllowSplitters
		{
			get
			{
				return true;
			}
		}


		#endregion

		/// <summary>
		/// Resets the recorded screens to the current monitors and removes every zone. The zones
		/// are copied into a set first, because the collection is changed while they are removed.
		/// Then the selection is cleared and orphaned controls are released.
		/// </summary>
		private void ClearAllLayout()
		{
			// Re-create the screen info with the current screens
			SetLayoutScreens();

			HashSet<MziZone> zones = new HashSet<MziZone>();
			if (m_ZoneCollection != null)
			{
				foreach (MziZone z in m_ZoneCollection)
				{
					zones.Add(z);
				}
				foreach (MziZone z in zones)
				{
					z.InternalRemove();
					m_ZoneCollection.Remove(z);
				}
			}
			m_SelectedZone = null;
			AceControlsManager.Instance.LoadedControls.CleanOrphans();
		}

		/// <summary>
		/// GetTotalMemory(true) forces a collection before it measures, so the second log line
		/// shows memory after the collection.
		/// </summary>
		public void CollectMemory()
		{
			long beforeMem = System.GC.GetTotalMemory(false);
			Logger.WriteInfo("Freeing memory. Memory status before is {0}", beforeMem);
			long afterMem = System.GC.GetTotalMemory(true);
			Logger.WriteInfo("Freeing memory. Memory status after is {0}", afterMem);

		}


		[Saveable]
		public MziControlCollection LoadedControls
		{
			get
			{
				return AceControlsManager.Instance.LoadedControls;
			}
		}


		#region properties

		[Saveable]
		[GlobalizedDisplayName("גירסה")]
		[GlobalizedCategory ( "Properties")]
		public System.Version Version
		{
			get
			{
				return System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
			}
		}

		[Saveable]
		[GlobalizedCategory("Properties")]
		[GlobalizedDisplayName("גירסת פריסה")]
		public int LayoutVersion
		{
			// This is the layout version
			get
			{
				return m_CurrentLayoutVersion;
			}
		}

		AceScreenCollection m_LayoutScreens;

		// Collection of monitor-to-resolution settings
		[Saveable]
		[GlobalizedDisplayName("רזולוציית מסכים של פרישה")]
		public AceScreenCollection LayoutScreens
		{
			// Filled from the current monitors on first read when no layout has supplied screens
			// yet.
			get
			{
				if (m_LayoutScreens == null)
				{
					SetLayoutScreens();
				}
				return m_LayoutScreens;
			}
			// Null or the same instance is ignored. Any screen with a non-positive width or
			// height, for its bounds or its working area, rejects the whole set with an exception.
			set
			{
				if (value == null)
				{
					return;
				}
				if (value == m_LayoutScreens)
				{
					return;
				}
				foreach (AceScreen s in value)
				{
					if (s.Bounds.Width <= 0 || s.Bounds.Height <= 0 || s.WorkingArea.Width <= 0 || s.WorkingArea.Height <= 0)
					{
						throw new AceException("Bad LayoutScreens property");
					}
				}
				m_LayoutScreens = value;
			}
		}

		/// <summary>
		/// Keeps the same collection instance and refills it in Screen.AllScreens order, so code
		/// holding a reference to it sees the new monitors.
		/// </summary>
		private void SetLayoutScreens()
		{
			if (m_LayoutScreens == null)
			{
				m_LayoutScreens = new AceScreenCollection();
			}
			else
			{
				m_LayoutScreens.Clear();
			}
			foreach (Screen s in Screen.AllScreens)
			{
				m_LayoutScreens.Add(new AceScreen(s));
			}
		}

		#endregion

		public override bool IsLoading
		{
			get { return m_IsLoading; }
		}

		#region Events

		/// <summary>
		/// Adds the handler without a lock. If another thread changes the field between the read
		/// and the CompareExchange, the loop retries with the newer delegate.
		/// </summary>
		public event AceApplicationEventHandler AceApplicationEvent
		{
			add
			{
				AceApplicationEventHandler eventHandle = m_AceApplicationEvent;
				AceApplicationEventHandler newHandle;
				AceApplicationEventHandler comparedHandle;
				do
				{
					comparedHandle = eventHandle;
					newHandle = (AceApplicationEventHandler)System.Delegate.Combine(comparedHandle, value);
					eventHandle = System.Threading.Interlocked.CompareExchange<AceApplicationEventHandler>(ref m_AceApplicationEvent,
						newHandle, comparedHandle);
				} while (eventHandle != comparedHandle);
			}
			remove
			{
				AceApplicationEventHandler eventHandle = m_AceApplicationEvent;
				AceApplicationEventHandler newHandle;
				AceApplicationEventHandler comparedHandle;
				do
				{
					comparedHandle = eventHandle;
					newHandle = (AceApplicationEventHandler)System.Delegate.Remove(comparedHandle, value);
					eventHandle = System.Threading.Interlocked.CompareExchange<AceApplicationEventHandler>(ref m_AceApplicationEvent,
						newHandle, comparedHandle);
				} while (eventHandle != comparedHandle);
			}
		}

		AceApplicationEventHandler m_AceApplicationEvent;

		#endregion

		public void DefineParameter()
		{
		}

		bool m_IsLoading = false;
		
		#region Styles

		DrawStyle m_DefaultDrawStyle = new DrawStyle(Color.Orange, Color.Black, new Font("Arial", 9));

		/// <summary>
		/// Null throws AceNullParameterException. The style path is derived from the object's type
		/// name.
		/// </summary>
		public DrawStyle GetDrawStyle(object componentToStyle)
		{
			if (componentToStyle == null)
			{
				throw new AceNullParameterException("componentToStyle");
			}
			
			string elementsPath = componentToStyle.GetType().Name - (rx)".*\\." / "";

			return GetDrawStyle(elementsPath);
		}

		public DrawStyle GetDrawStyle(string elementsPath)
		{
			return SkinManager.CurrentSkin.GetDrawStyle("Mzi", null, elementsPath, null, null);
		}
		public DrawStyle GetMenuDrawStyle(string elementsPath)
		{
			return SkinManager.CurrentSkin.GetDrawStyle("Menu", null, elementsPath, null, null);
		}

		SkinEventHandler m_CurrentSkinChanged;

		// event to notify users about Skin changed event
		public event SkinEventHandler CurrentSkinChanged
		{
			add
			{
				SkinEventHandler eventHandle = m_CurrentSkinChanged;
				SkinEventHandler newHandle;
				SkinEventHandler comparedHandle;
				do
				{
					comparedHandle = eventHandle;
					newHandle = (SkinEventHandler)System.Delegate.Combine(comparedHandle, value);
					eventHandle = System.Threading.Interlocked.CompareExchange<SkinEventHandler>(ref m_CurrentSkinChanged,
						newHandle, comparedHandle);
				} while (eventHandle != comparedHandle);
			}
			remove
			{
				SkinEventHandler eventHandle = m_CurrentSkinChanged;
				SkinEventHandler newHandle;
				SkinEventHandler comparedHandle;
				do
				{
					comparedHandle = eventHandle;
					newHandle = (SkinEventHandler)System.Delegate.Remove(comparedHandle, value);
					eventHandle = System.Threading.Interlocked.CompareExchange<SkinEventHandler>(ref m_CurrentSkinChanged,
						newHandle, comparedHandle);
				} while (eventHandle != comparedHandle);
			}
		}

		/// <summary>
		/// Applies the new skin's menu styles and browser background before forwarding the event,
		/// with its original sender, to this object's own subscribers.
		/// </summary>
		private void HandleCurrentSkinChanged(object sender, SkinEventArgs e)
		{
			var normalStyle = this.GetMenuDrawStyle("");
			var checkedStyle = this.GetMenuDrawStyle("Checked");
			var selectedStyle = this.GetMenuDrawStyle("Selected");
			var borderStyle = this.GetMenuDrawStyle("Border");
			AocMenuManager.Instance.SetDrawStyles(normalStyle, checkedStyle, selectedStyle, borderStyle);

			aiefarm.SetBackgroundColor(GetDrawStyle("").BackColor);

			if (m_CurrentSkinChanged != null)
			{
				m_CurrentSkinChanged(sender, e);
			}
		}

		public void ShowStyleDialog(object obj)
		{
			ShowFieldStyleDialog(obj, null);
		}

		public void ShowColorRefDialog(object obj)
		{
			SkinManager.ShowColorRefDialog(obj);
		}

		public void ShowFieldStyleDialog(object obj, FieldInfo fieldInfo)
		{
			SkinManager.ShowStyleDialog(obj, fieldInfo);
		}

		/// <summary>
		/// Builds one menu entry per skin with name "skinid{i}" and command "skinid(i)". Example:
		/// the third skin gets "skinid2" and "skinid(2)". The current skin, compared
		/// case-insensitively, gets the check image.
		/// </summary>
		public AocAttribsList GetSkinsMenuInfo()
		{
			AocAttribsList l = new AocAttribsList();

			List<string> sl = AceSkinManager.Instance.GetAllSkinsNames();
			for (int i = 0; i < sl.Count; i++)
			{
				Dictionary<String, Object> e = new Dictionary<string, object>();
				var s = sl[i];
				e.Add("name", String.Format("skinid{0}", i));
				e.Add("command", String.Format("skinid({0})", i));
				e.Add("text", s);
				Image img;
				if (String.Compare(s, AceSkinManager.Instance.CurrentSkin.Name, true) != 0)
				{
					img = ImageLoader.Load("empty.png");
				}
				else
				{
					img = ImageLoader.Load("check.png", true);
				}
				e.Add("image", img);

				l.Add(e);
			}
			return l;
		}

		public AocAttribsList GetSkinImagesMenuInfo()
		{
			AocAttribsList l = new AocAttribsList();

			List<string> sl = AceSkinManager.Instance.GetSkinImagesList();
			for (int i = 0; i < sl.Count; i++)
			{
				Dictionary<String, Object> e = new Dictionary<string, object>();
				var s = sl[i];
				e.Add("name", String.Format("skinimagesid{0}", i));
				e.Add("command", String.Format("skinimagesid({0})", i));
				e.Add("text", s);
				Image img;
				if (String.Compare(s, AceBase.ApplicationOptions.SkinImagesName, true) != 0)
				{
					img = ImageLoader.Load("empty.png");
				}
				else
				{
					img = ImageLoader.Load("check.png", true);
				}
				e.Add("image", img);

				l.Add(e);
			}
			return l;
		}


		/// <summary>
		/// An index outside the list is ignored. The index refers to GetAllSkinsNames order, so the
		/// list has to be the same as when the menu was built.
		/// </summary>
		public void SwitchSkin(int idx)
		{
			List<string> sl = AceSkinManager.Instance.GetAllSkinsNames();
			if (idx >= 0 && sl.Count > idx)
			{
				SwitchSkin(sl[idx]);
			}
		}

		public void SwitchSkinImages(int idx)
		{
			List<string> sl = AceSkinManager.Instance.GetSkinImagesList();
			if (idx >= 0 && sl.Count > idx)
			{
				SwitchSkinImages(sl[idx]);
			}
		}

		private void SwitchSkin(String skin)
		{
			m_Options.CurrentSkin = skin;
		}
		private void SwitchSkinImages(String imagesName)
		{
			m_Options.SkinImagesName = imagesName;
		}


		#endregion

		#region IKeyInterceptor members
		/// <summary>
		/// Handles keys only for a notebook that has a selected page view with a page. It returns
		/// true when it handled the key, so the caller stops processing it.
		/// </summary>
		public bool ProcessMziKey(object sender, ref System.Windows.Forms.Message msg, Keys keyData)
		{
			MziNotebook notebook = sender as MziNotebook;
			if (notebook == null) return false;
			MziPageView pageView = notebook.PageViewCollection.SelectedPageView;
			if (pageView == null) return false;
			MziPage page = pageView.MziPage;
			if (page == null) return false;
			switch (keyData)
			{
				case Keys.F9:
					OpenItemChooser(page, ItemChooserMode.FrameMode);
					return true;
				case Keys.F10:
					// F10 without a mesh breaks out and returns false, so the key stays unhandled.
					if (pageView.MziMesh == null) break;
					pageView.MziMesh.OpenNewFrameWindow();
					return true;
				case Keys.F3:
					OpenItemChooser(page, ItemChooserMode.FindMode);
					return true;
				case Keys.Control | Keys.F:
					OpenItemChooser(page, ItemChooserMode.GridChaingMode);
					return true;
				case Keys.F6:
					page.OpenTool(AceControlsManager.GetMziControlDescription("Solvelin.Ace.UI.CompanyChooser"));
					return true;
				case Keys.F7:
					page.OpenTool(AceControlsManager.GetMziControlDescription("Solvelin.Ace.UI.ParamChooser"));
					return true;
				case Keys.F8:
					page.OpenTool(AceControlsManager.GetMziControlDescription("Solvelin.Ace.UI.FieldChooser"));
					return true;
				case Keys.Control | Keys.Add:
					IncreaseFontSize();
					return true;
				case Keys.Control | Keys.Subtract:
					DecreaseFontSize();
					return true;
			}
			return false;
		}

		public bool ProcessMouseWheel(object sender, MouseEventArgs e)
		{
			return false;
		}

		private void IncreaseFontSize()
		{
			ChangeFontSize(1);
		}

		private void DecreaseFontSize()
		{
			ChangeFontSize(-1);
		}

		private void ChangeFontSize(int delta)
		{
			SkinManager.ChangeFontSize(delta);
		}

		#endregion
		private void OpenItemChooser(MziPage page, ItemChooserMode mode)
		{
			IMziControl mc = page.OpenTool(AceControlsManager.GetMziControlDescription("Solvelin.Ace.UI.ItemChooser"));
			ItemChooser ic = mc as ItemChooser;
			if (ic == null) return;
			ic.CurrentMode = mode;
			ic.SetFocus();
		}

		public bool SupportDragToTitle(DragEventArgs e)
		{
			return false;
		}
		public bool HandleDropOnTitle(DragEventArgs e)
		{
			return false;
		}

		/// <summary>
		/// Activates the form, asks Windows to bring it to the foreground, then raises it in the
		/// z-order.
		/// </summary>
		public void BringToFront()
		{
			Form bar = this.AceBar;
			if (bar == null)
			{
				return;
			}
			bar.Activate();
			SetForegroundWindow(bar.Handle);
			bar.BringToFront();
		}

		bool m_SuspendDesktopAlerts = false;
		public bool SuspendDesktopAlerts
		{
			get { return m_SuspendDesktopAlerts; }
			set { m_SuspendDesktopAlerts = value; }
		}

		/// <summary>
		/// Stops the application timer, cleans up the alert and upgrade managers, then disposes
		/// each loaded control that is a WinForms Control and is not already being disposed.
		/// </summary>
		public void FinalCleanup()
		{
			if (m_ApplicationTimer != null)
			{
				m_ApplicationTimer.Stop();
			}
			AlertActionPerformer.Instance.Cleanup();
			AceUpgradeManager.Instance.Cleanup();

			if (LoadedControls == null || LoadedControls.Count == 0)
			{
				return;
			}
			// A copy is iterated, because disposing a control may change LoadedControls.
			List<Control> ctrls = new List<Control>(System.Linq.Enumerable.OfType<Control>(LoadedControls));
			foreach (Control c in ctrls)
			{
				if (!c.IsDisposed && !c.Disposing)
				{
					c.Dispose();
				}
			}
		}

		private void InitApplicationTimer()
		{
			m_ApplicationTimer = new Timer();
			m_ApplicationTimer.Interval = 1000;
			m_ApplicationTimer.Tick += HandleApplicationTimer;
			m_ApplicationTimer.Start();
		}

		/// <summary>
		/// Runs every second on the UI thread. It reads core and message-server states (exceptions
		/// keep the disconnected defaults), picks tray icons and status text, and runs auto-save
		/// only while connected.
		/// </summary>
		private void HandleApplicationTimer(object sender, EventArgs e)
		{
			if (m_AppBar == null || m_AppBar.IsDisposed) return;

			ConnectionStatus status = ConnectionStatus.Disconnected;
			bool dataOk = true;
			try
			{
				status = CoreClient.Instance.GetConnectionStatus();
				dataOk = CoreClient.Instance.IsM2kDataConnected;
			}
			catch (Exception)
			{
			}
			AceMessagesManagerState msgstate = AceMessagesManagerState.Disconnected;
			try
			{
				msgstate = AceMessagesManager.Instance.State;
			}
			catch (Exception)
			{
			}
			string coreState = "מתחבר לשרת הנתונים";
			List<string> iconNames = new List<string>();
			// Set only when the core is connected and market data flows. Combined with the
			// message-server state, it selects the partial-connection icon.
			bool dataOn = false;
			switch (status)
			{
				case ConnectionStatus.Connecting:
					iconNames.Add("__connecting.ico");
					coreState = "מתחבר לשרת הנתונים";
					break;
				case ConnectionStatus.Connected:
					if (dataOk)
					{
						iconNames.Add("__online.ico");
						coreState = "מחובר לשרת הנתונים";
						dataOn = true;
					}
					else
					{
						coreState = "מחובר ללא תקשורת";
						iconNames.Add("__disconnect1.ico");
						iconNames.Add("__disconnect2.ico");
					}
					break;
				// A last error starting with "!iiserr!login!" or "!iiserr!token!" maps to a fixed
				// message. Any other non-empty error is shown as is.
				case ConnectionStatus.Disconnected:
					{
						coreState = "נותק משרת הנתונים";
						iconNames.Add("__disconnect1.ico");
						iconNames.Add("__disconnect2.ico");
						string lastError = CoreClient.Instance.GetInternetConnectionLastError();
						if (!String.IsNullOrEmpty(lastError))
						{
							if (lastError.StartsWith("!iiserr!login!"))
							{
								coreState = "אין חיבור לאתר";
							}
							else if (lastError.StartsWith("!iiserr!token!"))
							{
								coreState = "token לא חוקי";
							}
							else
							{
								coreState = lastError;
							}
						}
						break;
					}
			}
			// An upgrading core overrides whichever status text was chosen above.
			if (CoreClient.Instance.IsCoreUpgrading)
			{
				coreState = "השרת מבצע שידרוג";
			}

			string msgServerState = "";
			switch (msgstate)
			{
				case AceMessagesManagerState.Connected:
					msgServerState = "מחובר לשרת ההודעות";
					break;
				case AceMessagesManagerState.Disconnected:
					msgServerState = "מנותק משרת ההודעות";
					break;
				case AceMessagesManagerState.LogOff:
					msgServerState = "שרת ההודעות לא פעיל";
					break;
				default:
					msgServerState = "שרת הודעות במצב לא ידוע";
					break;
			}

			// if some parts are connected use special icon
			if (dataOn && msgstate != AceMessagesManagerState.Connected)
			{
				// Data connected while the message server is not connected replaces all icons with
				// the single partial-connection icon.
				iconNames.Clear();
				iconNames.Add("__partconnect.ico");
			}

			m_AppBar.SetTrayInfo(iconNames, coreState + Environment.NewLine + msgServerState);

			if ( m_About != null)
			{
				m_About.SetStatus(coreState);
			}

			// Auto-save is attempted only while the core connection is up.
			if (status == ConnectionStatus.Connected)
			{
				AutoSaveManager.Instance.DoAutoSave();
			}
		}


		#region PopUps
		System.Windows.Forms.Timer m_PopupNewsTimer;
		/// <summary>
		/// Ticks every 500 ms on the UI thread. Popups are shown only while the core is connected.
		/// </summary>
		private void InitPopupNewsTimer()
		{
			m_PopupNewsTimer = new System.Windows.Forms.Timer();
			m_PopupNewsTimer.Interval = 500;
			m_PopupNewsTimer.Tick += new EventHandler(HandlePopupNewsTimer);
			m_PopupNewsTimer.Start();
		}
		private void HandlePopupNewsTimer(object sender, EventArgs e)
		{
			// do not popUp messages when core is in off-line mode (after reconnect ) 
			// because of heavy bandwidhth
			if (CoreClient.Instance.GetConnectionStatus() != ConnectionStatus.Connected)
			{
				return;
			}
			AcePopupManager.Instance.PopupMessage();
		}
		#endregion

		#region OnCoreClientTermination

		/// <summary>
		/// The configured age limit is raised to at least 7 days. Example: MaxDays 3 becomes a
		/// 7-day span, while 30 stays 30.
		/// </summary>
		private void InitFilesCleanup()
		{
			var fo = m_Options.FileCleanupOptions;
			String files = fo.Files;
			bool subDirs = fo.IncludeSubDirectories;
			int days = fo.MaxDays;

			if (!AceFileCleaner.Initialize(files, subDirs, new TimeSpan(Math.Max(days, 7), 0, 0, 0), 0, 0))
			{
				Logger.WriteError("Failed to initialize file cleanup thread (files={0} , subdir={1} , days={2})", files, subDirs, days);
			}
			else
			{
				Logger.WriteInfo("Initialized file cleanup thread (files={0} , subdir={1} , days={2})", files, subDirs, days);
			}
		}

		/// <summary>
		/// While on the local core, the remote URL the core reports replaces the one in the options
		/// (empty values are ignored). Parameter lists are then refreshed.
		/// </summary>
		public void OnConnected()
		{
			if (CoreClient.Instance.CoreUrl == m_Options.LocalCoreUrl)
			{
				string remoteCoreUrl = CoreClient.Instance.GetCoreProperty("RemoteCoreUrl");
				if (!String.IsNullOrEmpty(remoteCoreUrl)) m_Options.RemoteCoreUrl = remoteCoreUrl;
			}
			ParamTreeHelper.Instance.UpdateCoreClientParams();
		}


		public void OnPermissions()
		{
		}

		/// <summary>
		/// Login errors are fatal and end the process with exit code 99 after the message.
		/// Cancelling the init dialog uses 98, and declining a reconnect uses 97.
		/// </summary>
		public void OnCoreLoginError(string err)
		{
			Logger.WriteError("CoreClient login fatal error: {0}", err);
			MessageBox.Show(err,"מגמה 20/20 - שגיאה בהתחברות לשרת",MessageBoxButtons.OK,MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
			Environment.Exit(99);

		}

		public void OnCoreErrorMessage(string err)
		{
			Logger.WriteError("CoreClient error: {0}", err);
			MessageBox.Show(err,"מגמה 20/20 - ניתוק מהשרת",MessageBoxButtons.OK,MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1
				, MessageBoxOptions.DefaultDesktopOnly | MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);

		}
		/// <summary>
		/// Yes only closes the box and lets the core client keep retrying. No ends the process with
		/// code 97.
		/// </summary>
		public void OnCoreErrorRetry(string msg)
		{
			Logger.WriteError("CoreClient reconnect error");
			DialogResult res = MessageBox.Show(msg, "מגמה 20/20 - שגיאה בחיבור לשרת", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly | MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
			if (res == DialogResult.No)
			{
				Environment.Exit(97);
			}
		}

		#endregion

		public void RestartApplication()
		{
			RestartApplication(true, "");
		}

		/// <summary>
		/// Stops the status timer, saves user files from RunDir, closes attached processes only for
		/// a local server when closeProcess is set, and relaunches through the restart helper.
		/// </summary>
		public void RestartApplication(bool closeProcess, string cmd, bool ignoreLay=false)
		{
			Logger.WriteInfo("Restart application");
			m_ApplicationTimer.Stop();
			m_AceRestart.UserFilesFolder = AceFile.Instance.RunDir;
			m_AceRestart.SaveUserFiles();

			if (closeProcess && IsLocalServer)
			{
				if (!m_AceRestart.CloseAttachedProcess())
				{
					Logger.WriteError("faild to end the attached processes");
				}
			}

			m_AceRestart.RerunAce(cmd, ignoreLay);
		}

		public void ExitAll()
		{
			Logger.WriteInfo("Close all");
			Exit(true);
		}

		public void ExitClient()
		{
			Logger.WriteInfo("Close only client");
			Exit(false);
		}

		/// <summary>
		/// Returns true when cmd is one of these and was handled. Empty or unknown commands return
		/// false, so the caller can pass them on.
		/// </summary>
		public bool MenuClick(string component, string cmd, string parm)
		{
			if (String.IsNullOrEmpty(cmd))
			{
				return false;
			}

			switch (cmd)
			{
				case "RestartAce":
					{
						string text = Locale.GetString("האם אתה בטוח שברצונך לאתחל את " + Caption);
						AceMessageBoxResult res = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, Locale.GetString("אתחול " + Caption), text);
						if (res == AceMessageBoxResult.Yes)
						{
							RestartApplication();
						}
						return true;
					}
				case "ExitAll":
					ExitAll();
					return true;
				case "ExitClient":
					ExitClient();
					return true;
				case "ClearCache":
					CoreClient.Instance.ClearAllCache();
					return true;
				case "DoHierarchyChanged":
					CoreClient.Instance.OnHierarchyChanged();
					return true;
				case "ConverExcelDDEToAce":
					ConverExcelDDEToAce();
					return true;
				case "OpenAutoSaveOptionsDialog":
					AutoSaveManager.Instance.OpenAutoSaveOptionsDialog();
					return true;
				case "RestartM2k":
					RestartM2k();
					return true;
				case "ReloadHtmlSource":
					HtmlCtrlBase.ReloadHtmlSource();
					HtmlClusterBase.ReloadHtmlClusters();
					AceSkinManager.Instance.CurrentSkin.CreateCssSkin(true);
					return true;
				default:
					return false;
			}
		}


		/// <summary>
		/// Checks the relative path against the current directory, and any exception counts as
		/// absent.
		/// </summary>
		public bool FileExist2020
		{
			get
			{
				try
				{
					return File.Exists(m_2020FnamePath);
				}
				catch
				{
					return false;
				}
			}
		}
		public void DeleteFile2020()
		{
			if (!this.FileExist2020) return;
			try
			{
				File.Delete(m_2020FnamePath);
				Logger.WriteInfo("delete 2020 cfg file: ok");
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "delete 2020 cfg file: fail");

			}
		}


		public bool CanRestartM2k
		{
			get
			{
				try
				{
					return File.Exists(@"..\..\m2k.exe");
				}
				catch
				{
					return false;
				}
			}
		}
		/// <summary>
		/// Asks to confirm, deletes the marker file, optionally saves the layout, closes attached
		/// processes, then starts m2k.exe from two folders up. If starting it fails, the user can
		/// still choose to exit.
		/// </summary>
		public void RestartM2k()
		{
			String msg = "בחרת לחזור למגמה ישנה";
			AceMessageBoxResult res = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes,
									"הפעלת מגמה ישנה", msg);
			if (res != AceMessageBoxResult.Yes)
			{
				return;
			}
			DeleteFile2020();

			msg = Locale.GetString("האם תרצה לשמור את הפרישה?");
			SuspendDesktopAlerts = true;

			res = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes,
				Locale.GetString("שמירת פרישה"), msg);
			if (res == AceMessageBoxResult.Yes)
			{
				SaveLayout(true, null);
			}

			Logger.WriteInfo("Start Restart m2k");
			bool ok = false;
			m_AceRestart.CloseAttachedProcess();

			try
			{
				// The current directory is changed only to launch the program and is restored
				// right after.
				if (CanRestartM2k)
				{
					String oldDir = Directory.GetCurrentDirectory();
					Directory.SetCurrentDirectory(@"..\..\");
					Logger.WriteInfo("Start run m2k from {0}", Directory.GetCurrentDirectory());
					Process.Start("m2k.exe");
					Directory.SetCurrentDirectory(oldDir);
					ok = true;
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "fail to run m2k");
			}
			if (!ok) // fail to run old M2k
			{
				msg = "הפעלת מגמה ישנה נכשלה, האם לצאת ?";
				res = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes,
					Locale.GetString("הפעלת מגמה ישנה"), msg);
				if (res == AceMessageBoxResult.No)
				{
					return;
				}
			}
			// Silent exit skips the save prompt and error dialogs during the close that follows,
			// since the layout was already handled above.
			MziGui.Application.SilentExit = true;
			this.Exit();
		}

		/// <summary>
		/// Does nothing when the core reports no chat URL. It reuses the first open chat window, or
		/// creates one centered on the main bar's screen, then shows it restored and owned by the
		/// main bar.
		/// </summary>
		public static void OpenChatControl()
		{
			String chatUrl = CoreClient.Instance.GetChatUrl();
			if (String.IsNullOrEmpty(chatUrl)) return;

			// look for an existing chat window
			ChatControlWindow ccw = null;
			// The loop stops at the first open chat window; a closed one is never reused, so ccw
			// stays null when no chat window is open.
			foreach (ExtraWindow el in MziGui.Application.ExtraWindowCollection)
			{
				ccw = el as ChatControlWindow;
				if (ccw != null && ccw.WindowStatus != ExtraWindow.Status.Closed) break;
				ccw = null;
			}

			if (ccw == null)
			{
				ccw = new ChatControlWindow();
				// center of the main window's screen
				int x = -1;
				int y = -1;
				// GetScreenId selects the monitor whose working area the new window is centered
				// on.
				Screen s = Screen.AllScreens[MziGui.Application.AceBar.GetScreenId()];
				x = s.WorkingArea.X + s.WorkingArea.Width / 2;
				y = s.WorkingArea.Y + s.WorkingArea.Height / 2;
				// Centering is clamped at 0. Example: a working area X=0, width 1920 gives x=960,
				// and a 400-wide window gets left=760.
				int left = Math.Max(x - ccw.Size.Width / 2, 0);
				int top = Math.Max(y - ccw.Size.Height / 2, 0);
				ccw.Location = new Point(left, top);
				MziGui.Application.ExtraWindowCollection.Add(ccw);
			}
			if (ccw.WindowState != FormWindowState.Normal)
			{
				ccw.WindowState = FormWindowState.Normal;
			}
			ccw.Show(MziGui.Application.AceBar);
		}

	}
}
