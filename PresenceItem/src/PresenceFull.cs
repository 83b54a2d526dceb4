/*
 * Shows one person's presence at five levels of detail side by side (activity bar, status,
 * message, static picture, webcam snapshot) and greys out the levels the nimbus value does not
 * reach. The constructor builds the controls, loads three shared status icons, fills every level
 * with InitValues and then lets RefreshView hide or clear what lies above the current nimbus band.
 * After that the form follows the PresenceItem through five change events, and Dispose removes
 * them again. The slider works on nimbus with an offset of 15. Status icons are shared and kept
 * for the form's lifetime, while each webcam image is disposed as soon as it is replaced.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace PresenceItem
{
	/// <summary>
	/// Holds no presence data of its own: every handler reads the current values back from presence
	/// rather than from event arguments.
	/// </summary>
	public class PresenceFull : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel NimbusPanel;
		private System.Windows.Forms.TrackBar nimbusSlider;
		private System.Windows.Forms.Label nimbusLbl;
		private System.Windows.Forms.Panel activePanel;
		private System.Windows.Forms.Label activeLbl;
		private System.Windows.Forms.Label activeExpLbl;
		private System.Windows.Forms.Panel statusPanel;
		private System.Windows.Forms.Panel statusPresencePanel;
		private System.Windows.Forms.Label nameStatusLbl;
		private System.Windows.Forms.Label statusExpLbl;
		private System.Windows.Forms.Panel messagePanel;
		private System.Windows.Forms.Panel messagePresencePanel;
		private System.Windows.Forms.Label nameMessageLbl;
		private System.Windows.Forms.Label messageMessageLbl;
		private System.Windows.Forms.Label messageExpLbl;
		private System.Windows.Forms.Panel picturePanel;
		private System.Windows.Forms.Panel picturePresencePanel;
		private System.Windows.Forms.Label messagePictureLbl;
		private System.Windows.Forms.PictureBox picturePictureBox;
		private System.Windows.Forms.Panel videoPanel;
		private System.Windows.Forms.Panel videoPresencePanel;
		private System.Windows.Forms.Label namePictureLbl;
		private System.Windows.Forms.Label nameVideoLbl;
		private System.Windows.Forms.Label messageVideoLbl;
		private System.Windows.Forms.PictureBox videoPictureBox;
		private System.Windows.Forms.Label pictureExpLbl;
		private System.Windows.Forms.Label videoExpLbl;
		/// <summary>
		/// The model being shown. Its events stay subscribed from the constructor until Dispose.
		/// </summary>
		private PresenceItem presence;
		private System.Windows.Forms.PictureBox statusStatusPictureBox;
		private System.Windows.Forms.Panel messageNameStatusPanel;
		private System.Windows.Forms.PictureBox messageStatusPictureBox;
		private System.Windows.Forms.Panel pictureNameStatusPanel;
		private System.Windows.Forms.PictureBox pictureStatusPictureBox;
		private System.Windows.Forms.Panel videoNameStatusPanel;
		private System.Windows.Forms.PictureBox videoStatusPictureBox;
		private Color defaultColour;
		/// <summary>
		/// Loaded once in the constructor and handed to several picture boxes at a time, so they
		/// are disposed only in Dispose.
		/// </summary>
		private Image onlinePicture;
		private Image awayPicture;
		private Image busyPicture;

	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PresenceFull(PresenceItem presence)
		{
			// Must run first, because every later step writes to controls it creates.
			InitializeComponent();

			this.presence = presence;
			this.defaultColour = Color.Ivory;

			this.Text = presence.OwnerName + " (" + presence.PlaceName + ")";

			// The icon bitmaps are read from the assembly's own folder. Image.FromFile throws if
			// one is missing and keeps the file locked while the image is alive.
			string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
			DirectoryInfo dirInfo = Directory.GetParent(filePath);
			string onlinePath = Path.Combine(dirInfo.FullName, "./online.bmp");
			this.onlinePicture = Image.FromFile(onlinePath);
			string awayPath = Path.Combine(dirInfo.FullName, "./away.bmp");
			this.awayPicture = Image.FromFile(awayPath);
			string busyPath = Path.Combine(dirInfo.FullName, "./busy.bmp");
			this.busyPicture = Image.FromFile(busyPath);

			// Only the master sees the slider. For others it stays hidden at its default position.
			if (this.presence.Master)
				this.nimbusSlider.Value = this.presence.Nimbus - 15;
			else
				this.NimbusPanel.Visible = false;

			// InitValues fills all four levels whatever the nimbus, and RefreshView then clears
			// and greys the levels above the band. Swapping the two calls would leave hidden
			// levels showing data.
			InitValues();
			RefreshView();

			// Subscribing only after the first fill means no handler runs against half-set
			// controls.
			this.presence.NimbusChanged += new System.EventHandler(this.presence_NimbusChanged);
			this.presence.StatusChanged += new System.EventHandler(this.presence_StatusChanged);
			this.presence.MessageChanged += new System.EventHandler(this.presence_MessageChanged);
			this.presence.PictureChanged += new System.EventHandler(this.presence_PictureChanged);
			this.presence.ImageChanged += new System.EventHandler(this.presence_ImageChanged);
		}

		private void InitValues()
		{
			SetName(this.presence.OwnerName);
			SetStatus(this.presence.Status);
			SetMessage(this.presence.Message);

			// Each fetch asks for an image sized to its picture box.
			this.picturePictureBox.Image = this.presence.GetPicture(this.picturePictureBox.Size);

			// The previous webcam image is kept so it can be disposed once the new one is in
			// place.
			Image p = this.videoPictureBox.Image;
			this.videoPictureBox.Image = this.presence.GetImage(this.videoPictureBox.Size);
			if ( p != null )
				p.Dispose();
		}

		/// <summary>
		/// The name is written to all four levels, shown or not, so it is already correct when a
		/// level is revealed.
		/// </summary>
		private void SetName(string name)
		{
			this.nameStatusLbl.Text = name;
			this.nameMessageLbl.Text = name;
			this.namePictureLbl.Text = name;
			this.nameVideoLbl.Text = name;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
					components.Dispose();

				// A fresh delegate with the same target and method removes the subscription made
				// in the constructor. Without this step the presence object keeps the form
				// reachable and calls into disposed controls.
				this.presence.NimbusChanged -= new System.EventHandler(this.presence_NimbusChanged);
				this.presence.StatusChanged -= new System.EventHandler(this.presence_StatusChanged);
				this.presence.MessageChanged -= new System.EventHandler(this.presence_MessageChanged);
				this.presence.PictureChanged -= new System.EventHandler(this.presence_PictureChanged);
				this.presence.ImageChanged -= new System.EventHandler(this.presence_ImageChanged);

				// Disposed after the event handlers are gone, so no handler can hand these icons
				// to a picture box afterwards.
				this.onlinePicture.Dispose();
				this.awayPicture.Dispose();
				this.busyPicture.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.NimbusPanel = new System.Windows.Forms.Panel();
			this.nimbusLbl = new System.Windows.Forms.Label();
			this.nimbusSlider = new System.Windows.Forms.TrackBar();
			this.activePanel = new System.Windows.Forms.Panel();
			this.activeLbl = new System.Windows.Forms.Label();
			this.activeExpLbl = new System.Windows.Forms.Label();
			this.statusPanel = new System.Windows.Forms.Panel();
			this.statusExpLbl = new System.Windows.Forms.Label();
			this.statusPresencePanel = new System.Windows.Forms.Panel();
			this.nameStatusLbl = new System.Windows.Forms.Label();
			this.statusStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.messagePanel = new System.Windows.Forms.Panel();
			this.messageExpLbl = new System.Windows.Forms.Label();
			this.messagePresencePanel = new System.Windows.Forms.Panel();
			this.messageMessageLbl = new System.Windows.Forms.Label();
			this.messageNameStatusPanel = new System.Windows.Forms.Panel();
			this.nameMessageLbl = new System.Windows.Forms.Label();
			this.messageStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.picturePanel = new System.Windows.Forms.Panel();
			this.pictureExpLbl = new System.Windows.Forms.Label();
			this.picturePresencePanel = new System.Windows.Forms.Panel();
			this.picturePictureBox = new System.Windows.Forms.PictureBox();
			this.pictureNameStatusPanel = new System.Windows.Forms.Panel();
			this.namePictureLbl = new System.Windows.Forms.Label();
			this.pictureStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.messagePictureLbl = new System.Windows.Forms.Label();
			this.videoPanel = new System.Windows.Forms.Panel();
			this.videoExpLbl = new System.Windows.Forms.Label();
			this.videoPresencePanel = new System.Windows.Forms.Panel();
			this.videoPictureBox = new System.Windows.Forms.PictureBox();
			this.videoNameStatusPanel = new System.Windows.Forms.Panel();
			this.nameVideoLbl = new System.Windows.Forms.Label();
			this.videoStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.messageVideoLbl = new System.Windows.Forms.Label();
			this.NimbusPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nimbusSlider)).BeginInit();
			this.activePanel.SuspendLayout();
			this.statusPanel.SuspendLayout();
			this.statusPresencePanel.SuspendLayout();
			this.messagePanel.SuspendLayout();
			this.messagePresencePanel.SuspendLayout();
			this.messageNameStatusPanel.SuspendLayout();
			this.picturePanel.SuspendLayout();
			this.picturePresencePanel.SuspendLayout();
			this.pictureNameStatusPanel.SuspendLayout();
			this.videoPanel.SuspendLayout();
			this.videoPresencePanel.SuspendLayout();
			this.videoNameStatusPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// NimbusPanel
			// 
			this.NimbusPanel.Controls.Add(this.nimbusLbl);
			this.NimbusPanel.Controls.Add(this.nimbusSlider);
			this.NimbusPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.NimbusPanel.Location = new System.Drawing.Point(0, 229);
			this.NimbusPanel.Name = "NimbusPanel";
			this.NimbusPanel.Size = new System.Drawing.Size(440, 56);
			this.NimbusPanel.TabIndex = 0;
			// 
			// nimbusLbl
			// 
			this.nimbusLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nimbusLbl.Location = new System.Drawing.Point(0, 0);
			this.nimbusLbl.Name = "nimbusLbl";
			this.nimbusLbl.Size = new System.Drawing.Size(104, 56);
			this.nimbusLbl.TabIndex = 1;
			this.nimbusLbl.Text = "Adjust the slider to control what information you present to others.";
			// 
			// nimbusSlider
			// 
			this.nimbusSlider.Dock = System.Windows.Forms.DockStyle.Right;
			this.nimbusSlider.Location = new System.Drawing.Point(104, 0);
			this.nimbusSlider.Maximum = 85;
			this.nimbusSlider.Name = "nimbusSlider";
			this.nimbusSlider.Size = new System.Drawing.Size(336, 56);
			this.nimbusSlider.TabIndex = 0;
			this.nimbusSlider.Value = 85;
			this.nimbusSlider.Scroll += new System.EventHandler(this.nimbusSlider_Scroll);
			// 
			// activePanel
			// 
			this.activePanel.Controls.Add(this.activeLbl);
			this.activePanel.Controls.Add(this.activeExpLbl);
			this.activePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.activePanel.Location = new System.Drawing.Point(0, 0);
			this.activePanel.Name = "activePanel";
			this.activePanel.Size = new System.Drawing.Size(88, 229);
			this.activePanel.TabIndex = 1;
			// 
			// activeLbl
			// 
			this.activeLbl.BackColor = System.Drawing.Color.Plum;
			this.activeLbl.Location = new System.Drawing.Point(8, 16);
			this.activeLbl.Name = "activeLbl";
			this.activeLbl.Size = new System.Drawing.Size(70, 11);
			this.activeLbl.TabIndex = 2;
			// 
			// activeExpLbl
			// 
			this.activeExpLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.activeExpLbl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.activeExpLbl.Location = new System.Drawing.Point(0, 125);
			this.activeExpLbl.Name = "activeExpLbl";
			this.activeExpLbl.Size = new System.Drawing.Size(88, 104);
			this.activeExpLbl.TabIndex = 2;
			this.activeExpLbl.Text = "Changes colour when the user is inactive.";
			// 
			// statusPanel
			// 
			this.statusPanel.Controls.Add(this.statusExpLbl);
			this.statusPanel.Controls.Add(this.statusPresencePanel);
			this.statusPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.statusPanel.Location = new System.Drawing.Point(88, 0);
			this.statusPanel.Name = "statusPanel";
			this.statusPanel.Size = new System.Drawing.Size(88, 229);
			this.statusPanel.TabIndex = 3;
			// 
			// statusExpLbl
			// 
			this.statusExpLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.statusExpLbl.Location = new System.Drawing.Point(0, 125);
			this.statusExpLbl.Name = "statusExpLbl";
			this.statusExpLbl.Size = new System.Drawing.Size(88, 104);
			this.statusExpLbl.TabIndex = 1;
			this.statusExpLbl.Text = "Displays the name and status icon. Changes colour when the user is inactive.";
			// 
			// statusPresencePanel
			// 
			this.statusPresencePanel.BackColor = System.Drawing.Color.Plum;
			this.statusPresencePanel.Controls.Add(this.nameStatusLbl);
			this.statusPresencePanel.Controls.Add(this.statusStatusPictureBox);
			this.statusPresencePanel.ForeColor = System.Drawing.Color.Black;
			this.statusPresencePanel.Location = new System.Drawing.Point(8, 16);
			this.statusPresencePanel.Name = "statusPresencePanel";
			this.statusPresencePanel.Size = new System.Drawing.Size(70, 24);
			this.statusPresencePanel.TabIndex = 0;
			// 
			// nameStatusLbl
			// 
			this.nameStatusLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nameStatusLbl.Location = new System.Drawing.Point(24, 0);
			this.nameStatusLbl.Name = "nameStatusLbl";
			this.nameStatusLbl.Size = new System.Drawing.Size(46, 24);
			this.nameStatusLbl.TabIndex = 0;
			this.nameStatusLbl.Text = "<name>";
			this.nameStatusLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// statusStatusPictureBox
			// 
			this.statusStatusPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.statusStatusPictureBox.Location = new System.Drawing.Point(0, 0);
			this.statusStatusPictureBox.Name = "statusStatusPictureBox";
			this.statusStatusPictureBox.Size = new System.Drawing.Size(24, 24);
			this.statusStatusPictureBox.TabIndex = 1;
			this.statusStatusPictureBox.TabStop = false;
			// 
			// messagePanel
			// 
			this.messagePanel.Controls.Add(this.messageExpLbl);
			this.messagePanel.Controls.Add(this.messagePresencePanel);
			this.messagePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.messagePanel.Location = new System.Drawing.Point(176, 0);
			this.messagePanel.Name = "messagePanel";
			this.messagePanel.Size = new System.Drawing.Size(88, 229);
			this.messagePanel.TabIndex = 4;
			// 
			// messageExpLbl
			// 
			this.messageExpLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.messageExpLbl.Location = new System.Drawing.Point(0, 125);
			this.messageExpLbl.Name = "messageExpLbl";
			this.messageExpLbl.Size = new System.Drawing.Size(88, 104);
			this.messageExpLbl.TabIndex = 1;
			this.messageExpLbl.Text = "Displays the name, status icon, and message. Changes colour when user is inactive" +
				".";
			// 
			// messagePresencePanel
			// 
			this.messagePresencePanel.BackColor = System.Drawing.Color.Plum;
			this.messagePresencePanel.Controls.Add(this.messageMessageLbl);
			this.messagePresencePanel.Controls.Add(this.messageNameStatusPanel);
			this.messagePresencePanel.ForeColor = System.Drawing.Color.Black;
			this.messagePresencePanel.Location = new System.Drawing.Point(8, 16);
			this.messagePresencePanel.Name = "messagePresencePanel";
			this.messagePresencePanel.Size = new System.Drawing.Size(70, 36);
			this.messagePresencePanel.TabIndex = 0;
			// 
			// messageMessageLbl
			// 
			this.messageMessageLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageMessageLbl.Location = new System.Drawing.Point(0, 12);
			this.messageMessageLbl.Name = "messageMessageLbl";
			this.messageMessageLbl.Size = new System.Drawing.Size(70, 24);
			this.messageMessageLbl.TabIndex = 1;
			this.messageMessageLbl.Text = "<message>";
			this.messageMessageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// messageNameStatusPanel
			// 
			this.messageNameStatusPanel.Controls.Add(this.nameMessageLbl);
			this.messageNameStatusPanel.Controls.Add(this.messageStatusPictureBox);
			this.messageNameStatusPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.messageNameStatusPanel.Location = new System.Drawing.Point(0, 0);
			this.messageNameStatusPanel.Name = "messageNameStatusPanel";
			this.messageNameStatusPanel.Size = new System.Drawing.Size(70, 12);
			this.messageNameStatusPanel.TabIndex = 2;
			// 
			// nameMessageLbl
			// 
			this.nameMessageLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nameMessageLbl.Location = new System.Drawing.Point(12, 0);
			this.nameMessageLbl.Name = "nameMessageLbl";
			this.nameMessageLbl.Size = new System.Drawing.Size(58, 12);
			this.nameMessageLbl.TabIndex = 0;
			this.nameMessageLbl.Text = "<name>";
			this.nameMessageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// messageStatusPictureBox
			// 
			this.messageStatusPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.messageStatusPictureBox.Location = new System.Drawing.Point(0, 0);
			this.messageStatusPictureBox.Name = "messageStatusPictureBox";
			this.messageStatusPictureBox.Size = new System.Drawing.Size(12, 12);
			this.messageStatusPictureBox.TabIndex = 1;
			this.messageStatusPictureBox.TabStop = false;
			// 
			// picturePanel
			// 
			this.picturePanel.Controls.Add(this.pictureExpLbl);
			this.picturePanel.Controls.Add(this.picturePresencePanel);
			this.picturePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.picturePanel.Location = new System.Drawing.Point(264, 0);
			this.picturePanel.Name = "picturePanel";
			this.picturePanel.Size = new System.Drawing.Size(88, 229);
			this.picturePanel.TabIndex = 5;
			// 
			// pictureExpLbl
			// 
			this.pictureExpLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictureExpLbl.Location = new System.Drawing.Point(0, 125);
			this.pictureExpLbl.Name = "pictureExpLbl";
			this.pictureExpLbl.Size = new System.Drawing.Size(88, 104);
			this.pictureExpLbl.TabIndex = 1;
			this.pictureExpLbl.Text = "Displays the name, status icon, message, and a static picture. Changes colour whe" +
				"n the user is inactive.";
			// 
			// picturePresencePanel
			// 
			this.picturePresencePanel.BackColor = System.Drawing.Color.Plum;
			this.picturePresencePanel.Controls.Add(this.picturePictureBox);
			this.picturePresencePanel.Controls.Add(this.pictureNameStatusPanel);
			this.picturePresencePanel.Controls.Add(this.messagePictureLbl);
			this.picturePresencePanel.ForeColor = System.Drawing.Color.Black;
			this.picturePresencePanel.Location = new System.Drawing.Point(8, 16);
			this.picturePresencePanel.Name = "picturePresencePanel";
			this.picturePresencePanel.Size = new System.Drawing.Size(70, 65);
			this.picturePresencePanel.TabIndex = 0;
			// 
			// picturePictureBox
			// 
			this.picturePictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picturePictureBox.Location = new System.Drawing.Point(0, 12);
			this.picturePictureBox.Name = "picturePictureBox";
			this.picturePictureBox.Size = new System.Drawing.Size(70, 29);
			this.picturePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picturePictureBox.TabIndex = 3;
			this.picturePictureBox.TabStop = false;
			// 
			// pictureNameStatusPanel
			// 
			this.pictureNameStatusPanel.Controls.Add(this.namePictureLbl);
			this.pictureNameStatusPanel.Controls.Add(this.pictureStatusPictureBox);
			this.pictureNameStatusPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureNameStatusPanel.Location = new System.Drawing.Point(0, 0);
			this.pictureNameStatusPanel.Name = "pictureNameStatusPanel";
			this.pictureNameStatusPanel.Size = new System.Drawing.Size(70, 12);
			this.pictureNameStatusPanel.TabIndex = 4;
			// 
			// namePictureLbl
			// 
			this.namePictureLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.namePictureLbl.Location = new System.Drawing.Point(12, 0);
			this.namePictureLbl.Name = "namePictureLbl";
			this.namePictureLbl.Size = new System.Drawing.Size(58, 12);
			this.namePictureLbl.TabIndex = 0;
			this.namePictureLbl.Text = "<name>";
			this.namePictureLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pictureStatusPictureBox
			// 
			this.pictureStatusPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureStatusPictureBox.Location = new System.Drawing.Point(0, 0);
			this.pictureStatusPictureBox.Name = "pictureStatusPictureBox";
			this.pictureStatusPictureBox.Size = new System.Drawing.Size(12, 12);
			this.pictureStatusPictureBox.TabIndex = 1;
			this.pictureStatusPictureBox.TabStop = false;
			// 
			// messagePictureLbl
			// 
			this.messagePictureLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.messagePictureLbl.Location = new System.Drawing.Point(0, 41);
			this.messagePictureLbl.Name = "messagePictureLbl";
			this.messagePictureLbl.Size = new System.Drawing.Size(70, 24);
			this.messagePictureLbl.TabIndex = 2;
			this.messagePictureLbl.Text = "<message>";
			this.messagePictureLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// videoPanel
			// 
			this.videoPanel.Controls.Add(this.videoExpLbl);
			this.videoPanel.Controls.Add(this.videoPresencePanel);
			this.videoPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.videoPanel.Location = new System.Drawing.Point(352, 0);
			this.videoPanel.Name = "videoPanel";
			this.videoPanel.Size = new System.Drawing.Size(88, 229);
			this.videoPanel.TabIndex = 6;
			// 
			// videoExpLbl
			// 
			this.videoExpLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.videoExpLbl.Location = new System.Drawing.Point(0, 125);
			this.videoExpLbl.Name = "videoExpLbl";
			this.videoExpLbl.Size = new System.Drawing.Size(88, 104);
			this.videoExpLbl.TabIndex = 2;
			this.videoExpLbl.Text = "Displays the name, status icon, message, and a webcam snapshot. Changes colour wh" +
				"en the user is inactive.";
			// 
			// videoPresencePanel
			// 
			this.videoPresencePanel.BackColor = System.Drawing.Color.Plum;
			this.videoPresencePanel.Controls.Add(this.videoPictureBox);
			this.videoPresencePanel.Controls.Add(this.videoNameStatusPanel);
			this.videoPresencePanel.Controls.Add(this.messageVideoLbl);
			this.videoPresencePanel.ForeColor = System.Drawing.Color.Black;
			this.videoPresencePanel.Location = new System.Drawing.Point(8, 16);
			this.videoPresencePanel.Name = "videoPresencePanel";
			this.videoPresencePanel.Size = new System.Drawing.Size(70, 85);
			this.videoPresencePanel.TabIndex = 0;
			// 
			// videoPictureBox
			// 
			this.videoPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.videoPictureBox.Location = new System.Drawing.Point(0, 12);
			this.videoPictureBox.Name = "videoPictureBox";
			this.videoPictureBox.Size = new System.Drawing.Size(70, 53);
			this.videoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.videoPictureBox.TabIndex = 3;
			this.videoPictureBox.TabStop = false;
			this.videoPictureBox.Click += new System.EventHandler(this.videoPictureBox_Click);
			// 
			// videoNameStatusPanel
			// 
			this.videoNameStatusPanel.Controls.Add(this.nameVideoLbl);
			this.videoNameStatusPanel.Controls.Add(this.videoStatusPictureBox);
			this.videoNameStatusPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.videoNameStatusPanel.Location = new System.Drawing.Point(0, 0);
			this.videoNameStatusPanel.Name = "videoNameStatusPanel";
			this.videoNameStatusPanel.Size = new System.Drawing.Size(70, 12);
			this.videoNameStatusPanel.TabIndex = 4;
			// 
			// nameVideoLbl
			// 
			this.nameVideoLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nameVideoLbl.Location = new System.Drawing.Point(12, 0);
			this.nameVideoLbl.Name = "nameVideoLbl";
			this.nameVideoLbl.Size = new System.Drawing.Size(58, 12);
			this.nameVideoLbl.TabIndex = 0;
			this.nameVideoLbl.Text = "<name>";
			this.nameVideoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// videoStatusPictureBox
			// 
			this.videoStatusPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.videoStatusPictureBox.Location = new System.Drawing.Point(0, 0);
			this.videoStatusPictureBox.Name = "videoStatusPictureBox";
			this.videoStatusPictureBox.Size = new System.Drawing.Size(12, 12);
			this.videoStatusPictureBox.TabIndex = 1;
			this.videoStatusPictureBox.TabStop = false;
			// 
			// messageVideoLbl
			// 
			this.messageVideoLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.messageVideoLbl.Location = new System.Drawing.Point(0, 65);
			this.messageVideoLbl.Name = "messageVideoLbl";
			this.messageVideoLbl.Size = new System.Drawing.Size(70, 20);
			this.messageVideoLbl.TabIndex = 2;
			this.messageVideoLbl.Text = "<message>";
			this.messageVideoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// PresenceFull
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Ivory;
			this.ClientSize = new System.Drawing.Size(440, 285);
			this.Controls.Add(this.videoPanel);
			this.Controls.Add(this.picturePanel);
			this.Controls.Add(this.messagePanel);
			this.Controls.Add(this.statusPanel);
			this.Controls.Add(this.activePanel);
			this.Controls.Add(this.NimbusPanel);
			this.ForeColor = System.Drawing.Color.Black;
			this.Name = "PresenceFull";
			this.Text = "PresenceFull";
			this.NimbusPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nimbusSlider)).EndInit();
			this.activePanel.ResumeLayout(false);
			this.statusPanel.ResumeLayout(false);
			this.statusPresencePanel.ResumeLayout(false);
			this.messagePanel.ResumeLayout(false);
			this.messagePresencePanel.ResumeLayout(false);
			this.messageNameStatusPanel.ResumeLayout(false);
			this.picturePanel.ResumeLayout(false);
			this.picturePresencePanel.ResumeLayout(false);
			this.pictureNameStatusPanel.ResumeLayout(false);
			this.videoPanel.ResumeLayout(false);
			this.videoPresencePanel.ResumeLayout(false);
			this.videoNameStatusPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Recomputes the whole layout from nimbus alone, and can be called again at any time.
		/// Nimbus 75, for example, takes the third branch: status 23 px, message 59 px, picture 75
		/// px with its image fetched, webcam greyed and its image disposed.
		/// </summary>
		private void RefreshView()
		{
			// Nimbus sets both which levels are shown and how tall the topmost shown panel is:
			// nimbus 40 falls in the message band and makes that panel 40 px high. Lower panels
			// are pinned at 23, 59 or 89 once the next band is reached.
			int nimbus = this.presence.Nimbus;
			if (nimbus < 24)
			{
				// Below 24 the status panel is cut to nimbus pixels, so 15 shows only 15 of its 24
				// px.
				this.statusPresencePanel.Height = nimbus;

				// Levels above the band are greyed and their images cleared. Text labels keep
				// their last value.
				this.messagePresencePanel.BackColor = Color.Gray;
				this.messageStatusPictureBox.Image = null;

				this.picturePresencePanel.BackColor = Color.Gray;
				this.picturePictureBox.Image = null;
				this.pictureStatusPictureBox.Image = null;

				this.videoPresencePanel.BackColor = Color.Gray;
				Image p = this.videoPictureBox.Image;
				this.videoPictureBox.Image = null;
				if ( p != null )
					p.Dispose();
				this.videoStatusPictureBox.Image = null;
			}
			else if (nimbus < 60)
			{
				this.statusPresencePanel.Height = 23;

				this.messagePresencePanel.BackColor = Color.Plum;
				this.messagePresencePanel.Height = nimbus;
				this.messageStatusPictureBox.Image = GetStatusImage();

				// Picture images are cleared without disposing, unlike the webcam image.
				this.picturePresencePanel.BackColor = Color.Gray;
				this.picturePictureBox.Image = null;
				this.pictureStatusPictureBox.Image = null;

				this.videoPresencePanel.BackColor = Color.Gray;
				Image p = this.videoPictureBox.Image;
				this.videoPictureBox.Image = null;
				if ( p != null )
					p.Dispose();
				this.videoStatusPictureBox.Image = null;
			}
			else if (nimbus < 90)
			{
				this.statusPresencePanel.Height = 23;

				this.messagePresencePanel.BackColor = Color.Plum;
				this.messagePresencePanel.Height = 59;
				this.messageStatusPictureBox.Image = GetStatusImage();

				this.picturePresencePanel.BackColor = Color.Plum;
				this.picturePresencePanel.Height = nimbus;
				this.pictureStatusPictureBox.Image = GetStatusImage();
				this.picturePictureBox.Image = presence.GetPicture(this.picturePictureBox.Size);

				this.videoPresencePanel.BackColor = Color.Gray;

				// The webcam image is disposed after being swapped out. The status icons are never
				// disposed here, because one Image instance is shared by up to four picture boxes.
				Image p = this.videoPictureBox.Image;
				this.videoPictureBox.Image = null;
				if ( p != null )
					p.Dispose();

				this.videoStatusPictureBox.Image = null;
			}
			else
			{
				// Reached from nimbus 90 up to 100, the slider's top end, so the webcam panel is
				// 90 to 100 px high.
				this.statusPresencePanel.Height = 23;

				this.messagePresencePanel.BackColor = Color.Plum;
				this.messagePresencePanel.Height = 59;
				this.messageStatusPictureBox.Image = GetStatusImage();

				this.picturePresencePanel.BackColor = Color.Plum;
				this.picturePresencePanel.Height = 89;
				this.pictureStatusPictureBox.Image = GetStatusImage();
				this.picturePictureBox.Image = presence.GetPicture(this.picturePictureBox.Size);

				this.videoPresencePanel.BackColor = Color.Plum;
				this.videoPresencePanel.Height = nimbus;
				this.videoStatusPictureBox.Image = GetStatusImage();

				// Take the old image before assigning the new one, or it can no longer be reached
				// to dispose.
				Image p = this.videoPictureBox.Image;
				this.videoPictureBox.Image = presence.GetImage(this.videoPictureBox.Size);
				if ( p != null )
					p.Dispose();
			}
		}

		private void presence_NimbusChanged(object sender, System.EventArgs e)
		{
			this.RefreshView();
		}

		/// <summary>
		/// RefreshView also sets these panel colours, from nimbus alone, so whichever of the two
		/// runs last decides the colour. Online paints only the levels that nimbus shows.
		/// </summary>
		private void presence_StatusChanged(object sender, System.EventArgs e)
		{
			SetStatus(this.presence.Status);
			
			// An exact, case-sensitive comparison: "Busy", "Away" and null all grey every level,
			// including the activity bar.
			if (this.presence.Status != "Online")
			{
				this.activeLbl.BackColor = Color.Gray;
				this.statusPresencePanel.BackColor = Color.Gray;
				this.messagePresencePanel.BackColor = Color.Gray;
				this.picturePresencePanel.BackColor = Color.Gray;
				this.videoPresencePanel.BackColor = Color.Gray;
			}
			else
			{
				this.activeLbl.BackColor = Color.Plum;
				this.statusPresencePanel.BackColor = Color.Plum;
				// Each level turns plum only if nimbus reaches its band. This mirrors the
				// thresholds in RefreshView, so an Online change never shows a hidden level.
				if (this.presence.Nimbus > 23)
					this.messagePresencePanel.BackColor = Color.Plum;
				if (this.presence.Nimbus > 59)
					this.picturePresencePanel.BackColor = Color.Plum;
				if (this.presence.Nimbus > 89)
					this.videoPresencePanel.BackColor = Color.Plum;
			}
		}

		/// <summary>
		/// The icon is chosen by GetStatusImage from presence.Status. The status level is always
		/// updated, and each higher level only when nimbus reveals it, so hidden levels stay blank
		/// as RefreshView left them.
		/// </summary>
		private void SetStatus(string status)
		{
			this.statusStatusPictureBox.Image = GetStatusImage();

			// These limits match the bands in RefreshView: above 23, above 59 and above 89 are the
			// same as at least 24, 60 and 90.
			int nimbus = this.presence.Nimbus;
			if ( nimbus > 23 )
				this.messageStatusPictureBox.Image = GetStatusImage();
			if ( nimbus > 59 )
				this.pictureStatusPictureBox.Image = GetStatusImage();
			if ( nimbus > 89 )
				this.videoStatusPictureBox.Image = GetStatusImage();
		}

		/// <summary>
		/// "Busy" and "On the Phone" share one icon. Any other status, null included, falls through
		/// to the away icon.
		/// </summary>
		private Image GetStatusImage()
		{
			switch (this.presence.Status)
			{
				case "Online":
					return this.onlinePicture;
				case "Busy":
				case "On the Phone":
					return this.busyPicture;
				default:
					return this.awayPicture;
			}
		}

		private void presence_MessageChanged(object sender, System.EventArgs e)
		{
			SetMessage(this.presence.Message);
		}

		/// <summary>
		/// All three message labels are updated even when their panels are greyed, like the name
		/// labels.
		/// </summary>
		private void SetMessage(string message)
		{
			this.messageMessageLbl.Text = message;
			this.messagePictureLbl.Text = message;
			this.messageVideoLbl.Text = message;
		}

		private void presence_PictureChanged(object sender, System.EventArgs e)
		{
			// Same 60 limit as the picture band in RefreshView.
			if (this.presence.Nimbus >= 60)
				this.picturePictureBox.Image = presence.GetPicture(this.picturePictureBox.Size);
		}

		private void presence_ImageChanged(object sender, System.EventArgs e)
		{
			// Same 90 limit as the webcam band. Below it the snapshot is not fetched at all.
			if (this.presence.Nimbus >= 90)
			{
				// Same order as in InitValues and RefreshView: keep the old snapshot, assign the
				// new one, then dispose the old.
				Image p = this.videoPictureBox.Image;
				this.videoPictureBox.Image = presence.GetImage(this.videoPictureBox.Size);
				if ( p != null )
					p.Dispose();
			}
		}

		private void nimbusSlider_Scroll(object sender, System.EventArgs e)
		{
			// Maps slider 0 to 85 onto nimbus 15 to 100. A slider value of 45, for example, gives
			// nimbus 60, the first value of the picture band. The form redraws only through
			// presence_NimbusChanged.
			this.presence.Nimbus = this.nimbusSlider.Value + 15;
		}

		private void videoPictureBox_Click(object sender, System.EventArgs e)
		{
			// Only the master can refresh the camera, and only when Awareness is at least 90.
			if (this.presence.Master && this.presence.Awareness >= 90)
				this.presence.UpdateCamera();
		}
	}
}
