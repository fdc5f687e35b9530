/*
 * Checks start-up. With no notes file, the options dialog opens on its third tab, and OK leaves an
 * empty list and creates the file. With a seeded account, the notes are listed newest first.
 */
using System.IO;
using System.Windows.Forms;
using Alnotia.SyncNotesPPC.Net;
using Xunit;

namespace SyncNotes.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartOpensOptionsOnSynchronizeTabThenShowsTheList()
		{
			// Clearing dsm and deleting the file recreate a first start.
			App.SetStatic(typeof(MainForm), "dsm", null);
			File.Delete(App.NotesFile);
			int tab = -1;
			Dialogs dialogs = new Dialogs(f => { tab = App.Get<TabControl>(f, "tabControl1").SelectedIndex; App.Get<Button>(f, "btOK").PerformClick(); });
			// The dialogs are passed into Start because the options dialog opens while the main
			// form is being shown.
			MainForm main = App.Start(dialogs);
			Assert.Equal(new[] { "frmOptions" }, dialogs.Shown);
			Assert.Equal(2, tab);
			Assert.True(App.Get<Label>(main, "lblNoNotes").Visible);
			Assert.True(File.Exists(App.NotesFile));
			main.Close();
		}

		[Fact]
		public void StartWithAnAccountListsTheNotes()
		{
			App.Seed("a@b.example", "one", "two");
			MainForm main = App.Start();
			Assert.Equal(new[] { "two", "one" }, App.Titles(main));
			main.Close();
		}
	}
}
