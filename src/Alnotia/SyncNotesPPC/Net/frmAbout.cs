/*
 * Shows an about box: InitializeComponent lays out fixed labels and two resource images, then the
 * Load handler fills in the account email and note count from the DatasetManager reached through
 * MainForm, so that manager must be set up before the form is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Resources;

namespace Alnotia.SyncNotesPPC.Net
{
	public class frmAbout : Form
	{
		private Label lblCurAct;
		private Label lblNumNotes;
		private PictureBox pictureBox1;
		private PictureBox pictureBox2;
		private Label lblVersion;

		public frmAbout()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// The image and icon names passed to GetObject must match entries in the resources tied to
		/// the frmAbout type.
		/// </summary>
		private void InitializeComponent() 
		{
			ResourceManager resources = new ResourceManager( typeof( frmAbout ) );
			this.lblVersion = new Label();
			this.lblCurAct = new Label();
			this.lblNumNotes = new Label();
			this.pictureBox1 = new PictureBox();
			this.pictureBox2 = new PictureBox();

			this.lblVersion.Location = new Point( 128, 56 );
			this.lblVersion.Size = new Size( 104, 20 );
			this.lblVersion.Text = "Version";

			this.lblCurAct.Location = new Point( 16, 112 );
			this.lblCurAct.Size = new Size( 224, 20 );
			this.lblCurAct.Text = "Current Account:";
			this.lblCurAct.TextAlign = ContentAlignment.TopCenter;

			this.lblNumNotes.Location = new Point( 16, 152 );
			this.lblNumNotes.Size = new Size( 224, 20 );
			this.lblNumNotes.Text = "Number of notes in memory: ";
			this.lblNumNotes.TextAlign = ContentAlignment.TopCenter;

			this.pictureBox1.Image = ( (Image)( resources.GetObject( "pictureBox1.Image" ) ) );
			this.pictureBox1.Location = new Point( 8, 24 );
			this.pictureBox1.Size = new Size( 112, 56 );

			this.pictureBox2.Image = ( (Image)( resources.GetObject( "pictureBox2.Image" ) ) );
			this.pictureBox2.Location = new Point( 32, 248 );
			this.pictureBox2.Size = new Size( 176, 40 );

			this.BackColor = ColourConstants.LightYellow;
			this.ClientSize = new System.Drawing.Size( 256, 304 );
			this.Controls.Add( this.pictureBox2 );
			this.Controls.Add( this.pictureBox1 );
			this.Controls.Add( this.lblVersion );
			this.Controls.Add( this.lblNumNotes );
			this.Controls.Add( this.lblCurAct );
			this.Icon = ( (Icon)( resources.GetObject( "$this.Icon" ) ) );

			this.Text = "SyncNotes";
			this.Load += new EventHandler( frmAbout_Load );
		}

		private void frmAbout_Load( object sender, EventArgs e )
		{
			// The Options getter creates a default row if none exists, so this shows "None" before
			// an account is set.
			this.lblCurAct.Text = "Current Account: " + MainForm.DatasetManager.Options["Email"].ToString();
			// The count includes notes marked Deleted, since it reads the table and not the
			// filtered view.
			this.lblNumNotes.Text = "Number of notes in memory: " + MainForm.DatasetManager.MasterDataSet.Tables["Notes"].Rows.Count;
			this.lblVersion.Text = "Version: 1.1 - PRE";
		}
	}
}
