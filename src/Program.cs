/*
 * Entry point of the client. It sets up WinForms rendering, parses the command line into Args,
 * loads the options and builds AceApplication. InitGui must succeed before MainForm runs. An
 * AceException from InitGui is logged and shown. FinalCleanup runs both on that path and after
 * MainForm closes.
 */
using System;
using System.Windows.Forms;
using Aoc;
using Solvelin.Ace.UI;

namespace Solvelin.Ace.Core.Init
{
	public static class Program
	{
		/// <summary>AceClient [-l layout] [-lay layoutFile] [-debugimg]</summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Args.Init(args);
			Logger.WriteInfo("AceClient start {0}", String.Join(" ", args));
			AceApplicationOptions options = AceApplicationOptions.Load();
			var app = new AceApplication(options);
			try
			{
				app.InitGui();
			}
			catch (AceException e)
			{
				Logger.WriteException(e, "AceClient start");
				MessageBox.Show(e.Message, "מגמה 20/20", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
				app.FinalCleanup();
				return;
			}
			Application.Run(new MainForm());
			app.FinalCleanup();
		}
	}
}
