/*
 * Collects a comma-separated list of recipient addresses for one note and sends the note when the
 * dialog closes with OK. The constructor stores the title, text and colour until closing. The Send
 * and Cancel buttons only set DialogResult. The Closing handler validates and filters the
 * addresses, then calls SyncManager.SendNote with the account email and password from the options.
 * If nothing is left to send, or a send fails, the close is cancelled so the user can edit and
 * retry. The Edit menu and the text box's context menu share handlers, and their items are
 * re-enabled from the text box state on each popup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Specialized;
using Alnotia.SyncNotesPPC.Net.Sync;

namespace Alnotia.SyncNotesPPC.Net
{
    /// <summary>
    /// Summary description for frmSendNote.
    /// </summary>
    public class frmSendNote : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Note content and colour are captured by the constructor and passed as-is to SendNote in
        /// the Closing handler; the form never edits them.
        /// </summary>
        private string noteTitle;
        private string noteText;
        private CCPTextBox txtEmail;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// Soft input panel, enabled only while the address box has focus.
        /// </summary>
        private Microsoft.WindowsCE.Forms.InputPanel theInputPanel;
        private System.Windows.Forms.Label lblSending;
        private System.Windows.Forms.MenuItem mnuEdit;
        private System.Windows.Forms.MenuItem mnuCut;
        private System.Windows.Forms.MenuItem mnuCopy;
        private System.Windows.Forms.MenuItem mnuPaste;
        private System.Windows.Forms.ContextMenu cMenuSend;
        private System.Windows.Forms.MenuItem cMenuCut;
        private System.Windows.Forms.MenuItem cMenuCopy;
        private System.Windows.Forms.MenuItem cMenuPaste;
        private Alnotia.SyncNotes.Shared.NoteColour noteColour;

        public frmSendNote(string title, string text, Alnotia.SyncNotes.Shared.NoteColour colour)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            noteTitle = title;
            noteText = text;
            noteColour = colour;
        }

        /// <summary>
        /// Runs on each popup of either menu, so Cut/Copy and Paste reflect the text box state when
        /// the menu opens rather than when the form loaded.
        /// </summary>
        private void CheckCCPEnables()
        {
            mnuCopy.Enabled = mnuCut.Enabled = cMenuCopy.Enabled = cMenuCut.Enabled = txtEmail.CanCopyOrCut;
            mnuPaste.Enabled = cMenuPaste.Enabled = txtEmail.CanPaste;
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
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSendNote));
            this.label1 = new System.Windows.Forms.Label();
            this.txtEmail = new Alnotia.SyncNotesPPC.Net.CCPTextBox();
            this.cMenuSend = new System.Windows.Forms.ContextMenu();
            this.cMenuCut = new System.Windows.Forms.MenuItem();
            this.cMenuCopy = new System.Windows.Forms.MenuItem();
            this.cMenuPaste = new System.Windows.Forms.MenuItem();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuEdit = new System.Windows.Forms.MenuItem();
            this.mnuCut = new System.Windows.Forms.MenuItem();
            this.mnuCopy = new System.Windows.Forms.MenuItem();
            this.mnuPaste = new System.Windows.Forms.MenuItem();
            this.theInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.lblSending = new System.Windows.Forms.Label();

            // label1
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Size = new System.Drawing.Size(224, 104);
            this.label1.Text = "Enter a comma seperated list of email addresses that you'd like to send this note to. Non SyncNotes users will receive the note via email. SyncNotes users will receive the note the next time they synchronize. Invalid and duplicate emails will be ignored.";
            // 
            // txtEmail
            // 
            this.txtEmail.ContextMenu = this.cMenuSend;
            this.txtEmail.Location = new System.Drawing.Point(8, 120);
            this.txtEmail.Multiline = true;
            this.txtEmail.Size = new System.Drawing.Size(224, 88);
            this.txtEmail.Text = "";
            this.txtEmail.LostFocus += new System.EventHandler(this.txtEmail_LostFocus);
            this.txtEmail.GotFocus += new System.EventHandler(this.txtEmail_GotFocus);

            this.cMenuCut.Text = "Cut";
            this.cMenuCut.Click += new System.EventHandler(this.mnuCut_Click);

            this.cMenuCopy.Text = "Copy";
            this.cMenuCopy.Click += new System.EventHandler(this.mnuCopy_Click);

            this.cMenuPaste.Text = "Paste";
            this.cMenuPaste.Click += new System.EventHandler(this.mnuPaste_Click);

            this.cMenuSend.MenuItems.Add(this.cMenuCut);
            this.cMenuSend.MenuItems.Add(this.cMenuCopy);
            this.cMenuSend.MenuItems.Add(this.cMenuPaste);
            this.cMenuSend.Popup += new System.EventHandler(this.mnuEdit_Popup);
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(40, 240);
            this.btnSend.Text = "Send";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(128, 240);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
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

            // lblSending
            this.lblSending.Location = new System.Drawing.Point(8, 216);
            this.lblSending.Text = "Sending note...";
            this.lblSending.Visible = false;

            // 
            // frmSendNote
            // 
            this.ClientSize = new System.Drawing.Size(240, 271);
            this.Controls.Add(this.lblSending);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.label1);
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.Menu = this.mainMenu1;
            this.Text = "SyncNotes";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmSendNote_Closing);
            this.Load += new System.EventHandler(this.frmSendNote_Load);
        }
        #endregion

        private void frmSendNote_Load(object sender, System.EventArgs e)
        {
        }

        private void btnSend_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult on a modal form starts closing it; the actual sending happens
            // in frmSendNote_Closing, which may cancel the close.
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Cancel is skipped by the Closing handler, so the form closes without sending.
            this.DialogResult = DialogResult.Cancel;
        }

        private void txtEmail_LostFocus(object sender, System.EventArgs e)
        {
            // The input panel is disabled when the address box loses focus and enabled again in
            // txtEmail_GotFocus.
            this.theInputPanel.Enabled = false;
        }

        private void txtEmail_GotFocus(object sender, System.EventArgs e)
        {
            this.theInputPanel.Enabled = true;
        }

        private void frmSendNote_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // None covers a close triggered by neither button and is treated like Send; only an
            // explicit Cancel skips sending.
            if (this.DialogResult == DialogResult.OK || this.DialogResult == DialogResult.None)
            {
                // An empty or whitespace-only box cancels the close with a prompt before any
                // parsing.
                if ("".Equals(this.txtEmail.Text.Trim()))
                {
                    MessageBox.Show("Please specify at least one recipient to send this note to.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    e.Cancel = true;
                    return;
                }

                // The pattern is anchored, so an entry passes only when it is an address with at most
                // spaces around it. The trimmed entry is then kept.
                System.Text.RegularExpressions.Regex emailRE = new System.Text.RegularExpressions.Regex("^\\s*\\w+([-+.]\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*\\s*$");
                // Stays null unless SendNote returns; a non-null, non-empty result is reported as
                // a partial failure.
                System.Collections.Specialized.NameValueCollection notSentTo = null;
                string emails = this.txtEmail.Text.Trim();
                string[] emailIds = emails.Split(',');
                ArrayList al = new ArrayList(emailIds);

                for (int i = 0; i < al.Count; i++)
                {
                    string anEmail = (string)al[i];

                    if (anEmail == null || anEmail.Trim() == "" || !emailRE.IsMatch(anEmail))
                    {
                        al.RemoveAt(i);
                        // Steps back after RemoveAt so the entry that shifted into slot i is still
                        // checked.
                        i--;
                    }
                    else
                    {
                        al[i] = anEmail.Trim();
                    }
                }

                emailIds = (string[])al.ToArray(typeof(string));

                // If filtering removed every entry, nothing is sent and the else branch cancels
                // the close.
                if (emailIds.Length > 0)
                {
                    try
                    {
                        // Both buttons are disabled during the blocking send so neither can be
                        // pressed again; finally re-enables them whatever the outcome.
                        this.btnSend.Enabled = false;
                        this.btnCancel.Enabled = false;

                        lblSending.Visible = true;
                        // Lets the form repaint so the sending label shows before SendNote blocks
                        // the UI thread.
                        Application.DoEvents();

                        notSentTo = SyncManager.SendNote(emailIds, noteTitle, noteText, noteColour,
                            Convert.ToString(MainForm.DatasetManager.Options["Email"]),
                            Convert.ToString(MainForm.DatasetManager.Options["Password"]));

                        // A null or empty result counts as full success, and either message leaves
                        // the close to proceed.
                        if (notSentTo != null && notSentTo.Count > 0)
                        {
                            MessageBox.Show("Failed not send the note to some recipients.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        }
                        else
                        {
                            MessageBox.Show("Successfully sent the note to all specified recipients.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        }
                    }
                    catch (System.OutOfMemoryException)
                    {
                        // Out of memory is handed to MainForm.HandleMem and, unlike other
                        // failures, does not cancel the close.
                        MainForm.HandleMem();
                    }
                    catch (System.Exception)
                    {
                        MessageBox.Show("Failed to send the note to the specified recipients.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        // Cancelling keeps the dialog open with the addresses intact so the user
                        // can retry.
                        e.Cancel = true;
                    }
                    finally
                    {
                        this.btnSend.Enabled = true;
                        this.btnCancel.Enabled = true;

                        lblSending.Visible = false;
                    }
                }
                else
                {
                    MessageBox.Show("None of the email addresses you specified seem to be valid. Please enter at least one valid email address to send this note to.", "SyncNotes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Shared Popup handler for both mnuEdit and the text box's context menu.
        /// </summary>
        private void mnuEdit_Popup(object sender, System.EventArgs e)
        {
            CheckCCPEnables();
        }

        /// <summary>
        /// Each of the Cut, Copy and Paste handlers is wired to both the main-menu and the
        /// context-menu item and acts on txtEmail.
        /// </summary>
        private void mnuCut_Click(object sender, System.EventArgs e)
        {
            this.txtEmail.Cut();
        }

        private void mnuCopy_Click(object sender, System.EventArgs e)
        {
            this.txtEmail.Copy();
        }

        private void mnuPaste_Click(object sender, System.EventArgs e)
        {
            this.txtEmail.Paste();
        }
    }
}
