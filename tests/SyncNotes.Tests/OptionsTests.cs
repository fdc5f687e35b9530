/*
 * Drives the options dialog from the toolbar and the menu. The tests check that its settings reach
 * the Options row and the autosync timer, and that blank account fields and a missing or zero
 * frequency are refused. They also check that Reset restores defaults and clears the notes. Nested
 * dialogs, such as the colour picker and message boxes, are answered in the order they open.
 */
using System.Drawing;
using System.Windows.Forms;
using Alnotia.SyncNotesPPC.Net;
using Xunit;

namespace SyncNotes.Tests
{
	public class OptionsTests
	{
		[Fact]
		public void OptionsSaveTapActionThemesColoursAndAutosync()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			Form options = null;
			Dialogs dialogs = new Dialogs(
				f =>
				{
					options = f;
					App.Get<RadioButton>(f, "rbEditFullScreen").Checked = true;
					App.Get<CheckBox>(f, "chkRandomTheme").Checked = true;
					App.Get<CheckBox>(f, "chkSyncOnStartup").Checked = true;
					App.Get<CheckBox>(f, "chkAutoSync").Checked = true;
					// A frequency of 2 with unit index 0 is expected to be stored as 120 minutes.
					// The timer interval is then 120 * 60 * 1000 = 7,200,000 ms.
					App.Get<TextBox>(f, "txtSyncFrequency").Text = "2";
					App.Get<ComboBox>(f, "cmbFreq").SelectedIndex = 0;
					App.Get<TabControl>(f, "tabControl1").SelectedIndex = 1;
					// The colour button opens a second modal dialog while this answer is still
					// running. The next answer handles it before this line returns.
					App.Get<Button>(f, "btnTitleBarColour").PerformClick();
					App.Get<Button>(f, "btOK").PerformClick();
				},
				f =>
				{
					// The picker is reached through the options form captured in the first answer.
					App.Get<OpenNETCF.Windows.Forms.ColorDialog>(options, "colorPicker").Color = Color.FromArgb(10, 20, 30);
					f.DialogResult = DialogResult.OK;
				});
			using (dialogs)
			{
				App.Toolbar(main, "tbtnOptions");
			}
			Assert.Equal(2, dialogs.Shown.Count);
			System.Data.DataRow o = MainForm.DatasetManager.Options;
			Assert.Equal((int)ClickAction.EditFullScreen, o["DoubleClickAction"]);
			Assert.Equal(true, o["RandomThemeForNewNotes"]);
			Assert.Equal(true, o["SyncOnStartup"]);
			Assert.Equal(120, o["SyncFrequencyInMinutes"]);
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), o["CustomTitleBarColour"]);
			Timer timer = App.Get<Timer>(main, "syncTimer");
			Assert.True(timer.Enabled);
			Assert.Equal(120 * 60 * 1000, timer.Interval);
			main.Close();
		}

		[Fact]
		public void OptionsRefuseABlankAccountOrAZeroFrequency()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			Dialogs dialogs = new Dialogs(
				f =>
				{
					// A password of a single space counts as blank. Each refused OK shows one
					// message, answered by the next Dialogs.OK, and the options dialog stays open.
					App.Get<TextBox>(f, "txtPassword").Text = " ";
					App.Get<Button>(f, "btOK").PerformClick();
					App.Get<TextBox>(f, "txtPassword").Text = "secret";
					App.Get<CheckBox>(f, "chkAutoSync").Checked = true;
					App.Get<TextBox>(f, "txtSyncFrequency").Text = "";
					App.Get<Button>(f, "btOK").PerformClick();
					App.Get<TextBox>(f, "txtSyncFrequency").Text = "0";
					App.Get<Button>(f, "btOK").PerformClick();
					// Cancel discards the refused settings, so AutoSync is still false afterwards.
					App.Get<Button>(f, "btnCancel").PerformClick();
				},
				Dialogs.OK, Dialogs.OK, Dialogs.OK);
			using (dialogs)
			{
				App.Get<MenuItem>(main, "mnuOptions").PerformClick();
			}
			Assert.Equal(new[] { "frmOptions", "Cannot leave username or password blank.",
				"Please specify the AutoSync frequency, or disable the AutoSync.",
				"Please specify a valid AutoSync frequency greater than 0." }, dialogs.Shown);
			Assert.Equal(false, MainForm.DatasetManager.Options["AutoSync"]);
			main.Close();
		}

		[Fact]
		public void ResetRestoresDefaultsAndRemovesLocalNotes()
		{
			App.Seed("a@b.example", "first note");
			MainForm main = App.Start();
			// A value other than the default, so the test can see Reset restore it.
			MainForm.DatasetManager.Options["CustomNoteColour"] = 5;
			// Reset asks for confirmation, and Yes answers it.
			Dialogs dialogs = new Dialogs(f => App.Get<Button>(f, "btnReset").PerformClick(), Dialogs.Yes);
			using (dialogs)
			{
				App.Get<MenuItem>(main, "mnuOptions").PerformClick();
			}
			Assert.Equal("None", MainForm.DatasetManager.Options["Email"]);
			Assert.Equal(ColourConstants.LightLavender.ToArgb(), MainForm.DatasetManager.Options["CustomNoteColour"]);
			Assert.Empty(App.Titles(main));
			Assert.True(App.Get<Label>(main, "lblNoNotes").Visible);
			Assert.DoesNotContain("first note", System.IO.File.ReadAllText(App.NotesFile));
			main.Close();
		}
	}
}
