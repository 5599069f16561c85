// Plain stand-in for m2k.exe, the old program's layout converter. Run in a folder as
//   m2k.exe -convlaytoace "<file>.lay"
// it converts the layout into that folder's "toace": m2klay.ace (root TabIndex, <Tab Name>, <Grid TabName
// FileName>) and one control template per grid, in the older file format (AceObjectTemplate,
// AceControlTabData, Solvelin.Ace.UI.AceColumn) that the client renames on loading.
// The .lay file is plain text, one entry a line:
//   tabindex=<n>          the tab selected after the import
//   tab=<name>            a tab; the grids after it belong to it
//   grid=<title>[,<column>…]  a real-time grid (Solvelin.Ace.UI.TestGridControl) with its columns
// Exit codes: 0 done, 1 bad arguments, 2 the file cannot be read, 3 a line is not understood.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

static class M2k
{
	static int Main(string[] args)
	{
		if (args.Length != 2 || args[0] != "-convlaytoace") return 1;
		string[] lines;
		try
		{
			lines = File.ReadAllLines(args[1]);
		}
		catch (Exception)
		{
			return 2;
		}
		string outDir = Path.Combine(Directory.GetCurrentDirectory(), "toace");
		Directory.CreateDirectory(outDir);
		var xml = new List<string>();
		string tab = null, tabIndex = "0";
		int grids = 0;
		foreach (string raw in lines)
		{
			string line = raw.Trim();
			if (line == "" || line.StartsWith("#")) continue;
			int eq = line.IndexOf('=');
			if (eq < 0) return 3;
			string key = line.Substring(0, eq).Trim().ToLowerInvariant(), value = line.Substring(eq + 1).Trim();
			if (key == "tabindex") tabIndex = value;
			else if (key == "tab")
			{
				tab = value;
				xml.Add(String.Format("  <Tab Name=\"{0}\" />", SecurityElement.Escape(tab)));
			}
			else if (key == "grid" && tab != null)
			{
				string[] parts = value.Split(',');
				string file = Path.Combine(outDir, "grid" + (++grids) + ".mzx");
				var columns = new List<string>();
				for (int i = 1; i < parts.Length; i++) columns.Add(String.Format("      <Solvelin.Ace.UI.AceColumn Name=\"{0}\" />", SecurityElement.Escape(parts[i].Trim())));
				File.WriteAllText(file, String.Format(
					"<AceObjectTemplate Title=\"{0}\">\n  <AceControlTabData TabName=\"{1}\">\n{2}\n  </AceControlTabData>\n  <Data>\n    <Solvelin.Ace.UI.TestGridControl />\n  </Data>\n</AceObjectTemplate>\n",
					SecurityElement.Escape(parts[0]), SecurityElement.Escape(tab), String.Join("\n", columns)));
				xml.Add(String.Format("  <Grid TabName=\"{0}\" FileName=\"{1}\" />", SecurityElement.Escape(tab), SecurityElement.Escape(file)));
			}
			else return 3;
		}
		File.WriteAllText(Path.Combine(outDir, "m2klay.ace"), String.Format("<M2kLayout TabIndex=\"{0}\">\n{1}\n</M2kLayout>\n", tabIndex, String.Join("\n", xml)));
		return 0;
	}
}
