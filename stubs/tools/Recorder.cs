// Plain stand-in for an outside program the client runs (adxregistrator.exe, the Excel add-in
// registrator; mdde2acewin.exe, the Excel DDE converter): it records each call - its folder and
// arguments - as a line of "<program>.calls" in the folder it was run in, and exits 0.
using System;
using System.IO;
using System.Reflection;

static class Recorder
{
	static int Main(string[] args)
	{
		string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
		File.AppendAllText(Path.Combine(Directory.GetCurrentDirectory(), name + ".calls"),
			Directory.GetCurrentDirectory() + "\t" + String.Join(" ", args) + Environment.NewLine);
		return 0;
	}
}
