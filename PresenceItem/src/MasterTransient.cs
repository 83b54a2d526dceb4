/*
 * A user control that shows and edits the local user's presence: status, message, still picture
 * and a video frame. The presence's Nimbus value gates each part: 90 or more shows video, 60 or
 * more the picture, and 24 or more enables the message and status, otherwise placeholders appear.
 * The constructor draws the view and subscribes to the presence's change events, which Dispose
 * removes again. Edits flow back to the presence through the status combo, the message box and the
 * picture file chooser.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PresenceItem
{
	/// <summary>
	/// Summary description for MasterTransient.
	/// </summary>
	public class MasterTransient : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox statusCombo;
		private System.Windows.Forms.RichTextBox messageBox;
		private System.Windows.Forms.Panel picturePanel;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.PictureBox videoBox;
		private System.Windows.Forms.Label videoLbl;
		private System.Windows.Forms.Label pictureLbl;
		private System.Windows.Forms.Button changePictureBtn;

		/// <summary>
		/// The presence shown and edited here; the control reads all state from it and writes edits
		/// straight back.
		/// </summary>
		private PresenceItem presence;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MasterTransient(PresenceItem presence)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.presence = presence;
			RefreshView();
			this.presence.ImageChanged += new EventHandler(presence_ImageChanged);
			this.presence.PictureChanged += new EventHandler(presence_PictureChanged);
			this.presence.NimbusChanged += new EventHandler(presence_NimbusChanged);
			this.presence.StatusChanged += new EventHandler(presence_StatusChanged);
			this.Paint+=new PaintEventHandler(MasterTransient_Paint);
		}

		/// <summary>
		/// Rebuilds every part from the current Nimbus; at 70, for example, the picture shows,
		/// video is replaced by "No Video", and message and status are editable.
		/// </summary>
		private void RefreshView() {
			if (this.presence.Nimbus >= 90) {
				this.videoBox.Enabled = true;
				this.videoLbl.Visible = false;
				
				
				// The old frame is kept until the box holds the new one, then disposed, so
				// repeated refreshes do not pile up undisposed images.
				System.Drawing.Image i = this.videoBox.Image;
				this.videoBox.Image = this.presence.GetImage(this.videoBox.Size);
				if (i!=null) i.Dispose();
			} else {
				this.videoBox.Enabled = false;
				this.videoLbl.Visible = true;
			}
			if (this.presence.Nimbus >= 60 ) {
				this.pictureBox.Enabled = true;
				this.pictureLbl.Visible = false;
				this.pictureBox.Image = this.presence.GetPicture(this.pictureBox.Size);
			} else {
				this.pictureBox.Enabled = false;
				this.pictureLbl.Visible = true;			
			}
			// Both branches assign Text, which raises messageBox_TextChanged. Only the enabled box
			// writes its text back to presence.Message, so the placeholder never replaces it.
			if (this.presence.Nimbus >= 24) {
				this.messageBox.Enabled = true;
				this.messageBox.Text = this.presence.Message;
			} else {
				this.messageBox.Enabled = false;
				this.messageBox.Text = "No Message";
			}
			if (this.presence.Nimbus >= 24) {
				this.statusCombo.Enabled = true;
				this.statusCombo.Text = this.presence.Status;
			} else {
				this.statusCombo.Text = "No Status";
				this.statusCombo.Enabled = false;
			}

		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Delegates compare equal by target and method, so these fresh delegates remove
				// the ones added in the constructor; this stops the presence from calling into a
				// disposed control and from keeping it referenced.
				this.presence.ImageChanged -= new EventHandler(presence_ImageChanged);
				this.presence.PictureChanged -= new EventHandler(presence_PictureChanged);
				this.presence.NimbusChanged -= new EventHandler(presence_NimbusChanged);
				this.presence.StatusChanged -= new EventHandler(presence_StatusChanged);
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.statusCombo = new System.Windows.Forms.ComboBox();
			this.messageBox = new System.Windows.Forms.RichTextBox();
			this.picturePanel = new System.Windows.Forms.Panel();
			this.pictureLbl = new System.Windows.Forms.Label();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.changePictureBtn = new System.Windows.Forms.Button();
			this.videoBox = new System.Windows.Forms.PictureBox();
			this.videoLbl = new System.Windows.Forms.Label();
			this.picturePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusCombo
			// 
			this.statusCombo.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusCombo.Items.AddRange(new object[] {
															 "Online",
															 "Away",
															 "Busy",
															 "Be Right Back",
															 "Out to Lunch",
															 "On the Phone"});
			this.statusCombo.Location = new System.Drawing.Point(0, 0);
			this.statusCombo.Name = "statusCombo";
			this.statusCombo.Size = new System.Drawing.Size(150, 21);
			this.statusCombo.TabIndex = 0;
			this.statusCombo.Text = "Online";
			this.statusCombo.KeyUp += new System.Windows.Forms.KeyEventHandler(this.statusCombo_KeyUp);
			this.statusCombo.SelectedIndexChanged += new System.EventHandler(this.statusCombo_SelectedIndexChanged);
			// 
			// messageBox
			// 
			this.messageBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.messageBox.Location = new System.Drawing.Point(0, 118);
			this.messageBox.Name = "messageBox";
			this.messageBox.Size = new System.Drawing.Size(150, 32);
			this.messageBox.TabIndex = 1;
			this.messageBox.Text = "<message>";
			this.messageBox.TextChanged += new System.EventHandler(this.messageBox_TextChanged);
			// 
			// picturePanel
			// 
			this.picturePanel.Controls.Add(this.pictureLbl);
			this.picturePanel.Controls.Add(this.pictureBox);
			this.picturePanel.Controls.Add(this.changePictureBtn);
			this.picturePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.picturePanel.Location = new System.Drawing.Point(0, 21);
			this.picturePanel.Name = "picturePanel";
			this.picturePanel.Size = new System.Drawing.Size(75, 97);
			this.picturePanel.TabIndex = 2;
			// 
			// pictureLbl
			// 
			this.pictureLbl.Location = new System.Drawing.Point(8, 32);
			this.pictureLbl.Name = "pictureLbl";
			this.pictureLbl.Size = new System.Drawing.Size(64, 23);
			this.pictureLbl.TabIndex = 1;
			this.pictureLbl.Text = "No Picture";
			this.pictureLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pictureBox
			// 
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Location = new System.Drawing.Point(0, 0);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(75, 74);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			// 
			// changePictureBtn
			// 
			this.changePictureBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.changePictureBtn.Location = new System.Drawing.Point(0, 74);
			this.changePictureBtn.Name = "changePictureBtn";
			this.changePictureBtn.TabIndex = 2;
			this.changePictureBtn.Text = "Change...";
			this.changePictureBtn.Click += new System.EventHandler(this.changePictureBtn_Click);
			// 
			// videoBox
			// 
			this.videoBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.videoBox.Location = new System.Drawing.Point(75, 21);
			this.videoBox.Name = "videoBox";
			this.videoBox.Size = new System.Drawing.Size(75, 97);
			this.videoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.videoBox.TabIndex = 3;
			this.videoBox.TabStop = false;
			this.videoBox.Click += new System.EventHandler(this.videoBox_Click);
			// 
			// videoLbl
			// 
			this.videoLbl.Location = new System.Drawing.Point(80, 53);
			this.videoLbl.Name = "videoLbl";
			this.videoLbl.Size = new System.Drawing.Size(64, 23);
			this.videoLbl.TabIndex = 4;
			this.videoLbl.Text = "No Video";
			this.videoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// MasterTransient
			// 
			this.BackColor = System.Drawing.Color.Plum;
			this.Controls.Add(this.videoLbl);
			this.Controls.Add(this.videoBox);
			this.Controls.Add(this.picturePanel);
			this.Controls.Add(this.messageBox);
			this.Controls.Add(this.statusCombo);
			this.Name = "MasterTransient";
			this.picturePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Below the video threshold the frame is left as RefreshView set it, since the box is
		/// disabled behind its label.
		/// </summary>
		private void presence_ImageChanged(object sender, EventArgs e) {
			if (this.presence.Nimbus >= 90) {
				System.Drawing.Image i = this.videoBox.Image;
				this.videoBox.Image = this.presence.GetImage(this.videoBox.Size);
				if (i!=null) i.Dispose();
			}
		}

		private void presence_PictureChanged(object sender, EventArgs e) {
			if (this.presence.Nimbus >= 60) this.pictureBox.Image = this.presence.GetPicture(this.pictureBox.Size);
		}

		private void presence_NimbusChanged(object sender, EventArgs e) {
			RefreshView();		
		}

		private void statusCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Picking an entry publishes it immediately.
			this.presence.Status = statusCombo.SelectedItem.ToString();
		}

		private void statusCombo_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Typed status text is published only on Enter, so partial words are not sent on every
			// keystroke.
			if (e.KeyCode==Keys.Enter) this.presence.Status = statusCombo.Text;
		}

		private void messageBox_TextChanged(object sender, System.EventArgs e)
		{
			// Each keystroke in the enabled box updates the message.
			if (this.messageBox.Enabled) this.presence.Message = this.messageBox.Text;
		}

		private void presence_StatusChanged(object sender, EventArgs e) {
			// Online keeps the control's Plum background behind picture and video; any other
			// status greys them.
			if (this.presence.Status=="Online") {
				this.pictureBox.BackColor = Color.Plum;
				this.pictureLbl.BackColor = Color.Plum;
				this.videoBox.BackColor = Color.Plum;
				this.videoLbl.BackColor = Color.Plum;
			} else {
				this.pictureBox.BackColor = Color.Gray;
				this.pictureLbl.BackColor = Color.Gray;
				this.videoBox.BackColor = Color.Gray;
				this.videoLbl.BackColor = Color.Gray;
			}		
		}

		private void changePictureBtn_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			// Exceptions from SetPicture are caught and shown as a format message, leaving the
			// current picture in place.
			if (DialogResult.OK == ofd.ShowDialog()) {
				try {
					presence.SetPicture(ofd.FileName);
				} catch {
					string mes = "There was an error trying to load your file.\n\nCurrently only JPEG, PNG, and BMP files are supported. Check that your file is one of these formats.";
					MessageBox.Show(mes, "Error loading picture file.");
				} 
			}		
			// The dialog is disposed on both paths, whether a file was chosen or not.
			ofd.Dispose();
		}

		private void videoBox_Click(object sender, EventArgs e)
		{
			// The camera refresh is gated by Awareness, not Nimbus, and happens only at 90 or
			// more.
			if (this.presence.Awareness >= 90) presence.UpdateCamera();		
		}

		private void MasterTransient_Paint(object sender, PaintEventArgs e) {
			// The first paint moves focus to the message box and selects its text, so typing
			// replaces the message. Later repaints leave the user's focus alone.
			this.Paint-=new PaintEventHandler(MasterTransient_Paint);
			this.Focus();
			this.messageBox.Focus();
			this.messageBox.SelectAll();
		}
	}
}
