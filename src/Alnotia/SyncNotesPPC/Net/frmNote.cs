/*
 * Provides the note editing form for a Windows CE device: a title box, a multiline text box, a row
 * of colour buttons, and matching main and context menus. A NoteGuid of Guid.Empty marks a new,
 * unsaved note; any other value makes the Load handler fill the fields from
 * MainForm.DatasetManager. Colour buttons and colour menu items go through the SelectedColour
 * setter, which restyles both text boxes. Text edits and colour clicks set noteChanged, which Save
 * reads to decide whether to write. Focus events track the active text box and toggle the soft
 * input panel, which in turn resizes the layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using OpenNETCF;
using OpenNETCF.Windows.Forms;
using Alnotia.SyncNotes.Shared;
using OpenNETCF.Drawing;

namespace Alnotia.SyncNotesPPC.Net
{
	public class frmNote : System.Windows.Forms.Form
	{
		#region Local Variables
		/// <summary>
		/// Used only to pick a random starting colour for a new note when the
		/// RandomThemeForNewNotes option is set.
		/// </summary>
		private readonly Random rand = new Random();

		private const string Discard = "Discard";
		/// <summary>
		/// Guid.Empty means the note is not yet in the dataset; Save and btnDelete_Click both
		/// branch on this.
		/// </summary>
		private Guid GUID = Guid.Empty;
		/// <summary>
		/// Set by text edits and colour clicks and read by Save; for an existing note it must be
		/// cleared only after the fields are loaded.
		/// </summary>
		private bool noteChanged = false;
        private NoteColour selectedNoteColour = NoteColour.Yellow;
        /// <summary>
        /// Keeps the colour buttons from being coloured again when the load logic is rerun.
        /// </summary>
        private bool btnsInited = false;

        /// <summary>
        /// Extra height in pixels given to the text area when the input panel is hidden.
        /// </summary>
        private int spacer = 75;
		
		private OpenNETCF.Windows.Forms.ButtonEx btnCustom;
		private CCPTextBox txtTitle;
		private CCPTextBox txtText;
		private System.Windows.Forms.MainMenu mainMenu1;
		private OpenNETCF.Windows.Forms.ButtonEx btnYellow;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.Panel pnlMain;
		private OpenNETCF.Windows.Forms.ButtonEx btnBlue;
		private OpenNETCF.Windows.Forms.ButtonEx btnGreen;
		private OpenNETCF.Windows.Forms.ButtonEx btnRed;
		private OpenNETCF.Windows.Forms.ButtonEx btnGrey;
		private System.Windows.Forms.ImageList ilToolbar;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuSend;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.Panel pnlColourPicker;
        private System.Windows.Forms.MenuItem mnuEdit;
        private System.Windows.Forms.MenuItem mnuCut;
        private System.Windows.Forms.MenuItem mnuCopy;
        private System.Windows.Forms.MenuItem mnuPaste;
		private System.Windows.Forms.MenuItem mnuInsertDate;		
		/// <summary>
		/// The text box that has focus, or null; the Cut, Copy, Paste and Insert date handlers act
		/// on it.
		/// </summary>
		private CCPTextBox currentEditBox = null;
		private System.Windows.Forms.MenuItem mnuSeparator;
		private System.Windows.Forms.ContextMenu cMenuNote;
		private System.Windows.Forms.MenuItem cMenuEdit;
		private System.Windows.Forms.MenuItem cMenuCut;
		private System.Windows.Forms.MenuItem cMenuCopy;
		private System.Windows.Forms.MenuItem cMenuPaste;
		private System.Windows.Forms.MenuItem cMenuInsertDate;
		private System.Windows.Forms.MenuItem cMenuSave;
		private System.Windows.Forms.MenuItem cMenuSend;
		private System.Windows.Forms.MenuItem cMenuDelete;
		private System.Windows.Forms.MenuItem cMenuColour;
		private System.Windows.Forms.MenuItem cMenuYellow;
		private System.Windows.Forms.MenuItem cMenuBlue;
		private System.Windows.Forms.MenuItem cMenuGreen;
		private System.Windows.Forms.MenuItem cMenuRed;
		private System.Windows.Forms.MenuItem cMenuGrey;
		private System.Windows.Forms.MenuItem cMenuCustom;
		#endregion

        public NoteColour SelectedColour
        {
            get { return selectedNoteColour; }
            // Assigning this restyles the form but does not set noteChanged; the click handlers do
            // that themselves.
            set 
            { 
                selectedNoteColour = value;
                // Text colours are reset to black first, so leaving Custom does not keep its
                // custom text colours.
                this.txtTitle.ForeColor = Color.Black;
                this.txtText.ForeColor = Color.Black;

                Color titleColour;
                Color textColour;
                MenuItem menuItem;

                switch (selectedNoteColour)
                {
                    case NoteColour.Yellow :
                        titleColour = ColourConstants.DarkYellow;
                        textColour = ColourConstants.LightYellow;
                        menuItem = this.cMenuYellow;
                        break;
                    case NoteColour.Blue :
                        titleColour = ColourConstants.DarkBlue;
                        textColour = ColourConstants.LightBlue;
						menuItem = this.cMenuBlue;
                        break;
                    case NoteColour.Green :
                        titleColour = ColourConstants.DarkGreen;
                        textColour = ColourConstants.LightGreen;
						menuItem = this.cMenuGreen;
                        break;
                    case NoteColour.Red :
                        titleColour = ColourConstants.DarkRed;
                        textColour = ColourConstants.LightRed;
						menuItem = this.cMenuRed;
                        break;
                    case NoteColour.Grey :
                        titleColour = ColourConstants.DarkGrey;
                        textColour = ColourConstants.LightGrey;
						menuItem = this.cMenuGrey;
                        break;
                    case NoteColour.Custom :
                        // Custom colours are ARGB integers read from the options, so changing them
                        // in the options affects notes shown afterwards.
                        titleColour = Color.FromArgb(Convert.ToInt32(MainForm.DatasetManager.Options["CustomTitleBarColour"]));
                        textColour = Color.FromArgb(Convert.ToInt32(MainForm.DatasetManager.Options["CustomNoteColour"]));

                        this.txtTitle.ForeColor = Color.FromArgb(Convert.ToInt32(MainForm.DatasetManager.Options["CustomTitleTextColour"]));
                        this.txtText.ForeColor = Color.FromArgb(Convert.ToInt32(MainForm.DatasetManager.Options["CustomNoteTextColour"]));
						menuItem = this.cMenuCustom;
                        break;

                    default :
                        titleColour = ColourConstants.DarkYellow;
                        textColour = ColourConstants.LightYellow;	
						menuItem = this.cMenuYellow;
						break;
                }

                this.txtTitle.BackColor = titleColour;
                this.txtText.BackColor = textColour;

				// Re-enables and unchecks every colour item, then disables and checks the current
				// one, so the active colour can't be picked again from the menu.
				foreach(MenuItem mi in this.cMenuColour.MenuItems)
				{
					mi.Enabled = true;
					mi.Checked = false;
				}
				menuItem.Enabled = false;
				menuItem.Checked = true;
            }
        }

		/// <summary>
		/// Used when the input panel is hidden: with spacer 75 the text box grows from 133 to 208
		/// pixels tall and the picker moves from y 167 to 242.
		/// </summary>
		private void ShowLarge()
		{
			this.txtText.Height = 133 + this.spacer;
			this.pnlColourPicker.Location = new Point(this.pnlColourPicker.Location.X, 167 + this.spacer);
		}

		/// <summary>
		/// Restores the designer layout (text height 133, picker at y 167) so the controls stay
		/// clear of the soft keyboard.
		/// </summary>
		private void ShowSmall()
		{
			this.txtText.Height = 133;
			this.pnlColourPicker.Location = new Point(this.pnlColourPicker.Location.X, 167);
		}

        public frmNote()
        {
            InitializeComponent();
            GUID = Guid.Empty;
        }

        public Guid NoteGuid
        {
            get { return GUID; }
            set { GUID = value; }
        }

        private void InitializeColorButtons()
        {
            this.btnYellow.BackColor = ColourConstants.DarkYellow;
            this.btnBlue.BackColor = ColourConstants.DarkBlue;
            this.btnGreen.BackColor = ColourConstants.DarkGreen;
            this.btnRed.BackColor = ColourConstants.DarkRed;
            this.btnGrey.BackColor = ColourConstants.DarkGrey;
            // The custom button shows the stored custom title bar colour; this needs the options
            // to be loaded before the form loads.
            this.btnCustom.BackColor = Color.FromArgb(Convert.ToInt32(MainForm.DatasetManager.Options["CustomTitleBarColour"]));
        }

        /// <summary>
        /// Saves the note and returns whether it changed. A new note is always added, whatever
        /// noteChanged holds. An existing note is written only when noteChanged is set.
        /// </summary>
        public bool Save()
        {
            using (new WaitCursor())
            {
                if (GUID.Equals(Guid.Empty))
                {
                    MainForm.DatasetManager.AddNewNote(this.txtTitle.Text, this.txtText.Text, SelectedColour);
                }
                else if (noteChanged)
                {
                    MainForm.DatasetManager.SaveNote(GUID, this.txtTitle.Text, this.txtText.Text, (int)SelectedColour);
                }
            }
            // For a new note this is normally true, because the Load handler sets noteChanged.
            return noteChanged;
        }

		/// <summary>
		/// Matches the Edit items in both menus to the focused text box; with no focused box all
		/// four items are disabled, which keeps the click handlers from using a null
		/// currentEditBox.
		/// </summary>
		private void CheckForCCPEnables()
		{
			if(this.currentEditBox != null)
			{
				this.mnuCut.Enabled = this.mnuCopy.Enabled = this.cMenuCut.Enabled = this.cMenuCopy.Enabled = this.currentEditBox.CanCopyOrCut;
				this.mnuPaste.Enabled = this.cMenuPaste.Enabled = this.currentEditBox.CanPaste;
				this.mnuInsertDate.Enabled = this.cMenuInsertDate.Enabled = true;
			}
			else
			{
				this.mnuCut.Enabled = this.mnuCopy.Enabled = this.mnuPaste.Enabled = this.mnuInsertDate.Enabled = 
					this.cMenuCopy.Enabled = this.cMenuCut.Enabled = this.cMenuPaste.Enabled = this.cMenuInsertDate.Enabled = false;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmNote));
			this.txtTitle = new CCPTextBox();
			this.cMenuNote = new System.Windows.Forms.ContextMenu();
			this.cMenuEdit = new System.Windows.Forms.MenuItem();
			this.cMenuCut = new System.Windows.Forms.MenuItem();
			this.cMenuCopy = new System.Windows.Forms.MenuItem();
			this.cMenuPaste = new System.Windows.Forms.MenuItem();
			this.cMenuInsertDate = new System.Windows.Forms.MenuItem();
			this.cMenuColour = new System.Windows.Forms.MenuItem();
			this.cMenuYellow = new System.Windows.Forms.MenuItem();
			this.cMenuBlue = new System.Windows.Forms.MenuItem();
			this.cMenuGreen = new System.Windows.Forms.MenuItem();
			this.cMenuRed = new System.Windows.Forms.MenuItem();
			this.cMenuGrey = new System.Windows.Forms.MenuItem();
			this.cMenuCustom = new System.Windows.Forms.MenuItem();
			this.cMenuSave = new System.Windows.Forms.MenuItem();
			this.cMenuSend = new System.Windows.Forms.MenuItem();
			this.cMenuDelete = new System.Windows.Forms.MenuItem();
			this.txtText = new CCPTextBox();
			this.btnYellow = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnBlue = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnGreen = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnRed = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnGrey = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnCustom = new OpenNETCF.Windows.Forms.ButtonEx();
			this.pnlColourPicker = new System.Windows.Forms.Panel();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuCut = new System.Windows.Forms.MenuItem();
			this.mnuCopy = new System.Windows.Forms.MenuItem();
			this.mnuPaste = new System.Windows.Forms.MenuItem();
			this.mnuInsertDate = new System.Windows.Forms.MenuItem();
			this.mnuSeparator = new System.Windows.Forms.MenuItem();
			this.mnuSave = new System.Windows.Forms.MenuItem();
			this.mnuSend = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.ilToolbar = new System.Windows.Forms.ImageList();
			// 
			// txtTitle
			// 
			this.txtTitle.BackColor = System.Drawing.Color.Yellow;
			this.txtTitle.ContextMenu = this.cMenuNote;
			this.txtTitle.Location = new System.Drawing.Point(7, 6);
			this.txtTitle.Size = new System.Drawing.Size(220, 20);
			this.txtTitle.Text = "";
			this.txtTitle.LostFocus += new System.EventHandler(this.txts_LostFocus);
			this.txtTitle.GotFocus += new System.EventHandler(this.txts_GotFocus);
			this.txtTitle.TextChanged += new System.EventHandler(this.txts_TextChanged);
			// 
			// cMenuNote
			// 
			this.cMenuNote.MenuItems.Add(this.cMenuEdit);
			this.cMenuNote.MenuItems.Add(this.cMenuColour);
			this.cMenuNote.MenuItems.Add(this.cMenuSave);
			this.cMenuNote.MenuItems.Add(this.cMenuSend);
			this.cMenuNote.MenuItems.Add(this.cMenuDelete);
			this.cMenuNote.Popup += new System.EventHandler(this.cMenuNote_Popup);
			// 
			// cMenuEdit
			// 
			this.cMenuEdit.MenuItems.Add(this.cMenuCut);
			this.cMenuEdit.MenuItems.Add(this.cMenuCopy);
			this.cMenuEdit.MenuItems.Add(this.cMenuPaste);
			this.cMenuEdit.MenuItems.Add(this.cMenuInsertDate);
			this.cMenuEdit.Text = "Edit";
			// 
			// cMenuCut
			// 
			this.cMenuCut.Text = "Cut";
			this.cMenuCut.Click += new System.EventHandler(this.mnuCut_Click);
			// 
			// cMenuCopy
			// 
			this.cMenuCopy.Text = "Copy";
			this.cMenuCopy.Click += new System.EventHandler(this.mnuCopy_Click);
			// 
			// cMenuPaste
			// 
			this.cMenuPaste.Text = "Paste";
			this.cMenuPaste.Click += new System.EventHandler(this.mnuPaste_Click);
			// 
			// cMenuInsertDate
			// 
			this.cMenuInsertDate.Text = "Insert date";
			this.cMenuInsertDate.Click += new System.EventHandler(this.mnuInsertDate_Click);
			// 
			// cMenuColour
			// 
			this.cMenuColour.MenuItems.Add(this.cMenuYellow);
			this.cMenuColour.MenuItems.Add(this.cMenuBlue);
			this.cMenuColour.MenuItems.Add(this.cMenuGreen);
			this.cMenuColour.MenuItems.Add(this.cMenuRed);
			this.cMenuColour.MenuItems.Add(this.cMenuGrey);
			this.cMenuColour.MenuItems.Add(this.cMenuCustom);
			this.cMenuColour.Text = "Colour";
			// 
			// cMenuYellow
			// 
			this.cMenuYellow.Text = "Yellow";
			this.cMenuYellow.Click += new System.EventHandler(this.btnYellow_Click);
			// 
			// cMenuBlue
			// 
			this.cMenuBlue.Text = "Blue";
			this.cMenuBlue.Click += new System.EventHandler(this.btnBlue_Click);
			// 
			// cMenuGreen
			// 
			this.cMenuGreen.Text = "Green";
			this.cMenuGreen.Click += new System.EventHandler(this.btnGreen_Click);
			// 
			// cMenuRed
			// 
			this.cMenuRed.Text = "Red";
			this.cMenuRed.Click += new System.EventHandler(this.btnRed_Click);
			// 
			// cMenuGrey
			// 
			this.cMenuGrey.Text = "Grey";
			this.cMenuGrey.Click += new System.EventHandler(this.btnGrey_Click);
			// 
			// cMenuCustom
			// 
			this.cMenuCustom.Text = "Custom";
			this.cMenuCustom.Click += new System.EventHandler(this.btnCustom_Click);
			// 
			// cMenuSave
			// 
			this.cMenuSave.Text = "Save";
			this.cMenuSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// cMenuSend
			// 
			this.cMenuSend.Text = "Send";
			this.cMenuSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// cMenuDelete
			// 
			this.cMenuDelete.Text = "Delete";
			this.cMenuDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// txtText
			// 
			this.txtText.AcceptsTab = true;
			this.txtText.BackColor = ColourConstants.LightYellow;
			this.txtText.ContextMenu = this.cMenuNote;
			this.txtText.Location = new System.Drawing.Point(7, 25);
			this.txtText.Multiline = true;
			this.txtText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtText.Size = new System.Drawing.Size(220, 133);
			this.txtText.Text = "";
			this.txtText.LostFocus += new System.EventHandler(this.txts_LostFocus);
			this.txtText.GotFocus += new System.EventHandler(this.txts_GotFocus);
			this.txtText.TextChanged += new System.EventHandler(this.txts_TextChanged);
			// 
			// btnYellow
			// 
			this.btnYellow.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
            this.btnYellow.Location = new System.Drawing.Point(19, 0);
			this.btnYellow.Size = new System.Drawing.Size(16, 16);
			this.btnYellow.Click += new System.EventHandler(this.btnYellow_Click);
			// 
			// btnBlue
			// 
			this.btnBlue.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
            this.btnBlue.Location = new System.Drawing.Point(51, 0);
			this.btnBlue.Size = new System.Drawing.Size(16, 16);
			this.btnBlue.Click += new System.EventHandler(this.btnBlue_Click);
			// 
			// btnGreen
			// 
			this.btnGreen.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
            this.btnGreen.Location = new System.Drawing.Point(83, 0);
			this.btnGreen.Size = new System.Drawing.Size(16, 16);
			this.btnGreen.Click += new System.EventHandler(this.btnGreen_Click);
			// 
			// btnRed
			// 
			this.btnRed.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
            this.btnRed.Location = new System.Drawing.Point(115, 0);
			this.btnRed.Size = new System.Drawing.Size(16, 16);
			this.btnRed.Click += new System.EventHandler(this.btnRed_Click);
			// 
			// btnGrey
			// 
			this.btnGrey.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
            this.btnGrey.Location = new System.Drawing.Point(147, 0);
			this.btnGrey.Size = new System.Drawing.Size(16, 16);
			this.btnGrey.Click += new System.EventHandler(this.btnGrey_Click);
			// 
			// btnCustom
			// 
			this.btnCustom.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
            this.btnCustom.Location = new System.Drawing.Point(179, 0);
			this.btnCustom.Size = new System.Drawing.Size(16, 16);
			this.btnCustom.Click += new System.EventHandler(this.btnCustom_Click);
			// 
			// pnlColourPicker
			// 
			this.pnlColourPicker.Controls.Add(this.btnRed);
			this.pnlColourPicker.Controls.Add(this.btnBlue);
			this.pnlColourPicker.Controls.Add(this.btnGreen);
			this.pnlColourPicker.Controls.Add(this.btnYellow);
			this.pnlColourPicker.Controls.Add(this.btnGrey);
			this.pnlColourPicker.Controls.Add(this.btnCustom);
            this.pnlColourPicker.Location = new System.Drawing.Point(7, 167);
			this.pnlColourPicker.Size = new System.Drawing.Size(220, 16);
			// 
			// inputPanel1
			// 
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuEdit);
			this.mainMenu1.MenuItems.Add(this.mnuSeparator);
			this.mainMenu1.MenuItems.Add(this.mnuSave);
			this.mainMenu1.MenuItems.Add(this.mnuSend);
			this.mainMenu1.MenuItems.Add(this.mnuDelete);
			// 
			// mnuEdit
			// 
			this.mnuEdit.MenuItems.Add(this.mnuCut);
			this.mnuEdit.MenuItems.Add(this.mnuCopy);
			this.mnuEdit.MenuItems.Add(this.mnuPaste);
			this.mnuEdit.MenuItems.Add(this.mnuInsertDate);
			this.mnuEdit.Text = "Edit";
			this.mnuEdit.Popup += new System.EventHandler(this.mnuEdit_Popup);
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
			this.mnuInsertDate.Text = "Insert date";
			this.mnuInsertDate.Click += new System.EventHandler(this.mnuInsertDate_Click);
			// 
			// mnuSeparator
			// 
			this.mnuSeparator.Enabled = false;
			this.mnuSeparator.Text = "|";
			// 
			// mnuSave
			// 
			this.mnuSave.Text = "Save";
			this.mnuSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// mnuSend
			// 
			this.mnuSend.Text = "Send";
			this.mnuSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.txtTitle);
			this.pnlMain.Controls.Add(this.txtText);
			this.pnlMain.Controls.Add(this.pnlColourPicker);
            this.pnlMain.Location = new System.Drawing.Point(2, 2);
			this.pnlMain.Size = new System.Drawing.Size(251, 272);
			// 
			// ilToolbar
			// 
            this.ilToolbar.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
            this.ilToolbar.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
            this.ilToolbar.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));
            this.ilToolbar.Images.Add((System.Drawing.Image)resources.GetObject("resource3"));
            this.ilToolbar.Images.Add((System.Drawing.Image)resources.GetObject("resource4"));
            this.ilToolbar.Images.Add((System.Drawing.Image)resources.GetObject("resource5"));
			this.ilToolbar.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// frmNote
			// 
			this.ClientSize = new System.Drawing.Size(256, 281);
			this.Controls.Add(this.pnlMain);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Menu = this.mainMenu1;
			this.Text = "SyncNotes";
			this.Load += new System.EventHandler(this.frmNote_Load);

		}
		#endregion

		/// <summary>
		/// Runs on load and again from btnEdit_Click. It fills the fields and the colour either
		/// from defaults or from the stored row, then sizes the layout to the input panel state.
		/// </summary>
		private void frmNote_Load(object sender, System.EventArgs e)
		{
			if(!btnsInited)
			{
				InitializeColorButtons();
				btnsInited = true;
			}

            if (GUID.Equals(Guid.Empty))
            {
                this.txtTitle.Text = "Untitled";
				this.txtText.Text = "";
                // Delete is relabelled Discard for an unsaved note; btnDelete_Click builds its
                // confirmation text from this label.
                this.mnuDelete.Text = Discard;
                NoteColour defColour = NoteColour.Yellow;
                if (Convert.ToBoolean(MainForm.DatasetManager.Options["RandomThemeForNewNotes"]))
                {
                    // The upper bound of Random.Next is exclusive, so with n colour names the
                    // result runs from 0 to n-2; six names, for example, give 0 to 4.
                    defColour = (NoteColour)rand.Next(0, EnumEx.GetNames(typeof(NoteColour)).Length - 1);
                }
                else
                {
					// A direct unbox: the stored option must be a boxed int, or the cast throws.
					defColour = (NoteColour)(int)MainForm.DatasetManager.Options["DefaultTheme"];
                }
                SelectedColour = defColour;
                // Marks the new note as changed even if the user edits nothing.
                noteChanged = true;
            }
            else
            {
                this.mnuDelete.Text = "Delete";
                DataRow row = MainForm.DatasetManager.GetNoteRow(GUID);
                // If no row is found the fields keep their current contents and noteChanged is not
                // reset.
                if(row != null)
                {
					this.txtTitle.Text = row["NoteTitle"].ToString();
					this.txtText.Text = row["NoteText"].ToString();
                    SelectedColour = (NoteColour)((int)row["NoteColour"]);
                    // Must follow the text assignments, because setting Text fires
                    // txts_TextChanged, which sets noteChanged to true.
                    noteChanged = false;
                }
            }

			// Sets the first layout from the panel's current state; inputPanel1_EnabledChanged
			// keeps it in step after that.
			if(this.inputPanel1.Enabled)
				ShowSmall();
			else
				ShowLarge();
		}

        /// <summary>
        /// Reloads the fields and colour from the dataset for an existing note, replacing unsaved
        /// edits.
        /// </summary>
        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            frmNote_Load(null, null);
        }

		/// <summary>
		/// Only closes the form with DialogResult.OK and writes nothing; writing is left to Save. A
		/// title of only spaces counts as present, and answering No leaves the form open.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if("".Equals(this.txtTitle.Text))
			{
				if(MessageBox.Show("You have not specified a title. Would you like to save this note as Untitled?", "SyncNotes",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					this.txtTitle.Text ="Untitled";
					DialogResult = DialogResult.OK;
					this.Close();
				}
			}
			else
			{
				DialogResult = DialogResult.OK;
				this.Close();
			}
			
		}

        private void btnYellow_Click(object sender, System.EventArgs e)
        {
            SelectedColour = NoteColour.Yellow;
            noteChanged = true;
        }

        private void btnBlue_Click(object sender, System.EventArgs e)
        {
            SelectedColour = NoteColour.Blue;
            noteChanged = true;
        }

        private void btnGreen_Click(object sender, System.EventArgs e)
        {
            SelectedColour = NoteColour.Green;
            noteChanged = true;
        }

        private void btnRed_Click(object sender, System.EventArgs e)
        {
            SelectedColour = NoteColour.Red;
            noteChanged = true;
        }

        private void btnGrey_Click(object sender, System.EventArgs e)
        {
            SelectedColour = NoteColour.Grey;
            noteChanged = true;
        }

        private void btnCustom_Click(object sender, System.EventArgs e)
        {
            SelectedColour = NoteColour.Custom;
            noteChanged = true;
        }

        /// <summary>
        /// The prompt reads "delete" or "discard" according to the menu label. A new note only gets
        /// Cancel, since it was never stored. An existing note is deleted at once, and noteChanged
        /// is cleared so a later Save does not write it back.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            string message = string.Format("Are you sure you want to {0} this note?", this.mnuDelete.Text.ToLower());
            if (MessageBox.Show(message, "SyncNotes", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                if (GUID.Equals(Guid.Empty))
                {
                    this.DialogResult = DialogResult.Cancel;
                }
                else
                {
                    MainForm.DatasetManager.DeleteNote(GUID);
                    noteChanged = false;
                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Unlike Save, this sends the current contents without storing them. Answering No to the
        /// untitled prompt cancels the send.
        /// </summary>
        private void btnSend_Click(object sender, System.EventArgs e)
        {
            if ("".Equals(this.txtTitle.Text))
            {
                if (MessageBox.Show("You have not specified a title. Would you like to send this note as Untitled?", "SyncNotes",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    this.txtTitle.Text = "Untitled";
                }
                else
                {
                    return;
                }
            }

			// Falls back to Untitled again when the title was empty and the prompt renamed it.
			string noteName = "".Equals(this.txtTitle.Text) ? "Untitled" : this.txtTitle.Text;
			frmSendNote f = new frmSendNote(noteName, this.txtText.Text, SelectedColour);
			f.ShowDialog();
			// The dialog is modal, so it is disposed only after the user closes it.
			f.Dispose();
        }

		/// <summary>
		/// Shared by both text boxes, so any change to the title or text, including a programmatic
		/// one, marks the note changed.
		/// </summary>
		private void txts_TextChanged(object sender, System.EventArgs e)
		{
			noteChanged = true;
		}

		private void txts_GotFocus(object sender, System.EventArgs e)
		{
			this.inputPanel1.Enabled = true;
			// The cast assumes only CCPTextBox controls are wired to this handler, as both text
			// boxes are.
			this.currentEditBox = (CCPTextBox)sender;
		}

		/// <summary>
		/// Clearing currentEditBox here is what lets CheckForCCPEnables disable the Edit items.
		/// </summary>
		private void txts_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel1.Enabled = false;
			this.currentEditBox = null;
		}

		/// <summary>
		/// The layout follows the panel: enabled means the small layout, disabled means the large
		/// one.
		/// </summary>
		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
			if(this.inputPanel1.Enabled)
				ShowSmall();
			else
				ShowLarge();
		}

		private void mnuEdit_Popup(object sender, System.EventArgs e)
		{
			CheckForCCPEnables();
		}

		private void mnuCut_Click(object sender, System.EventArgs e)
		{
			this.currentEditBox.Cut();
		}

		private void mnuCopy_Click(object sender, System.EventArgs e)
		{
			this.currentEditBox.Copy();
		}

		private void mnuPaste_Click(object sender, System.EventArgs e)
		{
			this.currentEditBox.Paste();
		}

		private void mnuInsertDate_Click(object sender, System.EventArgs e)
		{
			// Inserts the current local date and time at the cursor, formatted by the current
			// culture's default.
			this.currentEditBox.Paste(DateTime.Now.ToString());
		}

		/// <summary>
		/// Refreshes the shared Edit items before the context menu opens, as mnuEdit_Popup does for
		/// the main menu.
		/// </summary>
		private void cMenuNote_Popup(object sender, System.EventArgs e)
		{
			CheckForCCPEnables();
		}

	}
}
