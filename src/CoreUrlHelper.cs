/*
 * Works out core service URLs from thub install folders. A folder is taken from the registry,
 * further folders come from running thubcom.exe, and each folder's thubip.tcp file is read to
 * produce a URL. GetAvailableThubPaths ties these steps together, drops duplicate URLs and keeps
 * the result in a shared static list. File access goes through ReadFile and ReadFileLines, which
 * return null instead of throwing when a file is missing or unreadable. Fixed default URLs and a
 * launcher for the find-core form round it out.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Aoc;
using System.Text.RegularExpressions;
using System.IO;

namespace Solvelin.Ace.UI
{
    public static class CoreUrlHelper
    {
        static string ThubIPFile = "thubip.tcp";
        /// <summary>
        /// Registry.GetValue returns null when the key is absent, but returns the default "" when
        /// the key exists without the named value. Such a key therefore counts as found, with an
        /// empty string. Any exception also yields false.
        /// </summary>
        static bool TryGetRegistryValue(string key, string name, out string value)
        {
            value = null;

            try
            {
                var res = Microsoft.Win32.Registry.GetValue(key, name, "");
                if (res == null)
                    return false;

                value = res.ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetThubPathFromReg()
        {
            string root = null;

            // The machine key is tried first. The user key is consulted only if the machine lookup
            // returns false.
            if (TryGetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BizGraph\TradingHub", "root", out root) ||
                TryGetRegistryValue(@"HKEY_CURRENT_USER\Software\BizGraph\TradingHub", "root", out root))
            {
                return root;
            }

            return null;
        }

        public static string GetDefaultIISUrl()
        {
            return "http://ace.example";
        }

        public static string GetTCPLocalUrl()
        {
            return "net.tcp://localhost:4070";
        }

        public static bool IsTCPLocalUrl(string url)
        {
            if (url == null)
                return false;

            // Null is rejected before the comparison. The pattern is anchored at both ends and
            // names localhost with a numeric port.
            return url == (Aoc.rx)@"^net\.tcp://localhost:\d+$";
        }

        public static string GetRegistryCoreUrl()
        {
            string path = GetThubPathFromReg();
            return GetThubCoreUrl(path);
        }

        public static string GetThubCoreUrl(string thubPath)
        {
            if (string.IsNullOrEmpty(thubPath))
                return null;

            string file = System.IO.Path.Combine(thubPath, CoreUrlHelper.ThubIPFile);
            List<string> lines = ReadFileLines(file);

            if (lines == null || lines.Count == 0)
                return null;

            string first = lines[0];

            for (int i = 1; i < lines.Count; i++)
            {
                var m = Regex.Match(lines[i].ToLower(), @"\s*core\s*=\s*(.*)$");
                if (m.Success)
                {
                    string url = m.Groups[1].Value.Trim();
                    return url;
                }
            }

            if (string.IsNullOrEmpty(first))
                return null;

            Match match = Regex.Match(first, @"(^\d+\.\d+\.\d+\.\d+)\s+");
            if (!match.Success)
                return null;

            string ip = match.Groups[1].Value;
            return string.Format(@"net.tcp://{0}:4070", ip);
        }

        /// <summary>
        /// Runs thubcom.exe with an -out path, then treats each line of that output file as a
        /// folder. A launch failure is logged and yields null, as does a missing or empty output
        /// file.
        /// </summary>
        public static List<string> GetAvailableThcomThubPaths()
        {
            string exe = @"thubcom.exe";
            string outFile = Aoc.AceFile.Instance.GetFilePathForWrite(null, @"thubcom.out");
            string param = string.Format("-out \"{0}\"", outFile);

            try
            {
                Aoc.Misc.Misc.RunSilentProg(exe, param, true);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, string.Format("Could not run {0} exe", exe));
                return null;
            }

            return ReadFileLines(outFile);
        }
        /// <summary>
        /// A single shared list that GetAvailableThubPaths clears and refills on every call,
        /// returning the same instance. Any caller holding a reference sees its contents replaced
        /// on the next call.
        /// </summary>
        public static List<IPItem> m_LastThubListChache = new List<IPItem>();
        public static List<IPItem> LastThubListChache { get { return m_LastThubListChache; } }
        public static List<IPItem> GetAvailableThubPaths()
        {
            m_LastThubListChache.Clear();
            string registryPath = GetThubPathFromReg();
            List<string> thubPaths = GetAvailableThcomThubPaths();

            if (thubPaths == null)
            {
                thubPaths = new List<string>();
            }

            if (!string.IsNullOrEmpty(registryPath))
            {
                // The registry folder goes first, so it wins whenever another folder yields the
                // same URL.
                thubPaths.Insert(0, registryPath);    
            }

            HashSet<string> urls = new HashSet<string>();

            for (int i = 0; i < thubPaths.Count; i++)
            {
                // The lowercased path is both read from and stored in the IPItem.
                string thubPath = thubPaths[i].ToLower();
                string url = GetThubCoreUrl(thubPath);
                if (url != null && !urls.Contains(url))
                {
                    urls.Add(url);
                    m_LastThubListChache.Add(new IPItem(url, thubPath));
                }
            }

            return m_LastThubListChache;
        }

        public static List<string> ReadFileLines(string fname)
        {
            string res = ReadFile(fname);

            if (string.IsNullOrEmpty(res))
                return null;

            // Splitting on CR and LF separately, with empty entries removed, handles both CRLF and
            // LF files and drops blank lines. Lines holding only spaces are kept.
            string[] lines = res.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            List<string> ret = new List<string>();
            ret.AddRange(lines);
            return ret;
        }

        /// <summary>
        /// A missing file yields null. An open failure is logged as an error and a read failure as
        /// verbose, and both yield null. An empty file yields "", which ReadFileLines turns into
        /// null.
        /// </summary>
        public static string ReadFile(string fname)
        {
            if (!File.Exists(fname))
            {
                return null;
            }

            string res = "";
            StreamReader sr = Aoc.AceFile.Instance.OpenFile(null, fname);

            if (sr == null)
            {
                Logger.WriteError("{0} file error", fname);
                return null;
            }

            try
            {
                res = sr.ReadToEnd();
                sr.Close();
                return res;
            }
            catch
            {
                Logger.WriteVerbose("{0} file error", fname);
                return null;
            }
        }

        /// <summary>
        /// The form is shown modally and returned after it closes, so the caller reads its results
        /// from the instance.
        /// </summary>
        public static FindCoreUrl ShowFindCoreUrlForm(AceApplicationOptions options, bool supportLocal)
        {
            FindCoreUrl frm = new FindCoreUrl();
            frm.AceOptions = options;
            frm.LocalHostSupported = supportLocal;
            frm.ShowDialog();
            return frm;
        }
    }
}
