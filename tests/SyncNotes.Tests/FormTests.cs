/*
 * Drives the main form and the note dialog through reflection. The tests check when edit-menu
 * items are enabled, how control heights change when the keyboard shows, and that notes, options
 * and the device id survive a restart. Each test seeds a notes file with App.Seed, starts
 * MainForm, works on private controls and handlers by name, and closes the form at the end. Modal
 * dialogs that open along the way are answered by a Dialogs scope, which works only while its
 * using block runs.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Alnotia.SyncNotes.Shared;
using Alnotia.SyncNotesPPC.Net;
using Alnotia.SyncNotesPPC.Net.Sync;
using Xunit;

namespace SyncNotes.Tests
{
	public class FormTests
	{
		[Fact]
		public void ListEditorCutCopyPasteAndInsertDateAreEnabledOnlyWhenTheyCanAct()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			MenuItem cut = App.Get<MenuItem>(main, "mnuCut2"), paste = App.Get<MenuItem>(main, "mnuPaste2"), date = App.Get<MenuItem>(main, "mnuInsertDate2");
			// The popup handler is called directly because no menu is ever opened. No note is
			// being edited yet, so cut and insert date are expected to be off.
			App.Call(main, "mnuEdit_Popup", null, EventArgs.Empty);
			Assert.False(cut.Enabled || date.Enabled);

			// The first tap selects the top row. A second tap on the same row opens the in-place
			// edit box over its title.
			App.Tap(App.List(main), 5, 5);
			App.Tap(App.List(main), 5, 5);
			TextBox editBox = App.Get<TextBox>(main, "editBox");
			// An empty selection at the start leaves nothing to cut, but a date can still go in at
			// the caret.
			editBox.Select(0, 0);
			App.Call(main, "mnuEdit_Popup", null, EventArgs.Empty);
			Assert.False(cut.Enabled);
			Assert.True(date.Enabled);
			// On "one", Select(1, 2) covers "ne", so cutting leaves "o". Pasting at caret 1 then
			// restores "one".
			editBox.Select(1, 2);
			App.Call(main, "mnuEdit_Popup", null, EventArgs.Empty);
			Assert.True(cut.Enabled);
			cut.PerformClick();
			Assert.Equal("o", editBox.Text);
			App.Call(main, "mnuEdit_Popup", null, EventArgs.Empty);
			Assert.True(paste.Enabled);
			editBox.Select(1, 0);
			paste.PerformClick();
			Assert.Equal("one", editBox.Text);
			// Only the year is checked, so the test does not depend on the date format the insert
			// uses.
			App.Get<MenuItem>(main, "mnuInsertDate").PerformClick();
			Assert.Contains(DateTime.Now.Year.ToString(), editBox.Text);
			main.Close();
		}

		[Fact]
		public void NoteFormEditMenuFollowsTheFocusedBoxAndTheKeyboardMakesRoom()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			int small = 0, large = 0;
			bool cutWithNoFocus = true, copyWithSelection = false;
			using (new Dialogs(f =>
			{
				TextBox title = App.Get<TextBox>(f, "txtTitle"), text = App.Get<TextBox>(f, "txtText");
				// Taking focus off the title leaves no box focused, so cut is expected to be
				// disabled.
				App.Call(title, "OnLostFocus", EventArgs.Empty);
				App.Call(f, "mnuEdit_Popup", null, EventArgs.Empty);
				cutWithNoFocus = App.Get<MenuItem>(f, "mnuCut").Enabled;
				App.Call(title, "OnGotFocus", EventArgs.Empty);
				// With the title focused, the keyboard takes space and the text box is expected to
				// be 133 high. After the title loses focus it grows back to 208.
				small = text.Height;
				// Select(0, 3) on "Untitled" copies "Unt". That is pasted into the text box and
				// saved, and the final assertion expects the note text to be exactly "Unt".
				title.Select(0, 3);
				App.Call(f, "mnuEdit_Popup", null, EventArgs.Empty);
				copyWithSelection = App.Get<MenuItem>(f, "mnuCopy").Enabled;
				App.Get<MenuItem>(f, "mnuCopy").PerformClick();
				App.Call(title, "OnLostFocus", EventArgs.Empty);
				large = text.Height;
				App.Call(text, "OnGotFocus", EventArgs.Empty);
				App.Get<MenuItem>(f, "cMenuPaste").PerformClick();
				App.Get<MenuItem>(f, "mnuSave").PerformClick();
			}))
			{
				// The note dialog opens modally inside this call, so the answer runs while the
				// toolbar handler is still on the stack. Values are captured in locals and
				// asserted after the dialog closes.
				App.Toolbar(main, "tbtnNew");
			}
			Assert.False(cutWithNoFocus);
			Assert.True(copyWithSelection);
			Assert.Equal(133, small);
			Assert.Equal(208, large);
			Assert.Equal("Unt", MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Select("NoteTitle = 'Untitled'")[0]["NoteText"]);
			main.Close();
		}

		[Fact]
		public void SaveAllNotesWritesTheFile()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			// The file is deleted first, so the Contains check proves that this save wrote it, not
			// the seed.
			File.Delete(App.NotesFile);
			Dialogs dialogs = new Dialogs(Dialogs.OK);
			using (dialogs)
			{
				App.Get<MenuItem>(main, "mnuSaveNotes").PerformClick();
			}
			// The message box text is read through its private msgbox_text field.
			Assert.Equal(new[] { "Successfully saved all your notes." }, dialogs.Shown);
			Assert.Contains("one", File.ReadAllText(App.NotesFile));
			main.Close();
		}

		[Fact]
		public void AboutShowsTheAccountAndTheNumberOfNotes()
		{
			App.Seed("a@b.example", "one", "two");
			MainForm main = App.Start();
			string account = null, count = null, version = null;
			using (new Dialogs(f =>
			{
				account = App.Get<Label>(f, "lblCurAct").Text;
				count = App.Get<Label>(f, "lblNumNotes").Text;
				version = App.Get<Label>(f, "lblVersion").Text;
				f.Close();
			}))
			{
				App.Get<MenuItem>(main, "mnuAbout").PerformClick();
			}
			Assert.Equal("Current Account: a@b.example", account);
			Assert.Equal("Number of notes in memory: 2", count);
			Assert.Equal("Version: 1.1 - PRE", version);
			main.Close();
		}

		[Fact]
		public void NotesAndOptionsLoadOnStartAndTheDeviceIdIsKept()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			// The option and the note change only in memory here. The checks after the restart
			// expect Close to write them to the file.
			MainForm.DatasetManager.Options["SyncFrequencyInMinutes"] = 42;
			MainForm.DatasetManager.AddNewNote("two", "", NoteColour.Grey);
			main.Close();

			// Clearing the static dsm makes the next Start load from the file instead of reusing
			// this manager.
			App.SetStatic(typeof(MainForm), "dsm", null);
			main = App.Start();
			Assert.Equal(new[] { "two", "one" }, App.Titles(main));
			Assert.Equal(42, MainForm.DatasetManager.Options["SyncFrequencyInMinutes"]);
			// The device id file is expected to hold the 16 bytes of a Guid, matching
			// SyncManager's static deviceid string.
			string idFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyncNotes"), "deviceid.dat");
			string deviceid = (string)typeof(SyncManager).GetField("deviceid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			Assert.Equal(deviceid, new Guid(File.ReadAllBytes(idFile)).ToString());
			main.Close();

			// An unescaped "&" makes the XML unreadable. Load and then Save are expected to keep
			// that unreadable text in a .bak copy beside the file.
			string unreadable = File.ReadAllText(App.NotesFile).Replace("one", "one & more");
			File.WriteAllText(App.NotesFile, unreadable);
			DatasetManager d = new DatasetManager();
			d.Load();
			d.Save();
			Assert.Equal(unreadable, File.ReadAllText(App.NotesFile + ".bak"));
		}

		[Fact]
		public void ListEditorShowsTheKeyboardAndTheListMakesRoom()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			App.Tap(App.List(main), 5, 5);
			App.Tap(App.List(main), 5, 5);
			TextBox editBox = App.Get<TextBox>(main, "editBox");
			App.Call(editBox, "OnGotFocus", EventArgs.Empty);
			// While the keyboard shows, the list shrinks below its full height of 272. Losing
			// focus restores 272.
			Assert.InRange(App.List(main).Height, 1, 271);
			App.Call(editBox, "OnLostFocus", EventArgs.Empty);
			Assert.Equal(272, App.List(main).Height);
			main.Close();
		}
	}
}
