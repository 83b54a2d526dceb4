using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class OfflineContactsItem : BarInterface.Item
	{
		private ContactList contactList;
		
		private System.Windows.Forms.Label display;
		private OfflineContactsTooltipView tooltip;
		
		private int contactCount;

		private System.ComponentModel.Container components = null;

		public OfflineContactsItem( ContactListGroup clGroup )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			this.Group = clGroup;
			// Counted first in InitOfflineContactCount. contacts_Changed then takes the count from
			// the tooltip, which handles the same list events first.
			contactCount = 0;
			contactList = clGroup.ContactList;
			
			display  = new System.Windows.Forms.Label();
			// Shows "0 Offline" until InitOfflineContactCount updates it.
			display.Text = contactCount + " Offline";
			display.BackColor = Color.Blue;
			display.ForeColor = Color.Yellow;
			display.Dock = DockStyle.Fill;
			
			InitOfflineContactCount();
			this.ResetView();
			tooltip = new OfflineContactsTooltipView( contactList );
			
			contactList.ContactAdded += new PersonEventHandler( contacts_Changed );
			contactList.ContactRemoved += new PersonEventHandler( contacts_Changed );
			contactList.ContactLoggedIn += new PersonEventHandler( contacts_Changed  );
			contactList.ContactLoggedOut += new PersonEventHandler( contacts_Changed  );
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
		
		private void InitOfflineContactCount()
		{
			foreach( Person p in contactList.Contacts )
			{
				// Compares with the exact string "Offline". Any other status counts as online.
				if ( p.Status == "Offline" )
				{
					contactCount++;
				}
			}

			UpdateLabel();
		}
		
		public void AddOfflineContact()
		{
			// Neither this method nor RemoveOfflineContact refreshes the label. The next list
			// event takes the count from the tooltip.
			contactCount++;
		}
		
		public void RemoveOfflineContact()
		{
			contactCount--;
		}
		
		private void UpdateLabel()
		{
			display.Text = contactCount + " Offline";	
		}
		
		public override int MaxHeight
		{
			get
			{
				return 15;
			}
		}
		
		public override int MinHeight
		{
			get
			{
				return 20;
			}
		}
		
		public override BarInterface.TooltipView GetTooltipView()
		{
			return tooltip;
		}
		
		public override Control GetView( int focus )
		{
			// Returns the same label for every focus.
			return display; 
		}
		
		private void contacts_Changed(object sender, PersonEventArgs e)
		{
			contactCount = tooltip.OfflineCount;
			UpdateLabel();
		}
	}
}
