/*
 * A dialog that lets the current user invite another user, the owner, into places in the shared
 * dictionary. It lists the places where the current user is a member or invitee and the owner is
 * neither, showing each by its stored name. OK writes one invitation map under the chosen place's
 * invited path. MiniPlace pairs a place key with its name, so the list shows the name and the
 * handler gets the key.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using GroupLab.Networking;

namespace PresenceItem
{
	/// <summary>
	/// Summary description for InviteForm.
	/// </summary>
	public class InviteForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.ListBox placeListBox;
		private System.Windows.Forms.Button cancelBtn;
		private SharedDictionary sd;
		private string ownerKey;
		private string ownerName;
		private System.Windows.Forms.Label noPlaceLbl;
		private string currentUserKey;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// ownerKey is both the invitee's user key and a dictionary key whose value is the display
		/// name; a missing or non-string value makes the name null, and the concatenations below
		/// then treat it as empty.
		/// </summary>
		public InviteForm(SharedDictionary sd, string ownerKey, string currentUserKey)
		{
			InitializeComponent();
			this.sd = sd;
			this.ownerKey = ownerKey;
			this.ownerName = this.sd[ownerKey] as string;
			this.Text = "Invite "+this.ownerName;
			this.currentUserKey = currentUserKey;
			this.noPlaceLbl.Text = this.ownerName + " is already a member of all the places that you are in.";
			this.noPlaceLbl.Visible = false;
			PopulateListBox();
		}

		private void PopulateListBox() {
			// The set difference keeps only places the owner can still join; current user in p1
			// and p2 with the owner in p2 lists only p1.
			ArrayList places = PlacesForUser(this.currentUserKey);
			ArrayList invitedPlaces = PlacesForUser(this.ownerKey);
			foreach ( string placeKey in invitedPlaces ) {
				if ( places.Contains(placeKey) ) places.Remove(placeKey);		
			}
			// The label has the same bounds as the list box, so it takes the list's place when
			// nothing is left to offer.
			if (places.Count==0) {
				this.noPlaceLbl.Visible = true;
				this.placeListBox.Visible = false;
			}
			foreach ( string placeKey in places ) {
				string name = sd[placeKey] as string;
				MiniPlace p = new MiniPlace(placeKey,name);
				this.placeListBox.Items.Add(p);
			}
		}

		/// <summary>
		/// The place key is the path before "/member" or "/invited", so "/places/p1/member/u2"
		/// gives "/places/p1". A place the user is both member of and invitee to appears once.
		/// </summary>
		private ArrayList PlacesForUser(string userKey) {
			ArrayList placeKeys = new ArrayList();
			// Member entries store the user key directly as their value, so a plain string
			// comparison finds the user's memberships.
			foreach (SharedDictionary.Entry entry in sd["/places/?/member/?"] as IEnumerable) {
				if ((string)entry.Value==userKey) {
					int index = entry.Path.LastIndexOf("/member");
					string placeKey = entry.Path.Substring(0,index);
					placeKeys.Add(placeKey);
				}
			}
			foreach (SharedDictionary.Entry entry in sd["/places/?/invited/?"] as IEnumerable) {
				Map m = entry.Value as Map;
				// Invitation entries are maps, the shape okBtn_Click writes, and only their
				// invitee field identifies the user; entries that are not maps or lack that field
				// are skipped.
				if (m!=null && m.Contains("invitee") && m["invitee"] as string==userKey) {
					int index = entry.Path.LastIndexOf("/invited");
					string placeKey = entry.Path.Substring(0,index);
					if (!placeKeys.Contains(placeKey)) placeKeys.Add(placeKey);			
				}
			}
			return placeKeys;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.placeListBox = new System.Windows.Forms.ListBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.noPlaceLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// placeListBox
			// 
			this.placeListBox.Location = new System.Drawing.Point(8, 8);
			this.placeListBox.Name = "placeListBox";
			this.placeListBox.Size = new System.Drawing.Size(160, 134);
			this.placeListBox.TabIndex = 0;
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(8, 152);
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 1;
			this.okBtn.Text = "OK";
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.Location = new System.Drawing.Point(96, 152);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 2;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// noPlaceLbl
			// 
			this.noPlaceLbl.Location = new System.Drawing.Point(8, 8);
			this.noPlaceLbl.Name = "noPlaceLbl";
			this.noPlaceLbl.Size = new System.Drawing.Size(160, 134);
			this.noPlaceLbl.TabIndex = 3;
			this.noPlaceLbl.Text = "No Places Available";
			this.noPlaceLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// InviteForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(176, 181);
			this.Controls.Add(this.noPlaceLbl);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.placeListBox);
			this.Name = "InviteForm";
			this.Text = "Invite";
			this.ResumeLayout(false);

		}
		#endregion

		private void okBtn_Click(object sender, EventArgs e)
		{
			// With the list box's default selection mode the selection holds at most one place. With
			// nothing selected the form closes without writing.
			foreach ( MiniPlace p in this.placeListBox.SelectedItems) {
				Map invitation = new Map();
				invitation["type"] = "invitation";
				invitation["owner"] = currentUserKey;
				invitation["place"] = p.Key;
				invitation["inviter"] = currentUserKey;
				invitation["invitee"] = ownerKey;
				// A fresh GUID per invitation gives each its own entry, so a new invitation never
				// overwrites an earlier one, and the path still matches the "/places/?/invited/?"
				// pattern that PlacesForUser scans.
				sd[p.Key+"/invited/"+Guid.NewGuid().ToString()] = invitation;
			}
			this.Close();
		}

		private void cancelBtn_Click(object sender, System.EventArgs e) {
			this.Close();		
		}

	}

	/// <summary>
	/// The list box shows items through ToString, so this wrapper displays the place name while
	/// keeping the key for the invitation path.
	/// </summary>
	public class MiniPlace {
		string key;
		string name;
		public MiniPlace(string placeKey, string name) {
			this.key = placeKey;
			this.name = name;		
		}
		public override String ToString() {
			return this.name;
		}
		public string Key {
			get {
				return this.key;
			}
		}
	}
}
