// Replacement for the SyncNotes notes service, which can't be had: a small HTTP server that
// speaks the protocol the client's SyncManager and Syncer use (sync.sync and send.sync, XML over
// POST). Accounts are given on the command line and notes are kept in memory for its run; mail
// for addresses that are not accounts is written to an outbox folder, as no mail server is here;
// addresses under the reserved .invalid domain can't be reached and are reported back.
//
//   mono NotesService.exe --port 8080 --account a@b.example:secret [--account ...] [--outbox DIR]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace NotesService
{
	/// <summary>A fault answered as an Error element naming the client's exception class.</summary>
	public class Fault : Exception
	{
		public readonly string Type;

		public Fault(string type, string hint) : base(hint)
		{
			Type = "Alnotia.SyncNotes.Shared." + type;
		}
	}

	public class Note
	{
		public string Title, Text, Colour;
		/// <summary>Server time of the last change.</summary>
		public DateTime Changed;
		public bool Deleted;
	}

	public class Service
	{
		private const string DataNamespace = "http://schemas.example/SyncNotes/NoteDataSchema.xsd";
		private const string ResponseNamespace = "http://schemas.example/SyncNotes/SyncResponse.xsd";
		private static readonly Regex Address = new Regex(@"^[^@\s,<>]+@[^@\s,<>]+\.[^@\s,<>]+$");

		private readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Dictionary<Guid, Note>> notes = new Dictionary<string, Dictionary<Guid, Note>>(StringComparer.OrdinalIgnoreCase);
		private readonly string outbox;
		private DateTime lastTime = DateTime.MinValue;

		public Service(string outbox)
		{
			this.outbox = outbox;
		}

		public void AddAccount(string email, string password)
		{
			passwords[email] = password;
			notes[email] = new Dictionary<Guid, Note>();
		}

		/// <summary>The server's clock, in whole seconds as the protocol carries it, and never the same twice.</summary>
		private DateTime Now()
		{
			DateTime now = DateTime.UtcNow;
			now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
			lastTime = now > lastTime ? now : lastTime.AddSeconds(1);
			return lastTime;
		}

		private static string Format(DateTime d)
		{
			return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + ".000+00:00";
		}

		private static DateTime Parse(string s)
		{
			DateTime d;
			if (s == null || s.Length < 19 || !DateTime.TryParseExact(s.Substring(0, 19), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
			{
				throw new Fault("InvalidRequestException", "Bad date: " + s);
			}
			return d;
		}

		/// <summary>Answers one request: the HTTP status and the XML body.</summary>
		public int Handle(string path, string query, string clientName, Stream body, out string response)
		{
			response = null;
			try
			{
				if (clientName == null)
				{
					throw new Fault("BadClientException", "The request does not name its client");
				}
				string account = Authenticate(query);
				if (account == null)
				{
					return 401;
				}
				XmlDocument request = new XmlDocument();
				request.XmlResolver = null;
				try
				{
					request.Load(body);
				}
				catch (XmlException e)
				{
					throw new Fault("InvalidRequestException", e.Message);
				}
				if (request.DocumentElement.GetAttribute("dataNamespace") != DataNamespace)
				{
					throw new Fault("UnknownSyncObjectNamespaceException", "Unknown data namespace " + request.DocumentElement.GetAttribute("dataNamespace"));
				}
				if (path.EndsWith("/sync.sync"))
				{
					response = Sync(account, request.DocumentElement);
				}
				else if (path.EndsWith("/send.sync"))
				{
					response = Send(account, request.DocumentElement);
				}
				else
				{
					return 404;
				}
			}
			catch (Fault f)
			{
				response = Write(w =>
				{
					w.WriteStartElement("Error", ResponseNamespace);
					w.WriteElementString("hint", ResponseNamespace, f.Message);
					w.WriteElementString("type", ResponseNamespace, f.Type);
					w.WriteEndElement();
				});
			}
			return 200;
		}

		/// <summary>The account named in q, base64 of {(user)}{(pass)}{(deviceid)}, or null when refused.</summary>
		private string Authenticate(string query)
		{
			Match m;
			try
			{
				string q = query == null ? null : Uri.UnescapeDataString(query.TrimStart('?')).Replace(' ', '+');
				if (q == null || !q.StartsWith("q="))
				{
					throw new FormatException();
				}
				m = Regex.Match(Encoding.UTF8.GetString(Convert.FromBase64String(q.Substring(2))), @"^\{\((.*)\)\}\{\((.*)\)\}\{\((.*)\)\}$", RegexOptions.Singleline);
				if (!m.Success)
				{
					throw new FormatException();
				}
			}
			catch (FormatException)
			{
				throw new Fault("InvalidRequestException", "The request carries no account");
			}
			string password;
			return passwords.TryGetValue(m.Groups[1].Value, out password) && password == m.Groups[2].Value ? m.Groups[1].Value : null;
		}

		private static XmlElement Child(XmlElement e, string name)
		{
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n is XmlElement && n.LocalName == name)
				{
					return (XmlElement)n;
				}
			}
			return null;
		}

		private static Note ReadNote(XmlElement item)
		{
			XmlElement data = Child(item, "data");
			XmlElement note = data == null ? null : Child(data, "note");
			if (note == null || note.NamespaceURI != DataNamespace)
			{
				throw new Fault("InvalidRequestException", "An item has no note");
			}
			return new Note { Title = note.GetAttribute("title"), Text = note.GetAttribute("text"), Colour = note.GetAttribute("colour") };
		}

		private static Guid Id(XmlElement item)
		{
			try
			{
				return new Guid(item.GetAttribute("id"));
			}
			catch (FormatException)
			{
				throw new Fault("InvalidRequestException", "Bad note id " + item.GetAttribute("id"));
			}
		}

		private string Sync(string account, XmlElement request)
		{
			Dictionary<Guid, Note> store = notes[account];
			XmlElement initial = Child(request, "initialRequest");
			XmlElement resolution = Child(request, "resolutionRequest");
			if (initial == null && resolution == null)
			{
				throw new Fault("InvalidRequestException", "Neither an initial nor a resolution request");
			}
			DateTime now = Now();
			List<Action<XmlWriter>> items = new List<Action<XmlWriter>>();
			if (resolution != null)
			{
				Resolve(store, resolution, now);
			}
			else
			{
				DateTime lastSync = Parse(request.GetAttribute("lastSyncTime"));
				Dictionary<Guid, Note> changes = new Dictionary<Guid, Note>();
				HashSet<Guid> listed = new HashSet<Guid>();
				foreach (XmlNode n in initial.ChildNodes)
				{
					XmlElement item = n as XmlElement;
					if (item == null || item.LocalName != "item")
					{
						continue;
					}
					Guid id = Id(item);
					listed.Add(id);
					Note server;
					store.TryGetValue(id, out server);
					bool changedThere = server != null && server.Changed > lastSync;
					switch (item.GetAttribute("state"))
					{
						case "New":
							if (server != null && !server.Deleted)
							{
								throw Illegal(id, "New", 1, true);
							}
							changes[id] = ReadNote(item);
							break;
						case "Modified":
							if (server == null)
							{
								throw Illegal(id, "Modified", 3, false);
							}
							if (server.Deleted)
							{
								items.Add(Item("Conflict", id, server.Changed, "This note was deleted on the server and modified on the client", null));
							}
							else if (changedThere)
							{
								items.Add(Item("Conflict", id, server.Changed, "This note was modified on both the client and the server independently", server));
							}
							else
							{
								changes[id] = ReadNote(item);
							}
							break;
						case "Synced":
							if (server == null)
							{
								throw Illegal(id, "Synced", 2, false);
							}
							if (server.Deleted)
							{
								items.Add(Item("Delete", id, server.Changed, null, null));
							}
							else if (changedThere)
							{
								items.Add(Item("Update", id, server.Changed, null, server));
							}
							break;
						case "Deleted":
							if (server != null && !server.Deleted && changedThere)
							{
								items.Add(Item("Conflict", id, server.Changed, "This note was deleted on the client and modified on the server", server));
							}
							else
							{
								if (server != null)
								{
									server.Deleted = true;
									server.Changed = now;
								}
								items.Add(Item("Delete", id, now, null, null));
							}
							break;
						default:
							throw new Fault("InvalidRequestException", "Unknown state " + item.GetAttribute("state"));
					}
				}
				foreach (KeyValuePair<Guid, Note> note in store)
				{
					if (!listed.Contains(note.Key) && !note.Value.Deleted)
					{
						items.Add(Item("Add", note.Key, note.Value.Changed, null, note.Value));
					}
				}
				foreach (KeyValuePair<Guid, Note> change in changes)
				{
					change.Value.Changed = now;
					store[change.Key] = change.Value;
				}
			}
			return Write(w =>
			{
				w.WriteStartElement("SyncResponse", ResponseNamespace);
				w.WriteAttributeString("serverTime", Format(now));
				foreach (Action<XmlWriter> item in items)
				{
					item(w);
				}
				w.WriteEndElement();
			});
		}

		private static Fault Illegal(Guid id, string state, int value, bool present)
		{
			return new Fault("IllegalSyncStatePairException", "The object: " + id + " has state: " + state + "(" + value + ")  and is "
				+ (present ? "" : "not ") + "present on the server. This combination of states is not allowed.");
		}

		private void Resolve(Dictionary<Guid, Note> store, XmlElement resolution, DateTime now)
		{
			List<KeyValuePair<Guid, Note>> resolved = new List<KeyValuePair<Guid, Note>>();
			foreach (XmlNode n in resolution.ChildNodes)
			{
				XmlElement item = n as XmlElement;
				if (item == null || item.LocalName != "item")
				{
					continue;
				}
				Guid id = Id(item);
				switch (item.GetAttribute("action"))
				{
					case "Update":
					case "Add":
						Note note = ReadNote(item);
						note.Changed = now;
						resolved.Add(new KeyValuePair<Guid, Note>(id, note));
						break;
					case "Delete":
						resolved.Add(new KeyValuePair<Guid, Note>(id, new Note { Deleted = true, Changed = now }));
						break;
					case "Conflict":
						throw new Fault("IllegalResolutionResultException", "The result specified is not permitted for resolution synchronizations");
					default:
						throw new Fault("InvalidRequestException", "Unknown action " + item.GetAttribute("action"));
				}
			}
			foreach (KeyValuePair<Guid, Note> r in resolved)
			{
				store[r.Key] = r.Value;
			}
		}

		private static Action<XmlWriter> Item(string result, Guid id, DateTime timestamp, string message, Note note)
		{
			return w =>
			{
				w.WriteStartElement("item", ResponseNamespace);
				w.WriteAttributeString("result", result);
				w.WriteAttributeString("id", id.ToString());
				w.WriteAttributeString("timestamp", Format(timestamp));
				if (message != null)
				{
					w.WriteAttributeString("message", message);
				}
				if (note != null)
				{
					w.WriteStartElement("data", ResponseNamespace);
					w.WriteStartElement("note", DataNamespace);
					w.WriteAttributeString("title", note.Title);
					w.WriteAttributeString("text", note.Text);
					w.WriteAttributeString("colour", note.Colour);
					w.WriteEndElement();
					w.WriteEndElement();
				}
				w.WriteEndElement();
			};
		}

		private string Send(string account, XmlElement request)
		{
			Note note = ReadNote(request);
			List<KeyValuePair<string, string>> failed = new List<KeyValuePair<string, string>>();
			DateTime now = Now();
			foreach (XmlNode n in request.ChildNodes)
			{
				if (!(n is XmlElement) || n.LocalName != "to")
				{
					continue;
				}
				string to = n.InnerText.Trim();
				if (notes.ContainsKey(to))
				{
					notes[to][Guid.NewGuid()] = new Note { Title = note.Title, Text = note.Text, Colour = note.Colour, Changed = now };
				}
				else if (Address.IsMatch(to) && !to.EndsWith(".invalid", StringComparison.OrdinalIgnoreCase))
				{
					Directory.CreateDirectory(outbox);
					File.WriteAllText(Path.Combine(outbox, Guid.NewGuid() + ".eml"),
						"From: " + account + "\r\nTo: " + to + "\r\nSubject: " + note.Title + "\r\n\r\n" + note.Text + "\r\n");
				}
				else
				{
					failed.Add(new KeyValuePair<string, string>(to, "Not a valid e-mail address"));
				}
			}
			return Write(w =>
			{
				w.WriteStartElement("SendResponse", ResponseNamespace);
				w.WriteAttributeString("success", failed.Count == 0 ? "true" : "false");
				foreach (KeyValuePair<string, string> f in failed)
				{
					w.WriteStartElement("message", ResponseNamespace);
					w.WriteAttributeString("to", f.Key);
					w.WriteAttributeString("cause", f.Value);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			});
		}

		/// <summary>Indented, so that one whitespace node stands between elements, as Syncer reads them.</summary>
		private static string Write(Action<XmlWriter> content)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, IndentChars = "  ", OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
			using (XmlWriter w = XmlWriter.Create(sb, settings))
			{
				content(w);
			}
			return sb.ToString();
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string outbox = "outbox";
			List<string[]> accounts = new List<string[]>();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port":
						port = int.Parse(args[i + 1]);
						break;
					case "--account":
						int colon = args[i + 1].IndexOf(':');
						accounts.Add(new[] { args[i + 1].Substring(0, colon), args[i + 1].Substring(colon + 1) });
						break;
					case "--outbox":
						outbox = args[i + 1];
						break;
				}
			}
			if (port == 0 || accounts.Count == 0)
			{
				Console.Error.WriteLine("usage: NotesService.exe --port PORT --account EMAIL:PASSWORD [--account ...] [--outbox DIR]");
				return 2;
			}
			Service service = new Service(Path.GetFullPath(outbox));
			foreach (string[] account in accounts)
			{
				service.AddAccount(account[0], account[1]);
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://*:" + port + "/");
			listener.Start();
			Console.WriteLine("Notes service listening on port " + port);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string body;
				int status = service.Handle(context.Request.Url.AbsolutePath, context.Request.Url.Query,
					context.Request.Headers["X-SyncClientName"], context.Request.InputStream, out body);
				Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + status);
				context.Response.StatusCode = status;
				byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}
	}
}
