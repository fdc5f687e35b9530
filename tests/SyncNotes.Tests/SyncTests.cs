/*
 * Runs synchronization against a separate notes service process, started for each test with two
 * accounts. The tests check that notes travel between devices, deletes spread, and conflicts are
 * resolved through the conflict dialog. They also check that failures report a message and that
 * sending a note reaches accounts and an outbox. A second device is simulated by reseeding the
 * notes file with only the account and syncing. xUnit creates a new instance for each test, so
 * each test gets its own service, and Dispose stops it.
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
	public class SyncTests : IDisposable
	{
		/// <summary>
		/// Each account is given as email:password. The passwords match the "secret" that App.Seed
		/// writes.
		/// </summary>
		private readonly NotesServiceProcess service = new NotesServiceProcess("a@b.example:secret", "c@d.example:secret");

		public void Dispose()
		{
			service.Dispose();
		}

		private static DataRow Note(string title)
		{
			DataRow[] rows = MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Select("NoteTitle = '" + title + "'");
			// Returns null when no row matches and when several do.
			return rows.Length == 1 ? rows[0] : null;
		}

		/// <summary>A second device: a new notes file on the account, synchronized.</summary>
		private static MainForm SecondDevice(string email, Dialogs dialogs)
		{
			// Seeding with no titles gives an empty notes file on the account, which the sync then
			// fills from the service.
			App.Seed(email);
			MainForm main = App.Start();
			using (dialogs)
			{
				NotesServiceProcess.Synchronize(main);
			}
			return main;
		}

		/// <summary>
		/// Two devices on one account with the notes one and two, synchronized; the second changes
		/// its notes and synchronizes; then the first device starts again, as it was.
		/// </summary>
		private static MainForm FirstDeviceAfterTheSecondChanged(Action<MainForm> change)
		{
			App.Seed("a@b.example", "one", "two");
			MainForm main = App.Start();
			NotesServiceProcess.Synchronize(main);
			main.Close();
			// The first device's synced file is kept so it can be put back later, as if that
			// device never saw the second one's changes.
			string first = File.ReadAllText(App.NotesFile);

			App.Seed("a@b.example");
			main = App.Start();
			NotesServiceProcess.Synchronize(main);
			change(main);
			NotesServiceProcess.Synchronize(main);
			main.Close();

			// Clearing dsm makes Start reload from the restored file instead of keeping the second
			// device's data.
			App.SetStatic(typeof(MainForm), "dsm", null);
			File.WriteAllText(App.NotesFile, first);
			return App.Start();
		}

		private static Guid Id(string title)
		{
			return new Guid((string)Note(title)["NoteGUID"]);
		}

		[Fact]
		public void SynchronizeCarriesNotesToAnotherDevice()
		{
			// A tab in a title checks that it survives the round trip.
			App.Seed("a@b.example", "one", "two\ttabbed");
			MainForm main = App.Start();
			using (new Dialogs())
			{
				App.Toolbar(main, "tbtnSync");
			}
			// The toolbar sync returns before the sync ends. Wait polls while the progress panel
			// shows, for up to 30 seconds.
			NotesServiceProcess.Wait(main);
			Assert.Equal((int)SyncStates.Synced, Note("one")["State"]);
			// The file stores the Synced state as "2".
			Assert.Contains("State=\"2\"", File.ReadAllText(App.NotesFile));
			main.Close();

			main = SecondDevice("a@b.example", new Dialogs());
			// The titles are sorted ordinally on both sides, so the comparison ignores list order.
			Assert.Equal(new[] { "one", "two\ttabbed" }, App.Titles(main).OrderBy());
			Assert.Equal("text of one", Note("one")["NoteText"]);
			Assert.Equal((int)SyncStates.Synced, Note("one")["State"]);
			main.Close();
		}

		[Fact]
		public void SyncOnStartupAndTheAutosyncTimerSynchronize()
		{
			DatasetManager d = App.Seed("a@b.example", "one");
			d.Options["SyncOnStartup"] = true;
			d.Options["AutoSync"] = true;
			d.Options["SyncFrequencyInMinutes"] = 15;
			d.Save();
			MainForm main = App.Start();
			Timer syncTimer = App.Get<Timer>(main, "syncTimer");
			// With AutoSync on, the timer starts with the form at 15 minutes, 900,000 ms.
			// SyncOnStartup starts a sync, which is waited for next.
			Assert.True(syncTimer.Enabled);
			Assert.Equal(15 * 60 * 1000, syncTimer.Interval);
			NotesServiceProcess.Wait(main);
			Assert.Equal((int)SyncStates.Synced, Note("one")["State"]);
			MainForm.DatasetManager.AddNewNote("two", "", NoteColour.Red);
			// The tick handler is called directly instead of waiting 15 minutes. The loop then
			// pumps messages for up to 20 seconds until "two" shows as Synced.
			App.Call(main, "syncTimer_Tick", null, EventArgs.Empty);
			DateTime end = DateTime.Now.AddSeconds(20);
			while ((int)Note("two")["State"] != (int)SyncStates.Synced && DateTime.Now < end)
			{
				Application.DoEvents();
			}
			Assert.Equal((int)SyncStates.Synced, Note("two")["State"]);
			main.Close();
		}

		[Fact]
		public void ADeleteTravelsToTheOtherDevice()
		{
			MainForm main = FirstDeviceAfterTheSecondChanged(second =>
			{
				// After its own sync, the second device no longer has the deleted note at all.
				MainForm.DatasetManager.DeleteNote(Id("one"));
				NotesServiceProcess.Synchronize(second);
				Assert.Null(Note("one"));
			});
			// The first device still holds "one" as synced, and this sync removes it.
			NotesServiceProcess.Synchronize(main);
			Assert.Equal(new[] { "two" }, App.Titles(main));
			main.Close();
		}

		[Fact]
		public void ConflictsResolveKeepingServerOrKeepingLocal()
		{
			MainForm main = FirstDeviceAfterTheSecondChanged(second =>
			{
				// The second device changes both notes, and then the first device changes them
				// too, so both notes conflict on the next sync.
				MainForm.DatasetManager.SaveNote(Id("one"), "one on server", null, -1);
				MainForm.DatasetManager.SaveNote(Id("two"), "two on server", null, -1);
			});
			MainForm.DatasetManager.SaveNote(Id("one"), "one here", null, -1);
			MainForm.DatasetManager.SaveNote(Id("two"), "two here", null, -1);
			string[] pages = new string[2];
			bool pasteWithNoFocus = true;
			// The conflict dialog shows one page per conflict, in an order not fixed, hence the
			// Contains check. Index 0 keeps the server's version of the first note, and index 1
			// keeps the local version of the second. The button reads "Finish" on the last page.
			Dialogs dialogs = new Dialogs(f =>
			{
				// No box has focus yet, so paste is expected to be disabled.
				App.Call(f, "mnuEdit_Popup", null, EventArgs.Empty);
				pasteWithNoFocus = App.Get<MenuItem>(f, "mnuPaste").Enabled;
				pages[0] = App.Get<TextBox>(f, "txtServerTitle").Text + "|" + App.Get<TextBox>(f, "txtLocalTitle").Text;
				App.Get<TabControl>(f, "tabControl1").SelectedIndex = 0;
				App.Get<Button>(f, "btnNext").PerformClick();
				pages[1] = App.Get<TextBox>(f, "txtServerTitle").Text + "|" + App.Get<TextBox>(f, "txtLocalTitle").Text + "|" + App.Get<Button>(f, "btnNext").Text;
				App.Get<TabControl>(f, "tabControl1").SelectedIndex = 1;
				App.Get<Button>(f, "btnNext").PerformClick();
			}, Dialogs.OK);
			using (dialogs)
			{
				NotesServiceProcess.Synchronize(main);
			}
			Assert.Equal(new[] { "frmConflict", "Successfully resolved conflicts." }, dialogs.Shown);
			Assert.False(pasteWithNoFocus);
			Assert.Contains(pages[0], new[] { "one on server|one here", "two on server|two here" });
			Assert.Equal("Finish", pages[1].Split('|')[2]);
			// Both resolved notes end up Synced, one with the server's title and one with the
			// local title.
			Assert.Equal(2, MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Select("State = 2").Length);
			string kept = pages[0].StartsWith("one") ? "one on server" : "two on server";
			string local = pages[0].StartsWith("one") ? "two here" : "one here";
			Assert.NotNull(Note(kept));
			Assert.NotNull(Note(local));
			main.Close();

			// A fresh device on the account sees exactly the two resolved notes.
			main = SecondDevice("a@b.example", new Dialogs());
			Assert.Equal(new[] { kept, local }.OrderBy(), App.Titles(main).OrderBy());
			main.Close();
		}

		/// <summary>
		/// With keep 0, the server side wins both conflicts: the server deletes "one here", and
		/// "two on server" replaces the local delete, leaving "two on server". With keep 1, the
		/// local side wins: "one here" stays and "two" stays deleted.
		/// </summary>
		[Theory]
		[InlineData(0, "two on server")]
		[InlineData(1, "one here")]
		public void ANoteDeletedOnOneSideAndChangedOnTheOtherIsAConflict(int keep, string left)
		{
			MainForm main = FirstDeviceAfterTheSecondChanged(second =>
			{
				MainForm.DatasetManager.DeleteNote(Id("one"));
				MainForm.DatasetManager.SaveNote(Id("two"), "two on server", null, -1);
			});
			MainForm.DatasetManager.SaveNote(Id("one"), "one here", null, -1);
			MainForm.DatasetManager.DeleteNote(Id("two"));
			string[] server = new string[2];
			Dialogs dialogs = new Dialogs(f =>
			{
				for (int i = 0; i < 2; i++)
				{
					TextBox title = App.Get<TextBox>(f, "txtServerTitle");
					server[i] = title.Text + "|" + App.Get<TextBox>(f, "txtLocalTitle").Text;
					App.Get<TabControl>(f, "tabControl1").SelectedIndex = keep;
					App.Get<Button>(f, "btnNext").PerformClick();
				}
			}, Dialogs.OK);
			using (dialogs)
			{
				NotesServiceProcess.Synchronize(main);
			}
			// A side that deleted the note shows a placeholder instead of a title.
			Assert.Contains("Deleted/Archived on server|one here", server);
			Assert.Contains("two on server|Deleted on client", server);
			Assert.Equal(new[] { left }, App.Titles(main));
			main.Close();

			main = SecondDevice("a@b.example", new Dialogs());
			Assert.Equal(new[] { left }, App.Titles(main));
			main.Close();
		}

		[Fact]
		public void EachConflictPageShowsItsOwnLocalNoteAndANoteDeletedOnBothSidesIsDropped()
		{
			App.Seed("a@b.example", "one", "two");
			MainForm main = App.Start();
			Guid two = Id("two");
			MainForm.DatasetManager.DeleteNote(two);
			// Builds a detached row standing for the server's version of a note. A null title
			// means the server holds no title, text or colour for it.
			Func<Guid, string, DataRow> conflict = (id, serverTitle) =>
			{
				DataRow row = MainForm.DatasetManager.MasterDataSet.Tables["Notes"].NewRow();
				row["NoteGUID"] = id.ToString();
				row["Timestamp"] = DateTime.Now.Ticks;
				if (serverTitle != null)
				{
					row["NoteTitle"] = serverTitle;
					row["NoteText"] = "";
					row["NoteColour"] = (int)NoteColour.Blue;
				}
				return row;
			};
			string[] local = new string[3];
			Dialogs dialogs = new Dialogs(f =>
			{
				for (int i = 0; i < 3; i++)
				{
					local[i] = App.Get<TextBox>(f, "txtLocalTitle").Text;
					App.Get<TabControl>(f, "tabControl1").SelectedIndex = 0;
					App.Get<Button>(f, "btnNext").PerformClick();
				}
			}, Dialogs.OK);
			using (dialogs)
			{
				// Three conflicts: "one" exists locally, "three" has a new id with no local row,
				// and "two" was deleted locally.
				new frmConflict(new[] { conflict(Id("one"), "one on server"), conflict(Guid.NewGuid(), "three"), conflict(two, null) }, new[] { "", "", "" }).ShowDialog();
			}
			// Only a note present locally shows its title. A note missing locally or deleted
			// locally shows "Deleted on client".
			Assert.Equal(new[] { "one", "Deleted on client", "Deleted on client" }, local);
			Assert.Equal("Successfully resolved conflicts.", dialogs.Shown[1]);
			// "two" was deleted on both sides, so resolving removes its row from the table.
			Assert.Null(MainForm.DatasetManager.GetNoteRow(two));
			main.Close();
		}

		[Fact]
		public void ARefusedAccountOrAnUnreachableServiceFailsWithAMessage()
		{
			DatasetManager d = App.Seed("a@b.example", "one");
			// The service refuses this password, so the sync fails with one message.
			d.Options["Password"] = "wrong";
			d.Save();
			MainForm main = App.Start();
			MainForm.DatasetManager.SaveNote(Id("one"), "unsaved", null, -1);
			// The title is changed straight on the row. The test expects only the SaveNote rename
			// to remain after the failed sync, with the note still New.
			MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Rows[0]["NoteTitle"] = "edited";
			Dialogs dialogs = new Dialogs(Dialogs.OK);
			using (dialogs)
			{
				NotesServiceProcess.Synchronize(main);
			}
			Assert.Equal(new[] { "Failed to synchronize notes. Please ensure that you are connected to the internet." }, dialogs.Shown);
			Assert.Equal("unsaved", Note("unsaved")["NoteTitle"]);
			Assert.Equal((int)SyncStates.New, Note("unsaved")["State"]);

			// With the service stopped, the requests reach a closed port, and the failure again
			// shows exactly one message.
			service.Dispose();
			dialogs = new Dialogs(Dialogs.OK);
			using (dialogs)
			{
				NotesServiceProcess.Synchronize(main);
			}
			Assert.Equal(1, dialogs.Shown.Count);
			main.Close();
		}

		[Fact]
		public void ErrorRepliesComeBackAsTheSharedExceptions()
		{
			DatasetManager d = App.Seed("a@b.example", "one");
			DataTable notes = d.MasterDataSet.Tables["Notes"];
			notes.Rows[0]["State"] = (int)SyncStates.Synced;
			// StartSync and ResolveConflicts are called directly. A Synced note unknown to the
			// server, a wrong password and a resolution left as Conflict each raise their own
			// exception.
			Assert.Throws<IllegalSyncStatePairException>(() => SyncManager.StartSync(notes, null, "a@b.example", "secret"));
			Assert.Throws<System.Net.WebException>(() => SyncManager.StartSync(notes, null, "a@b.example", "wrong"));
			Assert.Throws<IllegalResolutionResultException>(() => SyncManager.ResolveConflicts(new[] { notes.Rows[0] }, new[] { SyncResults.Conflict }, "a@b.example", "secret"));
		}

		[Fact]
		public void ChangingTheAccountInOptionsIsCheckedByASync()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			Dialogs dialogs = new Dialogs(f =>
			{
				App.Get<TextBox>(f, "txtEmail").Text = "c@d.example";
				App.Get<TextBox>(f, "txtPassword").Text = "wrong";
				// The first OK, with the wrong password, fails the check sync and leaves the
				// dialog open. The second OK succeeds, so the new email is saved and the note is
				// synced to that account.
				App.Get<Button>(f, "btOK").PerformClick();
				App.Get<TextBox>(f, "txtPassword").Text = "secret";
				App.Get<Button>(f, "btOK").PerformClick();
			}, Dialogs.OK);
			using (dialogs)
			{
				App.Get<MenuItem>(main, "mnuOptions").PerformClick();
			}
			Assert.Equal(2, dialogs.Shown.Count);
			Assert.StartsWith("Failed to synchronize with the supplied user information.", dialogs.Shown[1]);
			Assert.Equal("c@d.example", MainForm.DatasetManager.Options["Email"]);
			// The note is Synced, which shows the options dialog ran a sync with the new account.
			Assert.Equal((int)SyncStates.Synced, Note("one")["State"]);
			main.Close();

			main = SecondDevice("c@d.example", new Dialogs());
			Assert.Equal(new[] { "one" }, App.Titles(main));
			main.Close();
		}

		[Fact]
		public void SendDeliversToAccountsAndTheOutboxAndReportsRefusedAddresses()
		{
			App.Seed("a@b.example", "one");
			MainForm main = App.Start();
			App.List(main).ActiveRowIndex = 0;
			Dialogs dialogs = new Dialogs(f =>
			{
				TextBox to = App.Get<TextBox>(f, "txtEmail");
				// An empty recipient field is refused, and a field with no valid address is
				// refused.
				App.Get<Button>(f, "btnSend").PerformClick();
				to.Text = "nobody, also nobody";
				App.Get<Button>(f, "btnSend").PerformClick();
				// The mixed list holds one account, one outside address that lands in the outbox,
				// and one entry that is not an address, which is skipped. The send is reported as
				// successful.
				to.Text = "c@d.example, x@y.example, not an address";
				to.Select(0, 3);
				App.Call(f, "mnuEdit_Popup", null, EventArgs.Empty);
				Assert.True(App.Get<MenuItem>(f, "mnuCopy").Enabled);
				App.Get<Button>(f, "btnSend").PerformClick();
			}, Dialogs.OK, Dialogs.OK, Dialogs.OK);
			using (dialogs)
			{
				App.Toolbar(main, "tbtnSend");
			}
			Assert.Equal(new[] { "frmSendNote", "Please specify at least one recipient to send this note to.",
				"None of the email addresses you specified seem to be valid. Please enter at least one valid email address to send this note to.",
				"Successfully sent the note to all specified recipients." }, dialogs.Shown);
			Assert.Contains("To: x@y.example", File.ReadAllText(Directory.GetFiles(service.Outbox)[0]));

			dialogs = new Dialogs(f =>
			{
				// The service refuses the .invalid address, so only part of the send fails.
				App.Get<TextBox>(f, "txtEmail").Text = "c@d.example, x@y.invalid";
				App.Get<Button>(f, "btnSend").PerformClick();
			}, Dialogs.OK);
			using (dialogs)
			{
				App.Get<MenuItem>(main, "cMenuSendNew").PerformClick();
			}
			Assert.Equal("Failed not send the note to some recipients.", dialogs.Shown[1]);
			main.Close();

			main = SecondDevice("c@d.example", new Dialogs());
			Assert.Equal(new[] { "one", "one" }, App.Titles(main));
			main.Close();
		}
	}

	internal static class Sorting
	{
		public static string[] OrderBy(this string[] values)
		{
			// The sort runs on a copy, so the caller's array is left as it is.
			string[] sorted = (string[])values.Clone();
			Array.Sort(sorted, StringComparer.Ordinal);
			return sorted;
		}
	}
}
