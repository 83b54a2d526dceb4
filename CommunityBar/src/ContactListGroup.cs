/*
 * Each bar group stands for one contact list and takes that list's name as its title. It starts
 * with an offline-contacts summary item and the owner's own presence item. After that it adds a
 * ContactItem when a contact logs in and removes it when the contact logs out. The contactItems
 * table, keyed by Person.Key, lets a repeated login for the same key add only one item, and a
 * logout for an unknown key does nothing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class ContactListGroup : BarInterface.Group
	{
		/// <summary>
		/// Maps Person.Key to the ContactItem now shown for that logged-in contact.
		/// </summary>
		private Hashtable contactItems;
		
		private MainModel mainModel;
		
		private CbModel.ContactList contactList;
		private OwnerPresenceItem myPresence;
		private OfflineContactsItem offlineItem;

		private System.ComponentModel.Container components = null;

		public ContactListGroup( MainModel mainModel, BarInterface.Section section, CbModel.ContactList contactList )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
						
			contactItems = new Hashtable();

			this.mainModel = mainModel;
			this.Section = section;
			this.contactList = contactList;

			this.Title = this.contactList.Name;
			
			// The offline summary is added before the owner's presence item.
			offlineItem = new OfflineContactsItem( this );
			this.AddItem( offlineItem );

			myPresence = new OwnerPresenceItem( this );
			this.AddItem( myPresence );
			
			this.contactList.ContactLoggedIn += new PersonEventHandler( contactList_ContactLoggedIn );
			this.contactList.ContactLoggedOut += new PersonEventHandler( contactList_ContactLoggedOut );
		}

		public CbModel.ContactList ContactList
		{
			get { return contactList; }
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private void contactList_ContactLoggedIn(object sender, PersonEventArgs e)
		{
			// A second login event for a key already shown is ignored.
			if (!contactItems.Contains(e.Person.Key)) 
			{
				ContactItem item = new ContactItem( this, e.Person );
				contactItems.Add( e.Person.Key, item );
				this.AddItem( item );
			}
		}
		
		private void contactList_ContactLoggedOut(object sender, PersonEventArgs e)
		{									
			if( contactItems.Contains( e.Person.Key ) )
			{
				// The item is fetched before its entry is removed, so the same instance can be
				// taken off the group.
				ContactItem item = (ContactItem) contactItems[e.Person.Key];
				contactItems.Remove( e.Person.Key );
				this.RemoveItem( item );
			}	
		}	
		
		public override BarInterface.TooltipView GetTooltipView()
		{
			// A new view is built on every request, holding the model and this group's list.
			return new ContactListTooltipView( this.mainModel, this.contactList );
		}
	}
}
