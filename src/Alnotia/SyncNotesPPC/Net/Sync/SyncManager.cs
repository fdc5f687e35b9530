using System;
using System.Threading;
using System.Xml;
using System.Net;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;
using OpenNETCF;
using Alnotia.SyncNotes.Shared;

namespace Alnotia.SyncNotesPPC.Net.Sync
{
	/// <summary>
	/// SyncManager contains static methods to support synchronization of
	/// notes between local device and SyncNotes service.
	/// </summary>
	public class SyncManager {

		private static bool isSyncing = false;
		private static Exception lastSyncException = null;
		public static event EventHandler Error;
		public static event EventHandler Completed;

		/// <summary>
		/// XML request/response protocol in which SyncNotes messages are exchanged
		/// between client and server.
		/// </summary>
		internal const string baseSyncUrl = "http://notes-service.example/";
		internal const string sendPath = "send.sync";
		internal const string syncPath = "sync.sync";

		/// <summary>
		/// Sync client name and Version are sent with each Sync request.
		/// </summary>
		internal const string SyncClientName = "SyncNotes PPC";
		internal const string SyncClientVersion = "1.0";

		/// <summary>
		/// A unique identifier protects accidental sync with multiple devices.
		/// The service will associate device id along with username so that
		/// synchronization actions can be refused or allowed at the discretion
		/// of the logged in user.
		/// 
		/// Device ID is stored in a file. It is not retrieved from the device.
		/// The reason is that (on some Devices) it is impossible to write to
		/// device registry.
		/// 
		/// One has to be careful about the file provided to accidentally overwrite
		/// the device id.
		/// </summary>
		internal static readonly string deviceid;

		/// <summary>
		/// Difference in seconds between the server time and the device time.
		/// </summary>
		private static int timeDiffWithServer = 0;
		private static Syncer currentSyncer = null;
		private static DateTime lastSyncTime = DateTime.MinValue;
		private static DataRow[] conflicts = null;
		private static string[] messages = null;

		private static WebRequest webRequest = null;
		
		private SyncManager() {}

		public static string[] Messages 
		{
			get 
			{
				return messages;
			}
		}

		public static DataRow[] LastConflicts 
		{
			get 
			{
				return conflicts;
			}
		}

		public static DateTime LastSyncTime 
		{
			get 
			{
				return lastSyncTime;
			}
			set 
			{
				lastSyncTime = value;
			}
		}

		public static int TimeDiffWithServer 
		{
			get 
			{
				return timeDiffWithServer;
			}
			set 
			{
				timeDiffWithServer = value;
			}
		}

		/// <summary>
		/// The device id is persisted as the 16 raw bytes of a Guid. If any step fails, a fresh id
		/// is made that lasts only for this process.
		/// </summary>
		static SyncManager() 
		{
			FileStream file = null;
			try 
			{
				// initialize deviceid
				string storePath;
				try 
				{
					storePath = OpenNETCF.EnvironmentEx.GetFolderPath(OpenNETCF.EnvironmentEx.SpecialFolder.ApplicationData);
					if (storePath == null || storePath.Length == 0) 
					{
						// Used only when the ApplicationData folder path is null or empty.
						storePath = OpenNETCF.EnvironmentEx.GetFolderPath(OpenNETCF.EnvironmentEx.SpecialFolder.Windows);
					}
					storePath = Path.Combine(storePath, "SyncNotes");
					if (!Directory.Exists(storePath)) 
					{
						Directory.CreateDirectory(storePath);
					}
					storePath = Path.Combine(storePath, "deviceid.dat");
					if (!File.Exists(storePath)) 
					{
						//new device ID
						Guid deviceGuid = Guid.NewGuid();
						deviceid = deviceGuid.ToString();
						Byte[] buffer = deviceGuid.ToByteArray();
						// CreateNew throws if the file already exists. The catch then keeps the id
						// assigned just above instead of generating another.
						file = new FileStream(storePath, FileMode.CreateNew);
						file.Write(buffer,0,buffer.Length);
					}
					else 
					{
						// read deviceId
						file = new FileStream(storePath, FileMode.Open);
						// 16 bytes matches both Guid.ToByteArray and what the Guid(byte[])
						// constructor requires.
						Byte[] buffer = new byte[16];
						file.Read(buffer, 0, buffer.Length);
						Guid deviceidGuid = new Guid(buffer);
						deviceid = deviceidGuid.ToString();
					}
				}
				catch 
				{
					// can't store this to file so we just generate random guid each time
					if (deviceid == null) 
					{
						Guid deviceidGuid = Guid.NewGuid();
						deviceid = deviceidGuid.ToString();
					}
				}
			}
			finally 
			{
				if (file != null) 
				{
					file.Close();
				}
			}

		}

		/// <summary>
		/// Reading this clears it, so each failure is reported once. A second read returns null.
		/// </summary>
		public static Exception LastSyncException 
		{
			get 
			{
				Exception e = lastSyncException;
				lastSyncException = null;
				return e;
			}
		}

		public static bool IsSyncing 
		{
			get
			{
				return isSyncing;
			}
		}

		/// <summary>
		/// With a null targetControl the sync runs on the caller's thread and exceptions propagate.
		/// Otherwise it runs on the thread pool and reports through Error or Completed, invoked on
		/// the control's thread.
		/// </summary>
		public static void StartSync(DataTable notesTable, Control targetControl, string username, string password) 
		{
			// Set before queueing so IsSyncing is already true when StartSync returns.
			isSyncing = true;
			conflicts = null;
			messages = null;
			// we don't know whether this will be synchronous or asynchronous at this point yet but
			// we don't want to return to caller while the thread hasn't begun.
			// we'll clear the flag again when we either have an exception or completed.
			if (targetControl == null) 
			{
				lastSyncException = null;
				RealSync(new object[]{notesTable, targetControl, username, password});
			}
			else 
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(RealSync), new object[]{notesTable, targetControl, username, password});
			}
		}
		
		/// <summary>
		/// acceptedRows and results are parallel arrays: results[i] is the action sent for
		/// acceptedRows[i].
		/// </summary>
		public static void ResolveConflicts(DataRow[] acceptedRows, SyncResults[] results, string username, string password) 
		{
			isSyncing = true;
			try 
			{
				conflicts = null;
				messages = null;

				XmlDocument request = new XmlDocument();
				XmlElement syncRequest = request.CreateElement("SyncRequest", "http://schemas.example/SyncNotes/SyncRequest.xsd");
				syncRequest.SetAttribute("lastSyncTime", DTConverter.ToString(LastSyncTime));
				syncRequest.SetAttribute("dataNamespace", "http://schemas.example/SyncNotes/NoteDataSchema.xsd");
				request.AppendChild(syncRequest);

				XmlElement resolutionRequest = request.CreateElement("resolutionRequest", "http://schemas.example/SyncNotes/SyncRequest.xsd");
				syncRequest.AppendChild(resolutionRequest);
				int resultIndex = 0;
				foreach (DataRow rowToSend in acceptedRows) 
				{
					XmlElement itemElement = request.CreateElement("item", "http://schemas.example/SyncNotes/SyncRequest.xsd");
					itemElement.SetAttribute("id", rowToSend["NoteGUID"].ToString());
					// watch time differences between server and client
					itemElement.SetAttribute("timestamp", DTConverter.ToString(new DateTime((long) rowToSend["Timestamp"])));
					itemElement.SetAttribute("action", results[resultIndex++].ToString());
					XmlElement dataElement = request.CreateElement("data", "http://schemas.example/SyncNotes/SyncRequest.xsd");
					itemElement.AppendChild(dataElement);
					XmlElement noteElement = request.CreateElement("note", "http://schemas.example/SyncNotes/NoteDataSchema.xsd");

					noteElement.SetAttribute("title", (string) rowToSend["NoteTitle"]);
					noteElement.SetAttribute("text", (string) rowToSend["NoteText"]);
					// Colour is stored as an int and sent as the NoteColour enum name.
					noteElement.SetAttribute("colour", ((NoteColour) (int)rowToSend["NoteColour"]).ToString());

					dataElement.AppendChild(noteElement);
					resolutionRequest.AppendChild(itemElement);
				}
				Stream responseStream = SendRequest(request, username, password, syncPath);
				try 
				{
					XmlDocument response = new XmlDocument();
					// With no resolver, loading the response never fetches external DTDs or
					// entities.
					response.XmlResolver = null;
					response.Load(responseStream);
					XmlNodeList hints = response.GetElementsByTagName("hint");
					XmlNodeList exceptionType = response.GetElementsByTagName("type");
					// The server reports failure by naming an exception type. Only Exception
					// subtypes with a parameterless constructor can be created. Any other failure
					// here becomes an ApplicationException carrying the first hint, while
					// OutOfMemoryException passes through unchanged.
					if (exceptionType.Count > 0) 
					{
						Exception except = null;
						try 
						{
							Type exceptType = Type.GetType(exceptionType[0].InnerText);
							if (exceptType == null || !typeof(Exception).IsAssignableFrom(exceptType)) 
							{
								throw new InvalidCastException(exceptionType[0].InnerText);
							}
							except = (Exception) Activator.CreateInstance(exceptType);
						} 
						catch (OutOfMemoryException) 
						{
							throw;
						} 
						catch (Exception e) 
						{
							// more appropriate exception for unknown error
							throw new ApplicationException(hints[0].InnerText, e);
						}
						if (except != null) 
						{
							throw except;
						}
					}
				} 
				catch (XmlException) 
				{
					// ignore
					// bad response
				}
				finally
				{
					responseStream.Close();
				}
			} 	
			finally 
			{
				isSyncing = false;
			}
		}

		/// <summary>
		/// Example: "a", "b", "c" gives "{(a)}{(b)}{(c)}", and its Base64 form is appended as the q
		/// parameter.
		/// </summary>
		internal static string GetUrl(string uname, string pass, string deviceid, string path) 
		{
			// make part of url pass through base64 so we don't have to get bothered by escaped chars
			string unencoded = "{(" + uname + ")}{(" + pass + ")}{(" + deviceid + ")}";
			byte[] unencodedBytes = Encoding.Default.GetBytes(unencoded);

			return baseSyncUrl + path + "?q=" + Convert.ToBase64String(unencodedBytes, 0, unencodedBytes.Length);
		}

		/// <summary>
		/// The request is kept in webRequest so CancelSync can abort it. The caller owns the
		/// returned stream and must close it. The timeout is 15000 ms, which is 15 seconds.
		/// </summary>
		internal static Stream SendRequest(XmlDocument requestXml, string username, string password, string path) 
		{
			string url = GetUrl(username, password, deviceid, path);
			byte[] postData = Encoding.UTF8.GetBytes(requestXml.OuterXml);
			webRequest = WebRequest.Create(url);
			webRequest.Method="POST";
			webRequest.Headers.Add("X-SyncClientName", SyncClientName);
			webRequest.Headers.Add("X-SyncClientVersion", SyncClientVersion);
			// The length must be the UTF-8 byte count, which exceeds the character count when the
			// text is not ASCII.
			webRequest.ContentLength = postData.Length;
			webRequest.Timeout = 15000;
			Stream rs = webRequest.GetRequestStream();
			rs.Write(postData, 0, postData.Length);
			rs.Flush();
			rs.Close();
			WebResponse resp = webRequest.GetResponse();
			return resp.GetResponseStream();
		}

		/// <summary>
		/// Send note minimizes the protocol required to send a note: the note and its
		/// recipients are sent to the service in a single request.
		/// </summary>
		/// <returns>A NameValueCollection containing email of failed recepients and error message.
		/// This function returns null if there were no errors.
		/// </returns>
		public static System.Collections.Specialized.NameValueCollection
			SendNote(string[] emails, string title, string text, NoteColour colour, string username, string password) 
		{
			XmlDocument request = new XmlDocument();
			XmlElement sendRequest = request.CreateElement("sendRequest", "http://schemas.example/SyncNotes/SendRequest.xsd");
			sendRequest.SetAttribute("dataNamespace", "http://schemas.example/SyncNotes/NoteDataSchema.xsd");
			request.AppendChild(sendRequest);
			foreach (string email in emails) 
			{
				XmlNode emailElement = request.CreateElement("to", "http://schemas.example/SyncNotes/SendRequest.xsd");
				emailElement.AppendChild(request.CreateTextNode(email));
				sendRequest.AppendChild(emailElement);
			}
			XmlNode dataElement = request.CreateElement("data", "http://schemas.example/SyncNotes/SendRequest.xsd");
			sendRequest.AppendChild(dataElement);
			XmlElement noteElement = request.CreateElement("note", "http://schemas.example/SyncNotes/NoteDataSchema.xsd");
			noteElement.SetAttribute("text", text);
			noteElement.SetAttribute("title", title);
			noteElement.SetAttribute("colour", colour.ToString());
			dataElement.AppendChild(noteElement);
			Stream input = SendRequest(request, username, password, sendPath);
			XmlDocument response = new XmlDocument();
			response.XmlResolver = null;
			try
			{
				response.Load(input);
			}
			finally
			{
				input.Close();
			}

			// The success attribute must parse as a bool ("true" or "false", any case), or
			// bool.Parse throws.
			if (bool.Parse(response.DocumentElement.GetAttribute("success"))) 
			{
				return null;
			}
			System.Collections.Specialized.NameValueCollection result = new System.Collections.Specialized.NameValueCollection();
			foreach (XmlNode recepient in response.DocumentElement.GetElementsByTagName("message")) 
			{
				// NameValueCollection joins several causes for the same address under one key.
				result.Add(recepient.Attributes["to"].Value, recepient.Attributes["cause"].Value);
			}
			return result;
		}

		/// <summary>
		/// Returns the current time in ticks, corrected for any difference between
		/// the server and device time.
		/// </summary>
		public static long GetCurrentServerTime() 
		{
			// Example: with timeDiffWithServer = 30, the result is local device time plus 30
			// seconds, in 100 ns ticks.
			return (DateTime.Now + TimeSpan.FromSeconds(timeDiffWithServer)).Ticks;
		}
		
		/// <summary>
		/// Common sync routine for synchronous and asyncronous sync execution.
		/// </summary>
		/// <param name="notesAndControl">notes table, target control, username and password</param>
		private static void RealSync(object notesAndControl) 
		{
			object[] objArray = (object[]) notesAndControl;
			DataTable notesTable = (DataTable)objArray[0];
			Control targetControl = (Control)objArray[1];
			string username = (string)objArray[2];
			string password = (string)objArray[3];
			bool syncFailed = false;
			Syncer syncer = new Syncer(notesTable, username, password);
			currentSyncer = syncer;
			try 
			{
				try 
				{
					// InitialSync returns the server offset in seconds, which GetCurrentServerTime
					// uses afterwards.
					timeDiffWithServer = syncer.InitialSync();
					conflicts = syncer.GetConflicts();
					messages = syncer.GetConflictMessages();
				} 
				catch (Exception e) 
				{
					syncFailed = true;
					// send exception to handler (UI)
					if (targetControl != null) 
					{
						// The exception is stored for the UI to read once through
						// LastSyncException. Without a control it is rethrown to the synchronous
						// caller instead.
						lastSyncException = e;
						if (Error != null) 
						{
							targetControl.Invoke(Error);
						}
					} 
					else 
					{
						throw;
					}
				}
			} 
			finally 
			{
				currentSyncer = null;
				// Cleared before Completed is raised, so Completed handlers already see IsSyncing
				// as false.
				isSyncing = false;
			}
			// Completed fires only on the asynchronous path and only when no exception occurred.
			if (targetControl != null && !syncFailed && Completed != null) 
			{
				targetControl.Invoke(Completed);
			}
		}

		/// <summary>
		/// Cancel an ongoing sync by aborting the pending web request.
		/// </summary>
		public static void CancelSync() {
			try 
			{
				if (webRequest != null)
				{
					webRequest.Abort();
				}
			} 
			catch (NullReferenceException)
			{
			}
		}
	}
}
