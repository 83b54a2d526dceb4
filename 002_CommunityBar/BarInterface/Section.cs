using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A section of the bar: a header with its title, then its groups top to bottom. Its height
	/// follows the groups' heights.
	/// </summary>
	public abstract class Section : UserControl
	{
		internal Label titleLabel;
		internal ArrayList groups;

		public Section()
		{
			groups = new ArrayList();

			titleLabel = new Label();
			titleLabel.Dock = DockStyle.Top;
			titleLabel.Height = 18;
			titleLabel.TextAlign = ContentAlignment.MiddleLeft;
			titleLabel.BackColor = SystemColors.ControlDarkDark;
			titleLabel.ForeColor = Color.White;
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
		/// Adds the group below the groups already shown.
		/// </summary>
		public void AddGroup( Group group )
		{
			groups.Add( group );
			group.Dock = DockStyle.Top;
			this.Controls.Add( group );
			// Docked controls stack in reverse z-order, so the newest goes to the front to come
			// last.
			group.BringToFront();
			group.Resize += new EventHandler( group_Resize );
			FitHeight();
		}

		/// <summary>
		/// Removes the group. A null group or one not shown is ignored.
		/// </summary>
		public void RemoveGroup( Group group )
		{
			if( !groups.Contains( group ) )
				return;
			groups.Remove( group );
			group.Resize -= new EventHandler( group_Resize );
			this.Controls.Remove( group );
			FitHeight();
		}

		/// <summary>
		/// The view shown beside the bar while the pointer is on the section's title.
		/// </summary>
		public abstract TooltipView GetTooltipView();

		private void FitHeight()
		{
			int height = titleLabel.Height;
			foreach( Group g in groups )
				height += g.Height;
			this.Height = height;
		}

		private void group_Resize( object sender, EventArgs e )
		{
			FitHeight();
		}
	}
}
