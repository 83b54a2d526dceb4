using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// An item within a group. It shows GetView(UserFocus) at a height of UserFocus, with a small
	/// close button on its top right corner.
	/// </summary>
	public abstract class Item : UserControl
	{
		private Group group;
		private int userFocus;
		private Control view;
		private Button closeButton;

		public Item()
		{
			closeButton = new Button();
			closeButton.Text = "x";
			closeButton.FlatStyle = FlatStyle.Flat;
			// A small font, or the text does not fit such a small button.
			closeButton.Font = new Font( closeButton.Font.FontFamily, 6f );
			closeButton.Size = new Size( 16, 16 );
			closeButton.Location = new Point( this.Width - closeButton.Width, 0 );
			closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			closeButton.Click += new EventHandler( closeButton_Click );
			this.Controls.Add( closeButton );

			// The view is made by the subclass, which calls ResetView once it is ready.
			userFocus = Bounded( 50 );
			this.Height = userFocus;
		}

		/// <summary>
		/// The group this item belongs to.
		/// </summary>
		public Group Group
		{
			get { return group; }
			set { group = value; }
		}

		/// <summary>
		/// The item's height. Setting it, kept between MaxHeight and MinHeight, resizes the item
		/// and shows the view for the new focus.
		/// </summary>
		public int UserFocus
		{
			get { return userFocus; }
			set
			{
				userFocus = Bounded( value );
				this.Height = userFocus;
				ResetView();
			}
		}

		/// <summary>
		/// One bound of UserFocus. MaxHeight and MinHeight may come in either order.
		/// </summary>
		public virtual int MaxHeight
		{
			get { return 0; }
		}

		/// <summary>
		/// The other bound of UserFocus.
		/// </summary>
		public virtual int MinHeight
		{
			get { return 100; }
		}

		/// <summary>
		/// Shows GetView(UserFocus) in place of the view shown before.
		/// </summary>
		public void ResetView()
		{
			Control newView = GetView( userFocus );
			if( newView != view )
			{
				if( view != null )
					this.Controls.Remove( view );
				view = newView;
				view.Dock = DockStyle.Fill;
				this.Controls.Add( view );
			}
			closeButton.BringToFront();
		}

		/// <summary>
		/// The control the item shows in the bar at the given focus.
		/// </summary>
		public abstract Control GetView( int focus );

		/// <summary>
		/// The view shown beside the bar while the pointer is on the item.
		/// </summary>
		public abstract TooltipView GetTooltipView();

		/// <summary>
		/// Removes the item from its group.
		/// </summary>
		protected virtual void closeButton_Click( object sender, EventArgs e )
		{
			group.RemoveItem( this );
		}

		private int Bounded( int focus )
		{
			int low = Math.Min( MaxHeight, MinHeight );
			int high = Math.Max( MaxHeight, MinHeight );
			return Math.Max( low, Math.Min( high, focus ) );
		}
	}
}
