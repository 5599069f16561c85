/*
 * Decides when an auto-save is due and writes the visible cells of each loaded grid control to a
 * CSV or XLSX file. AutoSaveOptions is the stored section. AutoSaveManager is a singleton that
 * must receive it through Initialize first, because IsDue returns false while the options are
 * null. DoAutoSave asks IsDue and records the time in m_LastSave. SaveGrids then walks the loaded
 * controls of AceControlsManager, finds the first DataGridView inside each one and writes one file
 * per control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Aoc;

namespace Solvelin.Ace.UI
{
	[Flags]
	public enum AutoSaveDay
	{
		/// <summary>
		/// Bit n stands for DayOfWeek value n (Sunday is 0), which DayFlag relies on. Days are
		/// combined with |, and when no bit is set IsDue never fires.
		/// </summary>
		Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64
	}

	/// <summary>When and where the open grids are saved. EndTime null means one save at StartTime.</summary>
	public class AutoSaveOptions : MziOptionsPart
	{
		/// <summary>
		/// IsDue uses only the time-of-day part of StartTime and EndTime. The date part is ignored.
		/// </summary>
		DateTime? m_StartTime, m_EndTime;
		TimeSpan? m_Interval;
		string m_AutoSaveFolder = "", m_DefaultFileType = "Csv";
		bool m_TimeFileName;
		/// <summary>
		/// SaveDay starts at 0, so nothing is saved until at least one day is chosen.
		/// </summary>
		AutoSaveDay m_SaveDay;

		public DateTime? StartTime { get { return m_StartTime; } set { SetValue(ref m_StartTime, value); } }
		public DateTime? EndTime { get { return m_EndTime; } set { SetValue(ref m_EndTime, value); } }
		public TimeSpan? Interval { get { return m_Interval; } set { SetValue(ref m_Interval, value); } }
		/// <summary>As typed: a relative folder is under the user folder.</summary>
		public string AutoSaveFolder { get { return m_AutoSaveFolder; } set { SetValue(ref m_AutoSaveFolder, value ?? ""); } }
		/// <summary>"Csv" or "Xlsx".</summary>
		public string DefaultFileType { get { return m_DefaultFileType; } set { SetValue(ref m_DefaultFileType, value ?? ""); } }
		public bool TimeFileName { get { return m_TimeFileName; } set { SetValue(ref m_TimeFileName, value); } }
		public AutoSaveDay SaveDay { get { return m_SaveDay; } set { SetValue(ref m_SaveDay, value); } }
	}

	/// <summary>Saves the rows of the open grid controls on the days and times the options name.</summary>
	public class AutoSaveManager
	{
		static readonly AutoSaveManager s_Instance = new AutoSaveManager();
		public static AutoSaveManager Instance { get { return s_Instance; } }

		AutoSaveOptions m_Options;
		/// <summary>
		/// MinValue makes the first check on any day count as "not yet saved". Initialize resets it
		/// whenever new options arrive.
		/// </summary>
		DateTime m_LastSave = DateTime.MinValue;

		public AutoSaveOptions Options { get { return m_Options; } }

		public void Initialize(AutoSaveOptions options)
		{
			m_Options = options;
			m_LastSave = DateTime.MinValue;
		}

		/// <summary>A relative folder is under the user folder; an empty one gives null.</summary>
		public string GetSaveFolderFullPath(string folder)
		{
			if (String.IsNullOrEmpty(folder)) return null;
			// Norm turns both kinds of slash into the platform separator before the rooted test.
			// "Saves\Daily" then becomes the Daily folder under Saves in the user folder.
			folder = AceFile.Norm(folder);
			return Path.IsPathRooted(folder) ? folder : Path.Combine(AceFile.Instance.UserAppData, folder);
		}

		/// <summary>The options dialog on the current options; OK keeps what it set in the options file.</summary>
		public void OpenAutoSaveOptionsDialog()
		{
			// The dialog receives the current options object. On OK, the object it hands back
			// replaces m_Options and the application options file is written. Cancel leaves both
			// unchanged.
			using (var dlg = new AutoSaveOptConf { Options = m_Options })
			{
				if (dlg.ShowDialog() != DialogResult.OK) return;
				m_Options = dlg.Options;
				var options = AceBase.ApplicationOptions;
				if (options != null) options.SaveOptions();
			}
		}

		/// <summary>
		/// Shifts 1 left by the DayOfWeek value. Wednesday (3) gives 8, the Wednesday flag.
		/// </summary>
		static AutoSaveDay DayFlag(DayOfWeek d) { return (AutoSaveDay)(1 << (int)d); }

		/// <summary>Whether a save is due at <paramref name="now"/>.</summary>
		public bool IsDue(DateTime now)
		{
			var o = m_Options;
			if (o == null || !o.StartTime.HasValue || (o.SaveDay & DayFlag(now.DayOfWeek)) == 0) return false;
			TimeSpan start = o.StartTime.Value.TimeOfDay;
			if (!o.EndTime.HasValue)
			{
				// A single save per day: it is due once today's start time has passed and
				// m_LastSave is earlier than today at that time. With a start of 09:00 and a save
				// at 09:00:01, m_LastSave is then later than 09:00, so nothing more is due that
				// day.
				return now.TimeOfDay >= start && m_LastSave < now.Date + start;
			}
			TimeSpan end = o.EndTime.Value.TimeOfDay;
			// The window includes both ends. If EndTime is earlier in the day than StartTime, no
			// time of day passes this test.
			if (now.TimeOfDay < start || now.TimeOfDay > end) return false;
			TimeSpan interval = o.Interval ?? TimeSpan.FromMinutes(30);
			// The first check inside the window each day saves at once, because the date differs.
			// Later saves wait for the interval: after a save at 10:00 with 30 minutes, the next
			// comes at the first per-second check from 10:30 on.
			return m_LastSave.Date != now.Date || now - m_LastSave >= interval;
		}

		/// <summary>Called every second while connected.</summary>
		public void DoAutoSave()
		{
			DateTime now = DateTime.Now;
			if (!IsDue(now)) return;
			// The time is recorded before saving. A failed save still counts, so it is not tried
			// again every second.
			m_LastSave = now;
			SaveGrids(now);
		}

		/// <summary>One file per open grid control, named by its caption.</summary>
		public void SaveGrids(DateTime now)
		{
			string folder = GetSaveFolderFullPath(m_Options.AutoSaveFolder);
			// A missing folder is only logged and no folder is created. m_LastSave has already
			// moved, so the next attempt waits for the next due time.
			if (folder == null || !Directory.Exists(folder))
			{
				Logger.WriteError("AutoSave: folder {0} does not exist", folder);
				return;
			}
			// The comparison ignores case. Any value other than "Xlsx", including "", writes CSV.
			bool xlsx = String.Equals(m_Options.DefaultFileType, "Xlsx", StringComparison.OrdinalIgnoreCase);
			foreach (IMziControl c in AceControlsManager.Instance.LoadedControls)
			{
				var control = c as Control;
				// Find searches depth-first and takes the first DataGridView, the control itself
				// included. A control with no grid is skipped.
				DataGridView grid = control == null ? null : Find<DataGridView>(control);
				if (grid == null) continue;
				// Splitting on the invalid file-name characters and joining the pieces drops them:
				// "P/L" becomes "PL". Without TimeFileName, two controls with the same caption
				// write to the same file, and the later one replaces the earlier.
				string name = String.Concat(c.Caption.Split(Path.GetInvalidFileNameChars()));
				// The suffix adds the date and the time to the second, so with TimeFileName each
				// save makes new files.
				if (m_Options.TimeFileName) name += now.ToString("_yyyyMMdd_HHmmss");
				string file = Path.Combine(folder, name + (xlsx ? ".xlsx" : ".csv"));
				// Each file has its own try, so one grid that fails to save does not stop the
				// others.
				try
				{
					if (xlsx) MiniExcelLibs.MiniExcel.SaveAs(file, Rows(grid), overwriteFile: true);
					else File.WriteAllText(file, ToCsv(grid), Encoding.UTF8);
					Logger.WriteInfo("AutoSave: {0}", file);
				}
				catch (Exception e)
				{
					Logger.WriteException(e, "AutoSave: " + file);
				}
			}
		}

		static T Find<T>(Control c) where T : Control
		{
			if (c is T) return (T)c;
			foreach (Control child in c.Controls)
			{
				T found = Find<T>(child);
				if (found != null) return found;
			}
			return null;
		}

		static List<DataGridViewColumn> Columns(DataGridView grid)
		{
			// Only visible columns are written, in the order the user sees them, not the order in
			// which they were defined.
			return grid.Columns.Cast<DataGridViewColumn>().Where(col => col.Visible).OrderBy(col => col.DisplayIndex).ToList();
		}

		static string Cell(DataGridView grid, int row, DataGridViewColumn col)
		{
			// FormattedValue gives the text as the grid shows it. A null value becomes "".
			object v = grid.Rows[row].Cells[col.Index].FormattedValue;
			return v == null ? "" : v.ToString();
		}

		/// <summary>The visible rows, each a column header → shown value map (the sheet's first row is the headers).</summary>
		static List<Dictionary<string, object>> Rows(DataGridView grid)
		{
			var cols = Columns(grid);
			var rows = new List<Dictionary<string, object>>();
			for (int r = 0; r < grid.RowCount; r++)
			{
				if (!grid.Rows[r].Visible) continue;
				var row = new Dictionary<string, object>();
				// The header text is the key, so when two visible columns share a header, the
				// later one overwrites the earlier in that row.
				foreach (DataGridViewColumn col in cols) row[col.HeaderText] = Cell(grid, r, col);
				rows.Add(row);
			}
			return rows;
		}

		static string ToCsv(DataGridView grid)
		{
			var cols = Columns(grid);
			var sb = new StringBuilder();
			sb.AppendLine(String.Join(",", cols.Select(col => Quote(col.HeaderText))));
			for (int r = 0; r < grid.RowCount; r++)
			{
				if (!grid.Rows[r].Visible) continue;
				sb.AppendLine(String.Join(",", cols.Select(col => Quote(Cell(grid, r, col)))));
			}
			return sb.ToString();
		}

		static string Quote(string s)
		{
			// Quotes only values that contain a comma, a double quote or a newline, and doubles
			// any inner quotes. 5,3 becomes "5,3", and He said "hi" becomes "He said ""hi""".
			return s.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
		}
	}
}
