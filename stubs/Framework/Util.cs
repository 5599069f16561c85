// Stand-in for the maker's utility libraries (Aoc.Misc, Aoc.Windows, Solvelin.Ace.Util) and the
// embedded-browser farm (Solvelin.AIEBrowser, a plain stand-in: no browser engine runs here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Aoc;

namespace Aoc.Misc
{
	public class Misc
	{
		/// <summary>There is no Internet Explorer on this machine.</summary>
		public static bool IsExplorer9_Or_Later { get { return false; } }

		/// <summary>A relative program is looked up in the current folder, then in the program folder.</summary>
		static string FindProgram(string exe, string workDir)
		{
			foreach (string dir in new[] { workDir, Directory.GetCurrentDirectory(), AceFile.Instance.RunDir })
			{
				if (dir == null) continue;
				string found = AceFile.FindIgnoreCase(Path.Combine(dir, AceFile.Norm(exe)));
				if (found != null && File.Exists(found)) return found;
			}
			return exe;
		}

		static int Run(string exe, string args, string workDir, bool wait, bool hidden)
		{
			var psi = new ProcessStartInfo(FindProgram(exe, workDir), args)
			{
				UseShellExecute = false,
				CreateNoWindow = hidden,
				WorkingDirectory = workDir ?? Directory.GetCurrentDirectory()
			};
			using (Process p = Process.Start(psi))
			{
				if (!wait) return 0;
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		/// <summary>Runs a program without a window; with <paramref name="wait"/> returns its exit code.</summary>
		public static int RunSilentProg(string exe, string args, bool wait) { return Run(exe, args, null, wait, true); }

		/// <summary>Runs a program in <paramref name="workDir"/>, waits for it and returns its exit code.</summary>
		public static int RunProg(string exe, string args, string workDir, bool hidden, bool wait, bool shell)
		{
			return Run(exe, args, workDir, true, hidden);
		}

		public static string GetVersionString(Version v) { return v == null ? "" : v.ToString(); }
	}
}

namespace Aoc.Windows
{
	public static class Win32
	{
		/// <summary>A window of this process with that title; IntPtr.Zero when none.</summary>
		public static IntPtr FindWindow(string className, string windowName)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f.Text == windowName) return f.Handle;
			}
			return IntPtr.Zero;
		}
	}

	/// <summary>Plain stand-in of the system keyboard hook: keys reach the notebooks through their own handlers.</summary>
	public static class InterceptKeys
	{
		public static bool IsInitialized { get; private set; }
		public static void Initialize() { IsInitialized = true; }
		public static void Dispose() { IsInitialized = false; }
	}

	public static class UnhookSystemEventUserPreferenceChangedEvent
	{
		/// <summary>This framework subscribes nothing to SystemEvents.UserPreferenceChanged, so nothing is left hooked.</summary>
		public static void UnhookObject(object target)
		{
			Logger.WriteVerbose("UnhookObject: no system-event handlers to release");
		}
	}
}

namespace Solvelin.AIEBrowser
{
	/// <summary>Plain stand-in of the embedded-browser farm: keeps the chosen engine and colour.</summary>
	public static class aiefarm
	{
		public enum BROWSER_TYPE { WEBCHROME, WEBKIT, IE }

		public static BROWSER_TYPE BrowserType { get; private set; }
		public static bool Initialized { get; private set; }
		public static Color BackgroundColor { get; private set; }

		public static void Initialize(string path, BROWSER_TYPE type)
		{
			BrowserType = type;
			Initialized = true;
		}

		public static void End() { Initialized = false; }

		public static void SetBackgroundColor(Color c) { BackgroundColor = c; }

		/// <summary>A browser control for the address: this stand-in shows the page's text.</summary>
		public static Control CreateBrowser(string url)
		{
			var view = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, BackColor = BackgroundColor.IsEmpty ? SystemColors.Window : BackgroundColor };
			var panel = new Panel { Dock = DockStyle.Fill };
			panel.Controls.Add(view);
			panel.Controls.Add(new Label { Text = url, Dock = DockStyle.Top, Name = "Address" });
			var load = new Thread(() =>
			{
				string text;
				try
				{
					using (var web = new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }) text = web.DownloadString(url);
				}
				catch (Exception e)
				{
					text = e.Message;
				}
				if (view.IsHandleCreated) view.BeginInvoke((Action)(() => view.Text = text));
				else view.HandleCreated += (s, e) => view.BeginInvoke((Action)(() => view.Text = text));
			}) { IsBackground = true };
			load.Start();
			return panel;
		}
	}
}

namespace Solvelin.Ace.Util
{
	/// <summary>Raises ReallyChanged once per burst of change notifications.</summary>
	public class AceFileSystemWatcher : FileSystemWatcher
	{
		readonly System.Threading.Timer m_Timer;
		FileSystemEventArgs m_Last;

		public AceFileSystemWatcher()
		{
			m_Timer = new System.Threading.Timer(_ => { var h = ReallyChanged; if (h != null) h(this, m_Last); });
			FileSystemEventHandler handler = (s, e) => { m_Last = e; m_Timer.Change(300, Timeout.Infinite); };
			Changed += handler;
			Created += handler;
		}

		public event FileSystemEventHandler ReallyChanged;
	}

	/// <summary>Deletes old files in the user folder on a background thread.</summary>
	public static class AceFileCleaner
	{
		/// <summary>
		/// <paramref name="filePatterns"/>: ';'-separated patterns relative to the user folder
		/// ("Logs\*.log"); files older than <paramref name="maxAge"/> are deleted now and every
		/// <paramref name="intervalHours"/> hours (default 24).
		/// </summary>
		public static bool Initialize(string filePatterns, bool includeSubDirs, TimeSpan maxAge, int intervalHours, int startDelayMs)
		{
			if (String.IsNullOrEmpty(filePatterns)) return false;
			var t = new Thread(() =>
			{
				Thread.Sleep(startDelayMs);
				while (true)
				{
					Clean(filePatterns, includeSubDirs, maxAge);
					Thread.Sleep(TimeSpan.FromHours(intervalHours > 0 ? intervalHours : 24));
				}
			}) { IsBackground = true, Name = "AceFileCleaner" };
			t.Start();
			return true;
		}

		public static int Clean(string filePatterns, bool includeSubDirs, TimeSpan maxAge)
		{
			int deleted = 0;
			foreach (string pattern in filePatterns.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string full = Path.Combine(AceFile.Instance.UserAppData, AceFile.Norm(pattern.Trim()));
				string dir = Path.GetDirectoryName(full);
				if (!Directory.Exists(dir)) continue;
				foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full), includeSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				{
					if (DateTime.Now - File.GetLastWriteTime(f) <= maxAge) continue;
					try
					{
						File.Delete(f);
						deleted++;
					}
					catch (IOException e)
					{
						Logger.WriteException(e, "AceFileCleaner: " + f);
					}
				}
			}
			return deleted;
		}
	}

	/// <summary>Settings other modules read: HKEY_CURRENT_USER\Software\Solvelin\Ace\section.</summary>
	public static class AceRegistry
	{
		public const string Root = @"HKEY_CURRENT_USER\Software\Solvelin\Ace\";

		public static void SaveToRegistry(string section, string name, string value)
		{
			Microsoft.Win32.Registry.SetValue(Root + section, name, value ?? "");
		}

		public static string ReadFromRegistry(string section, string name)
		{
			return Microsoft.Win32.Registry.GetValue(Root + section, name, null) as string;
		}
	}

	public static class UpgradeManager
	{
		/// <summary>Unpacks every entry of the zip into the folder, replacing existing files.</summary>
		public static void ExtractZip(string zipFile, string destDir)
		{
			using (ZipArchive zip = ZipFile.OpenRead(zipFile))
			{
				foreach (ZipArchiveEntry e in zip.Entries)
				{
					string target = Path.Combine(destDir, AceFile.Norm(e.FullName));
					if (e.FullName.EndsWith("/"))
					{
						Directory.CreateDirectory(target);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					e.ExtractToFile(target, true);
				}
			}
		}
	}

	/// <summary>The Excel add-in: shipped in the program's "ExcelAddin", installed into the user's "ExcelAddin".</summary>
	public static class ExcelAddInUtil
	{
		public static string GetAddinIstallFolder() { return Path.Combine(AceFile.Instance.UserAppData, "ExcelAddin"); }

		public static bool IsAddinInstalled() { return File.Exists(Path.Combine(GetAddinIstallFolder(), "AceExcelAddIn.dll")); }

		/// <summary>Copies the add-in's files (and its registrator) into the install folder.</summary>
		public static void InstallAddin()
		{
			string from = Path.Combine(AceFile.Instance.RunDir, "ExcelAddin"), to = GetAddinIstallFolder();
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
			Logger.WriteInfo("Excel add-in installed in {0}", to);
		}
	}

	/// <summary>Images of the program folder's "Images".</summary>
	public static class ImageLoader
	{
		/// <summary>Logs each image it loads.</summary>
		public static bool Debug { get; set; }

		static string PathOf(string name)
		{
			string path = Path.Combine(AceFile.Instance.RunDir, "Images", name);
			if (Debug) Logger.WriteInfo("ImageLoader: {0}", path);
			return AceFile.FindIgnoreCase(path) ?? path;
		}

		/// <summary>The image's Tag is its file name.</summary>
		public static Image Load(string name)
		{
			Image i = Image.FromFile(PathOf(name));
			i.Tag = name;
			return i;
		}

		/// <summary><paramref name="fromSkinImages"/>: looked up first in the current skin-images folder "Images\name".</summary>
		public static Image Load(string name, bool fromSkinImages)
		{
			if (fromSkinImages)
			{
				var options = Solvelin.Ace.UI.AceBase.ApplicationOptions;
				string skinImages = options == null ? null : options.SkinImagesName;
				if (!String.IsNullOrEmpty(skinImages))
				{
					string p = AceFile.FindIgnoreCase(Path.Combine(AceFile.Instance.RunDir, "Images", skinImages, name));
					if (p != null)
					{
						Image i = Image.FromFile(p);
						i.Tag = name;
						return i;
					}
				}
			}
			return Load(name);
		}

		public static Icon LoadIcon(string name) { return new Icon(PathOf(name)); }
	}
}
