/*
 * Mirrors one user's presence (status, message, nimbus, webcam snapshot and picture) kept under a
 * path in a shared dictionary, and shows it in a tile whose level of detail follows an awareness
 * value. StartItem derives each entry's key from the item path and the place and owner stored in
 * the map at that path, then builds subscriptions whose handlers raise this item's events;
 * PresenceTile subscribes to those events in its constructor and redraws. The Message, Status and
 * Nimbus setters write to the dictionary only when this item is the master, and the local state
 * changes once the write comes back through a subscription. For the master, StartItem also calls
 * StartVideo and starts idle tracking, and StopItem later disables the subscriptions and removes
 * this user's entries.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;
using System.Reflection;
using SideItem;
using GroupLab.Networking;
using Collabrary;

namespace PresenceItem
{
	[ItemName("Presence")]
	public partial class PresenceItem : IItem
	{
		/// <summary>
		/// The single tile that every GetTile call returns; it is created in the constructor before
		/// StartItem has set sd, so its first render uses the getters' fallback values.
		/// </summary>
		PresenceTile tile;
		/// <summary>
		/// Live transient controls; each removes itself through t_Disposed, and StopItem disposes
		/// whatever is left.
		/// </summary>
		ArrayList transients;
		/// <summary>
		/// The open PresenceFull window, or null; this keeps SeparateItem to one window at a time.
		/// </summary>
		Form separate;

		// The current user's UserFocus value.
		int focus = 100;

		const int imageHeight = 12*12;
		const int imageWidth = 172;

		// The location in the shared dictionary of the information for this item.
		string path;

		// The shared dictionary that holds user information.
		SharedDictionary sd;

		// True iff this user is the person who can see all of the other people in the space.
		bool master;

		// The location in the shared dictionary of the nimbus value for this user.
		string nimbusPath;

		// Notifies this item when the nimbus value changes in the shared dictionary.
		Subscription nimbusSub;

		// This user's nimbus value.
		int nimbus = 100;

		// True if this user's status was set to "Away" because of inactivity.
		bool autoAway = false;

		// This user's default picture 
		Photo defaultPicture;

		// The location in the shared dictionary of the message value for this user.
		string messagePath;

		// Notifies this item when the user's message changes in the shared dictionary.
		Subscription messageSub;

		// Manages the user's video of themselves.
		Camera camera;

		// Notifies this item when the image of the user changes in the shared dictionary.
		Subscription imageSub;

		// The image of the user from their wecam.
		Image image;

		// The location in the shared dictionary of the image of the user from their webcam.
		string imagePath;

		// Reports when the user becomes idle or active again.
		IdleInputTracker idle;

		// Notifies this item when the status of the user changes in the shared dictionary.
		Subscription activitySub;

		// The location in the shared dictionary of the status value for this user.
		string statusPath;

		// Notifies this item when the user's picture in the shared dictionary.
		Subscription pictureSub;

		// The location in the shared dictionary of the picture value for this user.
		string picturePath;

		/// <summary>
		/// Loads default.jpg from the folder holding this assembly; GetImage and GetPicture fall
		/// back to it when the dictionary has no usable JPEG.
		/// </summary>
		public PresenceItem()
		{			
			transients = new ArrayList();

			string loc = Assembly.GetExecutingAssembly().Location;
			DirectoryInfo info = Directory.GetParent(loc);
			string defaultpath = Path.Combine(info.FullName, "./default.jpg");
			defaultPicture = new PhotoClass();
			defaultPicture.Load(defaultpath);

			tile = new PresenceTile(this);
		}

		// The current message of the user.
		public string Message 
		{
			get
			{
				// Before StartItem sd is null, so the tile's first render reads "<no message>";
				// the same text appears when the key is absent.
				if(sd != null && sd.Contains(this.messagePath))
					return sd[this.messagePath] as string;
				else
					return "<no message>";
			}
			set
			{
				// A non-master write is dropped without notice; even for the master, the label
				// updates only when messageSub reports the change.
				if(this.Master)
					sd[this.messagePath] = value;
			}
		}

		// The name of the place that contains this user.
		public string PlaceName
		{
			get
			{
				// Two lookups: the map at path gives the key stored under "place", and the
				// dictionary entry at that key is returned as the name.
				if(sd != null && path != null)
				{
					Map userInfo = sd[path] as Map;
					string placeName = userInfo["place"] as string;
					return sd[placeName] as string;
				}
				else
					return string.Empty;
			}
		}

		// This function returns an image that represents the user.
		public Image GetImage(Size size) 
		{
			// Decodes the JPEG snapshot at imagePath and scales it to fit size. Any exception,
			// such as sd being null before StartItem, a missing key, or a value that is not a
			// Buffer, switches to defaultPicture.Copy instead. The caller owns the returned Image,
			// which is why the tile disposes the one it replaces.
			Photo photo;
			try
			{
				Collabrary.Buffer buf = (Collabrary.Buffer)sd[imagePath];
				JPEG jpeg = new JPEGClass();
				photo = (Photo)jpeg.Decompress(buf);
			}
			catch
			{
				photo = (Photo)this.defaultPicture.Copy(0, 0, 0, 0, 0);
			}
			ScalePhoto(size, photo);

			// The Image is built from the photo's bitmap before the COM photo is released, so only
			// the managed Image leaves this method.
			Image image = Image.FromHbitmap(photo.Hbitmap);
			if(Marshal.IsComObject(photo)) Marshal.ReleaseComObject(photo);
			return image;
		}

		/// <summary>
		/// Same steps as GetImage, but for the picture entry at place/owner/picture rather than the
		/// webcam snapshot.
		/// </summary>
		public Image GetPicture(Size size)
		{
			Photo photo;
			try
			{
				Collabrary.Buffer buf = sd[picturePath] as Collabrary.Buffer;
				JPEG jpeg = new JPEGClass();
				photo = (Photo)jpeg.Decompress(buf);
			}
			catch
			{
				photo = (Photo)this.defaultPicture.Copy(0, 0, 0, 0, 0);
			}
			ScalePhoto(size, photo);

			Image image = Image.FromHbitmap(photo.Hbitmap);
			if(Marshal.IsComObject(photo)) Marshal.ReleaseComObject(photo);
			return image;
		}

		/// <summary>
		/// Fits p inside size and keeps its aspect ratio; despite its name, newWidth is the height
		/// that matches the full target width. Example: a 320x240 photo into 150x79 gives a factor
		/// of 0.75 and a height of 112, which is not below 79, so the height is fixed at 79 and the
		/// width becomes (int)(79/0.75) = 105.
		/// </summary>
		public void ScalePhoto(Size size, IPhoto p)
		{
			float scaleFactor = ((float)p.Height / p.Width);
			int newWidth = (int)(size.Width * scaleFactor);
			if(newWidth < size.Height)
				p.Resize(size.Width, newWidth, true);
			else
				p.Resize((int)(size.Height * (1/scaleFactor)), size.Height, true);
		}
		
		
		/// <summary>
		/// Loads a file, fits it into 150x79 (the same box camera_Captured uses), compresses it to
		/// JPEG and stores it at picturePath, from which pictureSub and GetPicture read. Errors
		/// from Load propagate to the caller.
		/// </summary>
		public void SetPicture (string fileName)
		{
			Photo p = new PhotoClass();
			p.Load(fileName);
			ScalePhoto(new Size(150, 79), p);
			JPEG jpeg = new JPEGClass();
			Collabrary.Buffer buf = jpeg.Compress(p);
			sd[picturePath] = buf;
			if(Marshal.IsComObject(p)) Marshal.ReleaseComObject(p);
			if(Marshal.IsComObject(jpeg)) Marshal.ReleaseComObject(jpeg);
		}

		// The status of the user (Online, away, busy).
		public string Status 
		{
			get 
			{ 
				// Falls back to "Online" when sd is unset or the key is absent, so the tile starts
				// with the online icon and Plum colors.
				if(sd != null && sd.Contains(this.statusPath))
					return sd[this.statusPath] as string;
				else
					return "Online";
			}
			set 
			{
				// Only the master writes; idle_InputIdle and idle_InputActive go through this
				// setter, and the idle tracker exists only for the master.
				if(this.Master)
					sd[this.statusPath] = value; 
			}
		}

		// The user's (the person that the item represents) focus.
		public int UserFocus
		{
			get
			{
				return focus;
			}
			set
			{
				// Always raises FocusChanged, even if the value is unchanged, so the tile runs
				// RefreshView on every GetTile call.
				focus = value;
				this.OnFocusChanged(new EventArgs());
			}
		}

		// The introspective measure for self awareness.
		public int Awareness
		{
			get
			{
				// Scales nimbus by focus as a percentage and truncates. Example: focus 50 and
				// nimbus 80 give 40, the ambient band; focus 33 and nimbus 50 give 16.5, truncated
				// to 16. With both defaults at 100 the result is 100, the full view.
				return (int)((this.UserFocus / 100d) * this.Nimbus);
			}
		}

		// The value of this users revealability in the space (1-100).
		public int Nimbus 
		{
			get
			{
				return nimbus; 
			}
			set
			{
				// The nimbus field is not set here; it changes only in nimbusSub_Notified, which
				// also starts or stops the master's video.
				if(this.Master)
					sd[this.nimbusPath] = value;
			}
		}

		// True if this item is representing the current user.
		public bool Master
		{
			get
			{
				return master;
			}
		}

		// The key of the user represented by this item.
		public string OwnerKey
		{
			get
			{
				if(sd != null && sd.Contains(path))
				{
					Map userInfo = sd[path] as Map;
					return userInfo["owner"] as string;
				}
				else
					return string.Empty;
			}
		}	

		// The key of the current user.
		public string CurrentUserKey
		{
			get
			{
				return this.currentUserKey;
			}
		}

		// The name of the user represented by this item.
		public string OwnerName
		{
			get
			{
				// The owner key is itself a dictionary key whose value is the display name;
				// "<name>" stays shown until that entry exists.
				if(sd != null && sd.Contains(this.OwnerKey))
					return sd[this.OwnerKey] as string;
				else
					return "<name>";
			}
		}	

		// The key of the current user.
		string currentUserKey;

		// Called when this item should start listening to data.
		public void StartItem(GroupLab.Networking.SharedDictionary sd, string path, bool master, string currentUserKey) 
		{
			// sd and path have to be set first, because every entry key below is built from them.
			// separate is reset so SeparateItem can open a window again.
			this.sd = sd;
			this.path = path;
			this.master = master;
			this.currentUserKey = currentUserKey;
			this.separate = null;

			// Each subscription gets its pattern, dictionary and handler between BeginInit and
			// EndInit, and watches exactly one key under this item's path.
			this.nimbusPath = this.path + "/nimbus";
			this.nimbusSub = new Subscription();
			nimbusSub.BeginInit();
			nimbusSub.Pattern = this.nimbusPath;
			nimbusSub.Dictionary = this.sd;
			nimbusSub.Enabled = true;
			nimbusSub.Notified += new GroupLab.Networking.SubscriptionEventHandler(nimbusSub_Notified);
			nimbusSub.EndInit();

			this.messagePath = this.path + "/message";
			this.messageSub = new Subscription();
			this.messageSub.BeginInit();
			this.messageSub.Dictionary = sd;
			this.messageSub.Pattern = this.messagePath;
			this.messageSub.Enabled = true;
			this.messageSub.Notified += new GroupLab.Networking.SubscriptionEventHandler(messageSub_Notified);
			this.messageSub.EndInit();
			
			imagePath = this.path + "/snapshot";
			imageSub = new Subscription();
			imageSub.BeginInit();
			imageSub.Pattern = imagePath;
			imageSub.Enabled = true;
			imageSub.Dictionary = this.sd;			
			imageSub.Notified += new GroupLab.Networking.SubscriptionEventHandler(imageSub_Notified);
			imageSub.EndInit();
			
			statusPath = this.path + "/status";
			activitySub = new Subscription();
			activitySub.BeginInit();
			activitySub.Dictionary = sd;
			activitySub.Pattern = this.statusPath;
			activitySub.Notified += new GroupLab.Networking.SubscriptionEventHandler(activitySub_Notified);
			activitySub.EndInit();

			// Only the item for the current user runs the camera and watches for idle input, since
			// only the master may write status and snapshots.
			if(this.master)
			{
				this.StartVideo();
				idle = new IdleInputTracker(1000, 300000);
				idle.InputIdle+=new EventHandler(idle_InputIdle);
				idle.InputActive+=new EventHandler(idle_InputActive);
			}

			// The picture lives under the place and owner keys read from the map at path, not
			// under path itself, so it is keyed by the user within the place.
			string placePath = (this.sd[this.path] as Map)["place"] as string;
			string ownerKey = (this.sd[this.path] as Map)["owner"] as string;
			picturePath = placePath + "/" + ownerKey + "/picture"; 
			pictureSub = new Subscription();
			pictureSub.BeginInit();
			pictureSub.Dictionary = sd;
			pictureSub.Pattern = this.picturePath;
			pictureSub.Notified += new SubscriptionEventHandler(pictureSub_Notified);
			pictureSub.EndInit();

			// Raised last so the tile, created before sd was set, replaces "<name>" with the real
			// owner name.
			this.OnNameChanged(new EventArgs());
		}

		public void SeparateItem()
		{
			// When a window already exists this call does nothing; separate_Closed clears the
			// field so a later call opens a fresh window.
			if(this.separate == null)
			{
				this.separate = new PresenceFull(this);
				this.separate.Closed+=new EventHandler(separate_Closed);
				this.separate.Show();
			}
		}

		// Gets a control that can be displayed when the user moves closer to this item.
		public Control GetTransientFocus(Size size)
		{
			Control t;
			// The master gets the controls for its own user and any other item gets the read-only
			// kind; each control is tracked until it is disposed.
			if(this.Master)
				t = new MasterTransient(this);
			else
				t = new SlaveTransient(this);
			t.Size = size;
			t.Disposed+=new EventHandler(t_Disposed);
			transients.Add(t);
			return t;
		}

		// Gets a control that the user can move closer to.
		public Control GetTile(int focus)
		{
			// Storing focus raises FocusChanged, so the same tile is re-laid out for the new
			// awareness before it is returned.
			this.UserFocus = focus;
			return this.tile;
		}

		// Called when this item should stop listening to data.
		public void StopItem()
		{
			// Tears down in order: the video, the tile, transients and window, then each
			// subscription is disabled before its key is removed. Disabling first keeps this
			// item's own removals from reaching handlers that would update the disposed tile.
			this.StopVideo();

			// dispose of all controls
			if(tile != null)
				tile.Dispose();
			
			if(transients != null)
			{
				// Each transient's Disposed handler removes it from the list, so a copy is walked.
				foreach(Control t in transients.ToArray())
					t.Dispose();
				// Cleared after disposal; each Dispose has already removed its control from the
				// list through t_Disposed.
				transients = null;
			}

			if(separate != null)
				separate.Dispose();

			// remove nimbus
			this.nimbusSub.Enabled = false;
			nimbusSub = null;
			if(sd.Contains(nimbusPath))
				sd.Remove(nimbusPath);

			// remove default picture
			if(this.defaultPicture != null)
			{
				if(Marshal.IsComObject(this.defaultPicture)) Marshal.ReleaseComObject(this.defaultPicture);
				this.defaultPicture = null;
			}

			// remove message
			this.messageSub.Enabled = false;
			this.messageSub = null;
			if(sd.Contains(this.messagePath))
				sd.Remove(this.messagePath);

			// remove image
			this.imageSub.Enabled = false;
			this.imageSub = null;
			if(this.image != null)
				this.image.Dispose();
			if(sd.Contains(this.imagePath))
				sd.Remove(this.imagePath);

			// remove idle
			if(this.idle != null)
				this.idle.Enabled = false;
			this.idle = null;

			// remove status
			this.activitySub.Enabled = false;
			this.activitySub = null;
			if(sd.Contains(this.statusPath))
				sd.Remove(this.statusPath);

			// remove picture
			this.pictureSub.Enabled = false;
			this.pictureSub = null;
			if(sd.Contains(this.picturePath))
				sd.Remove(this.picturePath);
		}
	
		// This method is called when anything about the user changes.
		public event ChangeEventHandler ItemChanged
		{
			add
			{
				itemChanged += value;
			}
			remove
			{
				itemChanged -= value;
			}
		}
		
		
		private void imageSub_Notified(object sender, SubscriptionEventArgs e)
		{
			// Swaps in the new value before disposing the old image, so the field never holds a
			// disposed image; the tile then re-reads the snapshot through GetImage.
			if (e.Reason != SubscriptionNotification.Removed )
			{
				Image image = this.image;
				this.image = e.Value as Image;
				if(image != null)
					image.Dispose();

				this.OnImageChanged(new EventArgs());
			}
		}

		private void activitySub_Notified(object sender, SubscriptionEventArgs e)
		{
			// StatusChanged fires only for a real value, but ItemChanged fires for every
			// notification, removal included; the pictureSub and messageSub handlers below follow
			// the same pattern.
			if(SubscriptionNotification.Removed != e.Reason)
				this.OnStatusChanged(new EventArgs());

			this.OnItemChanged(new ChangeEventArgs(30));
		}

		private void pictureSub_Notified(object sender, SubscriptionEventArgs e)
		{
			if(SubscriptionNotification.Removed != e.Reason)
				this.OnPictureChanged(new EventArgs());

			this.OnItemChanged(new ChangeEventArgs(60));
		}

		private void messageSub_Notified(object sender, SubscriptionEventArgs e)
		{
			if(SubscriptionNotification.Removed != e.Reason)
				this.OnMessageChanged(new EventArgs());

			this.OnItemChanged(new ChangeEventArgs(40));
		}

		private void nimbusSub_Notified(object sender, SubscriptionEventArgs e)
		{
			// Unboxes the value as an int; a removal or a null value leaves the last nimbus in
			// place and raises nothing.
			if(e.Reason != SubscriptionNotification.Removed &&
				e.Value != null )
			{
				this.nimbus = (int)e.Value;
				this.OnNimbusChanged(new EventArgs());

				// Keeps the master's camera tied to the full band. Example: nimbus 85 stops the
				// video, while 95 starts it only if no camera is running.
				if(this.master)
				{
				if(this.nimbus < 90)
					this.StopVideo();
				else if(this.camera == null)
					this.StartVideo();
				}
			}
		}

		public event EventHandler ImageChanged
		{
			add
			{
				imageChanged += value;
			}
			remove
			{
				imageChanged -= value;
			}
		}

		protected virtual void OnImageChanged(EventArgs e)
		{
			if(imageChanged != null)
				imageChanged(this, e);
		}

		public event EventHandler StatusChanged
		{
			add
			{
				statusChanged += value;
			}
			remove
			{
				statusChanged -= value;
			}
		}

		protected virtual void OnStatusChanged(EventArgs e)
		{
			if(statusChanged != null)
				statusChanged(this, e);
		}

		public event EventHandler PictureChanged
		{
			add
			{
				pictureChanged += value;
			}
			remove
			{
				pictureChanged -= value;
			}
		}

		protected virtual void OnPictureChanged(EventArgs e)
		{
			if(pictureChanged != null)
				pictureChanged(this, e);
		}

		public event EventHandler MessageChanged
		{
			add
			{
				messageChanged += value;
			}
			remove
			{
				messageChanged -= value;
			}
		}

		protected virtual void OnMessageChanged(EventArgs e)
		{
			if(messageChanged != null)
				messageChanged(this, e);
		}

		public event EventHandler NimbusChanged
		{
			add
			{
				nimbusChanged += value;
			}
			remove
			{
				nimbusChanged -= value;
			}
		}

		protected virtual void OnNimbusChanged(EventArgs e)
		{
			if(nimbusChanged != null)
				nimbusChanged(this, e);
		}

		public event EventHandler NameChanged
		{
			add
			{
				nameChanged += value;
			}
			remove
			{
				nameChanged -= value;
			}
		}

		protected virtual void OnNameChanged(EventArgs e)
		{
			if(nameChanged != null)
				nameChanged(this, e);
		}

		protected virtual void OnItemChanged(ChangeEventArgs e) 
		{
			if (itemChanged != null)
				itemChanged( this, e );
		}

		/// <summary>
		/// Backing delegates for the explicit event accessors above; each On method checks its
		/// delegate for null, so raising an event with no subscribers does nothing.
		/// </summary>
		ChangeEventHandler itemChanged;
		EventHandler imageChanged, 
			statusChanged, 
			pictureChanged, 
			messageChanged, 
			nimbusChanged, 
			nameChanged;

		public event EventHandler FocusChanged
		{
			add
			{
				this.focusChanged += value;
			}
			remove
			{
				this.focusChanged -= value;
			}
		}

		protected virtual void OnFocusChanged(EventArgs e)
		{
			if(this.focusChanged != null)
				this.focusChanged(this, e);
		}

		EventHandler focusChanged;

		private void separate_Closed(object sender, EventArgs e)
		{
			this.separate = null;
		}

		/// <summary>
		/// Keeps transients in step with disposals from elsewhere, so StopItem never disposes a
		/// control twice.
		/// </summary>
		private void t_Disposed(object sender, EventArgs e)
		{
			transients.Remove(sender);
		}

		/// <summary>
		/// Setting the frame rate to 0 and dropping the reference lets the check camera == null in
		/// nimbusSub_Notified start the video again later.
		/// </summary>
		private void StopVideo()
		{
			if(camera != null)
			{
				camera.FrameRate = 0;
				camera = null;
			}
		}
		private void idle_InputIdle(object sender, EventArgs e)
		{
			// Only an Online status becomes Away; Busy or any other status set by hand is left
			// alone, and autoAway records that this change was automatic.
			if(this.Status == "Online")
			{
				autoAway = true;
				this.Status = "Away";
			}
		}

		private void idle_InputActive(object sender, EventArgs e)
		{
			// Only a status this item set to Away itself is turned back to Online, and only once.
			if(autoAway)
			{
				autoAway = false;
				this.Status = "Online";
			}
		}

		/// <summary>
		/// Every captured frame is fitted to 150x79, compressed and written to imagePath, where
		/// imageSub and the GetImage readers pick it up.
		/// </summary>
		private void camera_Captured(Collabrary.IPhoto frame)
		{
			ScalePhoto(new Size(150, 79), frame);
			JPEG jpeg = new JPEGClass();
			Collabrary.Buffer buf = jpeg.Compress(frame);
			sd[imagePath] = buf;
		}

		// Forces an update of the current users snapshot.
		public void UpdateCamera()
		{
			// Sends the camera's current frame through the same path as a capture; camera must be
			// non-null here.
			this.camera_Captured(this.camera.Frame);
		}
		
		public void ShowInvite()
		{
			// The invite form receives the dictionary, the key of the user shown and the key of
			// the local user.
			InviteForm invite = new InviteForm(this.sd, this.OwnerKey, this.currentUserKey);
			invite.Show();
		}
	}

		/// <summary>
		/// Lays out one user's presence inside a 150x100 control and changes what it shows as the
		/// item's awareness moves through bands. Each piece is refreshed by its own item event.
		/// </summary>
		public class PresenceTile : System.Windows.Forms.UserControl
		{
			PresenceItem presence;
			private System.Windows.Forms.Label messageLbl;
			private System.Windows.Forms.PictureBox pictureBox;
			private System.Windows.Forms.Panel nameStatusPanel;
			private System.Windows.Forms.PictureBox statusPictureBox;
			private System.Windows.Forms.Label nameLbl;
			private System.Drawing.Image onlinePicture;
			private System.Drawing.Image awayPicture;
			private System.Drawing.Image busyPicture;

			private System.ComponentModel.Container components = null;

			/// <summary>
			/// Hooks all seven item events before loading the status bitmaps from the assembly
			/// folder; Image.FromFile throws if a bitmap is missing.
			/// </summary>
			public PresenceTile(PresenceItem presence)
			{
				InitializeComponent();
				
				this.presence = presence;
				this.presence.MessageChanged+=new EventHandler(presence_MessageChanged);
				this.presence.ImageChanged+=new EventHandler(presence_ImageChanged);
				this.presence.PictureChanged+=new EventHandler(presence_PictureChanged);
				this.presence.StatusChanged+=new EventHandler(presence_StatusChanged);
				this.presence.NimbusChanged+=new EventHandler(presence_NimbusChanged);
				this.presence.FocusChanged+=new EventHandler(presence_FocusChanged);
				this.presence.NameChanged+=new EventHandler(presence_NameChanged);
				
				// load images
				string loc = Assembly.GetExecutingAssembly().Location;
				DirectoryInfo info = Directory.GetParent(loc);

				string onlinepath = Path.Combine(info.FullName, "./online.bmp");
				this.onlinePicture = Image.FromFile(onlinepath);
				string awaypath = Path.Combine(info.FullName, "./away.bmp");
				this.awayPicture = Image.FromFile(awaypath);
				string busypath = Path.Combine(info.FullName, "./busy.bmp");
				this.busyPicture = Image.FromFile(busypath);

				// display the name
				this.nameStatusPanel.Visible = true;
				this.nameStatusPanel.Dock = DockStyle.Top;
				this.nameStatusPanel.Height = 12;
				this.statusPictureBox.Size = new Size(12, 12);
				this.nameLbl.Text = presence.OwnerName;
				this.statusPictureBox.Image = this.GetStatusImage();

				// display the message
				this.messageLbl.Visible = true;
				this.messageLbl.Dock = DockStyle.Bottom;
				this.messageLbl.Height = 25;
				this.messageLbl.Text = this.presence.Message;

				// display the thumbnail
				this.pictureBox.Visible = true;
				this.pictureBox.Dock = DockStyle.Fill;
				Image i = this.pictureBox.Image;
				// The new thumbnail is assigned before the old one is disposed, so the PictureBox
				// never draws a disposed image.
				this.pictureBox.Image = this.presence.GetImage(this.pictureBox.Size);
				if(i != null)
					i.Dispose();
				this.pictureBox.BringToFront();
			}


			protected override void Dispose(bool disposing)
			{
				if(disposing)
				{
					if(components != null)
						components.Dispose();
				}
				base.Dispose(disposing);
			}

			private void InitializeComponent()
			{
				this.nameLbl = new System.Windows.Forms.Label();
				this.messageLbl = new System.Windows.Forms.Label();
				this.pictureBox = new System.Windows.Forms.PictureBox();
				this.nameStatusPanel = new System.Windows.Forms.Panel();
				this.statusPictureBox = new System.Windows.Forms.PictureBox();
				this.nameStatusPanel.SuspendLayout();
				this.SuspendLayout();
				// 
				// nameLbl
				// 
				this.nameLbl.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
					| System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right);
				this.nameLbl.BackColor = System.Drawing.Color.Plum;
				this.nameLbl.ForeColor = System.Drawing.Color.Black;
				this.nameLbl.Location = new System.Drawing.Point(12, 0);
				this.nameLbl.Name = "nameLbl";
				this.nameLbl.Size = new System.Drawing.Size(138, 10);
				this.nameLbl.TabIndex = 0;
				this.nameLbl.Text = "<name>";
				this.nameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
				// 
				// messageLbl
				// 
				this.messageLbl.BackColor = System.Drawing.Color.Plum;
				this.messageLbl.ForeColor = System.Drawing.Color.Black;
				this.messageLbl.Location = new System.Drawing.Point(0, 80);
				this.messageLbl.Name = "messageLbl";
				this.messageLbl.Size = new System.Drawing.Size(100, 20);
				this.messageLbl.TabIndex = 1;
				this.messageLbl.Text = "<message>";
				this.messageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;				
				// 
				// pictureBox
				// 
				this.pictureBox.Location = new System.Drawing.Point(0, 20);
				this.pictureBox.Name = "pictureBox";
				this.pictureBox.Size = new System.Drawing.Size(100, 60);
				this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
				this.pictureBox.TabIndex = 2;
				this.pictureBox.TabStop = false;
				this.pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
				this.pictureBox.SizeChanged += new System.EventHandler(this.pictureBox_SizeChanged);
				// 
				// nameStatusPanel
				// 
				this.nameStatusPanel.Controls.Add(this.statusPictureBox);
				this.nameStatusPanel.Controls.Add(this.nameLbl);
				this.nameStatusPanel.Location = new System.Drawing.Point(0, 0);
				this.nameStatusPanel.Name = "nameStatusPanel";
				this.nameStatusPanel.Size = new System.Drawing.Size(150, 10);
				this.nameStatusPanel.TabIndex = 4;
				// 
				// statusPictureBox
				// 
				this.statusPictureBox.Location = new System.Drawing.Point(0, 0);
				this.statusPictureBox.Name = "statusPictureBox";
				this.statusPictureBox.Size = new System.Drawing.Size(12, 12);
				this.statusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
				this.statusPictureBox.TabIndex = 1;
				this.statusPictureBox.TabStop = false;
				// 
				// PresenceTile
				// 
				this.BackColor = System.Drawing.Color.Plum;
				this.Controls.Add(this.nameStatusPanel);
				this.Controls.Add(this.pictureBox);
				this.Controls.Add(this.messageLbl);
				this.Name = "PresenceTile";
				this.Size = new System.Drawing.Size(150, 100);
				this.nameStatusPanel.ResumeLayout(false);
				this.ResumeLayout(false);

			}
			
			/// <summary>
			/// Sets the height to the awareness value and picks a layout band. Example: awareness
			/// 50 falls in [24,60), so the message fills the tile and the picture is hidden. Layout
			/// is suspended so all the changes apply in one pass.
			/// </summary>
			private void RefreshView()
			{
				this.SuspendLayout();
				this.Height = presence.Awareness;
				// Bands are half-open through AwarenessBetween; a value below 0 matches none of
				// them and reaches the final full branch.
				if(this.AwarenessBetween(0, 12))
				{
					// inconsequential
					this.nameLbl.Text = string.Empty;
					this.statusPictureBox.Image = null;					
					this.nameStatusPanel.Dock = DockStyle.Fill;
				}
				else if(this.AwarenessBetween(12, 24))
				{
					// presence
					this.nameLbl.Text = this.presence.OwnerName;
					this.statusPictureBox.Image = this.GetStatusImage();
					// In this band the icon becomes a square as large as awareness, 12 to 23
					// pixels.
					this.statusPictureBox.Size = new Size(presence.Awareness, presence.Awareness);
					this.nameStatusPanel.Dock = DockStyle.Fill;
					this.messageLbl.Visible = false;
				}
				else if(this.AwarenessBetween(24, 60))
				{
					// ambient
					this.nameStatusPanel.Dock = DockStyle.Top;
					this.nameStatusPanel.Height = 12;
					this.statusPictureBox.Size = new Size(12, 12);
					this.messageLbl.Visible = true;
					this.messageLbl.Dock = DockStyle.Fill;
					this.messageLbl.Text = presence.Message;
					this.messageLbl.BringToFront();
					this.pictureBox.Visible = false;
				}
				else if(this.AwarenessBetween(60, 90))
				{
					// subdued 
					this.nameStatusPanel.Visible = true;
					this.messageLbl.Visible = true;
					this.messageLbl.Dock = DockStyle.Bottom;
					this.messageLbl.Height = 25;
					this.pictureBox.Visible = true;
					this.pictureBox.Dock = DockStyle.Fill;
					Image im = this.pictureBox.Image;
					// Subdued shows the stored picture, while the full band shows the live
					// snapshot through GetImage.
					this.pictureBox.Image = presence.GetPicture(this.pictureBox.Size);
					if(im != null)
						im.Dispose();
					this.pictureBox.BringToFront();
				}
				else
				{
					// full
					this.nameStatusPanel.Visible = true;
					this.messageLbl.Visible = true;
					this.pictureBox.Visible = true;

					Image im = this.pictureBox.Image;
					this.pictureBox.Image = presence.GetImage(this.pictureBox.Size);
					if(im != null)
						im.Dispose();
					this.pictureBox.BringToFront();
				}
				this.ResumeLayout(true);
			}

			/// <summary>
			/// The lower bound is inclusive and the upper bound exclusive, so each integer
			/// awareness matches at most one band.
			/// </summary>
			private bool AwarenessBetween(int lower, int higher)
			{
				return presence.Awareness >= lower && presence.Awareness < higher;
			}

			private void presence_MessageChanged(object sender, EventArgs e)
			{
				this.messageLbl.Text = this.presence.Message;
			}

			private void presence_ImageChanged(object sender, EventArgs e)
			{
				// Only the full band shows the snapshot; at lower bands the new image is ignored
				// until RefreshView or a resize loads it.
				if(this.presence.Awareness >= 90)
				{
					Image im = this.pictureBox.Image;
					this.pictureBox.Image = presence.GetImage(this.pictureBox.Size);
					if(im != null)
						im.Dispose();
				}
			}

			private void presence_PictureChanged(object sender, EventArgs e)
			{
				// The picture is shown only in the subdued band, so changes outside [60,90) are
				// ignored.
				if(this.AwarenessBetween(60, 90))
				{
					Image im = this.pictureBox.Image;
					this.pictureBox.Image = presence.GetPicture(this.pictureBox.Size);
					if(im != null)
						im.Dispose();
				}
			}

			private void presence_StatusChanged(object sender, EventArgs e)
			{
				this.statusPictureBox.Image = this.GetStatusImage();
				// Any status other than Online greys out the tile; Online restores Plum, the color
				// set in InitializeComponent.
				if(presence.Status != "Online")
				{
					this.nameLbl.BackColor = Color.Gray;
					this.messageLbl.BackColor = Color.Gray;
					this.pictureBox.BackColor = Color.Gray;
					this.nameStatusPanel.BackColor = Color.Gray;
				}
				else if(presence.Status == "Online")
				{
					this.nameLbl.BackColor = Color.Plum;
					this.messageLbl.BackColor = Color.Plum;
					this.pictureBox.BackColor = Color.Plum;
					this.nameStatusPanel.BackColor = Color.Plum;
				}
			}

			private Image GetStatusImage()
			{
				// "On the Phone" and "Busy" share the busy icon; every other value, including
				// "Away", gets the away icon. The returned images are shared fields and are not
				// disposed by callers.
				switch(presence.Status)
				{
					case "Online":
						return onlinePicture;
					case "On the Phone":
					case "Busy":
						return busyPicture;
					default:
						return awayPicture;
				}
			}

			private void presence_NimbusChanged(object sender, EventArgs e)
			{
				RefreshView();
			}

			/// <summary>
			/// Images are scaled to the box when fetched, so a resize fetches again at the new
			/// size; the upper bound 101 covers awareness 100, the maximum when focus and nimbus
			/// are both at most 100.
			/// </summary>
			private void pictureBox_SizeChanged(object sender, EventArgs e)
			{
				if(this.AwarenessBetween(90, 101))
				{
					Image im = this.pictureBox.Image;
					this.pictureBox.Image = presence.GetImage(this.pictureBox.Size);
					if(im != null)
						im.Dispose();
				}
				else if(this.AwarenessBetween(60, 90))
				{
					Image im = this.pictureBox.Image;
					this.pictureBox.Image = presence.GetPicture(this.pictureBox.Size);
					if(im != null)
						im.Dispose();
				}
			}

			private void presence_FocusChanged(object sender, EventArgs e)
			{
				RefreshView();
			}

			private void pictureBox_Click(object sender, EventArgs e)
			{
				// Clicking the tile forces a new snapshot only for the master and only while the
				// snapshot is being shown.
				if(presence.Master && presence.Awareness >= 90)
					presence.UpdateCamera();
			}

			private void presence_NameChanged(object sender, EventArgs e)
			{
				// Raised at the end of StartItem, when the owner key first becomes readable.
				this.nameLbl.Text = presence.OwnerName;
			}
	}
}
