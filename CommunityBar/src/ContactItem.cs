using System.Windows.Forms;
using System.ComponentModel;
using CbModel;
using SideItem;
using System.Drawing;

namespace CommunityBar
{
	/// <summary>
	/// Bar item for one logged-in contact. Its tile comes from the contact's presence for the
	/// owner, which is read again whenever that presence changes.
	/// </summary>
	public class ContactItem : BarInterface.Item
	{
		private Person contact;
		private CbModel.Item presence;
		private ItemTooltipView tooltip;

		private System.ComponentModel.Container components = null;

		public ContactItem( ContactListGroup clGroup, Person contact )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			this.Group = clGroup;
			
			this.contact = contact;
			this.contact.PresenceChanged += new PersonEventHandler( contact_PresenceChanged);
			// Set before the tooltip below is built from it.
			this.presence = this.contact.GetPresenceForOwner();

			this.ResetView();

			// The tooltip shows the presence object passed here. A later PresenceChanged builds
			// it again from the new presence.
			tooltip = new ItemTooltipView( this, this.presence );
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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

		public override BarInterface.TooltipView  GetTooltipView()
		{
			// Sized to 150 by 150 each time it is requested, so it shows the current state.
			tooltip.RefreshView( new Size( 150, 150 ) );
			return tooltip;
		}

		public override Control GetView( int focus )
		{
			Control control = presence.GetTile( focus );
			control.Dock = DockStyle.Fill;
			 
			return control;
		}

		private void contact_PresenceChanged(object sender, PersonEventArgs e)
		{
			// The presence is read again from the contact before the view is rebuilt.
			this.presence = this.contact.GetPresenceForOwner();
			tooltip = new ItemTooltipView( this, this.presence );
			
			base.ResetView();
		}
	}
}
