/*
 * A Windows Forms user control that shows one PresenceItem's status, message and picture,
 * revealing more of them as the item's Nimbus value rises. The constructor fills the view,
 * subscribes to the item's five change events, then calls RefreshView to apply the Nimbus
 * thresholds. Each handler then updates only the part its event concerns, re-checking the same
 * thresholds, while a Nimbus change redraws everything. Dispose removes the same five handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PresenceItem
{
    public class SlaveTransient : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label statusLbl;
        private System.Windows.Forms.Button inviteBtn;
        private System.Windows.Forms.Label messageLbl;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label pictureLbl;
        /// <summary>
        /// The item being shown; it must be non-null, since the constructor reads and subscribes to
        /// it and Dispose unsubscribes from it.
        /// </summary>
        private PresenceItem presence;

        /// <summary> 
        /// Required designer variable.
        /// </summary >
        private System.ComponentModel.Container components = null;

        public SlaveTransient(PresenceItem presence)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.presence = presence;

            // initialize the presence view
            pictureLbl.Visible = false;
            statusLbl.Text = this.presence.Status;
            messageLbl.Text = this.presence.Message;

            // if we can see the picture, show it...
            Image oldImage = pictureBox.Image;
            // The full image is fetched here before any Nimbus check; RefreshView below replaces
            // or clears it to match the thresholds.
            pictureBox.Image = this.presence.GetImage( pictureBox.Size );
            if( oldImage != null )
                oldImage.Dispose();

            // ...and listen for...
            this.presence.NimbusChanged += new System.EventHandler( presence_NimbusChanged );
            this.presence.StatusChanged += new System.EventHandler( presence_StatusChanged );
            this.presence.MessageChanged += new System.EventHandler( presence_MessageChanged );
            this.presence.PictureChanged += new System.EventHandler( presence_PictureChanged );
            this.presence.ImageChanged += new System.EventHandler( presence_ImageChanged );

			// refresh the view, to be sure it's up to date
			RefreshView();
        }

        /// <summary>
        /// Picks the picture by Nimbus: 90 or more shows GetImage, 60 to 89 shows GetPicture, and
        /// below 60 clears the box and shows the no-picture label. Status and message need 24 or
        /// more. For example, Nimbus 70 gives the GetPicture image plus both texts, 30 gives both
        /// texts but no picture, and 10 leaves everything blank.
        /// </summary>
        private void RefreshView()
        {
            // picture and image
            if( presence.Nimbus >= 90 )
            {
                // show the full image
                pictureLbl.Visible = false;
                // The old image is held until the new one is assigned, so it is disposed only
                // after the picture box stops referring to it.
                Image oldImage = pictureBox.Image;
                pictureBox.Image = presence.GetImage( pictureBox.Size );
                if( oldImage != null )
                    oldImage.Dispose();
            }
            else if( presence.Nimbus >= 60 )
            {
                // show the small thumbnail
                pictureLbl.Visible = false;
                Image oldImage = pictureBox.Image;
                pictureBox.Image = presence.GetPicture( pictureBox.Size );
                if( oldImage != null )
                    oldImage.Dispose();
            }
            else
            {
                // show a message that there's no picture available
                Image oldImage = pictureBox.Image;
                pictureBox.Image = null;
                if( oldImage != null )
                    oldImage.Dispose();
                pictureLbl.Visible = true;
            }

            // message and status
            if( presence.Nimbus >= 24 )
                messageLbl.Text = presence.Message;
            else messageLbl.Text = string.Empty;

            if( presence.Nimbus >= 24 )
                statusLbl.Text = presence.Status;
            else statusLbl.Text = string.Empty;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
                // A new delegate for the same method and target equals the subscribed one, so
                // these lines remove the handlers and the item no longer calls into the disposed
                // control.
                this.presence.NimbusChanged -= new System.EventHandler( presence_NimbusChanged );
                this.presence.StatusChanged -= new System.EventHandler( presence_StatusChanged );
                this.presence.MessageChanged -= new System.EventHandler( presence_MessageChanged );
                this.presence.PictureChanged -= new System.EventHandler( presence_PictureChanged );
                this.presence.ImageChanged -= new System.EventHandler( presence_ImageChanged );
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
			this.statusLbl = new System.Windows.Forms.Label();
			this.inviteBtn = new System.Windows.Forms.Button();
			this.messageLbl = new System.Windows.Forms.Label();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.pictureLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// statusLbl
			// 
			this.statusLbl.BackColor = System.Drawing.Color.Plum;
			this.statusLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusLbl.ForeColor = System.Drawing.Color.Black;
			this.statusLbl.Location = new System.Drawing.Point( 0, 0 );
			this.statusLbl.Name = "statusLbl";
			this.statusLbl.Size = new System.Drawing.Size( 150, 16 );
			this.statusLbl.TabIndex = 0;
			this.statusLbl.Text = "<status>";
			this.statusLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// inviteBtn
			// 
			this.inviteBtn.BackColor = System.Drawing.Color.Navy;
			this.inviteBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.inviteBtn.ForeColor = System.Drawing.Color.Plum;
			this.inviteBtn.Location = new System.Drawing.Point( 0, 127 );
			this.inviteBtn.Name = "inviteBtn";
			this.inviteBtn.Size = new System.Drawing.Size( 150, 23 );
			this.inviteBtn.TabIndex = 1;
			this.inviteBtn.Text = "Invite to Place";
			this.inviteBtn.Click += new System.EventHandler( this.inviteBtn_Click );
			// 
			// messageLbl
			// 
			this.messageLbl.BackColor = System.Drawing.Color.Plum;
			this.messageLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.messageLbl.ForeColor = System.Drawing.Color.Black;
			this.messageLbl.Location = new System.Drawing.Point( 0, 95 );
			this.messageLbl.Name = "messageLbl";
			this.messageLbl.Size = new System.Drawing.Size( 150, 32 );
			this.messageLbl.TabIndex = 2;
			this.messageLbl.Text = "<message>";
			this.messageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pictureBox
			// 
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Location = new System.Drawing.Point( 0, 16 );
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size( 150, 79 );
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox.TabIndex = 3;
			this.pictureBox.TabStop = false;
			// 
			// pictureLbl
			// 
			this.pictureLbl.Location = new System.Drawing.Point( 16, 48 );
			this.pictureLbl.Name = "pictureLbl";
			this.pictureLbl.Size = new System.Drawing.Size( 112, 23 );
			this.pictureLbl.TabIndex = 4;
			this.pictureLbl.Text = "No Picture Available";
			this.pictureLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SlaveTransient
			// 
			this.BackColor = System.Drawing.Color.Plum;
			this.Controls.Add( this.pictureLbl );
			this.Controls.Add( this.pictureBox );
			this.Controls.Add( this.messageLbl );
			this.Controls.Add( this.inviteBtn );
			this.Controls.Add( this.statusLbl );
			this.Name = "SlaveTransient";
			this.ResumeLayout(false);

		}
        #endregion

        private void presence_NimbusChanged( object sender, EventArgs e )
        {
            RefreshView();
        }

        /// <summary>
        /// Status text follows the 24 threshold, but the colours below change at any Nimbus.
        /// </summary>
        private void presence_StatusChanged( object sender, EventArgs e )
        {
            if( presence.Nimbus >= 24 )
                statusLbl.Text = presence.Status;

            // The comparison is exact and case-sensitive, so any status other than "Online" greys
            // the four parts. Colours change only here, so the view keeps its Plum background
            // until the first StatusChanged event.
            if( presence.Status != "Online" )
            {
                pictureLbl.BackColor = System.Drawing.Color.Gray;
                pictureBox.BackColor = System.Drawing.Color.Gray;
                statusLbl.BackColor = System.Drawing.Color.Gray;
                messageLbl.BackColor = System.Drawing.Color.Gray;
            }
            else if( presence.Status == "Online" )
            {
                pictureLbl.BackColor = System.Drawing.Color.Plum;
                pictureBox.BackColor = System.Drawing.Color.Plum;
                statusLbl.BackColor = System.Drawing.Color.Plum;
                messageLbl.BackColor = System.Drawing.Color.Plum;
            }
        }

        /// <summary>
        /// Below 24 the label is left as it is; RefreshView is what clears it.
        /// </summary>
        private void presence_MessageChanged( object sender, EventArgs e )
        {
            if( presence.Nimbus >= 24 )
                messageLbl.Text = presence.Message;
        }

        private void presence_PictureChanged( object sender, System.EventArgs e )
        {
            // Updates only in the 60 to 89 band, where RefreshView shows the GetPicture image.
            if( presence.Nimbus >= 60 && presence.Nimbus < 90 )
                pictureBox.Image = presence.GetPicture( pictureBox.Size );
        }

        private void presence_ImageChanged( object sender, System.EventArgs e )
        {
            // Only at 90 or more, where the full image is on show; lower bands ignore this event.
            if( presence.Nimbus >= 90 )
            {
                Image oldImage = pictureBox.Image;
                pictureBox.Image = presence.GetImage( pictureBox.Size );
                if( oldImage != null )
                    oldImage.Dispose();
            }
        }

        /// <summary>
        /// The button itself does nothing but hand the request to the presence item.
        /// </summary>
        private void inviteBtn_Click(object sender, System.EventArgs e)
        {
            presence.ShowInvite();
        }
    }
}
