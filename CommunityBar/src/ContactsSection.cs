/*
 * The "Contacts" section keeps one ContactListGroup for each of the owner's contact lists. It
 * subscribes to the owner's list-added and list-removed events only when the model raises Started,
 * since that is when mainModel.Owner is read. contactListsToGroups maps each ContactList object to
 * its group, so a list already mapped gets no second group, and removal finds the group to take
 * off. One tooltip view is made in the constructor and returned on every request.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class ContactsSection : BarInterface.Section
	{
		private CbModel.MainModel mainModel;
		private Hashtable contactListsToGroups;
		private ContactsTooltipView ttView;
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ContactsSection( MainModel mainModel )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.mainModel = mainModel;
			this.Title = "Contacts";
			contactListsToGroups = new Hashtable();
			ttView = new ContactsTooltipView( this.mainModel );
			
			// Owner is not touched here; its events are hooked only once the model has started.
			this.mainModel.Started += new EventHandler( mainModel_Started );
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private void mainModel_Started(object sender, EventArgs e)
		{	
			mainModel.Owner.ContactListAdded += new ContactListEventHandler( Owner_ContactListAdded );
			mainModel.Owner.ContactListRemoved += new ContactListEventHandler( Owner_ContactListRemoved );
		}
		
		private void Owner_ContactListAdded(object sender, ContactListEventArgs e)
		{
			// The ContactList object is the key, so a repeated add of the same list creates no
			// second group.
			if( !contactListsToGroups.Contains( e.ContactList ) )
			{
				ContactListGroup newGroup = new ContactListGroup( this.mainModel, this, e.ContactList ) ;
				contactListsToGroups.Add( e.ContactList, newGroup );
				this.AddGroup( newGroup );
			}
		}

		private void Owner_ContactListRemoved(object sender, ContactListEventArgs e)
		{
			// The group is looked up before its mapping is removed, so the same instance can be
			// taken off the section.
			ContactListGroup group = (ContactListGroup) contactListsToGroups[e.ContactList];
			contactListsToGroups.Remove( e.ContactList );
			this.RemoveGroup( group );
		}
		
		public override BarInterface.TooltipView GetTooltipView()
		{
			return ttView;
		}
	}
}
