// Stand-in for the data server ("core"). It serves the client's CoreClient stand-in from coredata.xml
// over a line-based text protocol on TCP (one request line of tab-separated parts; the reply, then the
// connection closes) and answers the sign-in web request (HTTP GET /token) on the same port.
//   core.exe [-url net.tcp://host:port] [-data coredata.xml] [-runcheck]
// The address defaults to ACE_CORE_URL, else net.tcp://localhost:4070. -runcheck exits 0 when a core
// already answers there, else starts a server process of itself and exits 1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AceCore
{
	public class CoreServer
	{
		readonly object m_Lock = new object();
		readonly XDocument m_Data;
		readonly HashSet<string> m_Connected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		readonly Random m_Random = new Random();
		TcpListener m_Listener;

		public static int Main(string[] args)
		{
			string url = Option(args, "-url") ?? Environment.GetEnvironmentVariable("ACE_CORE_URL") ?? "net.tcp://localhost:4070";
			string data = Option(args, "-data") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "coredata.xml");
			if (args.Contains("-runcheck"))
			{
				if (Answers(url)) return 0;
				var psi = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, String.Format("-url {0} -data \"{1}\"", url, data))
				{
					UseShellExecute = false,
					CreateNoWindow = true
				};
				Process.Start(psi);
				return 1;
			}
			var server = new CoreServer(data);
			server.Start(url);
			Console.WriteLine("core listening on {0}", url);
			server.Run();
			return 0;
		}

		static string Option(string[] args, string name)
		{
			int i = Array.IndexOf(args, name);
			return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
		}

		static IPEndPoint EndPoint(string url)
		{
			var uri = new Uri(url);
			IPAddress ip = uri.Host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(uri.Host);
			return new IPEndPoint(ip, uri.Port);
		}

		static bool Answers(string url)
		{
			try
			{
				using (var tcp = new TcpClient())
				{
					IPEndPoint ep = EndPoint(url);
					if (!tcp.ConnectAsync(ep.Address, ep.Port).Wait(500)) return false;
					byte[] line = Encoding.UTF8.GetBytes("TEST\n");
					tcp.GetStream().Write(line, 0, line.Length);
					return new StreamReader(tcp.GetStream()).ReadToEnd().Trim() == "OK";
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public CoreServer(string dataFile)
		{
			m_Data = XDocument.Load(dataFile);
			DataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
		}

		public string DataFolder { get; private set; }

		/// <summary>The address this core serves.</summary>
		public string Url { get; private set; }

		public void Start(string url)
		{
			Url = url;
			m_Listener = new TcpListener(EndPoint(url));
			m_Listener.Start();
			new Thread(MoveValues) { IsBackground = true }.Start();
		}

		public void Run()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = m_Listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					var stream = client.GetStream();
					var reader = new StreamReader(stream, new UTF8Encoding(false));
					string line = reader.ReadLine() ?? "";
					string reply;
					if (line.StartsWith("GET "))
					{
						while (!String.IsNullOrEmpty(reader.ReadLine())) { }
						string path = line.Split(' ')[1];
						reply = "HTTP/1.0 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nConnection: close\r\n\r\n"
							+ (path.StartsWith("/chat") ? "<html><body><h1>צ'אט מגמה</h1><p>" + String.Join(", ", m_Connected.Where(u => u != "")) + "</p></body></html>" : SignIn(path));
					}
					else
					{
						reply = Handle(line.Split('\t'));
					}
					byte[] bytes = new UTF8Encoding(false).GetBytes(reply);
					stream.Write(bytes, 0, bytes.Length);
				}
				catch (IOException)
				{
				}
			}
		}

		static string Part(string[] parts, int i) { return i < parts.Length ? parts[i] : ""; }

		IEnumerable<XElement> Section(string section, string element)
		{
			var s = m_Data.Root.Element(section);
			return s == null ? Enumerable.Empty<XElement>() : s.Elements(element);
		}

		string Property(string name)
		{
			var p = Section("Properties", "P").FirstOrDefault(e => String.Equals((string)e.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
			return p == null ? "" : (string)p.Attribute("Value");
		}

		XElement User(string name)
		{
			return Section("Users", "User").FirstOrDefault(e => String.Equals((string)e.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>A refusal of the user, or null.</summary>
		string CheckUser(string user, bool emptyAllowed)
		{
			if (user == "") return emptyAllowed ? null : "!error!INV!Invalid empty user";
			if (User(user) == null) return "!error!USR!no such user";
			int max = (int?)m_Data.Root.Attribute("MaxUsers") ?? Int32.MaxValue;
			lock (m_Lock)
			{
				if (!m_Connected.Contains(user) && m_Connected.Count(u => u != "") >= max) return "!error!PRM!Too Many Users Connected";
			}
			return null;
		}

		public string Handle(string[] p)
		{
			switch (p[0])
			{
				case "TEST":
					return "OK";
				case "PING":
					return CheckUser(Part(p, 1), false) ?? "OK";
				case "LOGIN":
				{
					string refusal = CheckUser(Part(p, 1), true);
					if (refusal != null) return refusal;
					lock (m_Lock) m_Connected.Add(Part(p, 1));
					return "OK";
				}
				case "LOGOUT":
					lock (m_Lock) m_Connected.Remove(Part(p, 1));
					return "OK";
				case "STATUS":
					return String.Format("data={0}\tupgrading=0\tmsg={1}", Property("DataFeed"), Property("MessageServer"));
				case "PROP":
					return Property(Part(p, 1));
				case "USERPROP":
				{
					var u = User(Part(p, 1));
					var a = u == null ? null : u.Attributes().FirstOrDefault(x => String.Equals(x.Name.LocalName, Part(p, 2), StringComparison.OrdinalIgnoreCase));
					return a == null ? "!error!no user property " + Part(p, 2) : a.Value;
				}
				case "SHUTDOWN":
					new Thread(() => { Thread.Sleep(200); Environment.Exit(0); }).Start();
					return "OK";
				case "NEWS":
				{
					int last;
					Int32.TryParse(Part(p, 1), out last);
					return String.Join("\n", Section("News", "Message").Where(m => (int)m.Attribute("Id") > last)
						.Select(m => (string)m.Attribute("Id") + "\t" + (string)m.Attribute("Text")));
				}
				case "ALERTS":
					return String.Join("\n", Section("Alerts", "Alert")
						.Where(a => Part(p, 1) == "" || String.Equals((string)a.Attribute("Item"), Part(p, 1), StringComparison.OrdinalIgnoreCase))
						.Select(a => String.Join("\t", new[] { "Id", "Template", "Item", "Field", "Op", "Value" }.Select(n => (string)a.Attribute(n)))));
				case "SEARCH":
				{
					string text = Part(p, 1);
					int max;
					if (!Int32.TryParse(Part(p, 2), out max)) max = 50;
					lock (m_Lock)
					{
						return String.Join("\n", Section("Items", "Item")
							.Where(i => ((string)i.Attribute("Symbol")).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || ((string)i.Attribute("Name")).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
							.Take(max).Select(i => (string)i.Attribute("Symbol") + "\t" + (string)i.Attribute("Name")));
					}
				}
				case "SAVEALERT":
					return SaveAlert(p);
				case "TEMPLATE":
				{
					var t = Section("AlertTemplates", "Template").FirstOrDefault(e => String.Equals((string)e.Attribute("Name"), Part(p, 1), StringComparison.OrdinalIgnoreCase));
					return t == null ? "" : (string)t.Attribute("Field") + "\t" + (string)t.Attribute("Op") + "\t" + (string)t.Attribute("Value");
				}
				case "ITEM":
				{
					var item = Item(Part(p, 1));
					return item == null ? "" : (string)item.Attribute("Symbol") + "\t" + (string)item.Attribute("Name");
				}
				case "PROVIDER":
					return ProviderCommand(Part(p, 1));
				case "FILE":
					return SendFile(Part(p, 1), Part(p, 2));
				case "PATH":
				{
					string scope = Part(p, 1);
					if (scope == "Pre" || scope == "Post") return Path.Combine(DataFolder, "db", scope.ToLowerInvariant());
					return Path.IsPathRooted(scope) ? scope : Path.Combine(DataFolder, scope);
				}
				case "PROVIDERS":
					lock (m_Lock)
					{
						var providers = m_Data.Root.Element("Providers");
						return providers == null ? "<root />" : new XElement("root", providers.Elements()).ToString(SaveOptions.DisableFormatting);
					}
				case "CLUSTER":
					return Cluster(Part(p, 1), Part(p, 2).Split(','), Part(p, 3), Part(p, 4));
				case "DATA":
				{
					var item = Item(Part(p, 1));
					return (item == null ? null : Value(item, Part(p, 2))) ?? "!none";
				}
				default:
					return "!error!unknown request " + p[0];
			}
		}

		/// <summary>"SAVEALERT id template item field op value": id -1 adds an alert; the answer is its id.</summary>
		string SaveAlert(string[] p)
		{
			lock (m_Lock)
			{
				var alerts = m_Data.Root.Element("Alerts");
				if (alerts == null) m_Data.Root.Add(alerts = new XElement("Alerts"));
				int id;
				Int32.TryParse(Part(p, 1), out id);
				XElement a = alerts.Elements().FirstOrDefault(e => (int)e.Attribute("Id") == id);
				if (a == null)
				{
					id = alerts.Elements().Select(e => (int)e.Attribute("Id")).DefaultIfEmpty(0).Max() + 1;
					alerts.Add(a = new XElement("Alert", new XAttribute("Id", id)));
				}
				string[] names = { "Template", "Item", "Field", "Op", "Value" };
				for (int i = 0; i < names.Length; i++) a.SetAttributeValue(names[i], Part(p, i + 2));
				return id.ToString();
			}
		}

		/// <summary>"stamp\tbase64 of the zip" of the folder the file names, "same" when the client has that stamp, "none" when there is no such file.</summary>
		string SendFile(string name, string knownStamp)
		{
			var file = Section("Files", "File").FirstOrDefault(f => String.Equals((string)f.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
			string folder = file == null ? null : Path.Combine(DataFolder, (string)file.Attribute("Folder"));
			if (folder == null || !Directory.Exists(folder)) return "none";
			var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
			string stamp = files.Length == 0 ? "0" : files.Max(f => File.GetLastWriteTimeUtc(f)).Ticks.ToString();
			if (stamp == knownStamp) return "same";
			using (var ms = new MemoryStream())
			{
				using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
				{
					foreach (string f in files)
					{
						var entry = zip.CreateEntry(f.Substring(folder.Length + 1).Replace('\\', '/'));
						using (var to = entry.Open()) using (var from = File.OpenRead(f)) from.CopyTo(to);
					}
				}
				return stamp + "\t" + Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// copysamplesfiles: the files of "samples" beside the data file go to the folder the property
		/// SamplesFolder names; openthubacefolder: the hub folder (property HubFolder) opens on this machine.
		/// </summary>
		string ProviderCommand(string cmd)
		{
			switch (cmd.ToLowerInvariant())
			{
				case "copysamplesfiles":
				{
					string target = Path.Combine(DataFolder, Property("SamplesFolder"));
					Directory.CreateDirectory(target);
					foreach (string f in Directory.GetFiles(Path.Combine(DataFolder, "samples"))) File.Copy(f, Path.Combine(target, Path.GetFileName(f)), true);
					return "OK";
				}
				case "openthubacefolder":
				{
					string hub = Path.Combine(DataFolder, Property("HubFolder"));
					Directory.CreateDirectory(hub);
					try
					{
						Process.Start(hub);
					}
					catch (Exception e)
					{
						return "!error!" + e.Message;
					}
					return "OK";
				}
				default:
					return "!error!unknown provider command " + cmd;
			}
		}

		/// <summary>"rows=N", then for each asked row "r\tH\theader" or "r\tI\tsymbol\tname\tvalue of each field".</summary>
		string Cluster(string name, string[] fields, string fromText, string toText)
		{
			var cluster = Section("Clusters", "Cluster").FirstOrDefault(c => String.Equals((string)c.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
			if (cluster == null) return "!error!no cluster " + name;
			var rows = cluster.Elements().ToList();
			int from, to;
			if (!Int32.TryParse(fromText, out from) || from < 1) from = 1;
			if (!Int32.TryParse(toText, out to) || to > rows.Count) to = rows.Count;
			var sb = new StringBuilder("rows=" + rows.Count);
			for (int r = from; r <= to; r++)
			{
				XElement row = rows[r - 1];
				sb.Append('\n').Append(r).Append('\t');
				if (row.Name == "Header")
				{
					sb.Append("H\t").Append((string)row.Attribute("Text"));
					continue;
				}
				XElement item = Item((string)row.Attribute("Item"));
				sb.Append("I\t").Append((string)row.Attribute("Item")).Append('\t').Append(item == null ? "" : (string)item.Attribute("Name"));
				foreach (string f in fields) sb.Append('\t').Append(item == null ? "" : Value(item, f) ?? "");
			}
			return sb.ToString();
		}

		XElement Item(string symbol)
		{
			lock (m_Lock)
			{
				return Section("Items", "Item").FirstOrDefault(e => String.Equals((string)e.Attribute("Symbol"), symbol, StringComparison.OrdinalIgnoreCase));
			}
		}

		static double Number(XElement item, string field)
		{
			double d;
			Double.TryParse((string)item.Attribute(field), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			return d;
		}

		/// <summary>The item's value of the field (names ignore case); lasttrade, change, percentchange and updatetime are derived.</summary>
		string Value(XElement item, string field)
		{
			lock (m_Lock)
			{
				switch (field.ToLowerInvariant())
				{
					case "lasttrade": field = "last"; break;
					case "change": return Math.Round(Number(item, "last") - Number(item, "base"), 2).ToString(CultureInfo.InvariantCulture);
					case "percentchange":
						double b = Number(item, "base");
						return b == 0 ? null : Math.Round(100 * (Number(item, "last") - b) / b, 2).ToString(CultureInfo.InvariantCulture);
				}
				var a = item.Attributes().FirstOrDefault(x => String.Equals(x.Name.LocalName, field, StringComparison.OrdinalIgnoreCase));
				if (a == null && field.ToLowerInvariant() == "updatetime") return DateTime.Today.AddHours(9).ToString("o");
				return a == null ? null : a.Value;
			}
		}

		/// <summary>Every two seconds a few items trade: last, volume and the update time move.</summary>
		void MoveValues()
		{
			while (true)
			{
				Thread.Sleep(2000);
				lock (m_Lock)
				{
					var items = Section("Items", "Item").ToList();
					for (int n = 0; n < 3 && items.Count > 0; n++)
					{
						var item = items[m_Random.Next(items.Count)];
						double last = Number(item, "last") * (1 + (m_Random.NextDouble() - 0.5) / 100);
						item.SetAttributeValue("last", Math.Round(last, 2).ToString(CultureInfo.InvariantCulture));
						item.SetAttributeValue("volume", ((long)Number(item, "volume") + m_Random.Next(1, 500)).ToString());
						item.SetAttributeValue("updatetime", DateTime.Now.ToString("o"));
					}
					var providers = m_Data.Root.Element("Providers");
					if (providers != null)
						foreach (var u in providers.Descendants("Updates")) u.SetAttributeValue("Time", DateTime.Now.ToString("HH:mm:ss"));
				}
			}
		}

		/// <summary>The sign-in web service: /token?user=&amp;password=&amp;app= → "token=…\ncore=…" or "!error!…".</summary>
		string SignIn(string path)
		{
			var query = new Dictionary<string, string>();
			int q = path.IndexOf('?');
			if (q < 0 || !path.Substring(0, q).EndsWith("/token")) return "!error!404!unknown address (404)";
			foreach (string pair in path.Substring(q + 1).Split('&'))
			{
				string[] kv = pair.Split(new[] { '=' }, 2);
				if (kv.Length == 2) query[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
			}
			string user;
			query.TryGetValue("user", out user);
			XElement u = User(user ?? "");
			if (u == null) return "!error!USR!no such user";
			string password;
			query.TryGetValue("password", out password);
			if ((string)u.Attribute("Password") != password) return "!error!PWD!bad user/password";
			if ((string)u.Attribute("Approved") == "false") return "!error!!rol!user is not approved";
			return "token=" + Guid.NewGuid().ToString("N") + "\ncore=" + Url;
		}
	}
}
