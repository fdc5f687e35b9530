/*
 * Test harness for the form tests. App seeds a notes file, starts MainForm, and reaches private
 * fields and methods by name through reflection. Dialogs answers modal dialogs from a timer.
 * MainForm keeps its data manager in the static field dsm, and SyncManager keeps static events, so
 * Seed and Start reset them so each test begins from the file. The assembly attribute runs tests
 * one at a time, because they share the notes file, these statics and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alnotia.SyncNotes.Shared;
using Alnotia.SyncNotesPPC.Net;
using Alnotia.SyncNotesPPC.Net.Sync;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyncNotes.Tests
{
	/// <summary>Starts the program's main form on a notes file made for the test.</summary>
	public static class App
	{
		public static readonly string NotesFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Notes"), "Notes.xml");

		static App()
		{
			// The tests write the notes file under HOME: never a user's own.
			if (!NotesFile.StartsWith(Path.GetTempPath()))
			{
				throw new InvalidOperationException("Run the tests with HOME set to a temporary folder (see README).");
			}
		}

		/// <summary>Writes a notes file for the account with one yellow note per title.</summary>
		public static DatasetManager Seed(string email, params string[] titles)
		{
			// dsm is cleared before the file is touched, so a manager left by an earlier test
			// cannot be reused by the next Start. Deleting the file then means Load runs as on a
			// first start.
			SetStatic(typeof(MainForm), "dsm", null);
			if (File.Exists(NotesFile))
			{
				File.Delete(NotesFile);
			}
			DatasetManager d = new DatasetManager();
			d.Load();
			d.Options["Email"] = email;
			// The fixed password "secret" matches the accounts the sync tests start the notes
			// service with.
			d.Options["Password"] = "secret";
			foreach (string title in titles)
			{
				d.AddNewNote(title, "text of " + title, NoteColour.Yellow);
			}
			// The file is saved so that Start reads the seeded notes from disk.
			d.Save();
			return d;
		}

		public static MainForm Start(Dialogs dialogs)
		{
			// Clearing the Completed and Error events drops handlers left by forms from earlier
			// tests, which could otherwise react to this test's sync.
			SetStatic(typeof(SyncManager), "Completed", null);
			SetStatic(typeof(SyncManager), "Error", null);
			MainForm main = new MainForm();
			// The dialogs scope covers only Show and one DoEvents, so it answers a dialog that
			// start-up opens, such as options on a first start. Disposing it then stops its timer.
			using (dialogs)
			{
				main.Show();
				Application.DoEvents();
			}
			return main;
		}

		public static MainForm Start()
		{
			// A Dialogs with no answers cancels any dialog that opens during start-up.
			return Start(new Dialogs());
		}

		public static T Get<T>(object o, string field)
		{
			// Only non-public instance fields are searched. A public or static field is not found,
			// GetField returns null and GetValue then throws.
			return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args)
		{
			// The arguments must fit the handler's parameters. The handler's return value is
			// passed back, and it is null for void methods.
			return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		public static void SetStatic(Type t, string field, object value)
		{
			t.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}

		public static Resco.Controls.AdvancedList List(MainForm main)
		{
			return Get<Resco.Controls.AdvancedList>(main, "advancedList1");
		}

		public static string[] Titles(MainForm main)
		{
			Resco.Controls.AdvancedList list = List(main);
			System.Data.DataView view = (System.Data.DataView)list.DataSource;
			// A list with no DataSource gives an empty array. Otherwise titles come back in view
			// order, so tests can check sorting.
			return view == null ? new string[0] : view.Cast<System.Data.DataRowView>().Select(r => (string)r["NoteTitle"]).ToArray();
		}

		/// <summary>Taps the list at a point, as the stylus does.</summary>
		public static void Tap(Control control, int x, int y)
		{
			// Calls OnMouseDown directly with one left-button press. DoEvents then lets any work
			// the tap posted finish.
			Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			Application.DoEvents();
		}

		public static void Toolbar(MainForm main, string button)
		{
			ToolBar bar = Get<ToolBar>(main, "toolBar");
			// Passes the toolbar as sender and wraps the named button in the event args, as a real
			// click would.
			Call(main, "toolBar_ButtonClick", bar, new ToolBarButtonClickEventArgs(Get<ToolBarButton>(main, button)));
		}
	}

	/// <summary>
	/// Answers the modal dialogs that open while it is in use, in order: each answer gets the
	/// dialog's form. A dialog with no answer left is cancelled. Shown lists what each showed.
	/// </summary>
	public sealed class Dialogs : IDisposable
	{
		/// <summary>
		/// Answers are used in the order the dialogs are detected.
		/// </summary>
		private readonly Queue<Action<Form>> answers;
		/// <summary>
		/// Holds the modal forms already answered, so each visible dialog is handled only once.
		/// </summary>
		private readonly HashSet<Form> open = new HashSet<Form>();
		private readonly Timer timer = new Timer();
		public readonly List<string> Shown = new List<string>();

		public Dialogs(params Action<Form>[] answers)
		{
			this.answers = new Queue<Action<Form>>(answers);
			// A Windows Forms timer ticks on the UI thread, even inside a nested modal message
			// loop. That is how it can act while ShowDialog blocks the test.
			timer.Interval = 50;
			timer.Tick += Tick;
			timer.Start();
		}

		public static readonly Action<Form> Yes = f => f.DialogResult = DialogResult.Yes;
		public static readonly Action<Form> No = f => f.DialogResult = DialogResult.No;
		public static readonly Action<Form> OK = f => f.DialogResult = DialogResult.OK;

		private void Tick(object sender, EventArgs e)
		{
			// Forms that are no longer visible are forgotten, so a form instance shown again is
			// answered again.
			open.RemoveWhere(f => !f.Visible);
			// The open forms are copied to an array first, because answering a dialog can change
			// the collection.
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (f.Modal && f.Visible && open.Add(f))
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					// Message boxes are recorded by their text. Other forms are recorded by type
					// name, such as "frmNote".
					Shown.Add(text != null ? (string)text.GetValue(f) : f.GetType().Name);
					// A dialog that arrives after the queue is empty is cancelled.
					Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : (x => x.DialogResult = DialogResult.Cancel);
					// BeginInvoke posts the answer to run after this tick returns, inside the
					// dialog's own message loop.
					f.BeginInvoke((MethodInvoker)(() => answer(f)));
				}
			}
		}

		public void Dispose()
		{
			// Only the timer stops, so a dialog that opens after disposal gets no answer.
			timer.Dispose();
		}
	}
}
