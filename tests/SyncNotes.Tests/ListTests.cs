/*
 * Checks the notes list on the main form: title bar colours, expanded rows, tab rendering, the
 * sort menu, the context menu colour items and keyboard navigation. Rows are inspected through
 * App.Titles and the control's selected row. Drawing is checked by rendering the list into a
 * bitmap and reading pixels at fixed points.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alnotia.SyncNotes.Shared;
using Alnotia.SyncNotesPPC.Net;
using Xunit;

namespace SyncNotes.Tests
{
	public class ListTests
	{
		private static Bitmap Paint(Control control)
		{
			// The bitmap has the control's size, so the whole control is rendered at its own
			// coordinates.
			Bitmap b = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(b, new Rectangle(0, 0, control.Width, control.Height));
			return b;
		}

		[Fact]
		public void RowsShowColouredTitlesAndATappedRowExpandsToItsText()
		{
			DatasetManager d = App.Seed("a@b.example", "one", "two");
			// Rows[0] is "one", the first note added. The list shows the newest note first, so
			// "one" is the second row shown.
			d.MasterDataSet.Tables["Notes"].Rows[0]["NoteColour"] = (int)NoteColour.Custom;
			// The custom title bar colour is stored in options as an ARGB int.
			d.Options["CustomTitleBarColour"] = Color.FromArgb(255, 1, 2, 3).ToArgb();
			d.Save();
			MainForm main = App.Start();
			Resco.Controls.AdvancedList list = App.List(main);
			Assert.Equal(new[] { "two", "one" }, App.Titles(main));

			App.Tap(list, 5, 5);
			Assert.Equal("two", list.SelectedRow["NoteTitle"]);
			// Template index 1 is the expanded layout. The pixels checked next expect y=10 in the
			// tapped row's title bar, y=60 in its body, and y=110 in the custom-coloured title bar
			// of the next row.
			Assert.Equal(1, list.SelectedRow.CurrentTemplateIndex);
			using (Bitmap b = Paint(list))
			{
				Assert.Equal(ColourConstants.DarkYellow.ToArgb(), b.GetPixel(100, 10).ToArgb());
				Assert.Equal(ColourConstants.LightYellow.ToArgb(), b.GetPixel(100, 60).ToArgb());
				Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), b.GetPixel(100, 110).ToArgb());
			}
			main.Close();
		}

		[Fact]
		public void TabsInANoteAreDrawnAsSpaces()
		{
			DatasetManager d = App.Seed("a@b.example", "one", "two");
			// The two notes get the same title, and their texts differ only by a tab versus a run
			// of spaces. If tabs are drawn as spaces, the two expanded rows look the same.
			d.MasterDataSet.Tables["Notes"].Rows[0]["NoteText"] = "a\tb";
			d.MasterDataSet.Tables["Notes"].Rows[1]["NoteText"] = "a        b";
			d.MasterDataSet.Tables["Notes"].Rows[1]["NoteTitle"] = "one";
			d.Save();
			MainForm main = App.Start();
			Resco.Controls.AdvancedList list = App.List(main);
			list.ActiveRowIndex = 0;
			Bitmap first = Paint(list).Clone(new Rectangle(0, 0, 200, 100), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			list.ActiveRowIndex = 1;
			// The second crop starts 20 pixels lower, so that row 1 expanded lines up with row 0
			// expanded in the first crop.
			Bitmap second = Paint(list).Clone(new Rectangle(0, 20, 200, 100), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			for (int x = 0; x < 200; x++)
			{
				for (int y = 0; y < 100; y++)
				{
					Assert.Equal(first.GetPixel(x, y), second.GetPixel(x, y));
				}
			}
			main.Close();
		}

		[Fact]
		public void SortByTitleColourOrLastUpdateChecksTheActiveOrder()
		{
			// Seeded in the order b, c, a, and shown newest first as a, c, b. b becomes grey, c
			// blue, and a stays yellow.
			DatasetManager d = App.Seed("a@b.example", "b", "c", "a");
			d.MasterDataSet.Tables["Notes"].Rows[0]["NoteColour"] = (int)NoteColour.Grey;
			d.MasterDataSet.Tables["Notes"].Rows[1]["NoteColour"] = (int)NoteColour.Blue;
			d.Save();
			MainForm main = App.Start();
			Assert.Equal(new[] { "a", "c", "b" }, App.Titles(main));

			App.Get<MenuItem>(main, "mnuSortTitle").PerformClick();
			// Sorting by title gives the alphabetical order a, b, c.
			Assert.Equal(new[] { "a", "b", "c" }, App.Titles(main));
			Assert.True(App.Get<MenuItem>(main, "mnuSortTitle").Checked);
			Assert.False(App.Get<MenuItem>(main, "mnuSortTimestamp").Checked);

			App.Get<MenuItem>(main, "cMenuColour").PerformClick();
			// The colour sort is expected to put yellow before blue before grey, which here gives
			// a, c, b again.
			Assert.Equal(new[] { "a", "c", "b" }, App.Titles(main));
			// The sort popup handler refreshes the check marks, so it runs before Checked is read.
			App.Call(main, "mnuSort_Popup", null, System.EventArgs.Empty);
			Assert.True(App.Get<MenuItem>(main, "mnuSortColour").Checked);
			Assert.True(App.Get<MenuItem>(main, "cMenuColour").Checked);
			Assert.False(App.Get<MenuItem>(main, "cMenuColour").Enabled);
			Assert.False(App.Get<MenuItem>(main, "mnuSortTitle").Checked);
			main.Close();
		}

		[Fact]
		public void ContextMenuChangesAColourAndChecksTheCurrentOne()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			Resco.Controls.AdvancedList list = App.List(main);
			// The popup handler selects the row under the pointer, so Cursor.Position is set
			// first. The point (5, 5) is in the only row.
			Cursor.Position = list.PointToScreen(new Point(5, 5));
			App.Call(main, "cMenuList_Popup", null, System.EventArgs.Empty);
			Assert.NotNull(list.SelectedRow);
			// The note's current colour is checked and disabled, so it cannot be picked again.
			Assert.True(App.Get<MenuItem>(main, "cmenuYellowNew").Checked);
			Assert.False(App.Get<MenuItem>(main, "cmenuYellowNew").Enabled);

			App.Get<MenuItem>(main, "cMenuBlueNew").PerformClick();
			DataRow note = MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Rows[0];
			Assert.Equal((int)NoteColour.Blue, note["NoteColour"]);
			// The colour change is written to the file at once, with Blue stored as "1".
			Assert.Contains("NoteColour=\"1\"", System.IO.File.ReadAllText(App.NotesFile));

			// A point 250 pixels down falls below the only row, so nothing is selected and delete
			// is disabled.
			Cursor.Position = list.PointToScreen(new Point(5, 250));
			App.Call(main, "cMenuList_Popup", null, System.EventArgs.Empty);
			Assert.Null(list.SelectedRow);
			Assert.False(App.Get<MenuItem>(main, "cMenuDeleteNew").Enabled);
			main.Close();
		}

		[Fact]
		public void UpAndDownMoveTheSelectionAndEnterOpensTheNote()
		{
			App.Seed("a@b.example", "one", "two");
			MainForm main = App.Start();
			Resco.Controls.AdvancedList list = App.List(main);
			// Two Down presses are expected to reach the second row, "one". Up then returns to
			// "two".
			App.Call(main, "MainForm_KeyDown", list, new KeyEventArgs(Keys.Down));
			App.Call(main, "MainForm_KeyDown", list, new KeyEventArgs(Keys.Down));
			Assert.Equal("one", list.SelectedRow["NoteTitle"]);
			App.Call(main, "MainForm_KeyDown", list, new KeyEventArgs(Keys.Up));
			Assert.Equal("two", list.SelectedRow["NoteTitle"]);
			string title = null;
			// Enter opens the note dialog for the selected row. The answer reads its title and
			// cancels.
			Dialogs dialogs = new Dialogs(f => { title = App.Get<TextBox>(f, "txtTitle").Text; f.DialogResult = DialogResult.Cancel; });
			using (dialogs)
			{
				App.Call(main, "MainForm_KeyDown", list, new KeyEventArgs(Keys.Enter));
			}
			Assert.Equal("two", title);
			main.Close();
		}
	}
}
