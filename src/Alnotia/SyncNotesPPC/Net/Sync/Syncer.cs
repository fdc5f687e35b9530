/*
 * Synchronizes the local notes table with a server in one round trip. InitialSync builds a
 * SyncRequest document listing every row's id, state and timestamp, with note data only for new or
 * modified rows. It sends the document through SyncManager and then parses the streamed reply. The
 * reply's items add, delete or update rows, or collect conflicting server versions as detached
 * rows, each with a message. Parsing also records the server time and clock offset in SyncManager.
 * An Error element is rethrown as an exception. Afterwards every non-conflicting row is marked
 * Synced, and the caller can fetch the conflicts once.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using System.IO;
using OpenNETCF;
using Alnotia.SyncNotes.Shared;

namespace Alnotia.SyncNotesPPC.Net.Sync
{
	/// <summary>
	/// Summary description for Syncer.
	/// </summary>
	internal class Syncer
	{
		private DataTable notes;
		private string username;
		private string password;
		/// <summary>
		/// Detached rows holding the server's version of each conflicting note, filled by
		/// ProcessResponse in the same order as msgs.
		/// </summary>
		private ArrayList conflicts;
		/// <summary>
		/// One server message per conflict item, so entry i describes conflicts[i].
		/// </summary>
		private ArrayList msgs;
		public Syncer(DataTable notes, string username, string password)
		{
			this.notes = notes;
			this.username = username;
			this.password = password;
		}
		/// <summary>
		/// Returns the clock offset in seconds, computed as server time minus local time, or -1 if
		/// the reply had no SyncResponse element.
		/// </summary>
		public int InitialSync()
		{
			XmlDocument doc = GetRequestDocument();
			Stream s = SyncManager.SendRequest(doc, username, password, SyncManager.syncPath);
			return ProcessResponse(s);
		}

		private int ProcessResponse(Stream s) 
		{
			// Suppressing the current view stops it from reacting to each row change during the
			// bulk edit; the finally block turns this back on even when parsing throws.
			if(MainForm.DatasetManager != null)
				if(MainForm.DatasetManager.CurrentView != null)
					MainForm.DatasetManager.CurrentView.Suppress = true;
			XmlTextReader r = null;
			//initial time will be set if there is no fault in parsing the document
			int timeDiff = -1;
			try 
			{
				ArrayList conflictsIds = new ArrayList();
				conflicts = new ArrayList();
				msgs = new ArrayList();
				r = new XmlTextReader(s);
				bool keepNode = false;
				// When keepNode is set, the reader already sits on an unprocessed node, so the
				// loop handles that node without reading past it.
				while(keepNode || r.Read()) 
				{
					keepNode = false;
					// Keeps the UI responsive while a large reply is parsed on the UI thread.
					Application.DoEvents();
					if(r.NodeType != XmlNodeType.EndElement && !r.LocalName.Equals("")) 
					{
						// For example, if the server reports 12:00:30 and the local clock reads
						// 12:00:00, the stored offset is 30 seconds.
						if(r.LocalName.Equals("SyncResponse")) 
						{
							//get the time on the server
							DateTime serverTime = DTConverter.ToDateTime(r["serverTime"]);
							//update the last sync time
							SyncManager.LastSyncTime = serverTime;
							//and calculate the difference between them
							timeDiff = (int)(serverTime - DateTime.Now).TotalSeconds;
							//update the time difference
							SyncManager.TimeDiffWithServer = timeDiff;
						}
						else if(r.LocalName.Equals("item")) 
						{
							string result = r["result"];
							// An unknown result name makes EnumEx.Parse throw, which aborts the
							// whole sync.
							SyncResults sr = (SyncResults) EnumEx.Parse(typeof(SyncResults), result, true);
							switch(sr) 
							{
								case SyncResults.Add:
									string guid = r["id"];
									string timeStamp = r["timestamp"];
									DateTime timeEdit = DTConverter.ToDateTime(timeStamp);
									Guid g = new Guid(guid);
									// These four reads assume a fixed node sequence from the item
									// start to the note element whose title, text and colour
									// attributes follow, including any whitespace nodes in
									// between.
									r.Read();
									r.Read();
									r.Read();
									r.Read();
									string title = r["title"];
									string text = r["text"];
									NoteColour color = (NoteColour) EnumEx.Parse(typeof(NoteColour), r["colour"], true);
									DataRow newRow = notes.NewRow();
									newRow.BeginEdit();
									newRow["NoteGUID"] = g;
									newRow["Timestamp"] = timeEdit.Ticks;
									newRow["State"] = SyncStates.Synced;
									newRow["NoteTitle"] = title;
									newRow["NoteText"] = text;
									newRow["NoteColour"] = color;
									// Loading mode is entered only around the Add itself and is
									// always ended in finally, so a failed Add does not leave the
									// table in load mode.
									notes.BeginLoadData();
									try 
									{
										notes.Rows.Add(newRow);
									}
									finally 
									{
										notes.EndLoadData();
										newRow.EndEdit();
									}
									break;
								case SyncResults.Delete:
									string deleteid = r["id"];
									Guid n = new Guid(deleteid);
									// The filter compares NoteGUID against the Guid's string form;
									// zero matches or duplicate matches both throw below.
									DataRow[] rows = notes.Select("NoteGUID='" + n.ToString() + "'");
									if(rows.Length == 1) 
									{
										rows[0].BeginEdit();
										notes.BeginLoadData();
										try 
										{
											rows[0].Delete();
										}
										finally 
										{
											rows[0].EndEdit();
											notes.EndLoadData();
										}
									}
									else 
									{
										throw new ApplicationException("The note specified by " + n + " cannot be found");
									}
									break;
								case SyncResults.Update:
									string updateId = r["id"];
									Guid u = new Guid(updateId);
									// An update requires exactly one existing row, just as a
									// delete does; the server cannot create a note through Update.
									DataRow[] toUpdate = notes.Select("NoteGUID='" + u.ToString() + "'");
									DataRow updateRow = null;
									if(toUpdate.Length == 1) 
									{
										updateRow = toUpdate[0];
									}
									else 
									{
										throw new ApplicationException("The note specified by " + u + " cannot be found");
									}
									string updateTimeStamp = r["timestamp"];
									DateTime updateTime = DTConverter.ToDateTime(updateTimeStamp);
									r.Read();
									r.Read();
									r.Read();
									r.Read();
									string updateTitle = r["title"];
									string updateText = r["text"];
									NoteColour updateColor = (NoteColour) EnumEx.Parse(typeof(NoteColour), r["colour"], true);
									updateRow.BeginEdit();
									updateRow["NoteGUID"] = u;
									updateRow["Timestamp"] = updateTime.Ticks;
									updateRow["State"] = SyncStates.Synced;
									updateRow["NoteTitle"] = updateTitle;
									updateRow["NoteText"] = updateText;
									updateRow["NoteColour"] = updateColor;
									updateRow.EndEdit();
									break;
								case SyncResults.Conflict:
									string conflictId = r["id"];
									string conflictTimeStamp = r["timestamp"];
									DateTime conflictLastEdit = DTConverter.ToDateTime(conflictTimeStamp);
									Guid c = new Guid(conflictId);
									conflictsIds.Add(c);
									msgs.Add(r["message"]);
									// Two reads step from the item to the element that should be
									// data; any other element means the server sent no version of
									// this note.
									r.Read();
									r.Read();
									if(!r.Name.Equals("data")) 
									{
										// When the server sends no data, the conflict row keeps
										// only the id and timestamp, with null content, and it is
										// never added to the table.
										DataRow missing = notes.NewRow();
										missing["NoteGUID"] = c;
										missing["Timestamp"] = conflictLastEdit.Ticks;
										missing["State"] = DBNull.Value;
										missing["NoteTitle"] = DBNull.Value;
										missing["NoteText"] = DBNull.Value;
										missing["NoteColour"] = DBNull.Value;
										conflicts.Add(missing);
										// The reader is left on the node after the item, so it
										// must be examined on the next loop pass instead of being
										// skipped.
										keepNode = true;
										break;
									}
									r.Read();
									r.Read();
									string conflictTitle = r["title"];
									string conflictText = r["text"];
									NoteColour conflictColor = (NoteColour) EnumEx.Parse(typeof(NoteColour), r["colour"], true);
									// Built with NewRow but not added to notes, so the local row
									// stays untouched until the conflict is resolved elsewhere.
									DataRow newConflict = notes.NewRow();
									newConflict["NoteGUID"] = c;
									newConflict["Timestamp"] = conflictLastEdit.Ticks;
									newConflict["State"] = SyncStates.Synced;
									newConflict["NoteTitle"] = conflictTitle;
									newConflict["NoteText"] = conflictText;
									newConflict["NoteColour"] = conflictColor;
									conflicts.Add(newConflict);
									break;
							}
						}
						else if(r.LocalName.Equals("Error"))
						{
							string msg = null;
							string type = null;
							
							// Scans forward until both hint and type have been read, each taken
							// from the text node inside its element; if either is missing, the
							// scan runs to the end of the stream.
							while (r.Read()) 
							{
								if (r.IsStartElement()) 
								{
									if (r.LocalName.Equals("hint")) 
									{
										r.Read();
										msg = r.Value;
										if (type != null) 
										{
											break;
										}
									} 
									else if (r.LocalName.Equals("type")) 
									{
										r.Read();
										type = r.Value;
										if (msg != null) 
										{
											break;
										}
									}
								}
							}
							//Deal with exception
							Exception x = null;
							try 
							{
								// The server names the exception type. If the name cannot be
								// resolved, t is null and CreateInstance throws, which ends in the
								// ApplicationException below carrying the hint.
								Type t = Type.GetType(type);
								if (t != null && !typeof(Exception).IsAssignableFrom(t)) 
								{
									throw new InvalidCastException(type);
								}
								// The exception is created with its parameterless constructor, so
								// the hint text is not part of its message; the shared exceptions
								// supply their own default wording this way.
								x = (Exception) Activator.CreateInstance(t);
							}
							catch (OutOfMemoryException) 
							{
							    throw;
							}
							catch (Exception e) 
							{
								throw new ApplicationException("Unknown exception occured during sync: " + msg, e);
							} 
							finally 
							{
								// The created server exception is thrown from finally, after the
								// try block has completed without error.
								if (x != null) 
								{
									throw x;
								}
							}
						}
					}
				}
				// Runs only after the whole reply has parsed; any rejected or unresolved conflict
				// keeps its existing State, and every other live row becomes Synced.
				foreach(DataRow row in notes.Rows) 
				{
					// Deleted rows are skipped because their current values can no longer be read.
					if(!(row.RowState == DataRowState.Deleted))
					{
						row.BeginEdit();
						Guid id = new Guid(Convert.ToString(row["NoteGUID"]));
						if(!conflictsIds.Contains(id)) 
						{
							row["State"] = SyncStates.Synced;
						}
						row.EndEdit();
					}
				}
			}
			finally 
			{
				if (r != null) 
				{
					r.Close();
				}
				if(MainForm.DatasetManager != null)
					if(MainForm.DatasetManager.CurrentView != null)
						MainForm.DatasetManager.CurrentView.Suppress = false;
			}
			return timeDiff;
		}
		
		/// <summary>
		/// Valid once per processed reply: the list is released after copying, so a repeat call
		/// needs another sync first.
		/// </summary>
		public DataRow[] GetConflicts()
		{
			DataRow[] result = new DataRow[conflicts.Count];
			conflicts.CopyTo(result);
			conflicts = null;
			return result;
		}

		/// <summary>
		/// Same one-shot rule as GetConflicts; the arrays match index for index.
		/// </summary>
		public string[] GetConflictMessages() 
		{
			string[] result = new String[msgs.Count];
			msgs.CopyTo(result);
			msgs = null;

			return result;
		}

		private XmlDocument GetRequestDocument() 
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("SyncRequest", "http://schemas.example/SyncNotes/SyncRequest.xsd");
			doc.AppendChild(root);
			root.SetAttribute("dataNamespace", "http://schemas.example/SyncNotes/NoteDataSchema.xsd");
			// The last sync time tells the server which of its changes are newer than the client's
			// previous sync.
			root.SetAttribute("lastSyncTime", DTConverter.ToString(SyncManager.LastSyncTime));
			XmlElement initial = doc.CreateElement("initialRequest", "http://schemas.example/SyncNotes/SyncRequest.xsd");
			root.AppendChild(initial);
			foreach(DataRow row in notes.Rows) 
			{
				Application.DoEvents();
				XmlElement itm = doc.CreateElement("item", "http://schemas.example/SyncNotes/SyncRequest.xsd");
				SyncStates state = (SyncStates) row["State"];
				// Rebuilds the Guid from the column's text form so that XmlConvert writes it in
				// standard XML form.
				Guid noteGuid = new Guid(new GuidEx(Convert.ToString(row["NoteGUID"])).ToByteArray());
				itm.SetAttribute("id", XmlConvert.ToString(noteGuid));
				itm.SetAttribute("state", state.ToString());
				itm.SetAttribute("timestamp", DTConverter.ToString(new DateTime((long) row["Timestamp"])));
				// Unchanged and other states send only the id, state and timestamp; note content
				// is sent only when the server lacks it or holds an older copy.
				if(state == SyncStates.New || state == SyncStates.Modified) 
				{
					XmlElement dataelem = doc.CreateElement("data", "http://schemas.example/SyncNotes/SyncRequest.xsd");
					XmlElement notedata = doc.CreateElement("note", "http://schemas.example/SyncNotes/NoteDataSchema.xsd");
					notedata.SetAttribute("title", (string) row["NoteTitle"]);
					notedata.SetAttribute("text", (string) row["NoteText"]);
					// Colour is stored as an int and sent by enum name, which the reply parsing
					// turns back into a NoteColour.
					notedata.SetAttribute("colour", ((NoteColour)(int) row["NoteColour"]).ToString());
					dataelem.AppendChild(notedata);
					itm.AppendChild(dataelem);
				}
				initial.AppendChild(itm);
			}
			return doc;
		}
	}
}
