// Plain stand-in for the mail server the client sends layouts through: a minimal SMTP server on the
// loopback address. "mailserver.exe [-port 2525] [-dir folder]" writes each message it receives to
// <folder>/mail-<n>.eml (default folder: "mail" beside it).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class MailServer
{
	static int s_Count;

	static int Main(string[] args)
	{
		int port = 2525;
		string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail");
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "-port") port = Int32.Parse(args[i + 1]);
			if (args[i] == "-dir") dir = args[i + 1];
		}
		Directory.CreateDirectory(dir);
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("mail server on 127.0.0.1:{0}, messages in {1}", port, dir);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Serve(client, dir)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient client, string dir)
	{
		using (client)
		{
			var stream = client.GetStream();
			var reader = new StreamReader(stream, Encoding.ASCII);
			var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
			writer.WriteLine("220 localhost stand-in SMTP");
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
				if (cmd == "DATA")
				{
					writer.WriteLine("354 end with .");
					var message = new StringBuilder();
					while ((line = reader.ReadLine()) != null && line != ".") message.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
					string file = Path.Combine(dir, "mail-" + Interlocked.Increment(ref s_Count) + ".eml");
					File.WriteAllText(file, message.ToString());
					writer.WriteLine("250 queued as " + Path.GetFileName(file));
				}
				else if (cmd == "QUIT")
				{
					writer.WriteLine("221 bye");
					return;
				}
				else if (cmd == "EHLO" || cmd == "HELO" || cmd == "MAIL" || cmd == "RCPT" || cmd == "RSET" || cmd == "NOOP")
				{
					// MAIL and RCPT get 250 without their addresses being kept, so each saved file
					// holds only the DATA text; a real SMTP server keeps the envelope sender and
					// recipients to deliver the message.
					writer.WriteLine("250 OK");
				}
				else
				{
					writer.WriteLine("502 not implemented");
				}
			}
		}
	}
}
