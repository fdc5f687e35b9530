/*
 * Main window of a Pocket PC notes program. It shows the notes held by a DatasetManager in a Resco
 * AdvancedList, and from there the user can edit a note in place (an overlaid text box) or full
 * screen (frmNote), delete, recolour, send and sort notes, and synchronize them through the static
 * Sync.SyncManager. Form1_Load paints the form, then raises Loaded, so MainForm_Loaded creates the
 * shared dsm, builds the row templates, loads the data once, configures syncTimer and binds a view
 * ordered by sortOrder. The edit* fields carry an in-place edit from advancedList1_CellClick to
 * editBox_LostFocus. showError links Synchronize to SyncManager_Error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using OpenNETCF.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Resco.Controls;
using Alnotia.SyncNotes.Shared;
using OpenNETCF;

namespace Alnotia.SyncNotesPPC.Net
{
	/// <summary>
	/// Besides handling UI events, the form is the target of SyncManager's Completed and Error
	/// events and is passed to StartSync. Most handlers use dsm, so they assume MainForm_Loaded has
	/// already run.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Upper limit on notes; mnuNewNote_Click refuses a new note once the bound view holds
		/// this many or more.
		/// </summary>
		private const int MAX_NOTES = 200;
		private System.Windows.Forms.MenuItem mnuTools;
		private Resco.Controls.AdvancedList advancedList1;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuSaveNotes;
		private System.Windows.Forms.MenuItem mnuSynchronize;
		private System.Windows.Forms.MenuItem mnuOptions;
		private System.Windows.Forms.ToolBar toolBar;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.MenuItem mnuAbout;
		/// <summary>
		/// Static and shared by every MainForm instance. It is created in MainForm_Loaded only when
		/// still null, so it stays null until the first Loaded event.
		/// </summary>
		private static DatasetManager dsm;
		private System.Windows.Forms.Label lblNoNotes;
		private System.Windows.Forms.ImageList ilToolbar;
		private System.Windows.Forms.ToolBarButton tbtnNew;
		private System.Windows.Forms.ToolBarButton tbtnEdit;
		private System.Windows.Forms.ToolBarButton tbtnDelete;
		private System.Windows.Forms.ToolBarButton tbtnSend;
		private System.Windows.Forms.ToolBarButton tbtnSync;
		private System.Windows.Forms.ToolBarButton tbtnOptions;
		private System.Windows.Forms.ContextMenu cMenuList;
		/// <summary>
		/// Name of the data column ("NoteTitle" or "NoteText") of the cell being edited in place.
		/// editBox_LostFocus writes into this column.
		/// </summary>
		private string editColumn;
		private System.Windows.Forms.Panel pnlSyncProgress;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnAbort;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MenuItem mnuSortTitle;
		private System.Windows.Forms.MenuItem mnuSortColour;
		private System.Windows.Forms.MenuItem mnuSortTimestamp;
		private System.Windows.Forms.MenuItem mnuSort;
		private System.Windows.Forms.MenuItem cMenuSort;
		private System.Windows.Forms.MenuItem cMenuTitle;
		private System.Windows.Forms.MenuItem cMenuColour;
		private System.Windows.Forms.MenuItem cMenuTimestamp;
		private System.Windows.Forms.Timer syncTimer;
		private System.Windows.Forms.MenuItem mnuCopy;
		private System.Windows.Forms.MenuItem mnuPaste;
		private System.Windows.Forms.MenuItem mnuInsertDate;
		private System.Windows.Forms.MenuItem mnuCut;
		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.MenuItem mnuCopy2;
		private System.Windows.Forms.MenuItem mnuPaste2;
		private System.Windows.Forms.MenuItem mnuCut2;
		private System.Windows.Forms.MenuItem mnuInsertDate2;
		/// <summary>
		/// Overlay positioned over a list cell for in-place editing. It is hidden whenever the list
		/// selects a row or scrolls, because its position is not kept in step with the row.
		/// </summary>
		private CCPTextBox editBox;
		private System.Windows.Forms.MenuItem cMenuEditNew;
		private System.Windows.Forms.MenuItem cMenuDeleteNew;
		private System.Windows.Forms.MenuItem cMenuSendNew;
		private System.Windows.Forms.MenuItem cMenuColourNew;
		private System.Windows.Forms.MenuItem cmenuYellowNew;
		private System.Windows.Forms.MenuItem cMenuBlueNew;
		private System.Windows.Forms.MenuItem cMenuGreenNew;
		private System.Windows.Forms.MenuItem cMenuRedNew;
		private System.Windows.Forms.MenuItem cMenuGreyNew;
		private System.Windows.Forms.MenuItem cMenuCustomNew;

		/// <summary>
		/// Raised once by Form1_Load after Application.DoEvents, so loading happens after the form
		/// has been drawn.
		/// </summary>
		event EventHandler Loaded;

		/// <summary>
		/// Guards dsm.Load so it runs only once, whether MainForm_Loaded or RefreshList reaches it
		/// first.
		/// </summary>
		private bool loaded = false;
		/// <summary>
		/// Set by editBox_TextChanged and cleared when an edit starts. editBox_LostFocus saves only
		/// when it is true.
		/// </summary>
		private bool valueChanged = false;
		private int editRowIndex = -1;
		private int editColumnIndex = -1;
		/// <summary>
		/// GUID string of the note being edited in place. The empty string means no in-place edit
		/// has started, and editBox_LostFocus then skips saving.
		/// </summary>
		private string editNoteGUID = "";
		/// <summary>
		/// Decides whether SyncManager_Error shows its dialog. Synchronize sets it, and the handler
		/// clears it after one dialog so that later failures stay silent.
		/// </summary>
		private bool showError = true;
		/// <summary>
		/// Sort expression for dsm.GetViewForBinding. It holds one of three values: "NoteTitle
		/// ASC", "NoteColour ASC" or "Timestamp DESC". CheckSortMenuEnables treats any other value
		/// as the timestamp order.
		/// </summary>
		private string sortOrder = "Timestamp DESC";
		/// <summary>
		/// Set around advancedList1.EnsureVisible so that a LostFocus raised while the list scrolls
		/// to the edited row does not commit the edit.
		/// </summary>
		private bool suppressLostFocus = false;

		/// <summary>
		/// Created on first use in EditFullScreen and reused for every later full-screen edit.
		/// </summary>
		private frmNote theNoteForm;
		private System.Windows.Forms.MenuItem mnuNewNote;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Static events: the handlers run on this form for every sync started anywhere,
			// including the timer.
			Sync.SyncManager.Completed += new EventHandler(SyncManager_Completed);
			Sync.SyncManager.Error += new EventHandler(SyncManager_Error);
		}
		
		/// <summary>
		/// Returns the DatasetManager instance which handles the desktop datastore
		/// </summary> 
		public static DatasetManager DatasetManager
		{
			// Returns null until MainForm_Loaded has created the manager.
			get
			{
				return dsm;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuTools = new System.Windows.Forms.MenuItem();
			this.mnuSort = new System.Windows.Forms.MenuItem();
			this.mnuSortTitle = new System.Windows.Forms.MenuItem();
			this.mnuSortColour = new System.Windows.Forms.MenuItem();
			this.mnuSortTimestamp = new System.Windows.Forms.MenuItem();
			this.mnuSaveNotes = new System.Windows.Forms.MenuItem();
			this.mnuSynchronize = new System.Windows.Forms.MenuItem();
			this.mnuOptions = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuCut2 = new System.Windows.Forms.MenuItem();
			this.mnuCopy2 = new System.Windows.Forms.MenuItem();
			this.mnuPaste2 = new System.Windows.Forms.MenuItem();
			this.mnuInsertDate2 = new System.Windows.Forms.MenuItem();
			this.advancedList1 = new Resco.Controls.AdvancedList();
			this.cMenuList = new System.Windows.Forms.ContextMenu();
			this.cMenuSort = new System.Windows.Forms.MenuItem();
			this.cMenuTitle = new System.Windows.Forms.MenuItem();
			this.cMenuColour = new System.Windows.Forms.MenuItem();
			this.cMenuTimestamp = new System.Windows.Forms.MenuItem();
			this.cMenuEditNew = new System.Windows.Forms.MenuItem();
			this.cMenuDeleteNew = new System.Windows.Forms.MenuItem();
			this.cMenuSendNew = new System.Windows.Forms.MenuItem();
			this.cMenuColourNew = new System.Windows.Forms.MenuItem();
			this.cmenuYellowNew = new System.Windows.Forms.MenuItem();
			this.cMenuBlueNew = new System.Windows.Forms.MenuItem();
			this.cMenuGreenNew = new System.Windows.Forms.MenuItem();
			this.cMenuRedNew = new System.Windows.Forms.MenuItem();
			this.cMenuGreyNew = new System.Windows.Forms.MenuItem();
			this.cMenuCustomNew = new System.Windows.Forms.MenuItem();
			this.mnuCut = new System.Windows.Forms.MenuItem();
			this.mnuCopy = new System.Windows.Forms.MenuItem();
			this.mnuPaste = new System.Windows.Forms.MenuItem();
			this.mnuInsertDate = new System.Windows.Forms.MenuItem();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.tbtnNew = new System.Windows.Forms.ToolBarButton();
			this.tbtnEdit = new System.Windows.Forms.ToolBarButton();
			this.tbtnDelete = new System.Windows.Forms.ToolBarButton();
			this.tbtnSend = new System.Windows.Forms.ToolBarButton();
			this.tbtnSync = new System.Windows.Forms.ToolBarButton();
			this.tbtnOptions = new System.Windows.Forms.ToolBarButton();
			this.ilToolbar = new System.Windows.Forms.ImageList();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.lblNoNotes = new System.Windows.Forms.Label();
			this.pnlSyncProgress = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.btnAbort = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.syncTimer = new System.Windows.Forms.Timer();
			this.editBox = new CCPTextBox();
			this.mnuNewNote = new System.Windows.Forms.MenuItem();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuNewNote);
			this.mnuMain.MenuItems.Add(this.mnuEdit);
			this.mnuMain.MenuItems.Add(this.mnuTools);
			// 
			// mnuTools
			// 
			this.mnuTools.MenuItems.Add(this.mnuSort);
			this.mnuTools.MenuItems.Add(this.mnuSaveNotes);
			this.mnuTools.MenuItems.Add(this.mnuSynchronize);
			this.mnuTools.MenuItems.Add(this.mnuOptions);
			this.mnuTools.MenuItems.Add(this.mnuAbout);
			this.mnuTools.Text = "Tools";
			this.mnuTools.Popup += new System.EventHandler(this.mnuTools_Popup);
			// 
			// mnuSort
			// 
			this.mnuSort.MenuItems.Add(this.mnuSortTitle);
			this.mnuSort.MenuItems.Add(this.mnuSortColour);
			this.mnuSort.MenuItems.Add(this.mnuSortTimestamp);
			this.mnuSort.Text = "Sort notes by";
			this.mnuSort.Popup += new System.EventHandler(this.mnuSort_Popup);
			// 
			// mnuSortTitle
			// 
			this.mnuSortTitle.Text = "Title";
			this.mnuSortTitle.Popup+=new EventHandler(mnuSortItem_Popup);
			this.mnuSortTitle.Click += new System.EventHandler(this.mnuSort_Clicked);
			// 
			// mnuSortColour
			// 
			this.mnuSortColour.Text = "Colour";
			this.mnuSortColour.Popup+=new EventHandler(mnuSortItem_Popup);
			this.mnuSortColour.Click += new System.EventHandler(this.mnuSort_Clicked);
			// 
			// mnuSortTimestamp
			// 
			this.mnuSortTimestamp.Text = "Last updated";
			this.mnuSortTimestamp.Popup+=new EventHandler(mnuSortItem_Popup);
			this.mnuSortTimestamp.Click += new System.EventHandler(this.mnuSort_Clicked);
			// 
			// mnuSaveNotes
			// 
			this.mnuSaveNotes.Text = "Save all notes";
			this.mnuSaveNotes.Click += new System.EventHandler(this.mnuSaveNotes_Click);
			// 
			// mnuSynchronize
			// 
			this.mnuSynchronize.Text = "Synchronize Notes";
			this.mnuSynchronize.Click += new System.EventHandler(this.mnuSynchronize_Click);
			// 
			// mnuOptions
			// 
			this.mnuOptions.Text = "Options";
			this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
			// 
			// mnuAbout
			// 
			this.mnuAbout.Text = "About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// mnuEdit
			// 
			this.mnuEdit.MenuItems.Add(this.mnuCut2);
			this.mnuEdit.MenuItems.Add(this.mnuCopy2);
			this.mnuEdit.MenuItems.Add(this.mnuPaste2);
			this.mnuEdit.MenuItems.Add(this.mnuInsertDate2);
			this.mnuEdit.Text = "Edit";
			this.mnuEdit.Popup += new System.EventHandler(this.mnuEdit_Popup);
			// 
			// mnuCut2
			// 
			this.mnuCut2.Text = "Cut";
			this.mnuCut2.Click += new System.EventHandler(this.mnuCut_Click);
			// 
			// mnuCopy2
			// 
			this.mnuCopy2.Text = "Copy";
			this.mnuCopy2.Click += new System.EventHandler(this.mnuCopy_Click);
			// 
			// mnuPaste2
			// 
			this.mnuPaste2.Text = "Paste";
			this.mnuPaste2.Click += new System.EventHandler(this.mnuPaste_Click);
			// 
			// mnuInsertDate2
			// 
			this.mnuInsertDate2.Text = "Insert Date";
			this.mnuInsertDate2.Click += new System.EventHandler(this.mnuInsertDate_Click);
			// 
			// advancedList1
			// 
			this.advancedList1.ContextMenu = this.cMenuList;
			this.advancedList1.Size = new System.Drawing.Size(240, 272);
			this.advancedList1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.advancedList1.Scroll += new System.EventHandler(this.advancedList1_Scroll);
			this.advancedList1.CellClick += new Resco.Controls.CellEventHandler(this.advancedList1_CellClick);
			this.advancedList1.RowSelect += new Resco.Controls.RowEventHandler(this.advancedList1_RowSelect);
			// 
			// cMenuList
			// 
			this.cMenuList.MenuItems.Add(this.cMenuSort);
			this.cMenuList.MenuItems.Add(this.cMenuEditNew);
			this.cMenuList.MenuItems.Add(this.cMenuDeleteNew);
			this.cMenuList.MenuItems.Add(this.cMenuSendNew);
			this.cMenuList.MenuItems.Add(this.cMenuColourNew);
			this.cMenuList.MenuItems.Add(this.mnuCut);
			this.cMenuList.MenuItems.Add(this.mnuCopy);
			this.cMenuList.MenuItems.Add(this.mnuPaste);
			this.cMenuList.MenuItems.Add(this.mnuInsertDate);
			this.cMenuList.Popup += new System.EventHandler(this.cMenuList_Popup);
			// 
			// cMenuSort
			// 
			this.cMenuSort.MenuItems.Add(this.cMenuTitle);
			this.cMenuSort.MenuItems.Add(this.cMenuColour);
			this.cMenuSort.MenuItems.Add(this.cMenuTimestamp);
			this.cMenuSort.Text = "Sort notes by";
			// 
			// cMenuTitle
			// 
			this.cMenuTitle.Text = "Title";
			this.cMenuTitle.Click += new System.EventHandler(this.cMenuList_Click);
			// 
			// cMenuColour
			// 
			this.cMenuColour.Text = "Colour";
			this.cMenuColour.Click += new System.EventHandler(this.cMenuList_Click);
			// 
			// cMenuTimestamp
			// 
			this.cMenuTimestamp.Text = "Last updated";
			this.cMenuTimestamp.Click += new System.EventHandler(this.cMenuList_Click);
			// 
			// cMenuEditNew
			// 
			this.cMenuEditNew.Text = "Fullscreen";
			this.cMenuEditNew.Click += new System.EventHandler(this.cMenuEditNote_Click);
			// 
			// cMenuDeleteNew
			// 
			this.cMenuDeleteNew.Text = "Delete";
			this.cMenuDeleteNew.Click += new System.EventHandler(this.cMenuDeleteNote_Click);
			// 
			// cMenuSendNew
			// 
			this.cMenuSendNew.Text = "Send";
			this.cMenuSendNew.Click += new System.EventHandler(this.cMenuSendNote_Click);
			// 
			// cMenuColourNew
			// 
			this.cMenuColourNew.MenuItems.Add(this.cmenuYellowNew);
			this.cMenuColourNew.MenuItems.Add(this.cMenuBlueNew);
			this.cMenuColourNew.MenuItems.Add(this.cMenuGreenNew);
			this.cMenuColourNew.MenuItems.Add(this.cMenuRedNew);
			this.cMenuColourNew.MenuItems.Add(this.cMenuGreyNew);
			this.cMenuColourNew.MenuItems.Add(this.cMenuCustomNew);
			this.cMenuColourNew.Text = "Colour";
			// 
			// cmenuYellowNew
			// 
			this.cmenuYellowNew.Text = "Yellow";
			this.cmenuYellowNew.Click+=new EventHandler(cMenuColour_Click);
			// 
			// cMenuBlueNew
			// 
			this.cMenuBlueNew.Text = "Blue";
			this.cMenuBlueNew.Click+=new EventHandler(cMenuColour_Click);
			// 
			// cMenuGreenNew
			// 
			this.cMenuGreenNew.Text = "Green";
			this.cMenuGreenNew.Click+=new EventHandler(cMenuColour_Click);
			// 
			// cMenuRedNew
			// 
			this.cMenuRedNew.Text = "Red";
			this.cMenuRedNew.Click+=new EventHandler(cMenuColour_Click);
			// 
			// cMenuGreyNew
			// 
			this.cMenuGreyNew.Text = "Grey";
			this.cMenuGreyNew.Click+=new EventHandler(cMenuColour_Click);
			// 
			// cMenuCustomNew
			// 
			this.cMenuCustomNew.Text = "Custom";
			this.cMenuCustomNew.Click+=new EventHandler(cMenuColour_Click);
			// 
			// mnuCut
			// 
			this.mnuCut.Text = "Cut";
			this.mnuCut.Click += new System.EventHandler(this.mnuCut_Click);
			// 
			// mnuCopy
			// 
			this.mnuCopy.Text = "Copy";
			this.mnuCopy.Click += new System.EventHandler(this.mnuCopy_Click);
			// 
			// mnuPaste
			// 
			this.mnuPaste.Text = "Paste";
			this.mnuPaste.Click += new System.EventHandler(this.mnuPaste_Click);
			// 
			// mnuInsertDate
			// 
			this.mnuInsertDate.Text = "Insert Date";
			this.mnuInsertDate.Click += new System.EventHandler(this.mnuInsertDate_Click);
			// 
			// toolBar
			// 
			this.toolBar.Buttons.Add(this.tbtnNew);
			this.toolBar.Buttons.Add(this.tbtnEdit);
			this.toolBar.Buttons.Add(this.tbtnDelete);
			this.toolBar.Buttons.Add(this.tbtnSend);
			this.toolBar.Buttons.Add(this.tbtnSync);
			this.toolBar.Buttons.Add(this.tbtnOptions);
			this.toolBar.ImageList = this.ilToolbar;
			this.toolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// tbtnNew
			// 
			this.tbtnNew.ImageIndex = 0;
			// 
			// tbtnEdit
			// 
			this.tbtnEdit.ImageIndex = 1;
			// 
			// tbtnDelete
			// 
			this.tbtnDelete.ImageIndex = 2;
			// 
			// tbtnSend
			// 
			this.tbtnSend.ImageIndex = 5;
			// 
			// tbtnSync
			// 
			this.tbtnSync.ImageIndex = 3;
			// 
			// tbtnOptions
			// 
			this.tbtnOptions.ImageIndex = 4;
			// 
			// ilToolbar
			// 
			this.ilToolbar.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.ilToolbar.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.ilToolbar.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.ilToolbar.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.ilToolbar.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.ilToolbar.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.ilToolbar.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// inputPanel1
			// 
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
			// 
			// lblNoNotes
			// 
			this.lblNoNotes.Size = new System.Drawing.Size(240, 20);
			this.lblNoNotes.Text = "You do not have any notes yet.";
			// 
			// pnlSyncProgress
			// 
			this.pnlSyncProgress.Controls.Add(this.label1);
			this.pnlSyncProgress.Controls.Add(this.btnAbort);
			this.pnlSyncProgress.Controls.Add(this.label2);
			this.pnlSyncProgress.Location = new System.Drawing.Point(32, 88);
			this.pnlSyncProgress.Size = new System.Drawing.Size(176, 136);
			this.pnlSyncProgress.Visible = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(152, 24);
			this.label1.Text = "Synchronizing notes...";
			// 
			// btnAbort
			// 
			this.btnAbort.Location = new System.Drawing.Point(32, 104);
			this.btnAbort.Size = new System.Drawing.Size(96, 20);
			this.btnAbort.Text = "Abort Sync";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 40);
			this.label2.Size = new System.Drawing.Size(152, 48);
			this.label2.Text = "This could take a few moments. Please be patient.";
			// 
			// syncTimer
			// 
			this.syncTimer.Tick += new System.EventHandler(this.syncTimer_Tick);
			// 
			// editBox
			// 
			this.editBox.ContextMenu = this.cMenuList;
			this.editBox.Location = new System.Drawing.Point(0, 280);
			this.editBox.Text = "";
			this.editBox.Visible = false;
			this.editBox.LostFocus += new System.EventHandler(this.editBox_LostFocus);
			this.editBox.GotFocus += new System.EventHandler(this.editBox_GotFocus);
			this.editBox.TextChanged += new System.EventHandler(this.editBox_TextChanged);
			// 
			// mnuNewNote
			// 
			this.mnuNewNote.Text = "New";
			this.mnuNewNote.Click += new System.EventHandler(this.mnuNewNote_Click);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(250, 312);
			this.Controls.Add(this.editBox);
			this.Controls.Add(this.pnlSyncProgress);
			this.Controls.Add(this.lblNoNotes);
			this.Controls.Add(this.advancedList1);
			this.Controls.Add(this.toolBar);
			this.Icon=(System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Menu = this.mnuMain;
			this.Text = "SyncNotes";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
			this.Load += new System.EventHandler(this.Form1_Load);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			// Runs the message loop; the program exits when this form closes.
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Builds the two row templates. Template 0 (20 px) shows only the title for unselected
		/// rows. Template 1 (101 px) shows the title at 0–20, a 1 px separator at 20 and the text
		/// at 21–101 (21 + 80) for the selected row. advancedList1_CellClick relies on this split
		/// to tell a tap on an already expanded row.
		/// </summary>
		private void InitializeList()
		{

			this.advancedList1.BeginInit();

			//First template including only the title cell
			RowTemplate template1 = new RowTemplate();
			template1.Height=20;
				
			NoteTitleCell titleCell = new NoteTitleCell(new TextCell());
			titleCell.Bounds = new System.Drawing.Rectangle(0, 0, -1, 20);
			titleCell.CellSource.SourceType = CellSourceType.DataColumn;
			titleCell.CellSource.ColumnName = "NoteTitle";
			titleCell.Name = "PreviewTitle";
			template1.CellTemplates.Add(titleCell);

			this.advancedList1.Templates.Add(template1);

			//Second template including title cell, separator and text cell
			RowTemplate template2 = new RowTemplate();
			template2.Height=101;

			// The name "DetailTitle" is compared in advancedList1_CellClick to choose single-line
			// editing for the title.
			NoteTitleCell dTitleCell = new NoteTitleCell(new TextCell());
			dTitleCell.CellSource.SourceType = CellSourceType.DataColumn;
			dTitleCell.CellSource.ColumnName = "NoteTitle";
			dTitleCell.Bounds = new System.Drawing.Rectangle(0, 0, -1, 20);
			dTitleCell.Name = "DetailTitle";
			template2.CellTemplates.Add(dTitleCell);

			SeparatorCell seperator2 = new SeparatorCell();
			seperator2.SeparatorType = Resco.Controls.SeparatorType.Horizontal;
			seperator2.ForeColor = System.Drawing.Color.Black;
			seperator2.BackColor = System.Drawing.Color.Black;
			seperator2.Bounds = new System.Drawing.Rectangle(0, 20, -1, 1);
			template2.CellTemplates.Add(seperator2);

			// Only the expanded template binds NoteText, so text can be edited in place only on
			// the selected row.
			NoteTextCell textCell1 = new NoteTextCell(new TextCell());
			textCell1.Name = "DetailText";
			textCell1.Bounds = new System.Drawing.Rectangle(0, 21, -1, 80);
			textCell1.CellSource.SourceType = CellSourceType.DataColumn;
			textCell1.CellSource.ColumnName = "NoteText";
			template2.CellTemplates.Add(textCell1);

			this.advancedList1.Templates.Add(template2);

			//Now select starting template and other options 
			this.advancedList1.TemplateIndex = 0;
			// The selected row switches to template 1 (title plus text). All other rows use
			// template 0.
			this.advancedList1.SelectedTemplateIndex = 1;
			this.advancedList1.SelectionMode = Resco.Controls.SelectionMode.Row;
			this.advancedList1.GridColor = System.Drawing.Color.Black;
			this.advancedList1.GridLines = true;
			this.advancedList1.MultiSelect = false;
			this.advancedList1.EndInit();
			
		}

		/// <summary>
		/// Unbinds first so the list drops the old view, then binds a new view sorted by sortOrder.
		/// When the Notes table has no rows, it hides the list and shows lblNoNotes instead.
		/// </summary>
		private void RefreshList()
		{
			using(new WaitCursor())
			{
				advancedList1.DataSource = null;
				if(!loaded)
				{
					dsm.Load();
					loaded = true;
				}
				if(dsm.MasterDataSet.Tables["Notes"].Rows.Count != 0)
				{
					lblNoNotes.Visible = false;
					advancedList1.DataSource = dsm.GetViewForBinding(sortOrder);
					advancedList1.Visible = true;
				}
				else
				{
					advancedList1.Visible = false;
					lblNoNotes.Visible = true;
				}
			}
		}

		/// <summary>
		/// Blocks a new note once the bound view holds MAX_NOTES (200) or more. If the Email option
		/// is "None" (any case), it offers the sync options dialog instead of opening an editor.
		/// Otherwise it opens frmNote with Guid.Empty. After the options dialog, no note editor
		/// opens.
		/// </summary>
		private void mnuNewNote_Click(object sender, System.EventArgs e)
		{
			if(dsm.GetViewForBinding(sortOrder).Count>=MAX_NOTES)
			{
				MessageBox.Show(string.Format("You have exceeded the maximum number ({0}) of concurrent notes allowed by Sync Notes. Please delete some notes.",MAX_NOTES ), "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			if("None".ToLower().Equals(Convert.ToString(DatasetManager.Options["Email"]).ToLower()))
			{
				DialogResult result = MessageBox.Show("You require to configure your username and password before you can add notes. Would you like to do this now?", "SyncNotes", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				if(result == DialogResult.Yes)
				{
					frmOptions options;
					using(new WaitCursor())
					{
						options = new frmOptions();
						options.ShowSyncOptions();
					}
					if(options.ShowDialog()==DialogResult.OK)
					{
						Cursor.Current = Cursors.WaitCursor;
						this.syncTimer.Enabled = false;
						// Disabling before setting Interval and re-enabling restarts the
						// countdown. For example, SyncFrequencyInMinutes = 15 gives 15 × 60 000 =
						// 900 000 ms. AutoSync false leaves the timer off.
						this.syncTimer.Interval = Convert.ToInt32(TimeSpan.FromMinutes(Convert.ToDouble(dsm.Options["SyncFrequencyInMinutes"])).TotalMilliseconds);
						this.syncTimer.Enabled=Convert.ToBoolean(dsm.Options["AutoSync"]);
						RefreshList();
					}
				}
			}
			else
				EditFullScreen(System.Guid.Empty);
		}

		/// <summary>
		/// On OK, re-reads the sync frequency and AutoSync into syncTimer and rebinds the list, so
		/// option changes take effect at once.
		/// </summary>
		private void mnuOptions_Click(object sender, System.EventArgs e)
		{
			frmOptions options;
			using(new  WaitCursor())
			{
				 options = new frmOptions();
			}
			if(options.ShowDialog()==DialogResult.OK)
			{
				this.syncTimer.Enabled = false;
				this.syncTimer.Interval = Convert.ToInt32(TimeSpan.FromMinutes(Convert.ToDouble(dsm.Options["SyncFrequencyInMinutes"])).TotalMilliseconds);
				this.syncTimer.Enabled=Convert.ToBoolean(dsm.Options["AutoSync"]);
				RefreshList();
			}
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			frmAbout frmAbt = new frmAbout();
			frmAbt.ShowDialog();
		}

		/// <summary>
		/// Marks the timestamp sort items as checked and disabled to match the initial sortOrder.
		/// The cursor is reset here only when an exception escapes, and the exception is rethrown.
		/// On success, MainForm_Loaded's finally block resets it.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Make the Last Updated Sort Menu Item Checked
				mnuSortTimestamp.Checked = cMenuTimestamp.Checked = true;
				mnuSortTimestamp.Enabled = cMenuTimestamp.Enabled = false;
				Loaded+=new EventHandler(MainForm_Loaded);
				inputPanel1.Enabled=false;
				// This helps to show the form
				Application.DoEvents();
				// Then we process all the stuff once its shown
				Loaded(this, System.EventArgs.Empty);
			}
			catch
			{
				Cursor.Current = Cursors.Default;
				throw;
			}
		}

		/// <summary>
		/// With the input panel up, the list height becomes the VisibleDesktop height. Otherwise it
		/// goes back to 272, the designer height. A visible editBox is resized to the list width
		/// minus the scrollbar plus one. For example, a 240 px list with a 13 px scrollbar gives
		/// 228 px.
		/// </summary>
		private void CheckInputPanel()
		{
			if (inputPanel1.Enabled)
			{
				Rectangle r = inputPanel1.VisibleDesktop;
				advancedList1.Height = r.Height;
			}
			else
			{
				advancedList1.Height = 272;
			}
			if(editBox.Visible)
				editBox.Width = advancedList1.ScrollbarVisible? advancedList1.Width - advancedList1.ScrollbarWidth+1: advancedList1.Width;
		}

		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
			CheckInputPanel();
		}

		/// <summary>
		/// Maps buttons by their position in toolBar.Buttons (New, Edit, Delete, Send, Sync,
		/// Options), not by ImageIndex. Reordering the buttons changes which action runs.
		/// </summary>
		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch(this.toolBar.Buttons.IndexOf(e.Button))
			{
				case(0): //New
					this.mnuNewNote_Click(null, null);
					break;
				case(1): // Edit
					if(this.advancedList1.SelectedRow==null)
					{
						MessageBox.Show("Please select a note to edit", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						break;
					}
					string strGUID = this.advancedList1.SelectedRow["NoteGUID"].ToString();
					Guid noteGuid = new Guid(strGUID);
					EditFullScreen(noteGuid);
					break;
				case(2): // Delete
					if(this.advancedList1.SelectedRow==null)
					{
						MessageBox.Show("Please select a note to delete", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						break;
					}
					string strGUID2 = this.advancedList1.SelectedRow["NoteGUID"].ToString();
					Guid noteGuid2 = new Guid(strGUID2);
					System.Data.DataRow noteRow = DatasetManager.GetNoteRow(noteGuid2);
					string title = noteRow["NoteTitle"].ToString();
					// Titles longer than 50 characters are cut to 50 and followed by "...". For
					// example, a 70-character title shows its first 50 characters.
					if(MessageBox.Show(string.Format("Are you sure you want to delete the note titled {0}?", title.Length>50? title.Substring(0,50) + "...": title), "SyncNotes", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)==DialogResult.Yes)
					{
						try
						{
							DatasetManager.DeleteNote(noteGuid2);
							RefreshList();
						}
						catch(OutOfMemoryException)
						{
							MainForm.HandleMem();
						}
						catch
						{
							MessageBox.Show("Failed to delete note.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						}
					}

					break;
				case(3): // Send
					this.cMenuSendNote_Click(null, null);
					break;
				case (4): // Sync
					Synchronize(true,true);
					break;
				case (5): // Options
					this.mnuOptions_Click(null, null);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Acts only when the tapped row already shows the selected template, so the first tap only
		/// expands the row. The DoubleClickAction option then chooses between the in-place overlay
		/// and the full-screen editor. Any other option value does nothing.
		/// </summary>
		private void advancedList1_CellClick(object sender, Resco.Controls.CellEventArgs e)
		{
			editBox.Visible = false;
			if(e.DataRow.CurrentTemplateIndex == e.DataRow.SelectedTemplateIndex)
			{
				ClickAction action = (ClickAction)dsm.Options["DoubleClickAction"];
				Guid noteGuid = new Guid(e.DataRow["NoteGUID"].ToString());

				switch(action)
				{
					case(ClickAction.EditInPlace):
						if("DetailTitle".Equals(e.Cell.Name))
						{
							editBox.Multiline=false;
							editBox.AcceptsTab = false;
						}
						else
						{
							editBox.Multiline=true;
							editBox.AcceptsTab = true;
							editBox.ScrollBars=ScrollBars.Vertical;
						}

						editRowIndex = e.RowIndex;
						editColumnIndex = e.CellIndex;
						editNoteGUID = e.DataRow["NoteGUID"].ToString();
						editColumn = e.Cell.CellSource.ColumnName;
						editBox.Left = advancedList1.Left;
						// The top of the box is the list top, plus the cell's top within its row,
						// plus the row offset e.Offset, minus 1. With the height +2, the box
						// overlaps the cell border by one pixel on each side. For example, offset
						// 40 and cell top 21 give list top + 60.
						editBox.Top = advancedList1.Top+e.Cell.Bounds.Top+e.Offset-1;
						editBox.Width = advancedList1.ScrollbarVisible? advancedList1.Width - advancedList1.ScrollbarWidth+1: advancedList1.Width;
						editBox.Height = e.Cell.Bounds.Height+2;
						editBox.Text = e.CellData.ToString();
						editBox.BackColor = e.Cell.BackColor;
						valueChanged = false;
						editBox.Visible = true;
						editBox.BringToFront();
						editBox.Focus();
						// Pumps messages so the box is shown and focused before the list may
						// scroll the row into view.
						Application.DoEvents();
						if(!advancedList1.IsVisible(e.RowIndex))
						{
							suppressLostFocus=true;
							advancedList1.EnsureVisible(e.RowIndex, false);
							suppressLostFocus=false;
						}
						break;
					case(ClickAction.EditFullScreen):
						EditFullScreen(noteGuid);
						break;
				}

			}
		}

		/// <summary>
		/// Passes the GUID to the shared frmNote. Only an OK result followed by Save returning true
		/// triggers RefreshList. Out-of-memory errors go to HandleMem, and any other exception
		/// shows a message.
		/// </summary>
		private void EditFullScreen(Guid noteGuid)
		{
			if(theNoteForm == null)
			{
				theNoteForm = new frmNote();
			}

			theNoteForm.NoteGuid=noteGuid;

			if(theNoteForm.ShowDialog()==DialogResult.OK)
			{
				try
				{
					if(theNoteForm.Save())
						RefreshList();
				}
				catch(OutOfMemoryException)
				{
					MainForm.HandleMem();
				}
				catch
				{
					MessageBox.Show("Failed to save note.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}
			}

		}

		private void editBox_TextChanged(object sender, System.EventArgs e)
		{
			valueChanged = true;
		}

		/// <summary>
		/// Commits an in-place edit only when a sender exists, a note GUID was recorded and the
		/// text changed. The text is first truncated to the column's maximum length; for example, a
		/// 60-character title with a limit of 50 keeps its first 50 characters. The input panel is
		/// switched off in every case.
		/// </summary>
		private void editBox_LostFocus(object sender, System.EventArgs e)
		{
			if(suppressLostFocus)
				suppressLostFocus=false;
			else if(sender != null && editNoteGUID != "" && valueChanged)
			{
				try
				{
					Guid noteGUID = new Guid(editNoteGUID);

					string newValue = editBox.Text;
					if("NoteTitle".Equals(editColumn) && newValue.Length > dsm.MaxNoteTitleLength)
						newValue = newValue.Substring(0, dsm.MaxNoteTitleLength);
					else if("NoteText".Equals(editColumn) && newValue.Length > dsm.MaxNoteTextLength)
						newValue = newValue.Substring(0, dsm.MaxNoteTextLength);

					DataRow noteRow = dsm.GetNoteRow(noteGUID);
					if(noteRow != null)
					{
						// An emptied title is stored as "Untitled". Empty text is stored as is.
						noteRow[editColumn] = "NoteTitle".Equals(editColumn) && "".Equals(newValue)?"Untitled" : newValue;
						// The timestamp comes from SyncManager's server time rather than the
						// device clock.
						noteRow["Timestamp"]=Sync.SyncManager.GetCurrentServerTime();
						SyncStates state = (SyncStates)noteRow["State"];
						// Only a Synced row moves to Modified; rows in any other state keep it.
						if(state == SyncStates.Synced)
							noteRow["State"]= (int)SyncStates.Modified;
						dsm.Save();
					}
				}
				catch(OutOfMemoryException)
				{
					MainForm.HandleMem();
				}
				catch
				{
					MessageBox.Show("Failed to save note.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}
			}
			this.inputPanel1.Enabled = false;
		}

		private void advancedList1_RowSelect(object sender, Resco.Controls.RowEventArgs e)
		{
			editBox.Visible = false;
		}

		/// <summary>
		/// The list is refreshed after hiding the box so the area it covered is redrawn.
		/// </summary>
		private void advancedList1_Scroll(object sender, System.EventArgs e)
		{
			editBox.Visible = false;
			advancedList1.Refresh();
		}

		/// <summary>
		/// Handles the context menu's sort items. It only changes sortOrder; the check marks are
		/// set again by CheckSortMenuEnables the next time the menu pops up.
		/// </summary>
		private void cMenuList_Click(object sender, System.EventArgs e)
		{
			MenuItem selectedMenuItem = (MenuItem)sender;
			if(selectedMenuItem != null)
			{
				if(selectedMenuItem.Equals(cMenuTitle))
					sortOrder = "NoteTitle ASC";
				else if(selectedMenuItem.Equals(cMenuColour))
					sortOrder = "NoteColour ASC";
				else if(selectedMenuItem.Equals(cMenuTimestamp))
					sortOrder = "Timestamp DESC";

				RefreshList();
			}
		}

		/// <summary>
		/// Saves the dataset after a completed sync. If there were conflicts, the timer is stopped
		/// while the modal frmConflict is open and restarted afterwards with the current options.
		/// The list is then rebound and re-enabled.
		/// </summary>
		private void SyncManager_Completed(object sender, System.EventArgs e)
		{
			try
			{
				dsm.Save();
			}
			catch(OutOfMemoryException)
			{
				MainForm.HandleMem();
			}
			catch
			{
				MessageBox.Show("Failed to save note.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			}

			if(Sync.SyncManager.LastConflicts!=null && Sync.SyncManager.LastConflicts.Length>0)
			{
				syncTimer.Enabled=false;
				frmConflict frmConflicts = new frmConflict(Sync.SyncManager.LastConflicts, Sync.SyncManager.Messages);
				frmConflicts.ShowDialog();
				syncTimer.Interval = Convert.ToInt32(TimeSpan.FromMinutes(Convert.ToDouble(dsm.Options["SyncFrequencyInMinutes"])).TotalMilliseconds);
				syncTimer.Enabled=Convert.ToBoolean(dsm.Options["AutoSync"]);
			}
			
			RefreshList();
			pnlSyncProgress.Visible = false;
			advancedList1.Enabled = true;
		}

		private void SyncManager_Error(object sender, System.EventArgs ea)
		{
			pnlSyncProgress.Visible=false;
			advancedList1.Enabled = true;
			// Discards every change in MasterDataSet not yet accepted. This includes unsaved local
			// edits, not only changes made by the sync.
			dsm.MasterDataSet.RejectChanges();
			if(showError)
			{
				
                Exception e = Sync.SyncManager.LastSyncException;
				if(e is OutOfMemoryException)
				{
					MainForm.HandleMem();
				}

				// This dialog is shown even after HandleMem for out-of-memory failures. After it,
				// showError is cleared, so a later failure stays silent until Synchronize sets
				// showError again.
				MessageBox.Show("Failed to synchronize notes. Please ensure that you are connected to the internet.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				showError = false;
			}
		}

		private void mnuSynchronize_Click(object sender, System.EventArgs e)
		{
			this.Synchronize(true, true);
		}

		/// <summary>
		/// Exceptions from CancelSync other than out-of-memory are ignored, and the panel then
		/// stays visible.
		/// </summary>
		private void btnAbort_Click(object sender, System.EventArgs e)
		{
			try
			{
				Sync.SyncManager.CancelSync();
				pnlSyncProgress.Visible=false;
				advancedList1.Enabled=true;
			}
			catch(OutOfMemoryException)
			{
				MainForm.HandleMem();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unchecks and enables every item under mnuSort, then checks and disables the chosen one
		/// so it cannot be chosen again.
		/// </summary>
		private void mnuSort_Clicked(object sender, System.EventArgs e)
		{
			MenuItem selectedMenuItem = (MenuItem)sender;
			if(selectedMenuItem != null)
			{
				if(selectedMenuItem.Equals(mnuSortTitle))
					sortOrder = "NoteTitle ASC";
				else if(selectedMenuItem.Equals(mnuSortColour))
					sortOrder = "NoteColour ASC";
				else if(selectedMenuItem.Equals(mnuSortTimestamp))
					sortOrder = "Timestamp DESC";

				foreach(MenuItem m in mnuSort.MenuItems)
				{
					m.Checked=false;
					m.Enabled = true;
				}
				selectedMenuItem.Checked=true;
				selectedMenuItem.Enabled=false;
				RefreshList();
			}
		}

		/// <summary>
		/// Creates the shared manager if needed, builds the templates and loads the data once. If
		/// the Email option is "None", it shows the options dialog. Cancelling that dialog returns
		/// early: the timer stays off and the list stays unbound. The finally block always restores
		/// the cursor.
		/// </summary>
		private void MainForm_Loaded(object sender, EventArgs e)
		{
			try
			{
				if(dsm == null)
					dsm = new DatasetManager();

				InitializeList();

				advancedList1.DataSource = null;
				if(!loaded)
				{
					dsm.Load();
					loaded = true;
				}
				// The Email option is compared case-insensitively with "None".
				if("None".ToLower().Equals(Convert.ToString(dsm.Options["Email"]).ToLower()))
				{
					
					frmOptions options = new frmOptions();
					options.ShowSyncOptions();

					Cursor.Current = Cursors.Default;
					DialogResult result = options.ShowDialog();
					Cursor.Current = Cursors.WaitCursor;
					
					if(result!=DialogResult.OK)
					{
						return;
					}
				}
				this.syncTimer.Enabled = false;
				this.syncTimer.Interval = Convert.ToInt32(TimeSpan.FromMinutes(Convert.ToDouble(dsm.Options["SyncFrequencyInMinutes"])).TotalMilliseconds);
				this.syncTimer.Enabled=Convert.ToBoolean(dsm.Options["AutoSync"]);
				if(dsm.MasterDataSet.Tables["Notes"].Rows.Count != 0)
				{
					lblNoNotes.Visible = false;
					advancedList1.DataSource = dsm.GetViewForBinding(sortOrder);
					advancedList1.Visible = true;
				}
				else
				{
					advancedList1.Visible = false;
					lblNoNotes.Visible = true;
				}

				// A startup sync shows the progress panel and reports failure, like a manual sync.
				if(Convert.ToBoolean(dsm.Options["SyncOnStartup"]))
					this.Synchronize(true, true);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

        

		/// <summary>
		/// A background sync: no progress panel and no failure dialog. If a sync is already
		/// running, nothing happens.
		/// </summary>
		private void syncTimer_Tick(object sender, System.EventArgs e)
		{
			this.Synchronize(false, false);
		}

		/// <summary>
		/// When no sync is running, it optionally hides the editor, disables the list, shows the
		/// panel, then starts a sync with the Notes table, this form and the stored credentials.
		/// When a sync is running and promptFailure is true, the user may cancel it and start a new
		/// one. Other exceptions are reported only when promptFailure is true.
		/// </summary>
		private void Synchronize(bool showStatus, bool promptFailure)
		{
			// A timer tick that finds a sync running leaves that sync's showError as it is.
			if(promptFailure || !Sync.SyncManager.IsSyncing)
				this.showError = promptFailure;
			try 
			{
				if(!Sync.SyncManager.IsSyncing)
				{
					if(showStatus)
					{
						editBox.Visible = false;
						advancedList1.Enabled = false;
						pnlSyncProgress.Visible = true;
					}
					Sync.SyncManager.StartSync( dsm.MasterDataSet.Tables["Notes"], this, Convert.ToString(dsm.Options["Email"]), Convert.ToString(dsm.Options["Password"]) );
				}
				else if(promptFailure)
				{
					DialogResult result = MessageBox.Show("There is a Synchronization taking place already."+ EnvironmentEx.NewLine + "Click \"OK\" to abort the previous Sync and continue, or click \"Cancel\"", "SyncNotes", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 );
					if(result == DialogResult.OK)
					{
						Sync.SyncManager.CancelSync();
						Sync.SyncManager.StartSync( dsm.MasterDataSet.Tables["Notes"], this, Convert.ToString(dsm.Options["Email"]), Convert.ToString(dsm.Options["Password"]) );
						advancedList1.Enabled = false;
						pnlSyncProgress.Visible = true;
					}
				}
			}
			catch(OutOfMemoryException)
			{
				MainForm.HandleMem();
			}
			catch(System.Exception)
			{
				if(promptFailure)
				{
					MessageBox.Show("Failed to synchronize notes. Please ensure that you are connected to the internet.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					pnlSyncProgress.Visible = false;
					advancedList1.Enabled = true;
					this.showError = false;
				}
			}
		}

		/// <summary>
		/// Refreshes the sort check marks. Moving focus to the list makes an open in-place editor
		/// lose focus, which runs editBox_LostFocus.
		/// </summary>
		private void mnuTools_Popup(object sender, System.EventArgs e)
		{
			CheckSortMenuEnables();
			advancedList1.Focus();
		}

		/// <summary>
		/// The input panel follows the editor: on here, off in editBox_LostFocus. Its
		/// EnabledChanged event resizes the list through CheckInputPanel.
		/// </summary>
		private void editBox_GotFocus(object sender, System.EventArgs e)
		{
			this.inputPanel1.Enabled = true;
		}

		private void MainForm_GotFocus(object sender, System.EventArgs e)
		{
			this.CheckInputPanel();
		}

		/// <summary>
		/// Unlike the toolbar path, it calls RefreshList whatever the dialog result was.
		/// </summary>
		private void cMenuEditNote_Click(object sender, System.EventArgs e)
		{
			if(this.advancedList1.SelectedRow==null)
			{
				MessageBox.Show("Please select a note to edit", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			string strGUID = this.advancedList1.SelectedRow["NoteGUID"].ToString();
			Guid noteGuid = new Guid(strGUID);
			this.EditFullScreen(noteGuid);
			this.RefreshList();
		}

		private void cMenuDeleteNote_Click(object sender, System.EventArgs e)
		{
			if(this.advancedList1.SelectedRow==null)
			{
				MessageBox.Show("Please select a note to delete", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			string strGUID = this.advancedList1.SelectedRow["NoteGUID"].ToString();
			Guid noteGuid = new Guid(strGUID);
			System.Data.DataRow noteRow = DatasetManager.GetNoteRow(noteGuid);
			string title = noteRow["NoteTitle"].ToString();
			if(MessageBox.Show(string.Format("Are you sure you want to delete the note titled {0}?", title.Length>50? title.Substring(0,50) + "...": title), "SyncNotes", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)==DialogResult.Yes)
			{
				try
				{
					DatasetManager.DeleteNote(noteGuid);
					RefreshList();
				}
				catch(OutOfMemoryException)
				{
					MainForm.HandleMem();
				}
				catch
				{
					MessageBox.Show("Failed to delete note.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}
			}
		}

		/// <summary>
		/// Copies title, text and colour from the stored row into frmSendNote, and disposes the
		/// form after its dialog closes.
		/// </summary>
		private void cMenuSendNote_Click(object sender, System.EventArgs e)
		{
			if(this.advancedList1.SelectedRow==null)
			{
				MessageBox.Show("Please select a note to send", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			string strGUID = this.advancedList1.SelectedRow["NoteGUID"].ToString();
			Guid noteGuid = new Guid(strGUID);
			DataRow noteRow = DatasetManager.GetNoteRow(noteGuid);
			string title = noteRow["NoteTitle"].ToString();
			string text = noteRow["NoteText"].ToString();
			NoteColour colour = (NoteColour)noteRow["NoteColour"];
			frmSendNote frmSnd = new frmSendNote(title, text, colour);
			frmSnd.ShowDialog();
			frmSnd.Dispose();
		}

		/// <summary>
		/// Parses the menu item's Text case-insensitively as a NoteColour, so each item's text must
		/// match an enum name. It passes null for the other two SaveNote arguments and the parsed
		/// colour as an int.
		/// </summary>
		private void cMenuColour_Click(object sender, System.EventArgs e)
		{
			if(advancedList1.SelectedRow==null)
			{
				MessageBox.Show("Please select a note.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			string strGUID = advancedList1.SelectedRow["NoteGUID"].ToString();

			Guid guidNote = new Guid(strGUID);
			
			MenuItem sendItem = (MenuItem)sender;
			string colour = sendItem.Text;

			NoteColour noteColour = (NoteColour)EnumEx.Parse(typeof(NoteColour) , colour, true);
			
			// Change Colour
			DatasetManager.SaveNote(guidNote, null, null, (int)noteColour);
			this.RefreshList();
			}

		/// <summary>
		/// Both sets of Cut/Copy/Paste/Insert Date items (the Edit menu and the context menu) are
		/// enabled only while editBox is visible and able to perform the action.
		/// </summary>
		private void CheckForCCPEnables()
		{
			mnuPaste2.Enabled = mnuPaste.Enabled = this.editBox.Visible & this.editBox.CanPaste;
			mnuCopy2.Enabled = mnuCut2.Enabled = mnuCut.Enabled = mnuCopy.Enabled=this.editBox.Visible & this.editBox.CanCopyOrCut;
			mnuInsertDate2.Enabled = mnuInsertDate.Enabled = this.editBox.Visible;
		}

		/// <summary>
		/// Selects whichever row GetCellAtPoint reports under the pointer before building the menu.
		/// The note actions need a selected row. All colour items are reset, then the note's
		/// current colour is checked and disabled. Colours not listed in the switch mark Custom.
		/// </summary>
		private void cMenuList_Popup(object sender, System.EventArgs e)
		{
			CellEventArgs cevent = this.advancedList1.GetCellAtPoint(this.advancedList1.PointToClient(MousePosition));
			this.advancedList1.SelectedRow=cevent.DataRow;
			CheckForCCPEnables();
			this.cMenuEditNew.Enabled = cMenuDeleteNew.Enabled = cMenuSendNew.Enabled = cMenuColourNew.Enabled = this.advancedList1.SelectedRow!=null;
			CheckSortMenuEnables();
			if(this.advancedList1.SelectedRow!=null)
			{
				cmenuYellowNew.Enabled = cMenuBlueNew.Enabled = cMenuGreenNew.Enabled = cMenuRedNew.Enabled = cMenuGreyNew.Enabled = cMenuCustomNew.Enabled = true;
				cmenuYellowNew.Checked = cMenuBlueNew.Checked = cMenuGreenNew.Checked = cMenuRedNew.Checked = cMenuGreyNew.Checked = cMenuCustomNew.Checked = false;
				string strGUID = this.advancedList1.SelectedRow["NoteGUID"].ToString();
				Guid noteGuid = new Guid( strGUID );
				DataRow noteRow = DatasetManager.GetNoteRow(noteGuid);
				if(noteRow != null)
				{
					NoteColour colour = (NoteColour)noteRow["NoteColour"];
					MenuItem itemToBeChecked = cMenuCustomNew;
					switch(colour)
					{
						case(NoteColour.Yellow):
							itemToBeChecked = cmenuYellowNew;
							break;
						case(NoteColour.Blue):
							itemToBeChecked = cMenuBlueNew;
							break;
						case(NoteColour.Red):
							itemToBeChecked = cMenuRedNew;
							break;
						case(NoteColour.Green):
							itemToBeChecked = cMenuGreenNew;
							break;
						case(NoteColour.Grey):
							itemToBeChecked = cMenuGreyNew;
							break;
						case(NoteColour.Custom):
							itemToBeChecked = cMenuCustomNew;
							break;
					}
					itemToBeChecked.Checked=true;
					itemToBeChecked.Enabled=false;
				}
			}
		}

		/// <summary>
		/// Keeps the main Sort menu and the context Sort menu consistent with sortOrder. Both sets
		/// are reset, then the matching pair is checked and disabled. An unrecognised sortOrder
		/// selects the timestamp pair.
		/// </summary>
		private void CheckSortMenuEnables()
		{

			cMenuColour.Enabled = mnuSortTimestamp.Enabled = mnuSortColour.Enabled = cMenuTimestamp.Enabled = cMenuTitle.Enabled = mnuSortTitle.Enabled = true;
			cMenuColour.Checked = mnuSortTimestamp.Checked = cMenuTimestamp.Checked = cMenuTitle.Checked = mnuSortTitle.Checked = mnuSortColour.Checked = false;
			MenuItem itemToBeChecked, itemToBeChecked2;
			switch(sortOrder)
			{
				case("NoteTitle ASC"):
					itemToBeChecked = mnuSortTitle;
					itemToBeChecked2 = cMenuTitle;
					break;
				case("NoteColour ASC"):
					itemToBeChecked = mnuSortColour;
					itemToBeChecked2 = cMenuColour;
					break;
				default:
					itemToBeChecked = mnuSortTimestamp;
					itemToBeChecked2 = cMenuTimestamp;
					break;
			}
			itemToBeChecked2.Checked=itemToBeChecked.Checked=true;
			itemToBeChecked2.Enabled=itemToBeChecked.Enabled=false;
		}

		private void mnuCopy_Click(object sender, System.EventArgs e)
		{
			this.editBox.Copy();
		}

		private void mnuPaste_Click(object sender, System.EventArgs e)
		{
			this.editBox.Paste();
		}

		private void mnuCut_Click(object sender, System.EventArgs e)
		{
			this.editBox.Cut();
		}

		private void mnuInsertDate_Click(object sender, System.EventArgs e)
		{
			// Inserts the current local time in the device culture's default format.
			this.editBox.Paste(DateTime.Now.ToString());
		}

		private void mnuSaveNotes_Click(object sender, System.EventArgs e)
		{
			try{
				dsm.Save();
				MessageBox.Show("Successfully saved all your notes.", "SyncNotes" , MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1 );
			}
			catch(OutOfMemoryException)
			{
				MainForm.HandleMem();
			}
			catch(System.Exception)
			{
				MessageBox.Show("Failed to save notes.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			}
		}

		private void mnuEdit_Popup(object sender, System.EventArgs e)
		{
			CheckForCCPEnables();
		}

		private void SelectPrevious()
		{
			if(this.advancedList1.ActiveRowIndex>0)
			{
				this.advancedList1.ActiveRowIndex = advancedList1.ActiveRowIndex - 1;
			}
		}
		/// <summary>
		/// The upper bound is the row count of the whole Notes table, and the index never moves
		/// past the last row.
		/// </summary>
		private void SelectNext()
		{
			if(this.advancedList1.ActiveRowIndex < DatasetManager.MasterDataSet.Tables["Notes"].Rows.Count - 1)
			{
				this.advancedList1.ActiveRowIndex = advancedList1.ActiveRowIndex + 1;
			}
		}

		/// <summary>
		/// Attached to both the form and the list. Up and Down move the active row, Enter opens the
		/// selected note full screen, and Right does nothing.
		/// </summary>
		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyData)
			{
				case(Keys.Up):
					this.SelectPrevious();
					break;
				case(Keys.Down):
					this.SelectNext();
					break;
				case(Keys.Enter):
					if(this.advancedList1.SelectedRow==null)
						break;
					Guid noteGuid = new Guid(this.advancedList1.SelectedRow["NoteGUID"].ToString());
					this.EditFullScreen(noteGuid);
					break;
				case(Keys.Right):
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Shows a fatal message. Application.Exit is reached only when MessageBox.Show itself
		/// throws.
		/// </summary>
		internal static void HandleMem()
		{
			try
			{
				MessageBox.Show("You have run out of memory, will exit now", "Fatal Error" ,MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch
			{
				Application.Exit();
			}
		}

		private void mnuSort_Popup(object sender, System.EventArgs e)
		{
			CheckSortMenuEnables();
		}

		/// <summary>
		/// Attached to the individual sort items, so their check marks are refreshed from sortOrder
		/// as well.
		/// </summary>
		private void mnuSortItem_Popup(object sender, EventArgs e)
		{
			CheckSortMenuEnables();
		}

	}
}
