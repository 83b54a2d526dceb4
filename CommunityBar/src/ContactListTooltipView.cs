/*
 * This tooltip belongs to a contact-list group and is titled with the list's name. Its one button
 * opens a ManageContactsForm for that list and model.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class ContactListTooltipView : BarInterface.TooltipView
	{
		private Button manageContactsBtn;
		
		private ContactList contactList;
		private MainModel mainModel;
		
		private System.ComponentModel.Container components = null;

		public ContactListTooltipView( MainModel mainModel, ContactList contactList )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			
			this.mainModel = mainModel;
			this.contactList = contactList;
			this.SetTitle( this.contactList.Name );
			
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
			this.manageContactsBtn = new System.Windows.Forms.Button();
			this.itemPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// itemPanel
			// 
			this.itemPanel.Controls.Add(this.manageContactsBtn);
			this.itemPanel.Name = "itemPanel";
			// 
			// manageContactsBtn
			//  
			this.manageContactsBtn.Location = new System.Drawing.Point(0, 32);
			this.manageContactsBtn.Name = "manageContactsBtn";
			this.manageContactsBtn.Size = new System.Drawing.Size(150, 32);
			this.manageContactsBtn.TabIndex = 0;
			this.manageContactsBtn.Text = "Add/Remove Contacts";
			this.manageContactsBtn.Click += new System.EventHandler(this.manageContactsBtn_Click);
			// 
			// ContactListTooltipView
			// 
			
			this.Name = "ContactListTooltipView";
			this.itemPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void manageContactsBtn_Click(object sender, System.EventArgs e)
		{
			// Show is modeless, so each click opens one more independent form.
			ManageContactsForm form = new ManageContactsForm( this.mainModel, this.contactList );
			form.Show();
		}
	}
}
