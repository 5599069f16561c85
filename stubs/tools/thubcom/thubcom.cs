// Plain stand-in for thubcom.exe, the trading-hub tool: "thubcom.exe -out <file>" writes the hub
// folders listed in its settings file (thubcom.ini beside it, one "hub=<folder>" line each) to <file>,
// one folder a line.
using System;
using System.IO;
using System.Linq;

static class Thubcom
{
	static int Main(string[] args)
	{
		int i = Array.IndexOf(args, "-out");
		if (i < 0 || i + 1 >= args.Length)
		{
			Console.Error.WriteLine("usage: thubcom.exe -out <file>");
			return 2;
		}
		string ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "thubcom.ini");
		var hubs = File.Exists(ini)
			? File.ReadAllLines(ini).Where(l => l.StartsWith("hub=")).Select(l => l.Substring(4).Trim())
			: Enumerable.Empty<string>();
		File.WriteAllLines(args[i + 1], hubs);
		return 0;
	}
}
