/*
 * Walks the user through a batch of sync conflicts one at a time. Each conflict's server copy
 * comes from the passed-in rows and its local copy is looked up by GUID in
 * MainForm.DatasetManager, each shown on its own tab. Each press of Next writes the selected tab's
 * values into the conflict's row and records a SyncResults code for it. After the last conflict,
 * every result except Conflict goes to SyncManager.ResolveConflicts, the local notes are
 * overwritten or deleted, the dataset is saved and the form closes. The Edit menu and the context
 * menu share one set of handlers that act on whichever CCPTextBox has focus.
 */
namespace Alnotia.SyncNotesPPC.Net {
    #region Using directives

    using System;
    using System.Data;
    using System.Drawing;
    using System.Collections;
    using System.Windows.Forms;
    using OpenNETCF.Windows.Forms;
    using Microsoft.WindowsCE.Forms;
    using Alnotia.SyncNotes.Shared;
    using Alnotia.SyncNotesPPC.Net.Sync;

    #endregion

    /// <summary>
    /// Summary description for frmConflict.
    /// </summary>
    public class frmConflict : Form {
        #region Controls
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpgServer;
        private System.Windows.Forms.TabPage tpgLocal;
        private CCPTextBox txtServerTitle;
        private CCPTextBox txtServerText;
        private System.Windows.Forms.ComboBox cmbServerColour;
        private System.Windows.Forms.ComboBox cmbColour;
        private CCPTextBox txtLocalText;
        private CCPTextBox txtLocalTitle;
        private OpenNETCF.Windows.Forms.GroupBox gbxServer;
        private OpenNETCF.Windows.Forms.GroupBox gbxLocal;
        private Label lblServerMessage;
        private Label lblLocalMessage;
        private Button btnNext;
        private Label lblPlsWait;
        private InputPanel theInputPanel;
        private MainMenu mainMenu1;
        private MenuItem mnuCut;
        private MenuItem mnuCopy;
        private MenuItem mnuPaste;
        private MenuItem mnuEdit;
        private ContextMenu cMenuConflict;
        private MenuItem cMenuCut;
        private MenuItem cMenuCopy;
        private MenuItem cMenuPaste;
        #endregion

        /// <summary>
        /// Rows that receive the user's chosen values. They hold the same DataRow references as
        /// conflictRows, so edits through either array change the same rows.
        /// </summary>
        private DataRow[] resolvedRows;
        private DataRow[] conflictRows;
        /// <summary>
        /// Indexed in parallel with conflictRows, so it must have at least as many entries as there
        /// are conflicts.
        /// </summary>
        private string[] conflictMessages;
        /// <summary>
        /// Parallel to the row arrays; btnNext_Click sets the entry for currentIndex before moving
        /// on.
        /// </summary>
        private SyncResults[] syncResults;
        /// <summary>
        /// Ranges from 0 to conflictCount - 1. Reaching the last index makes Next act as Finish.
        /// </summary>
        private int currentIndex;
        private int conflictCount;

        private MenuItem mnuInsertDate;
        private MenuItem cMenuInsertDate;
        /// <summary>
        /// The text box that currently has focus, or null. Every edit-menu action works on this
        /// box.
        /// </summary>
        private CCPTextBox currentEditBox;

        /// <summary>
        /// Only writes the group's Enabled flag. btnNext_Click later reads gbxLocal.Enabled to tell
        /// whether the local side still exists.
        /// </summary>
        private bool LocalEnabled {
            set {
                gbxLocal.Enabled = value;
            }
        }

        private bool ServerEnabled {
            set {
                gbxServer.Enabled = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public frmConflict(DataRow[] conflicts, string[] messages) {
            InitializeComponent();

            // The conflicts array must not be empty, because Load immediately displays index 0.
            resolvedRows = new DataRow[conflicts.Length];
            conflictRows = new DataRow[conflicts.Length];
            syncResults = new SyncResults[conflicts.Length];
            conflictMessages = messages;
            // CopyTo copies references only, so both arrays point at the same rows.
            conflicts.CopyTo(conflictRows, 0);
            conflicts.CopyTo(resolvedRows, 0);
            conflictCount = conflicts.Length;
            currentIndex = 0;

            // Stored NoteColour integers are later used directly as indexes into these name lists.
            cmbColour.DataSource = OpenNETCF.EnumEx.GetNames(typeof(NoteColour));
            cmbServerColour.DataSource = OpenNETCF.EnumEx.GetNames(typeof(NoteColour));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmConflict));
            this.lblServerMessage = new System.Windows.Forms.Label();
            this.gbxServer = new OpenNETCF.Windows.Forms.GroupBox();
            this.cmbServerColour = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtServerText = new Alnotia.SyncNotesPPC.Net.CCPTextBox();
            this.cMenuConflict = new System.Windows.Forms.ContextMenu();
            this.cMenuCut = new System.Windows.Forms.MenuItem();
            this.cMenuCopy = new System.Windows.Forms.MenuItem();
            this.cMenuPaste = new System.Windows.Forms.MenuItem();
            this.cMenuInsertDate = new System.Windows.Forms.MenuItem();
            this.txtServerTitle = new Alnotia.SyncNotesPPC.Net.CCPTextBox();
            this.gbxLocal = new OpenNETCF.Windows.Forms.GroupBox();
            this.cmbColour = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLocalText = new Alnotia.SyncNotesPPC.Net.CCPTextBox();
            this.txtLocalTitle = new Alnotia.SyncNotesPPC.Net.CCPTextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpgServer = new System.Windows.Forms.TabPage();
            this.tpgLocal = new System.Windows.Forms.TabPage();
            this.lblLocalMessage = new System.Windows.Forms.Label();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblPlsWait = new System.Windows.Forms.Label();
            this.theInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuEdit = new System.Windows.Forms.MenuItem();
            this.mnuCut = new System.Windows.Forms.MenuItem();
            this.mnuCopy = new System.Windows.Forms.MenuItem();
            this.mnuPaste = new System.Windows.Forms.MenuItem();
            this.mnuInsertDate = new System.Windows.Forms.MenuItem();
            // 
            // lblServerMessage
            // 
            this.lblServerMessage.Location = new System.Drawing.Point(8, 8);
            this.lblServerMessage.Size = new System.Drawing.Size(232, 32);
            this.lblServerMessage.Text = "This note was modified on both the client and the server independently";
            // 
            // gbxServer
            // 
            this.gbxServer.Controls.Add(this.cmbServerColour);
            this.gbxServer.Controls.Add(this.label2);
            this.gbxServer.Controls.Add(this.txtServerText);
            this.gbxServer.Controls.Add(this.txtServerTitle);
            this.gbxServer.Location = new System.Drawing.Point(8, 40);
            this.gbxServer.Size = new System.Drawing.Size(216, 144);
            this.gbxServer.Text = "Server";
            // 
            // cmbServerColour
            // 
            this.cmbServerColour.Location = new System.Drawing.Point(64, 112);
            this.cmbServerColour.Size = new System.Drawing.Size(144, 22);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 112);
            this.label2.Size = new System.Drawing.Size(48, 20);
            this.label2.Text = "Colour";
            // 
            // txtServerText
            // 
            this.txtServerText.AcceptsTab = true;
            this.txtServerText.ContextMenu = this.cMenuConflict;
            this.txtServerText.Location = new System.Drawing.Point(8, 48);
            this.txtServerText.Multiline = true;
            this.txtServerText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtServerText.Size = new System.Drawing.Size(200, 55);
            this.txtServerText.Text = "";
            this.txtServerText.LostFocus += new System.EventHandler(this.txts_LostFocus);
            this.txtServerText.GotFocus += new System.EventHandler(this.txts_GotFocus);
            // 
            // cMenuConflict
            // 
            this.cMenuConflict.MenuItems.Add(this.cMenuCut);
            this.cMenuConflict.MenuItems.Add(this.cMenuCopy);
            this.cMenuConflict.MenuItems.Add(this.cMenuPaste);
            this.cMenuConflict.MenuItems.Add(this.cMenuInsertDate);
            this.cMenuConflict.Popup += new System.EventHandler(this.mnuEdit_Popup);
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
            // txtServerTitle
            // 
            this.txtServerTitle.ContextMenu = this.cMenuConflict;
            this.txtServerTitle.Location = new System.Drawing.Point(8, 16);
            this.txtServerTitle.Size = new System.Drawing.Size(200, 20);
            this.txtServerTitle.Text = "";
            this.txtServerTitle.LostFocus += new System.EventHandler(this.txts_LostFocus);
            this.txtServerTitle.GotFocus += new System.EventHandler(this.txts_GotFocus);
            // 
            // gbxLocal
            // 
            this.gbxLocal.Controls.Add(this.cmbColour);
            this.gbxLocal.Controls.Add(this.label3);
            this.gbxLocal.Controls.Add(this.txtLocalText);
            this.gbxLocal.Controls.Add(this.txtLocalTitle);
            this.gbxLocal.Location = new System.Drawing.Point(8, 40);
            this.gbxLocal.Size = new System.Drawing.Size(216, 144);
            this.gbxLocal.Text = "Local";
            // 
            // cmbColour
            // 
            this.cmbColour.Location = new System.Drawing.Point(64, 112);
            this.cmbColour.Size = new System.Drawing.Size(144, 22);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 112);
            this.label3.Size = new System.Drawing.Size(48, 20);
            this.label3.Text = "Colour";
            // 
            // txtLocalText
            // 
            this.txtLocalText.AcceptsTab = true;
            this.txtLocalText.ContextMenu = this.cMenuConflict;
            this.txtLocalText.Location = new System.Drawing.Point(8, 48);
            this.txtLocalText.Multiline = true;
            this.txtLocalText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLocalText.Size = new System.Drawing.Size(200, 55);
            this.txtLocalText.Text = "";
            this.txtLocalText.LostFocus += new System.EventHandler(this.txts_LostFocus);
            this.txtLocalText.GotFocus += new System.EventHandler(this.txts_GotFocus);
            // 
            // txtLocalTitle
            // 
            this.txtLocalTitle.ContextMenu = this.cMenuConflict;
            this.txtLocalTitle.Location = new System.Drawing.Point(8, 16);
            this.txtLocalTitle.Size = new System.Drawing.Size(200, 20);
            this.txtLocalTitle.Text = "";
            this.txtLocalTitle.LostFocus += new System.EventHandler(this.txts_LostFocus);
            this.txtLocalTitle.GotFocus += new System.EventHandler(this.txts_GotFocus);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpgServer);
            this.tabControl1.Controls.Add(this.tpgLocal);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(242, 216);
            // 
            // tpgServer
            // 
            this.tpgServer.Controls.Add(this.gbxServer);
            this.tpgServer.Controls.Add(this.lblServerMessage);
            this.tpgServer.Location = new System.Drawing.Point(4, 4);
            this.tpgServer.Size = new System.Drawing.Size(234, 190);
            this.tpgServer.Text = "Keep Server";
            // 
            // tpgLocal
            // 
            this.tpgLocal.Controls.Add(this.lblLocalMessage);
            this.tpgLocal.Controls.Add(this.gbxLocal);
            this.tpgLocal.Location = new System.Drawing.Point(4, 4);
            this.tpgLocal.Size = new System.Drawing.Size(234, 190);
            this.tpgLocal.Text = "Keep Local";
            // 
            // lblLocalMessage
            // 
            this.lblLocalMessage.Location = new System.Drawing.Point(8, 8);
            this.lblLocalMessage.Size = new System.Drawing.Size(232, 32);
            this.lblLocalMessage.Text = "This note was modified on both the client and the server independently";
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(85, 224);
            this.btnNext.Text = "Next";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // lblPlsWait
            // 
            this.lblPlsWait.Location = new System.Drawing.Point(16, 248);
            this.lblPlsWait.Size = new System.Drawing.Size(200, 16);
            this.lblPlsWait.Text = "Please Wait, Resolving conflicts...";
            this.lblPlsWait.Visible = false;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuEdit);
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
            // frmConflict
            // 
            this.ClientSize = new System.Drawing.Size(242, 279);
            this.Controls.Add(this.lblPlsWait);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Text = "SyncNotes";
            this.Load += new System.EventHandler(this.frmConflict_Load);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Shows the first conflict; later ones are shown by btnNext_Click.
        /// </summary>
        private void frmConflict_Load(object sender, EventArgs e) {
            DisplayConflict();
        }

        /// <summary>
        /// Fills the local tab from the dataset and the server tab from the conflict row, then sets
        /// the message and button text.
        /// </summary>
        private void DisplayConflict() {
            DataRow conflictRow = conflictRows[currentIndex];
            // NoteGUID is parsed from its string form to look up the local note.
            Guid noteGUID = new Guid(conflictRow["NoteGUID"].ToString());
            DataRow noteRow = MainForm.DatasetManager.GetNoteRow(noteGUID);
            
            // When no local note matches the GUID, the local side shows as deleted on the client.
            if (noteRow != null) {
                SyncStates syncState = (SyncStates)(int)noteRow["State"];
                // A local note that is marked Deleted is treated the same as a missing one: its
                // group is disabled.
                if (syncState == SyncStates.Deleted) {
                    txtLocalTitle.Text = "Deleted on client";
                    LocalEnabled = false;
                } else {
                    txtLocalTitle.Text = Convert.ToString(noteRow["NoteTitle"]);
                    txtLocalText.Text = Convert.ToString(noteRow["NoteText"]);
                    cmbColour.SelectedIndex = (int)noteRow["NoteColour"];
                    LocalEnabled = true;
                }
            } else {
                txtLocalTitle.Text = "Deleted on client";
                txtLocalText.Text = "";
                LocalEnabled = false;
            }

            // The server side counts as present only when all three columns are non-null. Any
            // DBNull makes it show as deleted or archived.
            if (conflictRow["NoteTitle"] != Convert.DBNull && conflictRow["NoteText"] != Convert.DBNull && conflictRow["NoteColour"] != Convert.DBNull) {
                txtServerTitle.Text = Convert.ToString(conflictRow["NoteTitle"]);
                txtServerText.Text = Convert.ToString(conflictRow["NoteText"]);
                cmbServerColour.SelectedIndex = (int)conflictRow["NoteColour"];
                ServerEnabled = true;
            } else {
                txtServerTitle.Text = "Deleted/Archived on server";
                ServerEnabled = false;
            }

            lblServerMessage.Text = lblLocalMessage.Text = conflictMessages[currentIndex];
            // For example, with conflictCount 3, index 2 shows Finish.
            btnNext.Text = (currentIndex == conflictCount - 1 ? "Finish" : "Next");
        }

        /// <summary>
        /// Keeps the main-menu and context-menu items in step. With no focused box, all of them are
        /// disabled, which also keeps the click handlers from running on a null box.
        /// </summary>
        private void CheckCCPEnables() {
            if (currentEditBox != null) {
                mnuCut.Enabled = mnuCopy.Enabled = cMenuCut.Enabled = cMenuCopy.Enabled = currentEditBox.CanCopyOrCut;
                mnuPaste.Enabled = cMenuPaste.Enabled = currentEditBox.CanPaste;
                mnuInsertDate.Enabled = cMenuInsertDate.Enabled = true;
            } else {
                mnuCut.Enabled = mnuCopy.Enabled = mnuPaste.Enabled = mnuInsertDate.Enabled
                    = cMenuCopy.Enabled = cMenuCut.Enabled= cMenuPaste.Enabled = cMenuInsertDate.Enabled = false;
            }
        }

        private void btnPrev_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Records the choice for the current conflict, then either shows the next one or applies
        /// all the results.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e) {
            DataRow result = resolvedRows[currentIndex];
            // Tab 0 is Keep Server; any other tab counts as Keep Local.
            if (tabControl1.SelectedIndex == 0) {
                // An empty title is stored as "Untitled".
                result["NoteTitle"] = ("".Equals(txtServerTitle.Text) ? "Untitled" : txtServerTitle.Text);
                result["NoteText"] = txtServerText.Text;
                result["NoteColour"] = cmbServerColour.SelectedIndex;

                // Keeping the server copy gives Update whenever the server side exists, whatever
                // the local state. If the server copy is gone, the result is Conflict, which is
                // left out of the upload and deletes the local note.
                if (gbxServer.Enabled & gbxLocal.Enabled)
                    syncResults[currentIndex] = SyncResults.Update;
                else if (gbxServer.Enabled)
                    syncResults[currentIndex] = SyncResults.Update;
                else if (!gbxServer.Enabled)
                    syncResults[currentIndex] = SyncResults.Conflict;
            } else {
                result["NoteTitle"] = ("".Equals(txtLocalTitle.Text) ? "Untitled" : txtLocalTitle.Text);
                result["NoteText"] = txtLocalText.Text;
                result["NoteColour"] = cmbColour.SelectedIndex;

                // Keeping the local copy gives: both sides present → Update; local missing →
                // Delete; only the server side missing → Add.
                if (gbxLocal.Enabled & gbxServer.Enabled)
                    syncResults[currentIndex] = SyncResults.Update;
                else if (!gbxLocal.Enabled)
                    syncResults[currentIndex] = SyncResults.Delete;
                else if (!gbxServer.Enabled)
                    syncResults[currentIndex] = SyncResults.Add;
            }

            // Applies to both tabs, and is later copied into the local note.
            result["Timestamp"] = SyncManager.GetCurrentServerTime();

            if (currentIndex == conflictCount - 1) {
                ArrayList arrResults = new ArrayList();
                ArrayList arrSyncResults = new ArrayList();
                // Builds two parallel lists that skip entries marked Conflict. Their order
                // matches, so dataRows[k] pairs with results[k].
                for (int i = 0; i < conflictCount; i++) {
                    if (syncResults[i] != SyncResults.Conflict) {
                        arrResults.Add(resolvedRows[i]);
                        arrSyncResults.Add(syncResults[i]);
                    }
                }
                DataRow[] dataRows = (DataRow[])arrResults.ToArray(typeof(DataRow));
                SyncResults[] results = (SyncResults[])arrSyncResults.ToArray(typeof(SyncResults));

                try {
                    // Disables Next and hides the input panel. DoEvents lets the wait label paint
                    // before the blocking server call.
                    btnNext.Enabled = false;
                    lblPlsWait.Visible = true;
                    theInputPanel.Enabled = false;
                    Application.DoEvents();

                    // Skips the server call when nothing is left to send, for example when every
                    // entry is Conflict.
                    if (dataRows.Length > 0 && results.Length > 0) {
                        SyncManager.ResolveConflicts(dataRows, results, Convert.ToString(MainForm.DatasetManager.Options["Email"]), Convert.ToString(MainForm.DatasetManager.Options["Password"]));
                    }

                    // Walks all conflicts, Conflict ones included, because those also delete the
                    // local note. Conflicts whose local note no longer exists are skipped.
                    for (int i = 0; i < conflictCount; i++) {
                        DataRow resolved = resolvedRows[i];
                        Guid noteGUID = new Guid(resolved["NoteGUID"].ToString());
                        DataRow noteRow = MainForm.DatasetManager.GetNoteRow(noteGUID);

                        if (noteRow != null) {
                            // Conflict and Delete both remove the local note. Any other result
                            // overwrites it with the chosen values and marks it Synced.
                            if (syncResults[i] != SyncResults.Conflict && syncResults[i] != SyncResults.Delete) {
                                noteRow["NoteTitle"] = resolved["NoteTitle"];
                                noteRow["NoteText"] = resolved["NoteText"];
                                noteRow["NoteColour"] = resolved["NoteColour"];
                                noteRow["Timestamp"] = resolved["Timestamp"];
                                noteRow["State"] = SyncStates.Synced;
                            } else {
                                noteRow.Delete();
                            }
                        }
                    }

                    // Reached only if ResolveConflicts and the local updates did not throw, so a
                    // failed upload leaves the dataset unsaved.
                    MainForm.DatasetManager.Save();
                    MessageBox.Show("Successfully resolved conflicts.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                } catch (OutOfMemoryException) {
                    MainForm.HandleMem();
                } catch {
                    MessageBox.Show("Failed to resolve conflicts. Please ensure that you are connected to the internet.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                } finally {
                    this.Close();
                }
            } else {
                currentIndex++;
                DisplayConflict();
            }
        }

        /// <summary>
        /// Shows the input panel and records which box the edit commands act on.
        /// </summary>
        private void txts_GotFocus(object sender, EventArgs e) {
            theInputPanel.Enabled = true;
            currentEditBox = (CCPTextBox)sender;
        }

        /// <summary>
        /// Clearing the box makes the next menu popup disable all edit items.
        /// </summary>
        private void txts_LostFocus(object sender, EventArgs e) {
            theInputPanel.Enabled = false;
            currentEditBox = null;
        }

        private void mnuEdit_Popup(object sender, EventArgs e) {
            CheckCCPEnables();
        }

        /// <summary>
        /// currentEditBox is not null here, because CheckCCPEnables disables these items whenever
        /// it is null.
        /// </summary>
        private void mnuCut_Click(object sender, EventArgs e) {
            currentEditBox.Cut();
        }

        private void mnuCopy_Click(object sender, EventArgs e) {
            currentEditBox.Copy();
        }

        private void mnuPaste_Click(object sender, EventArgs e) {
            currentEditBox.Paste();
        }

        /// <summary>
        /// Passes the current local date and time, in DateTime's default string format, to the
        /// box's Paste overload.
        /// </summary>
        private void mnuInsertDate_Click(object sender, EventArgs e) {
            currentEditBox.Paste(DateTime.Now.ToString());
        }
        #endregion
    }
}
