using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Aoc;
using Aoc.CoreClient;
using Solvelin.Ace.UI;

namespace Ace.Tests
{
	/// <summary>Runs test code on one UI thread with a message loop, and answers the dialogs it opens.</summary>
	public static class Ui
	{
		static Thread s_Thread;
		static Form s_Host;
		static int s_Posted;
		static readonly System.Collections.Generic.List<Func<Form, bool>> s_Answers = new System.Collections.Generic.List<Func<Form, bool>>();

		static void Ensure()
		{
			if (s_Thread != null && s_Thread.IsAlive) return;
			var ready = new ManualResetEvent(false);
			s_Thread = new Thread(() =>
			{
				s_Host = new Form();
				IntPtr h = s_Host.Handle;
				ready.Set();
				// The program's exit ends the loop; the same thread runs the next one.
				while (true) Application.Run();
			});
			// Posted messages reach the UI thread's innermost loop, also inside a dialog a handler opened.
			var poster = new Thread(() =>
			{
				Form host = s_Host;
				while (!host.IsDisposed)
				{
					Thread.Sleep(100);
					if (s_Answers.Count == 0 || Interlocked.Exchange(ref s_Posted, 1) == 1) continue;
					try
					{
						host.BeginInvoke((Action)(() => { s_Posted = 0; AnswerDialogs(); }));
					}
					catch (InvalidOperationException)
					{
						return;
					}
				}
			}) { IsBackground = true };
			s_Thread.SetApartmentState(ApartmentState.STA);
			s_Thread.IsBackground = true;
			s_Thread.Start();
			ready.WaitOne();
			poster.Start();
		}

		static void AnswerDialogs()
		{
			// Only the newest modal dialog can take input.
			var forms = Application.OpenForms.Cast<Form>().Where(x => x.Visible).ToList();
			Form f = forms.LastOrDefault(x => x.Modal) ?? forms.LastOrDefault();
			if (f == null || s_Answers.Count == 0) return;
			var handler = s_Answers[0];
			s_Answers.RemoveAt(0);
			if (!handler(f)) s_Answers.Insert(0, handler);
		}

		public static void Run(Action a)
		{
			Ensure();
			Exception error = null;
			s_Host.Invoke((Action)(() =>
			{
				try
				{
					a();
				}
				catch (Exception e)
				{
					error = e;
				}
				finally
				{
					s_Answers.Clear();
				}
			}));
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Handlers take the dialogs in turn: each waits until it accepts (returns true for) the newest window.</summary>
		public static void Answer(Func<Form, bool> handle) { s_Answers.Add(handle); }

		/// <summary>The next message box is answered with <paramref name="result"/>; its text goes to <paramref name="seen"/>.</summary>
		public static void AnswerMessageBox(AceMessageBoxResult result, Action<string> seen = null)
		{
			Answer(f =>
			{
				var box = f as AceMessageBox.AceMessageBoxForm;
				if (box == null) return false;
				if (seen != null) seen(String.Join("\n", All(box).OfType<Label>().Select(l => l.Text)));
				All(box).OfType<Button>().First(b => (AceMessageBoxResult)b.Tag == result).PerformClick();
				return true;
			});
		}

		public static System.Collections.Generic.IEnumerable<Control> All(Control c)
		{
			foreach (Control child in c.Controls)
			{
				yield return child;
				foreach (Control d in All(child)) yield return d;
			}
		}

		/// <summary>Pumps messages until the condition holds; fails after the timeout.</summary>
		public static void WaitFor(Func<bool> condition, int timeoutMs = 10000)
		{
			var sw = Stopwatch.StartNew();
			while (!condition())
			{
				if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("condition not met");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static void Pump(int ms)
		{
			var sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}
	}

	/// <summary>stubs/core's core.exe on a free loopback port, with its own copy of the data file.</summary>
	public sealed class TestCore : IDisposable
	{
		readonly Process m_Process;

		public TestCore(Action<string> editData = null)
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Url = "net.tcp://localhost:" + port;
			string coreDir = Path.GetFullPath(Path.Combine(AceFile.Instance.RunDir, "..", "core"));
			DataFile = Path.Combine(Path.GetTempPath(), "core-" + port, "coredata.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
			File.Copy(Path.Combine(coreDir, "coredata.xml"), DataFile, true);
			CopyFolder(Path.Combine(coreDir, "samples"), Path.Combine(Path.GetDirectoryName(DataFile), "samples"));
			if (editData != null) editData(DataFile);
			m_Process = Process.Start(new ProcessStartInfo(Path.Combine(coreDir, "core.exe"), String.Format("-url {0} -data \"{1}\"", Url, DataFile))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			var sw = Stopwatch.StartNew();
			while (!CoreClient.Instance.TestConnection(Url))
			{
				if (sw.ElapsedMilliseconds > 15000) throw new TimeoutException("core did not start");
				Thread.Sleep(100);
			}
		}

		public string Url { get; private set; }
		/// <summary>The core's own copy of the data file, in a folder of its own.</summary>
		public string DataFile { get; private set; }

		static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
		}

		public void Dispose()
		{
			if (!m_Process.HasExited) m_Process.Kill();
			m_Process.WaitForExit(5000);
		}
	}

	/// <summary>A fresh user data folder (ACE_USER_DATA) whose options point the local core at <paramref name="coreUrl"/> (none: the server dialog opens at start).</summary>
	public sealed class TestUser : IDisposable
	{
		public TestUser(string coreUrl = null)
		{
			Folder = Path.Combine(Path.GetTempPath(), "ace-user-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			Environment.SetEnvironmentVariable("ACE_USER_DATA", Folder);
			Environment.SetEnvironmentVariable("ACE_CORE_URL", coreUrl);
			AceFile.Reset();
			var options = AceApplicationOptions.Load();
			if (coreUrl != null) options.LocalCoreUrl = coreUrl;
			options.LayoutOptions.SaveOnExit = SaveOnExit.Never;
			options.SaveOptions();
		}

		public string Folder { get; private set; }

		public void Dispose()
		{
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
