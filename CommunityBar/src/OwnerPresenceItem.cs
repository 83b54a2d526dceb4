using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using CbModel;
using BarInterface;
using SideItem;

namespace CommunityBar
{
	/// <summary>
	/// Item that shows the owner's own presence for this contact list, taken from the list's
	/// Presence.
	/// </summary>
	public class OwnerPresenceItem : BarInterface.Item
	{
		private ContactList contactList;
		private ItemTooltipView tooltip;

		private System.ComponentModel.Container components = null;

		public OwnerPresenceItem( ContactListGroup g )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			this.Group = g;
			this.contactList = g.ContactList;
			
			this.ResetView();
			// The tooltip keeps the Presence object read here, while GetView reads
			// contactList.Presence again on each call.
			tooltip = new ItemTooltipView( this, contactList.Presence );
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

		public override BarInterface.TooltipView GetTooltipView()
		{
			tooltip.RefreshView( new Size( 150, 150 ) );
			return tooltip;
		}

		public override Control GetView( int focus )
		{
			Control control = contactList.Presence.GetTile( focus );
			// The tile fills the item's area.
			control.Dock = DockStyle.Fill;
			 
			return control;
		}
	}
}
