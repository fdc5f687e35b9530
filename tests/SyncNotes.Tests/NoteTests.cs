/*
 * Creates, edits, deletes and discards notes through the toolbar, menus, list taps and the note
 * dialog. Tests check list order, each note row's sync state and what reaches the notes file.
 * Synced marks the seeded rows as synchronized first, so a test can see an edit move a note to
 * Modified, while new notes stay New.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;
using Alnotia.SyncNotes.Shared;
using Alnotia.SyncNotesPPC.Net;
using Xunit;

namespace SyncNotes.Tests
{
	public class NoteTests
	{
		private static DataRow Note(string title)
		{
			// The title is placed in the filter inside single quotes, so titles here must contain
			// none. Indexing throws when no row matches.
			return MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Select("NoteTitle = '" + title + "'")[0];
		}

		private static void Synced(DatasetManager d)
		{
			foreach (DataRow row in d.MasterDataSet.Tables["Notes"].Rows)
			{
				// States are written straight onto the rows, and Save then persists them.
				row["State"] = (int)SyncStates.Synced;
			}
			d.Save();
		}

		[Fact]
		public void NewNoteFromTheToolbarIsSavedToTheFile()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			string title = null;
			Dialogs dialogs = new Dialogs(f =>
			{
				title = App.Get<TextBox>(f, "txtTitle").Text;
				// Accented and CJK characters check that the text reaches the file unchanged.
				App.Get<TextBox>(f, "txtText").Text = "buy milk, café, 日本";
				App.Get<MenuItem>(f, "mnuSave").PerformClick();
			});
			using (dialogs)
			{
				App.Toolbar(main, "tbtnNew");
			}
			Assert.Equal("Untitled", title);
			// The new note takes the default title "Untitled" and is listed before the older
			// "one".
			Assert.Equal(new[] { "Untitled", "one" }, App.Titles(main));
			Assert.Equal((int)SyncStates.New, Note("Untitled")["State"]);
			Assert.Contains("buy milk, café, 日本", File.ReadAllText(App.NotesFile));
			main.Close();
		}

		[Fact]
		public void NewNoteTakesTheDefaultThemeAndIsRefusedWithoutAnAccountOrPastTheLimit()
		{
			DatasetManager d = App.Seed("a@b.example");
			// The DefaultTheme option sets the colour of a new note.
			d.Options["DefaultTheme"] = (int)NoteColour.Green;
			d.Save();
			MainForm main = App.Start();
			using (new Dialogs(f => App.Get<MenuItem>(f, "mnuSave").PerformClick()))
			{
				App.Get<MenuItem>(main, "mnuNewNote").PerformClick();
			}
			Assert.Equal((int)NoteColour.Green, Note("Untitled")["NoteColour"]);

			// The loop adds 199 notes, which with "Untitled" makes 200. The next new note is
			// refused with the limit message.
			for (int i = 1; i < 200; i++)
			{
				MainForm.DatasetManager.AddNewNote("n" + i, "", NoteColour.Blue);
			}
			Dialogs full = new Dialogs(Dialogs.OK);
			using (full)
			{
				App.Toolbar(main, "tbtnNew");
			}
			Assert.StartsWith("You have exceeded the maximum number (200)", full.Shown[0]);

			// Rows.Clear removes the rows from the table outright. The email "None" stands for no
			// account configured.
			MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Rows.Clear();
			MainForm.DatasetManager.Options["Email"] = "None";
			Dialogs noAccount = new Dialogs(Dialogs.No);
			using (noAccount)
			{
				App.Toolbar(main, "tbtnNew");
			}
			// The prompt is answered No, so exactly one dialog shows and no note is added.
			Assert.Equal(1, noAccount.Shown.Count);
			Assert.StartsWith("You require to configure your username and password", noAccount.Shown[0]);
			Assert.Empty(MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Rows);
			main.Close();
		}

		[Fact]
		public void EditFullScreenSavesTitleTextAndColourAndMarksASyncedNoteModified()
		{
			Synced(App.Seed("a@b.example", "one"));
			MainForm main = App.Start();
			App.List(main).ActiveRowIndex = 0;
			Dialogs dialogs = new Dialogs(f =>
			{
				// An empty title makes save ask first. Dialogs.Yes answers that message, which is
				// Shown[1] after the note dialog, and the note is saved as "Untitled".
				App.Get<TextBox>(f, "txtTitle").Text = "";
				App.Get<TextBox>(f, "txtText").Text = "new text";
				App.Get<MenuItem>(f, "cMenuRed").PerformClick();
				App.Get<MenuItem>(f, "mnuSave").PerformClick();
			}, Dialogs.Yes);
			using (dialogs)
			{
				App.Toolbar(main, "tbtnEdit");
			}
			Assert.StartsWith("You have not specified a title", dialogs.Shown[1]);
			DataRow note = Note("Untitled");
			Assert.Equal("new text", note["NoteText"]);
			Assert.Equal((int)NoteColour.Red, note["NoteColour"]);
			Assert.Equal((int)SyncStates.Modified, note["State"]);
			main.Close();
		}

		[Fact]
		public void TapOnTheSelectedNoteEditsInPlaceAndLeavingSaves()
		{
			Synced(App.Seed("a@b.example", "one"));
			MainForm main = App.Start();
			Resco.Controls.AdvancedList list = App.List(main);
			TextBox editBox = App.Get<TextBox>(main, "editBox");
			App.Tap(list, 5, 5);
			Assert.False(editBox.Visible);
			// A second tap on the row that is already selected opens the edit box over its title.
			App.Tap(list, 5, 5);
			Assert.True(editBox.Visible);
			Assert.Equal("one", editBox.Text);
			// Leaving an empty title saves it as "Untitled". The note was Synced, so it becomes
			// Modified.
			editBox.Text = "";
			App.Call(editBox, "OnLostFocus", System.EventArgs.Empty);
			Assert.Equal((int)SyncStates.Modified, Note("Untitled")["State"]);

			// A tap lower in the expanded row reaches its text, and the edit box turns multiline
			// for it.
			App.Tap(list, 5, 50);
			Assert.True(editBox.Multiline);
			editBox.Text = "changed text";
			App.Call(editBox, "OnLostFocus", System.EventArgs.Empty);
			Assert.Equal("changed text", Note("Untitled")["NoteText"]);
			Assert.Contains("changed text", File.ReadAllText(App.NotesFile));
			main.Close();
		}

		[Fact]
		public void TapOnTheSelectedNoteOpensItFullScreenWhenSoSet()
		{
			DatasetManager d = App.Seed("a@b.example", "one");
			// With this option, a second tap opens the note dialog instead of the edit box. The
			// empty Dialogs cancels it.
			d.Options["DoubleClickAction"] = (int)ClickAction.EditFullScreen;
			d.Save();
			MainForm main = App.Start();
			Dialogs dialogs = new Dialogs();
			using (dialogs)
			{
				App.Tap(App.List(main), 5, 5);
				App.Tap(App.List(main), 5, 5);
			}
			Assert.Equal(new[] { "frmNote" }, dialogs.Shown);
			main.Close();
		}

		[Fact]
		public void DeleteHidesTheNoteAndKeepsItForTheService()
		{
			App.Seed("a@b.example", "one", "two");
			MainForm main = App.Start();
			App.List(main).ActiveRowIndex = 0;
			// The first delete is declined, so the list is unchanged. The second delete is
			// confirmed.
			Dialogs dialogs = new Dialogs(Dialogs.No, Dialogs.Yes);
			using (dialogs)
			{
				App.Toolbar(main, "tbtnDelete");
				Assert.Equal(new[] { "two", "one" }, App.Titles(main));
				App.Toolbar(main, "tbtnDelete");
			}
			Assert.Equal("Are you sure you want to delete the note titled two?", dialogs.Shown[0]);
			Assert.Equal(new[] { "one" }, App.Titles(main));
			// The deleted note is only hidden. It stays in the table and the file with state
			// Deleted.
			Assert.Equal((int)SyncStates.Deleted, Note("two")["State"]);
			Assert.Contains("two", File.ReadAllText(App.NotesFile));

			App.List(main).ActiveRowIndex = 0;
			// Delete inside the note dialog asks again, and Yes leaves the list empty.
			using (new Dialogs(f => App.Get<MenuItem>(f, "mnuDelete").PerformClick(), Dialogs.Yes))
			{
				App.Get<MenuItem>(main, "cMenuEditNew").PerformClick();
			}
			Assert.Empty(App.Titles(main));
			main.Close();
		}

		[Fact]
		public void DiscardDropsANewNote()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			string verb = null;
			// For a note not yet saved, the delete item reads "Discard", and confirming drops the
			// note.
			using (new Dialogs(f => { verb = App.Get<MenuItem>(f, "mnuDelete").Text; App.Get<MenuItem>(f, "mnuDelete").PerformClick(); }, Dialogs.Yes))
			{
				App.Toolbar(main, "tbtnNew");
			}
			Assert.Equal("Discard", verb);
			Assert.Equal(new[] { "one" }, App.Titles(main));
			main.Close();
		}
	}
}
