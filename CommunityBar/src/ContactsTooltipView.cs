using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	/// <summary>
	/// Tooltip of the contacts section. Typing a name and pressing Enter creates a new contact list
	/// for the owner.
	/// </summary>
	public class ContactsTooltipView : BarInterface.TooltipView
	{
		private System.Windows.Forms.TextBox newContactListTextBox;
	
		private MainModel model;
		private System.ComponentModel.Container components = null;

		public ContactsTooltipView( MainModel model )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			this.model = model;
			this.SetTitle( "Add Contact Lists" );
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
			this.newContactListTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// newContactListTextBox
			// 
			this.newContactListTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.newContactListTextBox.Location = new System.Drawing.Point(0, 0);
			this.newContactListTextBox.Name = "newContactListTextBox";
			this.newContactListTextBox.Size = new System.Drawing.Size(150, 20);
			this.newContactListTextBox.TabIndex = 0;
			this.newContactListTextBox.Text = "[New Contact List Name]";
			this.newContactListTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.newContactListTextBox_KeyUp);
			// 
			// ContactsTooltipView
			// 
			this.itemPanel.Controls.Add(this.newContactListTextBox);
			this.Name = "ContactsTooltipView";
			this.ResumeLayout(false);

		}
		#endregion

		private void newContactListTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode==Keys.Enter) 
			{
				// Empty text or the placeholder itself makes no list.
				string contactListName = this.newContactListTextBox.Text;
				if (contactListName != "" && contactListName != "[New Contact List Name]")
					this.model.Owner.CreateContactList(contactListName);
				// Puts the placeholder back so the box is ready for the next name.
				this.newContactListTextBox.Text = "[New Contact List Name]";
			}
		}
		
		/// <summary>
		/// Left empty because this tooltip has no maximised form.
		/// </summary>
		public override void Maximise()
		{
		}
	}
}
