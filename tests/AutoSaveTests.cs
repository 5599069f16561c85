/*
 * Drives the auto-save options dialog and the auto-save run of a client started against a
 * TestCore. OnDialog queues a handler for the next AutoSaveOptConf form; the handler reads or
 * fills its controls by name and then presses a button. Tests queue a handler before calling Open,
 * which dispatches the menu command that shows the dialog. Settings are checked on the live
 * AutoSaveOptions and on a fresh AceApplicationOptions.Load, so they must have been saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aoc;
using Solvelin.Ace.UI;
using Xunit;

namespace Ace.Tests
{
	public class AutoSaveTests
	{
		/// <summary>Handles the next auto-save dialog: <paramref name="act"/> reads or fills it, then the button is pressed.</summary>
		static void OnDialog(Action<Func<string, Control>> act, string button)
		{
			Ui.Answer(f =>
			{
				if (!(f is AutoSaveOptConf)) return false;
				// Controls are found by Name among all of the form's controls; First throws if
				// none has that name.
				Func<string, Control> c = name => Ui.All(f).First(x => x.Name == name);
				act(c);
				((Button)c(button)).PerformClick();
				return true;
			});
		}

		static void Open() { AocMenuManager.Instance.Dispatch("", "OpenAutoSaveOptionsDialog", "", null); }

		static string NewFolder()
		{
			// A GUID-named folder under the temp path gives each test its own empty folder that
			// exists.
			string dir = Path.Combine(Path.GetTempPath(), "autosave-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void AMissingFolderIsRefusedAndTheDialogStaysThenAnExistingOneIsSavedKeepingAnUnlistedFileType()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				string folder = NewFolder();
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					AutoSaveOptions o = ((AceApplicationOptions)app.Options).AutoSaveOptions;
					// xlsx is set on the options and not through the dialog, so the last assert
					// shows that saving from the dialog keeps a file type set elsewhere.
					o.DefaultFileType = "xlsx";
					string message = null, folderAfterRefusal = null;
					bool stayedAfterSave = false;
					// The first answer types a missing folder and presses OK. The message box
					// answer records the refusal, and because the dialog stays open, the second
					// answer then runs on it.
					OnDialog(c => c("m_OutFolderText").Text = "/no/such/folder", "m_OkButton");
					Ui.AnswerMessageBox(AceMessageBoxResult.Ok, m => message = m);
					OnDialog(c =>
					{
						folderAfterRefusal = o.AutoSaveFolder;
						c("m_OutFolderText").Text = folder;
					}, "m_OkButton");
					// This answer runs only if the dialog is still open after the second OK, so
					// stayedAfterSave staying false shows it closed.
					OnDialog(c => stayedAfterSave = true, "m_CancelButton");
					Open();
					Assert.Equal("מחיצת שמירה לא קיימת", message);
					// An empty folder read after the refusal shows the missing path was not stored
					// in the options.
					Assert.Equal("", folderAfterRefusal);
					Assert.False(stayedAfterSave);
					var saved = AceApplicationOptions.Load().AutoSaveOptions;
					Assert.Equal(folder, saved.AutoSaveFolder);
					Assert.Equal("xlsx", saved.DefaultFileType);
					StartTests.Exit(app);
				});
			}
		}

		[Fact]
		public void ExactAndRangeChoicesComeBackWhenTheDialogReopens()
		{
			using (var core = new TestCore())
			using (var user = new TestUser(core.Url))
			{
				string folder = NewFolder();
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// These are 10:30 exact and 09:00 to 17:00 as a range; only the time of day is
					// compared after reopening.
					DateTime exact = DateTime.Today.AddHours(10.5), start = DateTime.Today.AddHours(9), end = DateTime.Today.AddHours(17);
					OnDialog(c =>
					{
						c("m_OutFolderText").Text = folder;
						((RadioButton)c("m_ExactTimeRadio")).Checked = true;
						((DateTimePicker)c("m_ExactTimePicker")).Value = exact;
						((CheckBox)c("m_MondayChk")).Checked = true;
					}, "m_OkButton");
					// Each Open shows the dialog once. The answer queued before it reads what the
					// previous save left and may set new values.
					Open();
					// What each reopened dialog shows, read while it is open.
					bool exactMode = false, monday = false, rangeMode = false;
					TimeSpan exactSeen = TimeSpan.Zero, startSeen = TimeSpan.Zero, endSeen = TimeSpan.Zero;
					OnDialog(c =>
					{
						exactMode = ((RadioButton)c("m_ExactTimeRadio")).Checked;
						exactSeen = ((DateTimePicker)c("m_ExactTimePicker")).Value.TimeOfDay;
						monday = ((CheckBox)c("m_MondayChk")).Checked;
						((RadioButton)c("m_RangeTimeRadio")).Checked = true;
						((DateTimePicker)c("m_RangeStartPicker")).Value = start;
						((DateTimePicker)c("m_RangeEndPicker")).Value = end;
					}, "m_OkButton");
					Open();
					OnDialog(c =>
					{
						rangeMode = ((RadioButton)c("m_RangeTimeRadio")).Checked;
						startSeen = ((DateTimePicker)c("m_RangeStartPicker")).Value.TimeOfDay;
						endSeen = ((DateTimePicker)c("m_RangeEndPicker")).Value.TimeOfDay;
					}, "m_CancelButton");
					Open();
					Assert.True(exactMode);
					Assert.Equal(exact.TimeOfDay, exactSeen);
					Assert.True(monday);
					Assert.True(rangeMode);
					Assert.Equal(start.TimeOfDay, startSeen);
					Assert.Equal(end.TimeOfDay, endSeen);
					StartTests.Exit(app);
				});
				// These are read after exit from the saved options. The folder and Monday come
				// from the first save and outlast the second, which changed only the time mode.
				var saved = AceApplicationOptions.Load().AutoSaveOptions;
				Assert.Equal(folder, saved.AutoSaveFolder);
				Assert.Equal(AutoSaveDay.Monday, saved.SaveDay);
			}
		}

		[Fact]
		public void DueSaveWritesTheGridsCsvAndAnUncheckedDayWritesNothing()
		{
			using (var core = new TestCore())
			using (new TestUser(core.Url))
			{
				string folder = NewFolder();
				Ui.Run(() =>
				{
					AceApplication app = StartTests.Start();
					// This is the grid on the first page of the selected zone; its rows come from
					// the core, hence the wait.
					var grid = app.ZoneCollection.SelectedZone.WindowViewCollection[0].MziNotebook.PageViewCollection[0].MziPage.MziMesh.SplitterPanel.MziControl;
					DataGridView view = Ui.All((Control)grid).OfType<DataGridView>().First();
					Ui.WaitFor(() => view.RowCount > 0);
					AutoSaveOptions o = ((AceApplicationOptions)app.Options).AutoSaveOptions;
					o.AutoSaveFolder = folder;
					// A start a minute ago and no end leave the day as the only setting that
					// differs between the two runs.
					o.StartTime = DateTime.Now.AddMinutes(-1);
					o.EndTime = null;
					// SaveDay holds one bit per weekday, 1 shifted by DayOfWeek with Sunday as 0.
					// On a Wednesday (3), tomorrow gives 1<<4 = 16, which is not today, so this
					// run writes nothing.
					o.SaveDay = (AutoSaveDay)(1 << (int)DateTime.Today.AddDays(1).DayOfWeek);
					AutoSaveManager.Instance.DoAutoSave();
					Assert.Empty(Directory.GetFiles(folder));

					o.SaveDay = (AutoSaveDay)(1 << (int)DateTime.Today.DayOfWeek);
					AutoSaveManager.Instance.DoAutoSave();
					// The CSV is named after the grid's caption, with one header line plus one
					// line per grid row.
					string[] lines = File.ReadAllLines(Path.Combine(folder, grid.Caption + ".csv"));
					Assert.StartsWith("updatetime,name,base,last", lines[0]);
					Assert.Equal(view.RowCount + 1, lines.Length);
					StartTests.Exit(app);
				});
			}
		}
	}
}
