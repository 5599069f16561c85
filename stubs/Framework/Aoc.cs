// Stand-in for the maker's "Aoc" base library (logging, files, command line, regex helper, menus).
// Written from the callers in src/; only the members they use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Aoc
{
	public delegate void VoidDelegateVoid();
	public delegate void PropertChangedEventHandler(object sender, PropertyEventArgs e);

	public class PropertyEventArgs : EventArgs
	{
		public PropertyEventArgs(string name, object value) { Name = name; Value = value; }
		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	public class AceException : Exception
	{
		public AceException(string message) : base(message) { }
		public AceException(string format, params object[] args) : base(String.Format(format, args)) { }
	}

	public class AceNullParameterException : ArgumentNullException
	{
		public AceNullParameterException(string paramName) : base(paramName) { }
	}

	/// <summary>Log file "ace.log" in the user data folder.</summary>
	public class Logger
	{
		static readonly object s_Lock = new object();

		static void Write(string level, string format, object[] args)
		{
			string text = format;
			try
			{
				if (args != null && args.Length > 0) text = String.Format(format, args);
			}
			catch (FormatException)
			{
			}
			try
			{
				lock (s_Lock)
				{
					string dir = Path.Combine(AceFile.Instance.UserAppData, "Logs");
					Directory.CreateDirectory(dir);
					File.AppendAllText(Path.Combine(dir, "ace.log"),
						String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine));
				}
			}
			catch (IOException)
			{
			}
		}

		public static void WriteInfo(string format, params object[] args) { Write("INFO", format, args); }
		public static void WriteError(string format, params object[] args) { Write("ERROR", format, args); }
		public static void WriteWarning(string format, params object[] args) { Write("WARN", format, args); }
		public static void WriteVerbose(string format, params object[] args) { Write("VERBOSE", format, args); }
		public static void WriteException(Exception ex) { Write("EXCEPTION", ex.ToString(), null); }
		public static void WriteException(Exception ex, string message) { Write("EXCEPTION", message + ": " + ex, null); }
	}

	public class AceLogger
	{
		public static void WriteCriticalError(string format, params object[] args) { Logger.WriteError("CRITICAL " + format, args); }
	}

	public static class Locale
	{
		/// <summary>The texts are already in the user's language.</summary>
		public static string GetString(string text) { return text; }
	}

	/// <summary>The command line: "-name value" pairs and "-flag" switches.</summary>
	public class Args
	{
		static Dictionary<string, string> s_Opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static void Init(string[] args)
		{
			s_Opt.Clear();
			for (int i = 0; i < args.Length; i++)
			{
				if (!args[i].StartsWith("-")) continue;
				bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
				s_Opt[args[i]] = hasValue ? args[++i] : "";
			}
		}

		public static Dictionary<string, string> Opt { get { return s_Opt; } }

		public static bool bopt(string name) { return s_Opt.ContainsKey(name); }
	}

	/// <summary>
	/// Perl-like regex: <c>s == (rx)"pat"</c> matches and keeps the match for D0..D3, Pre and Post;
	/// <c>s - (rx)"pat" / "repl"</c> replaces.
	/// </summary>
	public class rx
	{
		[ThreadStatic] static Match s_Last;
		readonly string m_Pattern;
		readonly RegexOptions m_Options;
		readonly string m_Replacement;

		public rx(string pattern, RegexOptions options = RegexOptions.None, string replacement = null)
		{
			m_Pattern = pattern;
			m_Options = options;
			m_Replacement = replacement;
		}

		public static explicit operator rx(string pattern) { return new rx(pattern); }

		public static bool operator ==(string s, rx r)
		{
			if (s == null || (object)r == null) return false;
			Match m = Regex.Match(s, r.m_Pattern, r.m_Options);
			if (!m.Success) return false;
			s_Last = m;
			return true;
		}

		public static bool operator !=(string s, rx r) { return !(s == r); }

		public static rx operator /(rx r, string replacement) { return new rx(r.m_Pattern, r.m_Options, replacement); }

		public static string operator -(string s, rx r)
		{
			return s == null ? null : Regex.Replace(s, r.m_Pattern, r.m_Replacement ?? "", r.m_Options);
		}

		static string Group(int i) { return s_Last != null && i < s_Last.Groups.Count ? s_Last.Groups[i].Value : null; }
		public static string D0 { get { return Group(0); } }
		public static string D1 { get { return Group(1); } }
		public static string D2 { get { return Group(2); } }
		public static string D3 { get { return Group(3); } }
		public static string Pre { get { return s_Last == null ? null : s_Last.Result("$`"); } }
		public static string Post { get { return s_Last == null ? null : s_Last.Result("$'"); } }

		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
		public override int GetHashCode() { return m_Pattern.GetHashCode(); }
	}

	/// <summary>A case-insensitive pattern: <c>(rx)(rx_i)"pat"</c>.</summary>
	public class rx_i
	{
		readonly string m_Pattern;
		rx_i(string pattern) { m_Pattern = pattern; }
		public static explicit operator rx_i(string pattern) { return new rx_i(pattern); }
		public static explicit operator rx(rx_i p) { return new rx(p.m_Pattern, RegexOptions.IgnoreCase); }
	}

	/// <summary>
	/// Program folder (RunDir, also the shipped data) and the user's data folder (ACE_USER_DATA, else
	/// the application-data folder's "Ace"). Relative names are looked up in the user folder first,
	/// then in the shipped data, ignoring case as the Windows file system does.
	/// </summary>
	public class AceFile
	{
		static AceFile s_Instance;
		public static AceFile Instance { get { return s_Instance ?? (s_Instance = new AceFile()); } }

		/// <summary>Forgets the folders so that a new ACE_USER_DATA takes effect.</summary>
		public static void Reset() { s_Instance = null; }

		protected AceFile()
		{
			RunDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
			string user = Environment.GetEnvironmentVariable("ACE_USER_DATA");
			if (String.IsNullOrEmpty(user))
			{
				user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ace");
			}
			UserAppData = Path.GetFullPath(user);
			Directory.CreateDirectory(UserAppData);
		}

		public string RunDir { get; private set; }
		public string UserAppData { get; private set; }
		public string AceAppData { get { return RunDir; } }

		public static string Norm(string path)
		{
			return path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>The existing file or folder whose path equals <paramref name="path"/> but for case; null if none.</summary>
		public static string FindIgnoreCase(string path)
		{
			path = Norm(path);
			if (File.Exists(path) || Directory.Exists(path)) return path;
			string dir = Path.GetDirectoryName(path);
			if (String.IsNullOrEmpty(dir)) return null;
			string realDir = FindIgnoreCase(dir);
			if (realDir == null || !Directory.Exists(realDir)) return null;
			string name = Path.GetFileName(path);
			return Directory.EnumerateFileSystemEntries(realDir)
				.FirstOrDefault(e => String.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
		}

		string Resolve(string dir, string fileName)
		{
			string rel = String.IsNullOrEmpty(dir) ? fileName : Path.Combine(dir, fileName);
			if (Path.IsPathRooted(Norm(rel))) return FindIgnoreCase(rel);
			string found = FindIgnoreCase(Path.Combine(UserAppData, Norm(rel)));
			if (found != null && File.Exists(found)) return found;
			found = FindIgnoreCase(Path.Combine(RunDir, Norm(rel)));
			return found != null && File.Exists(found) ? found : null;
		}

		string UserPath(string path)
		{
			path = Norm(path);
			return Path.IsPathRooted(path) ? path : Path.Combine(UserAppData, path);
		}

		public string GetFile(object ctx, string dir, string fileName) { return Resolve(dir, fileName); }

		public bool FileExists(object ctx, string dir, string fileName) { return Resolve(dir, fileName) != null; }

		public bool IsSysPath(string path)
		{
			if (String.IsNullOrEmpty(path)) return false;
			string full = Path.GetFullPath(Norm(Path.IsPathRooted(Norm(path)) ? path : (Resolve(null, path) ?? path)));
			return full.StartsWith(RunDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		public void CreateUserFolder(object ctx, string folder) { Directory.CreateDirectory(UserPath(folder)); }

		public List<FileInfo> GetUserFiles(object ctx, bool recursive, string subFolder)
		{
			string dir = FindIgnoreCase(UserPath(subFolder));
			if (dir == null || !Directory.Exists(dir)) return new List<FileInfo>();
			return new DirectoryInfo(dir).GetFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
		}

		public void ClearTempFolders(object ctx)
		{
			string temp = Path.Combine(UserAppData, "Temp");
			if (Directory.Exists(temp)) Directory.Delete(temp, true);
		}

		public bool TryReadUserXmlFile(object ctx, XmlDocument doc, string path)
		{
			string file = Resolve(null, path);
			if (file == null) return false;
			try
			{
				doc.Load(file);
				return true;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Failed to read " + file);
				return false;
			}
		}

		public bool TryWriteUserXmlFile(object ctx, XmlDocument doc, string path) { return TryWriteUserXmlFile(ctx, doc, path, false); }

		/// <summary>With <paramref name="backup"/>, the file being replaced is kept as "name.bak".</summary>
		public bool TryWriteUserXmlFile(object ctx, XmlDocument doc, string path, bool backup)
		{
			string file = UserPath(path);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				if (backup && File.Exists(file)) File.Copy(file, file + ".bak", true);
				doc.Save(file);
				return true;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Failed to write " + file);
				return false;
			}
		}

		public bool TryWriteUserXmlFile(object ctx, XmlDocument doc, string dir, string fileName)
		{
			return TryWriteUserXmlFile(ctx, doc, Path.Combine(Norm(dir), fileName), false);
		}

		public bool TryCopyFile(object ctx, string src, string dest)
		{
			string from = Resolve(null, src);
			if (from == null) return false;
			try
			{
				string to = UserPath(dest);
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(from, to, true);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public bool TryDelUserFile(object ctx, string dir, string fileName)
		{
			string file = FindIgnoreCase(Path.Combine(UserAppData, Norm(dir), fileName));
			if (file == null || !File.Exists(file)) return false;
			File.Delete(file);
			return true;
		}

		public string GetFilePathForWrite(object ctx, string fileName) { return UserPath(fileName); }

		public StreamReader OpenFile(object ctx, string fileName)
		{
			string file = Resolve(null, fileName);
			try
			{
				return file == null ? null : new StreamReader(file);
			}
			catch (IOException)
			{
				return null;
			}
		}

		/// <summary>Has none of the characters a Windows file name may not have (an empty name has none).</summary>
		public static bool IsValidFileName(string name)
		{
			return name != null && name.IndexOfAny(@"\/:*?""<>|".ToCharArray()) < 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		/// <summary>Oldest first.</summary>
		public class FileTimeComparer : IComparer<FileInfo>
		{
			public int Compare(FileInfo a, FileInfo b) { return a.LastWriteTime.CompareTo(b.LastWriteTime); }
		}
	}

	public class AocAttribsList : List<Dictionary<string, object>>
	{
	}
}
