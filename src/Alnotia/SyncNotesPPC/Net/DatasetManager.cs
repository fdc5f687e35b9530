using System;
using System.Data;
using System.Drawing;
using System.IO;
using Alnotia.SyncNotes.Shared;

namespace Alnotia.SyncNotesPPC.Net
{
	/// <summary>
	/// This class will take care of all dataset related functions including xml save/load.
	/// </summary>
	public class DatasetManager
	{
		/// <summary>
		/// The file name to store the XML in.
		/// </summary>
		private const string NOTES_XML_FILE_NAME = "Notes.xml";
		
		/// <summary>
		/// The maximum allowed note title length.
		/// </summary>
		private const int MAX_TITLE_LENGTH = 1024;
		
		/// <summary>
		/// The maximum allowed note text length.
		/// </summary>
		private const int MAX_TEXT_LENGTH = 4096;

		/// <summary>
		/// The master DataSet
		/// </summary>
		private DataSet masterDS;

		/// <summary>
		/// The Notes table
		/// </summary>		
		private DataTable dtNotes;
		
		/// <summary>
		/// The NoteGUID column for the Notes table
		/// </summary>		
		private DataColumn dcNoteGUID;

		/// <summary>
		/// The Timestamp column for the Notes table
		/// </summary>		
		private DataColumn dcTimestamp;
		
		/// <summary>
		/// The NoteTitle column for the Notes table
		/// </summary>
		private DataColumn dcNoteTitle;
		
		/// <summary>
		/// The NoteText column for the Notes table
		/// </summary>
		private DataColumn dcNoteText;
		
		/// <summary>
		/// The NoteColour column for the Notes table
		/// </summary>
		private DataColumn dcNoteColour;
		
		/// <summary>
		/// The Options table
		/// </summary>
		private DataTable dtOptions;
		
		/// <summary>
		/// The Email column for the Options table
		/// </summary>
		private DataColumn dcEmail;
		
		/// <summary>
		/// The Password column for the Options table
		/// </summary>
		private DataColumn dcPassword;
		
		/// <summary>
		/// The AutoSync column for the Options table
		/// </summary>
		private DataColumn dcAutoSync;
		
		/// <summary>
		/// The SyncOnStartup column for the Options table
		/// </summary>
		private DataColumn dcSyncOnStartup;
		
		/// <summary>
		/// The CustomTitleBarColour column for the Options table
		/// </summary>
		private DataColumn dcCustomTitleBarColour;
		
		/// <summary>
		/// The CustomNoteColour column for the Options table
		/// </summary>
		private DataColumn dcCustomNoteColour;
		
		/// <summary>
		/// The CustomTitleTextColour column for the Options table
		/// </summary>
		private DataColumn dcCustomTitleTextColour;
		
		/// <summary>
		/// The CustomNoteTextColour column for the Options table
		/// </summary>
		private DataColumn dcCustomNoteTextColour;
		
		/// <summary>
		/// The RandomThemeForNewNotes column for the Options table
		/// </summary>
		private DataColumn dcRandomThemeForNewNotes;
		
		/// <summary>
		/// The DefaultTheme column for the Options table
		/// </summary>
		private DataColumn dcDefaultTheme;
		
		/// <summary>
		/// The SyncFrequencyInMinutes column for the Options table
		/// </summary>
		private DataColumn dcSyncFrequencyInMinutes;
		
		/// <summary>
		/// The State column for the Notes table
		/// </summary>
		private DataColumn dcState;
		
		/// <summary>
		/// The DoubleClickAction column for the Options table
		/// </summary>
		private DataColumn dcDoubleClickAction;
		
		/// <summary>
		/// The TimeDiffWithServer column for the Options table
		/// </summary>
		private DataColumn dcTimeDiffWithServer;
		
		/// <summary>
		/// The LastSyncTime column for the Options table
		/// </summary>
		private DataColumn dcLastSyncTime;

		/// <summary>
		/// The SNDataView
		/// </summary>
		private SNDataView currentView;

		/// <summary>
		/// The directory the XML data file is stored in.
		/// </summary>
		private string notesDirectory = "";

		/// <summary>
		/// Get current custom data view
		/// </summary>
		internal SNDataView CurrentView
		{
			get
			{
				return this.currentView;
			}
		}

		/// <summary>
		/// Gets the maximum allowed note title length.
		/// </summary>
		public int MaxNoteTitleLength
		{
			get
			{
				return MAX_TITLE_LENGTH;
			}
		}

		/// <summary>
		/// Gets the maximum allowed note text length.
		/// </summary>
		public int MaxNoteTextLength
		{
			get
			{
				return MAX_TEXT_LENGTH;
			}
		}

		/// <summary>
		/// Gets the master DataSet.
		/// </summary>
		public DataSet MasterDataSet
		{
			get
			{
				return this.masterDS;
			}
		}

		/// <summary>
		/// Gets the options DataRow
		/// </summary>
		public DataRow Options
		{
			get
			{
				// With no Options row yet, one is created from defaults, so callers can always
				// index row 0.
				if(this.masterDS.Tables["Options"].Rows.Count == 0)
				{
					this.InitializeDefaultOptions();
				}
				return (this.masterDS.Tables["Options"].Rows[0]);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DatasetManager()
		{
			
			// The schema is built before any load, so ReadXml with IgnoreSchema maps attributes
			// onto these typed columns.
			this.CreateDataSet();
			
			// We need to figure out where to store the data to file.
			// Can't rely on the user sticking with a particular device. So, the File system is the best bet.
			// We store the xml in the My Documents directory.
			String strPathToDataFile = OpenNETCF.EnvironmentEx.GetFolderPath(OpenNETCF.EnvironmentEx.SpecialFolder.Personal);

			// Empty and null paths are both treated as unresolved.
			if ((null == strPathToDataFile) || ("".Equals(strPathToDataFile)))
			{
				// The My Documents folder could not be resolved, fall back to the default location
				strPathToDataFile = @"\My Documents\My Notes";
			}
			else
			{
				strPathToDataFile = strPathToDataFile + @"\" + "My Notes";
			}

			this.notesDirectory = strPathToDataFile;
		}

		/// <summary>
		/// Creates an empty DataSet and applies the table/schema structure to it.
		/// </summary>
		private void CreateDataSet()
		{
			//
			// create DataSet
			//
			this.masterDS = new DataSet();
			this.dtNotes = new DataTable();
			this.dcNoteGUID = new DataColumn();
			this.dcTimestamp = new DataColumn();
			this.dcNoteTitle = new DataColumn();
			this.dcNoteText = new DataColumn();
			this.dcNoteColour = new DataColumn();
			this.dcState = new DataColumn();
			this.dtOptions = new DataTable();
			this.dcEmail = new DataColumn();
			this.dcPassword = new DataColumn();
			this.dcAutoSync = new DataColumn();
			this.dcSyncFrequencyInMinutes = new DataColumn();
			this.dcSyncOnStartup = new DataColumn();
			this.dcCustomTitleBarColour = new DataColumn();
			this.dcCustomNoteColour = new DataColumn();
			this.dcCustomTitleTextColour = new DataColumn();
			this.dcCustomNoteTextColour = new DataColumn();
			this.dcRandomThemeForNewNotes = new DataColumn();
			this.dcDefaultTheme = new DataColumn();
			this.dcDoubleClickAction = new DataColumn();
			this.dcTimeDiffWithServer = new DataColumn();
			this.dcLastSyncTime = new DataColumn();
		
			this.masterDS.BeginInit();
			this.dtNotes.BeginInit();
			this.dtOptions.BeginInit();

			//
			// _masterDS
			//
			this.masterDS.DataSetName = "NotesDataSet";
			// Both tables are added before their columns, and the table names set below are what
			// the XML elements and all Tables["..."] lookups use.
			this.masterDS.Tables.AddRange(new DataTable[] {this.dtNotes, this.dtOptions});
			//
			// dtNotes
			//
			this.dtNotes.Columns.AddRange(new DataColumn[] {this.dcNoteGUID,
									this.dcTimestamp,
									this.dcNoteTitle,
									this.dcNoteText,
									this.dcNoteColour,
									this.dcState});
			this.dtNotes.TableName = "Notes";
			//
			// dcNoteGUID
			//
			this.dcNoteGUID.ColumnName = "NoteGUID";
			this.dcNoteGUID.DataType = typeof(System.String);
			// Attribute mapping writes each column as an XML attribute on the row element rather
			// than as a child element.
			this.dcNoteGUID.ColumnMapping = System.Data.MappingType.Attribute; 
		
			//
			// dcTimestamp
			//
			this.dcTimestamp.ColumnName = "Timestamp";
			// Timestamp holds the value from GetCurrentServerTime, so it follows server time
			// rather than device time.
			this.dcTimestamp.DataType = typeof(System.Int64);
			this.dcTimestamp.ColumnMapping = System.Data.MappingType.Attribute;
			//
			// dcNoteTitle
			//
			this.dcNoteTitle.ColumnName = "NoteTitle";
			this.dcNoteTitle.ColumnMapping = System.Data.MappingType.Attribute;
			// MaxLength makes the DataTable reject longer values, so callers truncate to the same
			// limit before assigning.
			this.dcNoteTitle.MaxLength = MAX_TITLE_LENGTH;
			//
			// dcNoteText
			//
			this.dcNoteText.ColumnName = "NoteText";
			this.dcNoteText.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcNoteText.MaxLength = MAX_TEXT_LENGTH;
			//
			// dcNoteColour
			//
			this.dcNoteColour.ColumnName = "NoteColour";
			this.dcNoteColour.DataType = typeof(int);
			this.dcNoteColour.ColumnMapping = System.Data.MappingType.Attribute;

			//
			// dcState
			//
			this.dcState.ColumnName = "State";
			// State holds SyncStates values as int; the view's RowFilter compares against that
			// int.
			this.dcState.DataType = typeof(int);
			this.dcState.ColumnMapping = System.Data.MappingType.Attribute;
			//
			// dtOptions
			//
			this.dtOptions.Columns.AddRange(new DataColumn[] {this.dcEmail,
									this.dcPassword,
									this.dcAutoSync, 
									this.dcSyncFrequencyInMinutes, 
									this.dcSyncOnStartup,  
									this.dcCustomTitleBarColour,  
									this.dcCustomNoteColour, 
									this.dcCustomTitleTextColour,
									this.dcCustomNoteTextColour, 
									this.dcRandomThemeForNewNotes, 
									this.dcDefaultTheme,  
									this.dcDoubleClickAction,                                     
									this.dcTimeDiffWithServer,                                     
									this.dcLastSyncTime});
			
			this.dtOptions.TableName = "Options";
			//
			// dcEmail
			//
			this.dcEmail.ColumnName = "Email";
			this.dcEmail.ColumnMapping = System.Data.MappingType.Attribute;
			//
			// dcPassword
			//
			this.dcPassword.ColumnName = "Password";
			this.dcPassword.ColumnMapping = System.Data.MappingType.Attribute;
			//
			// dcAutoSync
			//
			this.dcAutoSync.ColumnName = "AutoSync";
			this.dcAutoSync.DataType = typeof(bool);
			this.dcAutoSync.ColumnMapping = System.Data.MappingType.Attribute;
			//
			// dcSyncFrequencyInMinutes
			//
			this.dcSyncFrequencyInMinutes.ColumnName = "SyncFrequencyInMinutes";
			this.dcSyncFrequencyInMinutes.DataType = typeof(int);
			this.dcSyncFrequencyInMinutes.ColumnMapping = System.Data.MappingType.Attribute;
			//
			// dcSyncOnStartup
			//
			this.dcSyncOnStartup.ColumnName = "SyncOnStartup";
			this.dcSyncOnStartup.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcSyncOnStartup.DataType = typeof(bool);
			//
			// dcCustomTitleBarColour
			//
			this.dcCustomTitleBarColour.ColumnName = "CustomTitleBarColour";
			this.dcCustomTitleBarColour.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcCustomTitleBarColour.DataType = typeof(int);
			//
			// dcCustomNoteColour
			//
			this.dcCustomNoteColour.ColumnName = "CustomNoteColour";
			this.dcCustomNoteColour.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcCustomNoteColour.DataType = typeof(int);
			//
			// dcCustomTitleTextColour
			//
			this.dcCustomTitleTextColour.ColumnName = "CustomTitleTextColour";
			this.dcCustomTitleTextColour.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcCustomTitleTextColour.DataType = typeof(int);
			//
			// dcCustomNoteTextColour
			//
			this.dcCustomNoteTextColour.ColumnName = "CustomNoteTextColour";
			this.dcCustomNoteTextColour.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcCustomNoteTextColour.DataType = typeof(int);
			//
			// dcRandomThemeForNewNotes
			//
			this.dcRandomThemeForNewNotes.ColumnName = "RandomThemeForNewNotes";
			this.dcRandomThemeForNewNotes.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcRandomThemeForNewNotes.DataType = typeof(bool);			
			//
			// dcDefaultTheme
			//
			this.dcDefaultTheme.ColumnName = "DefaultTheme";
			this.dcDefaultTheme.DataType = typeof(int);
			this.dcDefaultTheme.ColumnMapping = System.Data.MappingType.Attribute;					
			//
			// dcDoubleClickAction
			//
			this.dcDoubleClickAction.ColumnName = "DoubleClickAction";
			this.dcDoubleClickAction.DataType = typeof(int);
			this.dcDoubleClickAction.ColumnMapping = System.Data.MappingType.Attribute;								
			//
			// dcTimeDiffWithServer
			//
			this.dcTimeDiffWithServer.ColumnName = "TimeDiffWithServer";
			this.dcTimeDiffWithServer.ColumnMapping = System.Data.MappingType.Attribute;
			this.dcTimeDiffWithServer.DataType = typeof(int);

			//
			// dcLastSyncTime
			//
			this.dcLastSyncTime.ColumnName = "LastSyncTime";
			this.dcLastSyncTime.ColumnMapping = System.Data.MappingType.Attribute;
			// A fresh Options row stores DateTime.MinValue here, which Load copies back into the
			// sync manager.
			this.dcLastSyncTime.DataType = typeof(DateTime);			

			this.masterDS.EndInit();
			this.dtNotes.EndInit();
			this.dtOptions.EndInit();
		}

		/// <summary>
		/// Populates the Options DataTable with default options, thus object being a row in Options DataTable
		/// </summary>
		public void InitializeDefaultOptions()
		{	
			DataTable dt = this.masterDS.Tables["Options"];
			// Clearing first keeps the table at exactly one row, since readers only ever use row
			// 0.
			dt.Rows.Clear();
			DataRow newRow = dt.NewRow();
			newRow[this.dcEmail] = "None";
			newRow[this.dcPassword] = "None";
			newRow[this.dcAutoSync] = false;
			// Sync interval defaults to 5 minutes.
			newRow[this.dcSyncFrequencyInMinutes] = 5;
			newRow[this.dcSyncOnStartup] = false;
			newRow[this.dcCustomTitleBarColour] = ColourConstants.DarkLavender.ToArgb();
			newRow[this.dcCustomNoteColour] = ColourConstants.LightLavender.ToArgb();
			newRow[this.dcCustomTitleTextColour] = Color.Black.ToArgb();
			newRow[this.dcCustomNoteTextColour] = Color.Black.ToArgb();
			newRow[this.dcRandomThemeForNewNotes] = false;
			newRow[this.dcDefaultTheme] = (int)NoteColour.Yellow;
			newRow[this.dcDoubleClickAction] = (int)ClickAction.EditInPlace;
			newRow[this.dcTimeDiffWithServer] = 0;
			// MinValue serves as the value for a row that has never synced.
			newRow[this.dcLastSyncTime] = DateTime.MinValue;			
			dt.Rows.Add(newRow);
		}
		
		/// <summary>
		/// Gets the Notes in the DataSet (which are bound to the control) in the specified order.
		/// 
		/// The Data View needs to be in sync with the Data Source (Data Set).
		/// Since, the _dataset can be replaced, the _dataView won't reflect it after
		/// we load data from the XML - we need to create a new DataView and set the
		/// RowFilter and Sort attributes again.
		/// </summary>
		/// <param name="sortorder">Data to be sorted by</param>
		/// <returns></returns>
		public DataView GetViewForBinding(string sortorder)
		{
			// Set the DataView to use for Data Binding.
			// We could set it directly, but by using a separate handle, we can avoid sporadic exceptions
			// thrown when the _dataView is still being used by existing controls and we Set the View to null
			// to release the old DataSet and recreate it from the XML.
			if (this.currentView == null)
			{
				// The view is created once and reused, so only the sort changes on later calls; a
				// replaced DataSet is not picked up by this cached view.
				DataTable dt = this.masterDS.Tables["Notes"];
				this.currentView = new SNDataView(dt);
				// Notes marked Deleted stay in the table for the sync server but are hidden
				// from the bound list; for example, a note set to Deleted by DeleteNote
				// vanishes from the view at once.
				this.currentView.RowFilter = "state <> " + (int)SyncStates.Deleted;
			}
			// The sort string uses DataView syntax, such as a column name followed by ASC or DESC.
			this.currentView.Sort = sortorder;
			return (this.currentView);
		}

		/// <summary>
		/// Persists the data to the data file.
		/// </summary>
		public void Save()
		{
			// see if the last path existis if not create it
			if (!Directory.Exists(notesDirectory))
			{
				// The empty file created here is overwritten straight away by the FileMode.Create
				// stream below.
				Directory.CreateDirectory(notesDirectory);				
				File.Create( notesDirectory + "\\" + NOTES_XML_FILE_NAME).Close();
			}
			else
			{
				if (!File.Exists(notesDirectory + "\\" + NOTES_XML_FILE_NAME))
				{
					File.Create( notesDirectory + "\\" + NOTES_XML_FILE_NAME).Close();
				}
			}

			FileStream fs = new FileStream(notesDirectory + "\\" + NOTES_XML_FILE_NAME, 
				System.IO.FileMode.Create);
			// UTF-8 keeps every character of titles and text as typed.
			System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(fs, System.Text.Encoding.UTF8);

			// this is a HACK
			this.Options[this.dcLastSyncTime] = Sync.SyncManager.LastSyncTime;
			this.Options[this.dcTimeDiffWithServer] = Sync.SyncManager.TimeDiffWithServer;

			// AcceptChanges clears row states, so deleted rows are dropped here and the sync state
			// is carried only in the State column.
			this.masterDS.AcceptChanges();
			// IgnoreSchema writes data only; on reading, the columns defined in CreateDataSet
			// supply the types.
			try
			{
				this.masterDS.WriteXml(w, System.Data.XmlWriteMode.IgnoreSchema);
			}
			finally
			{
				fs.Close();
			}
		}

		/// <summary>
		/// Loads the XML file with data.
		/// </summary>
		public void Load()
		{
			if(Directory.Exists(notesDirectory))
			{	
				string notesFilePath = notesDirectory + "\\" + NOTES_XML_FILE_NAME; 			
				if(File.Exists(notesFilePath))
				{
					FileStream fs = new FileStream(notesFilePath, FileMode.Open);
					try
					{	
						System.Xml.XmlTextReader r = new System.Xml.XmlTextReader(fs);
						// A null resolver stops the reader from fetching any external entities or
						// DTDs named in the file.
						r.XmlResolver = null;
						this.masterDS.BeginInit();					
						// ReadXml merges into the existing tables; a missing Options row is filled
						// by the Options getter.
						this.masterDS.ReadXml(r, System.Data.XmlReadMode.IgnoreSchema);
						this.masterDS.EndInit();
						this.masterDS.AcceptChanges();
						fs.Close();
					}
					catch(System.OutOfMemoryException)
					{
						// Out-of-memory is passed to the main form's handler, and the options are
						// not reset in that case.
						MainForm.HandleMem();
					}					
					catch
					{	
						// Any other read failure, such as malformed XML, falls back to default
						// options so the app can still start. The unreadable file is kept as
						// Notes.xml.bak, since the next save overwrites it.
						fs.Close();
						File.Copy(notesFilePath, notesFilePath + ".bak", true);
						this.InitializeDefaultOptions();
					}
					finally
					{
						fs.Close();
					}
				}
				else
				{	
					this.InitializeDefaultOptions();
				}
			}
			else
			{
				this.InitializeDefaultOptions();
			}
			
			// Convert is used because the column value comes back as object and may have been read
			// from text.
			Sync.SyncManager.LastSyncTime = Convert.ToDateTime(this.Options["LastSyncTime"]);
			Sync.SyncManager.TimeDiffWithServer = Convert.ToInt32(this.Options["TimeDiffWithServer"]);
		}
		
		/// <summary>
		/// Returns the DataRow corresponding to the note GUID.
		/// </summary>
		/// <param name="noteGUID">Note GUID</param>
		/// <returns></returns>
		public DataRow GetNoteRow(Guid noteGUID)
		{
			DataTable dt = this.masterDS.Tables["Notes"];
			string guid = noteGUID.ToString();
			// Only one exact match counts; zero or duplicate GUIDs both give null, so callers
			// treat duplicates as not found.
			if(1 == dt.Select(string.Format("NoteGUID = '{0}'", guid)).Length)
			{
				return dt.Select(string.Format("NoteGUID = '{0}'", guid))[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Creates a new note with the specified title and text.
		/// </summary>
		/// <param name="noteTitle">Note title</param>
		/// <param name="noteText">Note text</param>
		/// <param name="nc">Note colour</param>
		public void AddNewNote(string noteTitle, string noteText, NoteColour nc)
		{
			if(noteTitle.Length > MAX_TITLE_LENGTH)
			{
				// Truncation mirrors the column MaxLength so the row assignment does not throw.
				noteTitle = noteTitle.Substring(0, MAX_TITLE_LENGTH);
			}
			if(noteText.Length > MAX_TEXT_LENGTH)
			{
				noteText = noteText.Substring(0, MAX_TEXT_LENGTH);
			}

			DataTable dt = this.masterDS.Tables["Notes"];
			DataRow newRow = dt.NewRow();
			// The GUID is stored as text, which GetNoteRow matches by comparing against
			// Guid.ToString().
			newRow[this.dcNoteGUID] = Utils.GetNewGUID().ToString();
			newRow[this.dcNoteTitle] = noteTitle;
			newRow[this.dcNoteText] = noteText;
			newRow[this.dcNoteColour] = (int)nc;
			newRow[this.dcTimestamp] = Sync.SyncManager.GetCurrentServerTime();
			// New notes start as New, and SaveNote leaves that state as it is, so an edit
			// before the first sync still creates the note.
			newRow[this.dcState] = (int)SyncStates.New;
			dt.Rows.Add(newRow);
			// Every change is written to disk straight away.
			this.Save();
		}
		
		/// <summary>
		/// Saves the given note title and text for the specified note GUID.
		/// </summary>
		/// <param name="noteGUID">Note GUID</param>
		/// <param name="noteTitle">Note title</param>
		/// <param name="noteText">Note text</param>
		/// <param name="noteColour">Note color</param>
		public void SaveNote(Guid noteGUID, string noteTitle, string noteText, int noteColour)
		{
			// A null title or text means the field is left unchanged, not cleared.
			if(noteTitle != null)
			{
				if(noteTitle.Length > MAX_TITLE_LENGTH)
				{
					noteTitle = noteTitle.Substring(0, MAX_TITLE_LENGTH);
				}
			}
			if(noteText != null)
			{
				if(noteText.Length > MAX_TEXT_LENGTH)
				{
					noteText = noteText.Substring(0, MAX_TEXT_LENGTH);
				}
			}
			DataRow foundRow = this.GetNoteRow(noteGUID);
			if(null != foundRow)
			{
				// Save the title and text in case it's not null
				if(noteTitle != null)
				{
					foundRow[this.dcNoteTitle] = noteTitle;
				}
				if(noteText != null)
				{
					foundRow[this.dcNoteText] = noteText;
				}
				// Change the colour only if it's more than -1
				if(noteColour > -1)
				{
					foundRow[this.dcNoteColour] = noteColour;
				}

				// Update the timestamp
				foundRow[this.dcTimestamp] = Sync.SyncManager.GetCurrentServerTime();

				// If this note was already synced, change state to modified
				int oldState = (int)foundRow[this.dcState];
				// Only Synced moves to Modified; New and Deleted keep their state so
				// the server action stays the same.
				if((int)SyncStates.Synced == oldState)
				{
					foundRow[this.dcState] = SyncStates.Modified;
				}

				// Persist the change to XML
				this.Save();	
			}
		}

		/// <summary>
		/// Marks the note with the given GUID as deleted.
		/// </summary>
		/// <param name="noteGUID"></param>
		public void DeleteNote(Guid noteGUID)
		{
			DataRow foundRow = this.GetNoteRow(noteGUID);
			if(null != foundRow)
			{
				// Just mark for deleted
				foundRow[this.dcState] = (int)SyncStates.Deleted;
			}
			// Save runs even when no row matched.
			this.Save();	
		}

		/// <summary>
		/// Permanently deletes the note with the given GUID. This is not accessible to the user directly.
		/// </summary>
		/// <param name="noteGUID"></param>
		public void ReallyDeleteNote(Guid noteGUID)
		{
			DataRow foundRow = this.GetNoteRow(noteGUID);
			if(null != foundRow)
			{
				// Delete followed by AcceptChanges in Save removes the row outright, so the server
				// is never told.
				foundRow.Delete();
			}
			this.Save();
		}
		
	}
}
