using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A group within a section: a line with its title, then its items top to bottom. Its height
	/// follows the items' heights.
	/// </summary>
	public abstract class Group : UserControl
	{
		private Section section;
		internal Label titleLabel;
		internal ArrayList items;

		public Group()
		{
			items = new ArrayList();

			titleLabel = new Label();
			titleLabel.Dock = DockStyle.Top;
			titleLabel.Height = 16;
			titleLabel.TextAlign = ContentAlignment.MiddleLeft;
			titleLabel.BackColor = SystemColors.ControlDark;
			titleLabel.Font = new Font( titleLabel.Font, FontStyle.Bold );
			this.Controls.Add( titleLabel );

			this.Height = titleLabel.Height;
		}

		/// <summary>
		/// The section this group belongs to.
		/// </summary>
		public Section Section
		{
			get { return section; }
			set { section = value; }
		}

		public string Title
		{
			get { return titleLabel.Text; }
			set { titleLabel.Text = value; }
		}

		/// <summary>
		/// Adds the item below the items already shown.
		/// </summary>
		public void AddItem( Item item )
		{
			items.Add( item );
			item.Dock = DockStyle.Top;
			this.Controls.Add( item );
			// Docked controls stack in reverse z-order, so the newest goes to the front to come
			// last.
			item.BringToFront();
			item.Resize += new EventHandler( item_Resize );
			FitHeight();
		}

		/// <summary>
		/// Removes the item. A null item or one not shown is ignored.
		/// </summary>
		public void RemoveItem( Item item )
		{
			if( !items.Contains( item ) )
				return;
			items.Remove( item );
			item.Resize -= new EventHandler( item_Resize );
			this.Controls.Remove( item );
			FitHeight();
		}

		/// <summary>
		/// The view shown beside the bar while the pointer is on the group's title.
		/// </summary>
		public abstract TooltipView GetTooltipView();

		private void FitHeight()
		{
			int height = titleLabel.Height;
			foreach( Item i in items )
				height += i.Height;
			this.Height = height;
		}

		private void item_Resize( object sender, EventArgs e )
		{
			FitHeight();
		}
	}
}
