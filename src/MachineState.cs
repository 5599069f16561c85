/*
 * A small window that lists machine and process memory figures in megabytes, filled when it is
 * first shown. ReadMemoryStatus parses /proc/meminfo into a MemoryStatus, and where that file is
 * absent it returns the MemoryStatus unfilled. Fill adds the working set of this process and the
 * managed heap size reported by the garbage collector.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>The machine's memory (MemoryStatus) and the process's.</summary>
	public class MachineState : Form
	{
		readonly ListView m_List = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

		public MachineState()
		{
			Text = "מצב המחשב";
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			Size = new Size(380, 300);
			m_List.Columns.Add("", 200);
			m_List.Columns.Add("MB", 120);
			Controls.Add(m_List);
			Shown += (s, e) => Fill();
		}

		/// <summary>The machine's memory figures, from /proc/meminfo where the system has it (in bytes).</summary>
		public static MemoryStatus ReadMemoryStatus()
		{
			var m = new MemoryStatus();
			const string info = "/proc/meminfo";
			if (!File.Exists(info)) return m;
			var kb = File.ReadAllLines(info).Select(l => l.Split(':')).Where(p => p.Length == 2)
				.ToDictionary(p => p[0].Trim(), p => { ulong v; UInt64.TryParse(p[1].Trim().Split(' ')[0], out v); return v * 1024; });
			// Bytes are converted to whole megabytes, truncated. A MemTotal of 16384000 kB gives
			// 16000. A key that is missing gives 0.
			Func<string, uint> mb = k => kb.ContainsKey(k) ? (uint)(kb[k] / (1024 * 1024)) : 0;
			m.Length = 1;
			m.TotalPhysical = mb("MemTotal");
			m.AvailablePhysical = mb("MemAvailable");
			m.TotalPageFile = mb("SwapTotal");
			m.AvailablePageFile = mb("SwapFree");
			m.TotalVirtual = mb("VmallocTotal");
			m.AvailableVirtual = m.TotalVirtual - mb("VmallocUsed");
			// Integer percentage in use. With 16000 total and 4000 available: 100 - 100*4000/16000
			// = 75. A zero total gives 0 rather than dividing by zero.
			m.MemoryLoad = m.TotalPhysical == 0 ? 0 : 100 - 100 * m.AvailablePhysical / m.TotalPhysical;
			return m;
		}

		void Fill()
		{
			MemoryStatus m = ReadMemoryStatus();
			Process p = Process.GetCurrentProcess();
			m_List.Items.Clear();
			Action<string, object> add = (name, value) => m_List.Items.Add(new ListViewItem(new[] { name, value.ToString() }));
			add("זיכרון פיזי", m.TotalPhysical);
			add("זיכרון פיזי פנוי", m.AvailablePhysical);
			add("עומס זיכרון (%)", m.MemoryLoad);
			add("קובץ החלפה", m.TotalPageFile);
			add("קובץ החלפה פנוי", m.AvailablePageFile);
			add("זיכרון התהליך", p.WorkingSet64 / (1024 * 1024));
			add("זיכרון מנוהל", GC.GetTotalMemory(false) / (1024 * 1024));
		}
	}
}
