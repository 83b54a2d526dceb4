using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A title line, then controls top to bottom in the order they were added. Its height follows
	/// theirs. Sections stack their groups this way, and groups their items.
	/// </summary>
	public abstract class TitledStack : UserControl
	{
		internal Label titleLabel;
		internal ArrayList children;

		protected TitledStack( int titleHeight, Color titleColour )
		{
			children = new ArrayList();

			titleLabel = new Label();
			titleLabel.Dock = DockStyle.Top;
			titleLabel.Height = titleHeight;
			titleLabel.TextAlign = ContentAlignment.MiddleLeft;
			titleLabel.BackColor = titleColour;
			titleLabel.Font = new Font( titleLabel.Font, FontStyle.Bold );
			this.Controls.Add( titleLabel );

			this.Height = titleLabel.Height;
		}

		public string Title
		{
			get { return titleLabel.Text; }
			set { titleLabel.Text = value; }
		}

		/// <summary>
		/// The view shown beside the bar while the pointer is on the title.
		/// </summary>
		public abstract TooltipView GetTooltipView();

		/// <summary>
		/// Adds the control below the ones already shown.
		/// </summary>
		protected void AddChild( Control child )
		{
			children.Add( child );
			child.Dock = DockStyle.Top;
			this.Controls.Add( child );
			// Docked controls stack in reverse z-order, so the newest goes to the front to come
			// last.
			child.BringToFront();
			child.Resize += new EventHandler( child_Resize );
			FitHeight();
		}

		/// <summary>
		/// Removes the control. A null control or one not shown is ignored.
		/// </summary>
		protected void RemoveChild( Control child )
		{
			if( !children.Contains( child ) )
				return;
			children.Remove( child );
			child.Resize -= new EventHandler( child_Resize );
			this.Controls.Remove( child );
			FitHeight();
		}

		private void FitHeight()
		{
			int height = titleLabel.Height;
			foreach( Control c in children )
				height += c.Height;
			this.Height = height;
		}

		private void child_Resize( object sender, EventArgs e )
		{
			FitHeight();
		}
	}
}
