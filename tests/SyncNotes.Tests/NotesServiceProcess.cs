using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace SyncNotes.Tests
{
	/// <summary>Starts the notes service replacement from stubs/ on a free port and points the program's requests at it.</summary>
	public sealed class NotesServiceProcess : IDisposable
	{
		private readonly Process process;
		public readonly string Outbox = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public NotesServiceProcess(params string[] accounts)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string args = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NotesService.exe") + " --port " + port + " --outbox " + Outbox;
			foreach (string account in accounts)
			{
				args += " --account " + account;
			}
			process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
			process.StandardOutput.ReadLine();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
		}

		/// <summary>Synchronizes from the Tools menu and waits until the sync has finished.</summary>
		public static void Synchronize(Alnotia.SyncNotesPPC.Net.MainForm main)
		{
			App.Get<MenuItem>(main, "mnuSynchronize").PerformClick();
			Wait(main);
		}

		/// <summary>Waits while the sync progress panel shows.</summary>
		public static void Wait(Alnotia.SyncNotesPPC.Net.MainForm main)
		{
			Panel progress = App.Get<Panel>(main, "pnlSyncProgress");
			DateTime end = DateTime.Now.AddSeconds(30);
			while (progress.Visible && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill();
				process.WaitForExit();
			}
		}
	}
}
