/*
 * Implements the options dialog of the Pocket PC notes client, which edits one DataRow of settings
 * held by MainForm.DatasetManager. On Load, InitializeOptions copies each column into a control
 * and records the loaded email and password. On Closing, the input is validated and SaveOptions
 * copies the controls back into the row and persists it. A changed email or password first runs a
 * sync with the new account, and saving happens only if that call returns without throwing.
 * Handlers enable controls only while they matter, show the soft input panel while a text box has
 * focus, and let Reset reload defaults and clear local notes before closing with OK.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using OpenNETCF.Windows.Forms;
using Alnotia.SyncNotes.Shared;
using Microsoft.WindowsCE.Forms;

namespace Alnotia.SyncNotesPPC.Net
{
	/// <summary>
	/// Options dialog. It loads its values from MainForm.DatasetManager.Options when shown and
	/// writes them back only when closing passes validation.
	/// </summary>
	public class frmOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tpgListBehaviour;
		private System.Windows.Forms.TabPage tpgThemes;
		private System.Windows.Forms.Button btnReset;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private OpenNETCF.Windows.Forms.TextBoxEx txtEmail;
		private OpenNETCF.Windows.Forms.TextBoxEx txtPassword;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label lblDoubleClick;
		private System.Windows.Forms.ComboBox cmbDefaultTheme;
		private OpenNETCF.Windows.Forms.CheckBoxEx chkRandomTheme;
		private OpenNETCF.Windows.Forms.ButtonEx btnNoteTextColour;
		private OpenNETCF.Windows.Forms.ButtonEx btnTitleTextColour;
		private OpenNETCF.Windows.Forms.ButtonEx btnNoteColour;
		private OpenNETCF.Windows.Forms.ButtonEx btnTitleBarColour;
		private System.Windows.Forms.CheckBox chkSyncOnStartup;
		/// <summary>
		/// Item 0 is "Hrs" and item 1 is "Mins", from the order they are added in
		/// InitializeComponent. InitializeOptions and SaveOptions both rely on these indices.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbFreq;
		/// <summary>
		/// Holds a count in the unit chosen in cmbFreq, not always minutes.
		/// </summary>
		private OpenNETCF.Windows.Forms.TextBoxEx txtSyncFrequency;
		private OpenNETCF.Windows.Forms.ColorDialog colorPicker;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.CheckBox chkAutoSync;
		private System.Windows.Forms.TabPage tpgSynchronize;
		/// <summary>
		/// Set by InitializeOptions on load and again after Reset. Closing compares the trimmed
		/// email box against it.
		/// </summary>
		private string initialEmail;
		private System.Windows.Forms.Label lblSyncProgress;
		/// <summary>
		/// Enabled and disabled by the shared focus handlers of the three text boxes.
		/// </summary>
		private InputPanel theInputPanel;
		private System.Windows.Forms.RadioButton rbEditInPlace;
		private System.Windows.Forms.RadioButton rbEditFullScreen;
		private System.Windows.Forms.RadioButton rbDoNothing;
		private string initialPassword;

		/// <summary>
		/// The theme combo is bound here, before Load calls InitializeOptions. That way the stored
		/// DefaultTheme index has items to select.
		/// </summary>
		public frmOptions()
		{
			InitializeComponent();
			BindDefaultThemeCombo();
		}

		/// <summary>
		/// Index 2 is the Synchronize tab, the third page added to tabControl1.
		/// </summary>
		public void ShowSyncOptions() {
			tabControl1.SelectedIndex = 2;
		}

		private void BindDefaultThemeCombo() {
			cmbDefaultTheme.DataSource=OpenNETCF.EnumEx.GetNames(typeof(NoteColour));
		}

		/// <summary>
		/// Called from Load and from btnReset_Click. The (int) unboxing casts need those columns to
		/// hold Int32 values, while the Convert calls accept other numeric types.
		/// </summary>
		private void InitializeOptions() {
			DataRow drOptions;
			drOptions = MainForm.DatasetManager.Options;
			
			SetSelectedRB((ClickAction) (int) drOptions["DoubleClickAction"]);
			// Colours are stored as ARGB integers. Color.FromArgb restores the exact value that
			// ToArgb wrote in SaveOptions.
			btnTitleBarColour.BackColor = Color.FromArgb(Convert.ToInt32(drOptions["CustomTitleBarColour"]));
			btnNoteColour.BackColor = Color.FromArgb(Convert.ToInt32(drOptions["CustomNoteColour"]));
			btnTitleTextColour.BackColor = Color.FromArgb(Convert.ToInt32(drOptions["CustomTitleTextColour"]));
			btnNoteTextColour.BackColor = Color.FromArgb(Convert.ToInt32(drOptions["CustomNoteTextColour"]));
			chkRandomTheme.Checked = Convert.ToBoolean(drOptions["RandomThemeForNewNotes"]);
			// The index matches the order of the NoteColour names bound in BindDefaultThemeCombo,
			// so the stored value is an index into that list.
			cmbDefaultTheme.SelectedIndex = (int) drOptions["DefaultTheme"];
			// The default theme applies only when new notes do not get a random theme.
			cmbDefaultTheme.Enabled = !(chkRandomTheme.Checked);

			// The chained assignment fills the box and sets the baseline for change detection in
			// one step, so both always start equal.
			txtEmail.Text = initialEmail = drOptions["Email"].ToString();
			txtPassword.Text = initialPassword = drOptions["Password"].ToString();
			chkSyncOnStartup.Checked = Convert.ToBoolean(drOptions["SyncOnStartup"]);
			chkAutoSync.Checked = Convert.ToBoolean(drOptions["AutoSync"]);
			// The frequency controls only matter when AutoSync is on, so they follow the checkbox
			// here and in chkAutoSync_CheckStateChanged.
			txtSyncFrequency.Enabled = cmbFreq.Enabled = chkAutoSync.Checked;
			// A stored 0 also passes the modulo test below and shows as 0 Hrs.
			int syncFrequencyInMinutes = Convert.ToInt32(drOptions["SyncFrequencyInMinutes"]);
			// The frequency is stored in minutes and shown in hours when it divides evenly, so 120
			// shows as 2 Hrs and 90 as 90 Mins.
			if (syncFrequencyInMinutes % (60) == 0) {
				txtSyncFrequency.Text = Convert.ToString(syncFrequencyInMinutes / 60);
				cmbFreq.SelectedIndex = 0;
			} else {
				txtSyncFrequency.Text = Convert.ToString(syncFrequencyInMinutes);
				cmbFreq.SelectedIndex = 1;
			}
		}

		/// <summary>
		/// Writes every control into the same options row, then calls Save. Convert.ToInt32 throws
		/// on text it cannot parse, and that exception reaches the caller, which in Closing is a
		/// catch that cancels the close.
		/// </summary>
		public void SaveOptions() {
			DataRow drOptions;
			drOptions = MainForm.DatasetManager.Options;
		
			
			// GetSelectedRB always returns one of the three actions, even when no radio button is
			// checked.
			drOptions["DoubleClickAction"] = GetSelectedRB();
			drOptions["CustomTitleBarColour"] = btnTitleBarColour.BackColor.ToArgb();
			drOptions["CustomNoteColour"] = btnNoteColour.BackColor.ToArgb();
			drOptions["CustomTitleTextColour"] = btnTitleTextColour.BackColor.ToArgb();
			drOptions["CustomNoteTextColour"] = btnNoteTextColour.BackColor.ToArgb();
			drOptions["RandomThemeForNewNotes"] = chkRandomTheme.Checked;
			drOptions["DefaultTheme"] = cmbDefaultTheme.SelectedIndex;

			// The email is trimmed before saving but the password is kept exactly as typed.
			drOptions["Email"] = txtEmail.Text.Trim();
			drOptions["Password"] = txtPassword.Text;
			drOptions["SyncOnStartup"] = chkSyncOnStartup.Checked;
			drOptions["AutoSync"] = chkAutoSync.Checked;
			// With AutoSync off the stored frequency is left as it was, so it reappears when
			// AutoSync is switched back on.
			if (chkAutoSync.Checked) {
				// Example: "3" with Hrs stores 180, and "45" with Mins stores 45.
				if (cmbFreq.SelectedIndex == 0) {
					// Hours are converted to minutes, so 3 Hrs is saved as 180. A blank box is
					// saved as 5 minutes.
					drOptions["SyncFrequencyInMinutes"] = (txtSyncFrequency.Text.Trim().Equals("") ? 5 : Convert.ToInt32(txtSyncFrequency.Text.Trim())*60);
				} else {
					drOptions["SyncFrequencyInMinutes"] = (txtSyncFrequency.Text.Trim().Equals("") ? 5 : Convert.ToInt32(txtSyncFrequency.Text.Trim()));
				}
			}
			// Runs only after every column above has been assigned, so the row is saved as a
			// whole.
			MainForm.DatasetManager.Save();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		///<summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		///</summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmOptions));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tpgListBehaviour = new System.Windows.Forms.TabPage();
			this.rbDoNothing = new System.Windows.Forms.RadioButton();
			this.rbEditFullScreen = new System.Windows.Forms.RadioButton();
			this.rbEditInPlace = new System.Windows.Forms.RadioButton();
			this.lblDoubleClick = new System.Windows.Forms.Label();
			this.tpgThemes = new System.Windows.Forms.TabPage();
			this.cmbDefaultTheme = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.chkRandomTheme = new OpenNETCF.Windows.Forms.CheckBoxEx();
			this.btnNoteTextColour = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnTitleTextColour = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnNoteColour = new OpenNETCF.Windows.Forms.ButtonEx();
			this.btnTitleBarColour = new OpenNETCF.Windows.Forms.ButtonEx();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tpgSynchronize = new System.Windows.Forms.TabPage();
			this.lblSyncProgress = new System.Windows.Forms.Label();
			this.chkAutoSync = new System.Windows.Forms.CheckBox();
			this.chkSyncOnStartup = new System.Windows.Forms.CheckBox();
			this.cmbFreq = new System.Windows.Forms.ComboBox();
			this.txtSyncFrequency = new OpenNETCF.Windows.Forms.TextBoxEx();
			this.txtPassword = new OpenNETCF.Windows.Forms.TextBoxEx();
			this.txtEmail = new OpenNETCF.Windows.Forms.TextBoxEx();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnReset = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.colorPicker = new OpenNETCF.Windows.Forms.ColorDialog();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.theInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tpgListBehaviour);
			this.tabControl1.Controls.Add(this.tpgThemes);
			this.tabControl1.Controls.Add(this.tpgSynchronize);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(234, 224);
			// 
			// tpgListBehaviour
			// 
			this.tpgListBehaviour.Controls.Add(this.rbDoNothing);
			this.tpgListBehaviour.Controls.Add(this.rbEditFullScreen);
			this.tpgListBehaviour.Controls.Add(this.rbEditInPlace);
			this.tpgListBehaviour.Controls.Add(this.lblDoubleClick);
			this.tpgListBehaviour.Location = new System.Drawing.Point(4, 4);
			this.tpgListBehaviour.Size = new System.Drawing.Size(226, 198);
			this.tpgListBehaviour.Text = "List behaviour";
			// 
			// rbDoNothing
			// 
			this.rbDoNothing.Location = new System.Drawing.Point(40, 128);
			this.rbDoNothing.Text = "Do Nothing";
			// 
			// rbEditFullScreen
			// 
			this.rbEditFullScreen.Location = new System.Drawing.Point(40, 96);
			this.rbEditFullScreen.Size = new System.Drawing.Size(112, 20);
			this.rbEditFullScreen.Text = "Edit Fullscreen";
			// 
			// rbEditInPlace
			// 
			this.rbEditInPlace.Location = new System.Drawing.Point(40, 64);
			this.rbEditInPlace.Text = "Edit In Place";
			// 
			// lblDoubleClick
			// 
			this.lblDoubleClick.Location = new System.Drawing.Point(9, 16);
			this.lblDoubleClick.Size = new System.Drawing.Size(208, 32);
			this.lblDoubleClick.Text = "Tapping on an selected note in the list should :";
			// 
			// tpgThemes
			// 
			this.tpgThemes.Controls.Add(this.cmbDefaultTheme);
			this.tpgThemes.Controls.Add(this.label10);
			this.tpgThemes.Controls.Add(this.chkRandomTheme);
			this.tpgThemes.Controls.Add(this.btnNoteTextColour);
			this.tpgThemes.Controls.Add(this.btnTitleTextColour);
			this.tpgThemes.Controls.Add(this.btnNoteColour);
			this.tpgThemes.Controls.Add(this.btnTitleBarColour);
			this.tpgThemes.Controls.Add(this.label9);
			this.tpgThemes.Controls.Add(this.label8);
			this.tpgThemes.Controls.Add(this.label7);
			this.tpgThemes.Controls.Add(this.label6);
			this.tpgThemes.Controls.Add(this.label5);
			this.tpgThemes.Location = new System.Drawing.Point(4, 4);
			this.tpgThemes.Size = new System.Drawing.Size(226, 198);
			this.tpgThemes.Text = "Themes";
			// 
			// cmbDefaultTheme
			// 
			this.cmbDefaultTheme.Location = new System.Drawing.Point(104, 168);
			this.cmbDefaultTheme.Size = new System.Drawing.Size(100, 20);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 168);
			this.label10.Size = new System.Drawing.Size(88, 20);
			this.label10.Text = "Default theme";
			// 
			// chkRandomTheme
			// 
			this.chkRandomTheme.AutoCheck = true;
			this.chkRandomTheme.BackColor = System.Drawing.Color.White;
			this.chkRandomTheme.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.chkRandomTheme.Checked = false;
			this.chkRandomTheme.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.chkRandomTheme.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.chkRandomTheme.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkRandomTheme.Location = new System.Drawing.Point(8, 136);
			this.chkRandomTheme.Size = new System.Drawing.Size(200, 20);
			this.chkRandomTheme.Text = "Random theme for new notes";
			this.chkRandomTheme.TextColor = System.Drawing.SystemColors.ControlText;
			this.chkRandomTheme.CheckStateChanged += new System.EventHandler(this.chkRandomTheme_CheckStateChanged);
			// 
			// btnNoteTextColour
			// 
			this.btnNoteTextColour.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
			this.btnNoteTextColour.Location = new System.Drawing.Point(160, 104);
			this.btnNoteTextColour.Size = new System.Drawing.Size(40, 23);
			this.btnNoteTextColour.Click += new System.EventHandler(this.btnColour_Click);
			// 
			// btnTitleTextColour
			// 
			this.btnTitleTextColour.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
			this.btnTitleTextColour.Location = new System.Drawing.Point(160, 80);
			this.btnTitleTextColour.Size = new System.Drawing.Size(40, 23);
			this.btnTitleTextColour.Click += new System.EventHandler(this.btnColour_Click);
			// 
			// btnNoteColour
			// 
			this.btnNoteColour.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
			this.btnNoteColour.Location = new System.Drawing.Point(160, 56);
			this.btnNoteColour.Size = new System.Drawing.Size(40, 23);
			this.btnNoteColour.Click += new System.EventHandler(this.btnColour_Click);
			// 
			// btnTitleBarColour
			// 
			this.btnTitleBarColour.ImageAlign = OpenNETCF.Drawing.ContentAlignment.MiddleCenter;
			this.btnTitleBarColour.Location = new System.Drawing.Point(160, 32);
			this.btnTitleBarColour.Size = new System.Drawing.Size(40, 23);
			this.btnTitleBarColour.Click += new System.EventHandler(this.btnColour_Click);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 104);
			this.label9.Size = new System.Drawing.Size(112, 20);
			this.label9.Text = "Note text colour";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 80);
			this.label8.Size = new System.Drawing.Size(112, 20);
			this.label8.Text = "Title bar text colour";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 56);
			this.label7.Text = "Note colour";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 32);
			this.label6.Text = "Title bar colour";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 8);
			this.label5.Size = new System.Drawing.Size(168, 20);
			this.label5.Text = "Custom theme settings";
			// 
			// tpgSynchronize
			// 
			this.tpgSynchronize.Controls.Add(this.lblSyncProgress);
			this.tpgSynchronize.Controls.Add(this.chkAutoSync);
			this.tpgSynchronize.Controls.Add(this.chkSyncOnStartup);
			this.tpgSynchronize.Controls.Add(this.cmbFreq);
			this.tpgSynchronize.Controls.Add(this.txtSyncFrequency);
			this.tpgSynchronize.Controls.Add(this.txtPassword);
			this.tpgSynchronize.Controls.Add(this.txtEmail);
			this.tpgSynchronize.Controls.Add(this.label3);
			this.tpgSynchronize.Controls.Add(this.label2);
			this.tpgSynchronize.Controls.Add(this.label1);
			this.tpgSynchronize.Location = new System.Drawing.Point(4, 4);
			this.tpgSynchronize.Size = new System.Drawing.Size(226, 198);
			this.tpgSynchronize.Text = "Synchronize";
			// 
			// lblSyncProgress
			// 
			this.lblSyncProgress.Location = new System.Drawing.Point(8, 160);
			this.lblSyncProgress.Size = new System.Drawing.Size(200, 32);
			this.lblSyncProgress.Text = "Trying to synchronize with new user info...";
			this.lblSyncProgress.Visible = false;
			// 
			// chkAutoSync
			// 
			this.chkAutoSync.Location = new System.Drawing.Point(8, 136);
			this.chkAutoSync.Size = new System.Drawing.Size(104, 20);
			this.chkAutoSync.Text = "Autosync every";
			this.chkAutoSync.CheckStateChanged += new System.EventHandler(this.chkAutoSync_CheckStateChanged);
			// 
			// chkSyncOnStartup
			// 
			this.chkSyncOnStartup.Location = new System.Drawing.Point(8, 104);
			this.chkSyncOnStartup.Size = new System.Drawing.Size(120, 20);
			this.chkSyncOnStartup.Text = "Sync on startup";
			// 
			// cmbFreq
			// 
			this.cmbFreq.Items.Add("Hrs");
			this.cmbFreq.Items.Add("Mins");
			this.cmbFreq.Location = new System.Drawing.Point(168, 136);
			this.cmbFreq.Size = new System.Drawing.Size(48, 22);
			// 
			// txtSyncFrequency
			// 
			this.txtSyncFrequency.Location = new System.Drawing.Point(120, 136);
			this.txtSyncFrequency.Size = new System.Drawing.Size(40, 20);
			this.txtSyncFrequency.Text = "";
			this.txtSyncFrequency.LostFocus += new System.EventHandler(this.txts_LostFocus);
			this.txtSyncFrequency.GotFocus += new System.EventHandler(this.txts_GotFocus);
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(80, 72);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Text = "";
			this.txtPassword.LostFocus += new System.EventHandler(this.txts_LostFocus);
			this.txtPassword.GotFocus += new System.EventHandler(this.txts_GotFocus);
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(80, 48);
			this.txtEmail.Text = "";
			this.txtEmail.LostFocus += new System.EventHandler(this.txts_LostFocus);
			this.txtEmail.GotFocus += new System.EventHandler(this.txts_GotFocus);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Size = new System.Drawing.Size(64, 20);
			this.label3.Text = "Password";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Size = new System.Drawing.Size(64, 20);
			this.label2.Text = "Email";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(216, 32);
			this.label1.Text = "Enter the email and password you used to register with SyncNotes";
			// 
			// btnReset
			// 
			this.btnReset.Location = new System.Drawing.Point(5, 232);
			this.btnReset.Text = "Reset";
			this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(81, 232);
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(157, 232);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// colorPicker
			// 
			this.colorPicker.AllowFullOpen = false;
			this.colorPicker.Color = System.Drawing.Color.White;
			this.colorPicker.CustomColors = new int[] {
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216,
														  -16777216};
			// 
			// frmOptions
			// 
			this.ClientSize = new System.Drawing.Size(234, 279);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btnReset);
			this.Controls.Add(this.tabControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Text = "SyncNotes";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmOptions_Closing);
			this.Load += new System.EventHandler(this.frmOptions_Load);

		}
		#endregion

		private void frmOptions_Load(object sender, System.EventArgs e)
		{
			// Restricts the frequency box to numeric input. This is set before InitializeOptions
			// fills the box.
			txtSyncFrequency.Style = TextBoxStyle.Numeric;
			InitializeOptions();
		}

		/// <summary>
		/// Repeats the rule from InitializeOptions, so the combo follows the checkbox while the
		/// user edits.
		/// </summary>
		private void chkRandomTheme_CheckStateChanged(object sender, System.EventArgs e)
		{
			cmbDefaultTheme.Enabled = !(chkRandomTheme.Checked);
		}

		private void btOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal form. This raises Closing, where validation
			// can still cancel the close.
			this.DialogResult=DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Closing sees Cancel and skips both validation and saving.
			this.DialogResult=DialogResult.Cancel;
		}

		/// <summary>
		/// Shared by all four colour buttons. The clicked button's colour seeds the picker and
		/// receives the result.
		/// </summary>
		private void btnColour_Click(object sender, System.EventArgs e)
		{
			// The handler is only wired to the four ButtonEx colour buttons, so the cast below
			// matches every sender it receives.
			if (sender != null) {
				ButtonEx btnTarget = (ButtonEx) sender;
				colorPicker.Color=btnTarget.BackColor;
				colorPicker.ShowDialog();
				// The result is applied whatever the dialog returns. Closing the picker unchanged
				// keeps the colour that was seeded.
				btnTarget.BackColor=colorPicker.Color;
			}
		}

		/// <summary>
		/// The checks run in order: blank account, blank frequency, zero frequency, then save. The
		/// first failing check shows its message and cancels the close.
		/// </summary>
		private void frmOptions_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Validation and saving run when OK was pressed and also when the form closes with no
			// result set; Cancel closes without saving anything.
			if (this.DialogResult==DialogResult.OK || this.DialogResult==DialogResult.None) {
				// Both values are trimmed for this test, so a password made only of spaces is
				// refused even though SaveOptions stores the password untrimmed.
				if (txtEmail.Text.Trim().Equals("") || txtPassword.Text.Trim().Equals("")) {
					MessageBox.Show("Cannot leave username or password blank.","SyncNotes",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
					e.Cancel=true;
				} else if (chkAutoSync.Checked && txtSyncFrequency.Text.Trim().Equals("")) {
					MessageBox.Show("Please specify the AutoSync frequency, or disable the AutoSync.","SyncNotes",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
					e.Cancel=true;
				} else if (chkAutoSync.Checked && Convert.ToInt32(txtSyncFrequency.Text.Trim())==0) {
					MessageBox.Show("Please specify a valid AutoSync frequency greater than 0.","SyncNotes",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
					e.Cancel=true;
				} else {
					// initialEmail and initialPassword hold the account as loaded, so a changed account is
					// checked against the server before anything is stored. If the sync throws, the close
					// is cancelled and the options stay unsaved.
					bool accountChanged = (!(txtEmail.Text.Trim().Equals(initialEmail)) || !txtPassword.Text.Equals(initialPassword));
					if (accountChanged) {
						try {
							try {
								lblSyncProgress.Visible=true;
								btOK.Enabled = btnReset.Enabled = btnCancel.Enabled=false;
								// Lets the progress label and the disabled buttons repaint before
								// the blocking sync call.
								Application.DoEvents();

								// The sync uses the same trimmed email and untrimmed password that
								// are about to be saved.
								Sync.SyncManager.StartSync(MainForm.DatasetManager.MasterDataSet.Tables["Notes"], null, txtEmail.Text.Trim(), txtPassword.Text);

								// Reached only if StartSync returns normally. An exception from
								// SaveOptions itself also lands in the general catch below and is
								// reported as a sync failure.
								SaveOptions();
							} catch (OutOfMemoryException) {
								// The close is not cancelled here, so the form closes with nothing
								// saved.
								MainForm.HandleMem();
							} catch {
								MessageBox.Show("Failed to synchronize with the supplied user information. Please check your Email and Password, and ensure that you are connected to the internet.","SyncNotes",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
								e.Cancel=true;
							}
						} finally {
							// Runs on success and on failure alike, so a cancelled close leaves
							// the form usable again.
							lblSyncProgress.Visible=false;
							btOK.Enabled = btnReset.Enabled = btnCancel.Enabled=true;
						}
					} else {
						try {
							// The account is unchanged, so the options are saved without
							// contacting the server.
							SaveOptions();
						} catch(OutOfMemoryException) {
							MainForm.HandleMem();
						}catch {
							MessageBox.Show("Failed to save options.","SyncNotes",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
							e.Cancel=true;
						}
					}
				}
			}
		}

		private void chkAutoSync_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Applies the same rule as InitializeOptions each time the checkbox changes.
			txtSyncFrequency.Enabled = cmbFreq.Enabled = chkAutoSync.Checked;
		}

		private void btnReset_Click(object sender, System.EventArgs e)
		{
			// Button2 makes No the default answer, so an accidental confirm does not wipe the
			// notes.
			if (MessageBox.Show("This will reset all your options and remove all your notes from this computer. Are you sure?","SyncNotes",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)==DialogResult.Yes) {
				// Order matters. Defaults are written first, and InitializeOptions then reloads
				// the controls from them and resets initialEmail. Because of that, the OK result
				// below saves the defaults without a sync check.
				MainForm.DatasetManager.InitializeDefaultOptions();
				InitializeOptions();
				// Local notes are removed only after the user answers Yes.
				MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Rows.Clear();
				// Closing through OK sends the reset values down the same validation and save path
				// as the OK button.
				this.DialogResult=DialogResult.OK;
			}
		}

		/// <summary>
		/// The input panel is shown while one of the text boxes has focus and hidden again on
		/// LostFocus.
		/// </summary>
		private void txts_GotFocus(object sender, System.EventArgs e)
		{
			theInputPanel.Enabled = true;
		}

		private void txts_LostFocus(object sender, System.EventArgs e)
		{
			theInputPanel.Enabled = false;
		}

		/// <summary>
		/// When no radio button is checked this falls back to EditInPlace.
		/// </summary>
		private ClickAction GetSelectedRB() {
			// If more than one button were checked, DoNothing would win over EditFullScreen, which
			// would win over EditInPlace.
			if (rbDoNothing.Checked) {
				return ClickAction.DoNothing;
			} else if (rbEditFullScreen.Checked) {
				return ClickAction.EditFullScreen;
			} else if (rbEditInPlace.Checked) {
				return ClickAction.EditInPlace;
			} else {
				return ClickAction.EditInPlace;
			}
		}

		/// <summary>
		/// An action outside the three leaves every button unchecked. GetSelectedRB then reports
		/// EditInPlace, so the next save stores EditInPlace.
		/// </summary>
		private void SetSelectedRB(ClickAction action) {
			// Exactly one button ends up checked for each of the three known actions.
			rbEditInPlace.Checked = (action==ClickAction.EditInPlace);
			rbDoNothing.Checked = (action==ClickAction.DoNothing);
			rbEditFullScreen.Checked = (action==ClickAction.EditFullScreen);
		}
	}
}
