/*
 * This tooltip lists a contact list's offline contacts. It is seeded from contacts whose Status is
 * "Offline". After that, logging out adds a person and logging in or being removed takes them out;
 * a newly added contact is listed only if it is offline at that moment. OfflineCount is the list
 * box's item count, which OfflineContactsItem reads to refresh its label after the same list
 * events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class OfflineContactsTooltipView : BarInterface.TooltipView
	{
		private System.Windows.Forms.ListBox contactsListBox;
		private System.Windows.Forms.Label titleLbl;
	
		private ContactList contactList;
		private System.ComponentModel.Container components = null;

		public OfflineContactsTooltipView( ContactList contactList )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			
			this.contactList = contactList;
			this.InitialiseItems();
			this.contactList.ContactLoggedIn += new PersonEventHandler( contactList_ContactLoggedIn );
			this.contactList.ContactLoggedOut += new PersonEventHandler( contactList_ContactLoggedOut);
			this.contactList.ContactAdded += new PersonEventHandler( contactList_ContactAdded);
			this.contactList.ContactRemoved += new PersonEventHandler( contactList_ContactRemoved);
			
			base.SetTitle( "Offline Contacts" );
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.contactsListBox = new System.Windows.Forms.ListBox();
			this.titleLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// contactsListBox
			// 
			this.contactsListBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.contactsListBox.Location = new System.Drawing.Point(0, 16);
			this.contactsListBox.Name = "contactsListBox";
			this.contactsListBox.Size = new System.Drawing.Size(150, 134);
			this.contactsListBox.TabIndex = 0;
			// 
			// titleLbl
			// 
			this.titleLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.titleLbl.Location = new System.Drawing.Point(0, 0);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(150, 16);
			this.titleLbl.TabIndex = 1;
			this.titleLbl.Text = "Offline Contacts";
			// 
			// OfflineContactsTooltipView
			// 
			this.itemPanel.Controls.Add(this.titleLbl);
			this.itemPanel.Controls.Add(this.contactsListBox);
			this.Name = "OfflineContactsTooltipView";
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// The number of people now listed, taken directly from the list box.
		/// </summary>
		public int OfflineCount
		{
			get
			{
				return contactsListBox.Items.Count;
			}
		}
		
		private void InitialiseItems()
		{
			foreach( Person p in contactList.Contacts )
			{
				// This is an exact, case-sensitive string comparison.
				if ( p.Status == "Offline" )
				{
					contactsListBox.Items.Add( p );
				}
			}
		}

		private void contactList_ContactLoggedIn(object sender, PersonEventArgs e)
		{
			if( contactsListBox.Items.Contains( e.Person ) )
			{
				contactsListBox.Items.Remove( e.Person );
			}
		}
		
		private void contactList_ContactLoggedOut(object sender, PersonEventArgs e)
		{
			// The Contains check stops a repeated logout from listing the same person twice.
			if( !contactsListBox.Items.Contains( e.Person ) )
			{
				contactsListBox.Items.Add( e.Person );
			}
		}
		
		public override void Maximise()
		{

		}


		private void contactList_ContactAdded(object sender, PersonEventArgs e)
		{
			// Only the Status at the moment the contact is added counts; later logins and logouts
			// adjust the list through the other handlers.
			if ( e.Person.Status == "Offline" )
			{
				contactsListBox.Items.Add( e.Person );
			}
		}
		
		private void contactList_ContactRemoved(object sender, PersonEventArgs e)
		{
			if( contactsListBox.Items.Contains( e.Person ) )
			{
				contactsListBox.Items.Remove( e.Person );
			}
		}
	}
}
