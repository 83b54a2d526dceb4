/*
 * This form lists every person in the model except the owner in a checked list box. Contacts of
 * the list are checked and inserted at the top, and the others are unchecked and appended below.
 * When the user checks a person, the person moves to the top and is added to the contact list;
 * unchecking moves them to the bottom and removes them. The checkActive flag lets the ItemCheck
 * event raised by AddContact's own SetItemChecked pass through the handler once without being
 * treated as a user action.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CbModel;

namespace CommunityBar
{
	public class ManageContactsForm : System.Windows.Forms.Form
	{
		private CbModel.MainModel mainModel;

		private System.Windows.Forms.CheckedListBox contactsCheckedListBox;
		private System.Windows.Forms.Label instrLbl;
		private System.Windows.Forms.Button okBtn;
		
		private ContactList contactList;

		/// <summary>
		/// When false, the next ItemCheck comes from AddContact; the handler skips it and sets the
		/// flag back to true.
		/// </summary>
		private bool checkActive;
		
		private System.ComponentModel.Container components = null;

		public ManageContactsForm( MainModel mainModel, ContactList contactList )
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			this.mainModel = mainModel;
			this.contactList = contactList;
			checkActive = true;
			
			this.Text = "Manage Contact List: " + this.contactList.Name;
			
			ListContacts();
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
			this.contactsCheckedListBox = new System.Windows.Forms.CheckedListBox();
			this.instrLbl = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// contactsCheckedListBox
			// 
			this.contactsCheckedListBox.Location = new System.Drawing.Point(8, 32);
			this.contactsCheckedListBox.Name = "contactsCheckedListBox";
			this.contactsCheckedListBox.Size = new System.Drawing.Size(208, 199);
			this.contactsCheckedListBox.TabIndex = 0;
			this.contactsCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.contactsCheckedListBox_ItemCheck);
			// 
			// instrLbl
			// 
			this.instrLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.instrLbl.Location = new System.Drawing.Point(0, 0);
			this.instrLbl.Name = "instrLbl";
			this.instrLbl.Size = new System.Drawing.Size(232, 23);
			this.instrLbl.TabIndex = 1;
			this.instrLbl.Text = "Select Contacts";
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Location = new System.Drawing.Point(72, 240);
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 2;
			this.okBtn.Text = "OK";
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// ManageContactsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(232, 269);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.instrLbl);
			this.Controls.Add(this.contactsCheckedListBox);
			this.Name = "ManageContactsForm";
			this.Text = "Manage Contact List:";
			this.ResumeLayout(false);

		}
		#endregion

		private void ListContacts()
		{
			foreach( Person p in mainModel.People )
			{
				if( p != mainModel.Owner )
				{
					if( contactList.IsContact( p ) )
					{
						AddContact( p );
					}
					else
					{
						AddNonContact( p );
					}
				}
				
			}
		}
		
		private void AddContact( Person p )
		{
			// Contacts are inserted at index 0 so that all checked people gather at the top, which
			// is why the check below targets index 0.
			contactsCheckedListBox.Items.Insert( 0, p );
			// This is cleared just before SetItemChecked, because that call raises ItemCheck and
			// the handler must ignore it.
			checkActive = false;
			contactsCheckedListBox.SetItemChecked( 0, true );
		}
		
		private void AddNonContact( Person p )
		{
			contactsCheckedListBox.Items.Add( p );
		}

		private void contactsCheckedListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{	
			if( checkActive )
			{
				// The person is read first, because e.Index refers to the position before the list
				// is rearranged.
				Person p = (Person) contactsCheckedListBox.Items[e.Index];
				
				//keep/remove current selections
				bool beforeChecked = contactsCheckedListBox.CheckedIndices.Contains( e.Index - 1 );
				// These neighbours decide NewValue, which the list applies to whatever sits at
				// e.Index after the move. Moving a person from index 3 to the top shifts the
				// former index-2 item into index 3, so beforeChecked is used. Moving to the end
				// shifts the former index-4 item into 3, so afterChecked is used.
				bool afterChecked = contactsCheckedListBox.CheckedIndices.Contains( e.Index + 1 );
				
				if( e.CurrentValue == CheckState.Unchecked )
				{
					//relocate to checked list and keep checked
					contactsCheckedListBox.Items.Remove( p );
					AddContact( p );
					// At index 0 the moved person lands back in the same slot, so that slot stays
					// checked.
					if( e.Index == 0 ) 
					{
						e.NewValue = CheckState.Checked;
					}
					else if ( beforeChecked ) 
					{
						e.NewValue = CheckState.Checked;
					}
					else //unset!? then if ahead checked keep it checked, otherwise set this one to unchecked
					{
						e.NewValue = CheckState.Unchecked;
					}
					contactList.AddContact( p );
				}
				else if( e.CurrentValue == CheckState.Checked )
				{
					//relocate to current contacts list and don't reset check yet, for fast select/de-select works ok
					contactsCheckedListBox.Items.Remove( p );
					AddNonContact( p );
					// If the person was last, they are appended back into the same slot; there is
					// no item after them, so the slot ends up unchecked.
					if ( afterChecked )
					{
						e.NewValue = CheckState.Checked;
					}
					else //unset!? then if ahead checked keep it checked, otherwise set this one to unchecked
					{
						e.NewValue = CheckState.Unchecked;
					}
					contactList.RemoveContact( p );
				}
			}
			else
			{
				checkActive = true;
			}
		}
		
		private void okBtn_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
