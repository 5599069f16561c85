/*
 * Imports a layout from an external program (m2k.exe and its .lay files) into a zone's notebook
 * view. AutoLoadM2kLayout lets the user pick a .lay file and a folder holding m2k.exe, then runs
 * m2k.exe with -convlaytoace on a worker thread; when the returned value is 0, the result is read
 * from that folder's "toace" subfolder. LoadM2kLayout skips the conversion and reads output that
 * is already on disk. Both routes end in InternalLoadM2kLayout, which moves onto the AceBar UI
 * thread, parses the m2klay.ace XML, builds one page per Tab element, and lets PopulatePage stack
 * the grid templates on each page. WorkingZone is the state they share and must be set before any
 * load runs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Text;

using Solvelin.Ace;
using Aoc;
using Aoc.Misc;

namespace Solvelin.Ace.UI
{
    public class M2kLayoutLoader
    {
        /// <summary>
        /// When true, layout and template files are read as text and patched with string
        /// replacements before XML parsing; when false, they are parsed directly.
        /// </summary>
        static bool IsOldM2KLay = true;

        /// <summary>
        /// Created lazily by Instance; the private constructor leaves Instance as the only way to
        /// obtain an object.
        /// </summary>
        private static M2kLayoutLoader m_Instance = null;

        private M2kLayoutLoader()
        {
            
        }

        public static M2kLayoutLoader Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new M2kLayoutLoader();

                return m_Instance;
            }
        }

        /// <summary>
        /// Set by the public entry points and read later by InternalLoadM2kLayout, possibly after a
        /// background conversion, so the zone used is whichever one was stored last.
        /// </summary>
        private MziZone WorkingZone { get; set; }

        /// <summary>
        /// Reads the machine-wide PATH from the registry and returns the first directory containing
        /// m2k.exe, scanning from the last entry back to the first. Example: PATH
        /// "C:\a;C:\m2k;C:\b" checks C:\b, then C:\m2k, and returns "C:\m2k". Returns null if the
        /// key cannot be opened, PATH is absent or no entry matches.
        /// </summary>
        public string GetM2kInstallDir()
        {
            string sSubKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            RegistryKey rkLocal;

            try
            {
                rkLocal = Registry.LocalMachine.OpenSubKey(sSubKey);
            }
            catch (Exception)
            {
                Logger.WriteInfo("m2k path not found in registry {0}. reg exception", sSubKey);
                return null;
            }

            object varValue = null;
            if (rkLocal != null)
            {
                varValue = rkLocal.GetValue("PATH");
                rkLocal.Close();
            }
            if (varValue == null)
            {
                Logger.WriteInfo("m2k path not found in registry {0}. reg failed  ", sSubKey);
                return null;
            }

            string sPaths = varValue.ToString();
            string[] aryStrPaths = sPaths.Split(';');
            // Scanning backwards makes later PATH entries win when several of them contain
            // m2k.exe.
            for (int iPtr = aryStrPaths.Length - 1; iPtr >= 0; iPtr--)
            {
                string strPath = aryStrPaths[iPtr];
                if (File.Exists(strPath + @"\m2k.exe"))
                    return strPath;
            }

            Logger.WriteInfo("m2k path not found in registry");

            return null;
        }

        /// <summary>
        /// Off the UI thread it re-posts itself with BeginInvoke and returns at once, so open and
        /// close requests queue in call order. ShowDialog runs a nested message loop on the UI
        /// thread, which is how the later queued close still gets processed while the dialog is up.
        /// </summary>
        public void ShowProgressWin(bool open = true)
        {
            if (MziGui.Application.AceBar.InvokeRequired == true)
            {
                Action invokeAct = () => ShowProgressWin(open);

                MziGui.Application.AceBar.BeginInvoke(invokeAct);
                return;
            }

            if(open == true)
                ProgressWin.Instance.ShowDialog(MziGui.Application.AceBar);
            else
                ProgressWin.Instance.Close();
        }

        /// <summary>
        /// Runs on the worker thread started by AutoLoadM2kLayout. The layout path is quoted so
        /// paths with spaces stay one argument, and m2kdir is passed as the working directory.
        /// Exceptions are logged and swallowed, and the finally block asks for the progress window
        /// to close on every exit path.
        /// </summary>
        private void StartM2k2Convert(string m2kdir, string m2klay, int winIdx, bool openFloat = false)
        {
            try
            {
                ShowProgressWin();
                string prog = m2kdir + @"\m2k.exe";
                string cmdLine = string.Format(@"-convlaytoace ""{0}""", m2klay);
                int ret = Misc.RunProg(prog, cmdLine, m2kdir, false, true, false);

                OnM2kRunFinish(ret, m2kdir, winIdx, openFloat);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, @"fail to convert m2k lay");
                return;
            }
            finally
            {
                ShowProgressWin(false);
            }
            
        }

        /// <summary>
        /// m2k.exe is looked for first in the chosen file's folder, then in the install directory,
        /// then in a folder the user browses to. Example: the user picks D:\lays\a.lay, D:\lays has
        /// no m2k.exe and the registry gives C:\m2k, which has it, so m2kdir becomes C:\m2k. A
        /// cancelled dialog ends the call silently.
        /// </summary>
        public void AutoLoadM2kLayout(MziZone zone, int winIdx, bool openFloat = false)
        {
            if (zone == null)
                return;

            WorkingZone = zone;

            string installDir = GetM2kInstallDir();
            if (string.IsNullOrEmpty(installDir))
                installDir = @"c:\m2k";

            OpenFileDialog opf = new OpenFileDialog();
            opf.Filter = "M2k Layout (*.lay)|*.lay|All files (*.*)|*.*";
            opf.InitialDirectory = installDir;
            opf.Title = "בחר קובץ תצורה";
            opf.FilterIndex = 0;
            opf.RestoreDirectory = true;

            if (opf.ShowDialog() != DialogResult.OK)
                return;

            string m2klayfname = opf.FileName;

            string m2kdir = Path.GetDirectoryName(m2klayfname);
            if (!File.Exists(m2kdir + @"\m2k.exe"))
                m2kdir = installDir;

            if (!File.Exists(m2kdir + @"\m2k.exe"))
            {
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                fbd.Description = "טעינת תצורת מגמה";
                fbd.ShowNewFolderButton = false;
                fbd.RootFolder = Environment.SpecialFolder.Desktop;
                fbd.SelectedPath = m2kdir;
                DialogResult fbr = fbd.ShowDialog();
                if (fbr != DialogResult.OK)
                    return;

                m2kdir = fbd.SelectedPath;
                if (!File.Exists(m2kdir + @"\m2k.exe"))
                {
                    Logger.WriteError("load m2k lay faild - no m2k folder");
                    return;
                }
            }

            // The conversion runs off the UI thread so that thread stays free to show the modal
            // progress window and to run the calls that are marshalled back to it.
            System.Threading.Thread thd = new System.Threading.Thread(delegate() { StartM2k2Convert(m2kdir, m2klayfname, winIdx, openFloat); });
            thd.Start();

        }

        /// <summary>
        /// A value of 0 counts as success. Any other value closes the progress window, logs the
        /// value and shows it to the user. On success, loading continues from m2kdir\toace, where
        /// the converter's output is expected.
        /// </summary>
        private void OnM2kRunFinish(int ret, string m2kdir, int winIdx, bool openFloat = false)
        {
            if (ret != 0)
            {
                ShowProgressWin(false);
                Logger.WriteError("Fail to convert m2k lay, (err {0})", ret);
                AceMessageBox.Show("יבוא תצורת מגמה", string.Format("יבוא נכשל עם שגיאה {0} ", ret));
                return;
            }

            InternalLoadM2kLayout(Path.Combine(m2kdir, "toace"), winIdx, openFloat);
            return;
        }

        /// <summary>
        /// Loads without running the converter, so the output must already exist in c:\m2k\toace or
        /// in a folder the user picks.
        /// </summary>
        public void LoadM2kLayout(MziZone zone, int winIdx, bool openFloat = false)
        {
            if (zone == null)
                return;

            WorkingZone = zone;

            InternalLoadM2kLayout(null, winIdx, openFloat);
        }

        /// <summary>
        /// A null or empty convFolder means the default folder is used, with a folder browser as
        /// fallback when m2klay.ace is missing there.
        /// </summary>
        private void InternalLoadM2kLayout(string convFolder, int winIdx, bool openFloat = false)
        {
            if (MziGui.Application.AceBar.InvokeRequired == true)
            {
                // Marshalled because OnM2kRunFinish calls this from the worker thread, while pages
                // and dialogs must be created on the UI thread.
                Action invokeAct = () => InternalLoadM2kLayout(convFolder, winIdx, openFloat);

                MziGui.Application.AceBar.BeginInvoke(invokeAct);
                return;
            }

            string m2klayfname = null;
            if (!string.IsNullOrEmpty(convFolder))
                m2klayfname = Path.Combine(convFolder, "m2klay.ace");
            else
            {
                string m2kdir = @"c:\m2k\toace";
                m2klayfname = Path.Combine(m2kdir, "m2klay.ace");
                if (!File.Exists(m2klayfname))
                {
                    FolderBrowserDialog fbd = new FolderBrowserDialog();
                    fbd.Description = "טעינת תצורת מגמה";
                    fbd.ShowNewFolderButton = false;
                    fbd.RootFolder = Environment.SpecialFolder.Desktop;
                    fbd.SelectedPath = m2kdir;
                    DialogResult fbr = fbd.ShowDialog();
                    if (fbr != DialogResult.OK)
                        return;

                    m2kdir = fbd.SelectedPath;
                    m2klayfname = Path.Combine(m2kdir, "m2klay.ace");
                }
            }

            // Checked again because the folder picked in the browser may not contain m2klay.ace.
            if (string.IsNullOrEmpty(m2klayfname) || !File.Exists(m2klayfname))
            {
                Logger.WriteError("load m2k lay: {0} file is not found", m2klayfname);
                AceMessageBox.Show("טעינת תצורת מגמה", "שגיאה בטעינת תצורת מגמה, חסרים קבצים");
                return;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, the parser fetches no external resources that the document refers
            // to.
            doc.XmlResolver = null;
            string outString = null;
            if (IsOldM2KLay == true)
            {
                StreamReader sr = new StreamReader(m2klayfname);
                StringBuilder sb = new StringBuilder();

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }

                sr.Close();

                outString = sb.ToString();

                // The converter output may contain the nonstandard entity &quote;, which
                // XmlDocument rejects; it is rewritten to &quot; before parsing.
                outString = outString.Replace("&quote;", "&quot;");
            }

            try
            {
                // outString is null only when IsOldM2KLay is false, in which case the file is
                // parsed straight from disk.
                if (outString != null)
                    doc.LoadXml(outString);
                else
                    doc.Load(m2klayfname);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, @"failed to read m2k layout file info");
                AceMessageBox.Show("טעינת תצורת מגמה", "שגיאה בטעינת תצורת מגמה");
                return;
            }

            XmlElement uielem = doc.DocumentElement;

            // The tab to select is read here but applied only after every page has been added, so
            // the index refers to the rebuilt page list.
            int tabIndex = int.Parse(uielem.GetAttribute("TabIndex"));

            // Tab children of the root set the page order. Grid children name a TabName and a
            // template FileName, and they are grouped per tab in document order. A grid whose
            // TabName matches no Tab is ignored.
            XmlNodeList nodelist = uielem.SelectNodes("Tab");
            List<string> tabList = new List<string>();
            foreach (XmlNode node in nodelist)
            {
                XmlElement uie = node as XmlElement;
                if (uie == null)
                    continue;

                tabList.Add(uie.GetAttribute("Name"));
            }

            nodelist = uielem.SelectNodes("Grid");
            Dictionary<string, List<string> > gridDic = new Dictionary<string, List<string>>();
            foreach (XmlNode node in nodelist)
            {
                XmlElement uie = node as XmlElement;
                if (uie == null)
                    continue;

                string tabName = uie.GetAttribute("TabName");
                string fname = uie.GetAttribute("FileName");

                if (gridDic.ContainsKey(tabName) == false)
                    gridDic.Add(tabName, new List<string>());

                gridDic[tabName].Add(fname);
            }

            MziNotebookView newView = null;
            // An index within the zone's views reuses that view after removing all its pages. The
            // pages are copied to delList first because PerformRemove can change PageCollection
            // during the loop. Any other index, such as -1, adds a new view with a fixed caption.
            if (winIdx >= 0 && winIdx < WorkingZone.WindowViewCollection.Count)
            {
                newView = WorkingZone.WindowViewCollection[winIdx];

                List<MziPageView> delList = new List<MziPageView>();
                delList.AddRange(newView.PageCollection);

                for (int iPtr = 0; iPtr < delList.Count; iPtr++)
                    delList[iPtr].PerformRemove();
            }
            else
            {
                newView = new MziNotebookView();
                WorkingZone.WindowViewCollection.Add(newView);
                newView.Caption = @"יבוא ממגמה 2000";
            }

            newView.WindowEventsEnabled = true;

            foreach (string tabName in tabList)
            {
                MziPage newPage = new MziPage();
                newPage.Caption = tabName;

                // The page is added to the notebook before PopulatePage runs, since the splitting
                // there works from the page's Width and Height.
                newView.MziNotebook.InternalAddPage(newPage, -1);

                if(gridDic.ContainsKey(tabName) == true)
                    PopulatePage(newPage, gridDic[tabName], openFloat);
            }

            newView.MziNotebook.SelectedIndex = tabIndex;
            newView.MziNotebook.Focus();
        }

        /// <summary>
        /// Splits the page height evenly among the grids. Example: Height 600 and 3 grids give
        /// ySize 200. When docked, the panels are looked up at y=200 and y=400 on the vertical
        /// centre line, each is split, and the targets centred at y=100 and y=300 receive grids 1
        /// and 2, while grid 3 goes to the panel at y=500. An empty list returns at once.
        /// </summary>
        private void PopulatePage(MziPage page, List<string> grids, bool openFloat = false)
        {
            int numOfGrids = grids.Count;
            if (numOfGrids <= 0)
                return;

            int ySize = page.Height / numOfGrids;
            MziSplitterPanel splitpanel = page.MziMesh.SplitterPanel;

            // In float mode 53 is taken from each band. Example: 600/3-53 gives 147, so the
            // windows are 147 high, page.Width-70 wide, with tops at 1, 201 and 401 because Y
            // advances by 147+53.
            if (openFloat == true)
                ySize = page.Height / numOfGrids - 53;

            Point point = new Point(page.Width / 2, ySize);
            Size sz = new Size(page.Width-70, ySize);

            Rectangle recFloat = new Rectangle(new Point(1, 1), sz);

            for (int iPtr = 0; iPtr < numOfGrids; iPtr++)
            {
                MziObjectTemplate  newtemp = LoadTemplateFromFile(grids[iPtr]);

                if (openFloat == true)
                {
                    MziSplitterPanel.OpenNewTemplate(null, newtemp, null, null, true, recFloat);
                    recFloat.Y += ySize + 53;
                }
                else
                {
                    if (iPtr < (numOfGrids - 1))
                    {
                        Point tmppoint = new Point(page.Width / 2, ySize * (iPtr + 1));
                        MziSplitterPanel tmpsplitpanel = page.MziMesh.MziSplitterPanelAtPoint(tmppoint);
                        // Any AceException thrown here passes through InternalLoadM2kLayout
                        // uncaught, so that error ends the whole load.
                        if (tmpsplitpanel == null)
                            throw new AceException("No splitter at point ({0},{1})", tmppoint.X, tmppoint.Y);

                        tmpsplitpanel.SplitAtPoint(point, Orientation.Horizontal);
                        splitpanel = page.MziMesh.MziSplitterPanelAtPoint(new Point(page.Width / 2, tmppoint.Y - ySize / 2));
                    }
                    else
                    {
                        Point tmppoint = new Point(page.Width / 2, page.Height - ySize / 2);
                        MziSplitterPanel tmpsplitpanel = page.MziMesh.MziSplitterPanelAtPoint(tmppoint);
                        if (tmpsplitpanel == null)
                            throw new AceException("No splitter (2) at point ({0},{1})", tmppoint.X, tmppoint.Y);

                        splitpanel = tmpsplitpanel;
                    }

                    splitpanel.AddNewControlFromTemplate(newtemp);
                }
            }
        }

        /// <summary>
        /// For the old format it renames Ace type names to Mzi ones and moves AceColumn into the
        /// Finance namespace before parsing, so the XML matches the current classes. Any failure is
        /// logged and null is returned.
        /// </summary>
        private MziObjectTemplate LoadTemplateFromFile(string fileName)
        {
            MziObjectTemplate temp = null;

            if (IsOldM2KLay == false)
            {
                return MziObjectTemplate.Load(fileName);
            }

            try
            {
                StreamReader sr = new StreamReader(fileName);
                StringBuilder sb = new StringBuilder();

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }

                sr.Close();

                string outString = sb.ToString();

                outString = outString.Replace("&quote;", "&quot;");
                outString = outString.Replace("AceObjectTemplate", "MziObjectTemplate");
                outString = outString.Replace("AceControlTabData", "MziControlTabData");
                outString = outString.Replace(@"Solvelin.Ace.UI.AceColumn", @"Solvelin.Ace.Finance.AceColumn");

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(outString);

                temp = new MziObjectTemplate();
                temp.LoadFromElement(doc.DocumentElement);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, @"Failed to load and fix template file " + fileName);
                return null;
            }
            
            return temp;
        }
    }
}
