using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// What is shown beside the bar for a section, a group or an item: a title panel with a
	/// maximise button on top, the view in itemPanel, and a focus track bar at the bottom that
	/// stays hidden unless a subclass shows it.
	/// </summary>
	public class TooltipView : UserControl
	{
		protected System.Windows.Forms.Panel titlePanel;
		protected System.Windows.Forms.Panel itemPanel;
		/// <summary>
		/// Sets the UserFocus of the item the view was made for, from 0 to 100.
		/// </summary>
		protected System.Windows.Forms.TrackBar focusTrackBar;

		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Button maximiseButton;
		private Item viewItem;

		public TooltipView()
		{
			// The views' buttons are 18 pixels high: at 8 points their text still fits there.
			this.Font = new Font( this.Font.FontFamily, 8f );

			titleLabel = new Label();
			titleLabel.Dock = DockStyle.Fill;
			titleLabel.TextAlign = ContentAlignment.MiddleLeft;
			titleLabel.Font = new Font( titleLabel.Font, FontStyle.Bold );

			maximiseButton = new Button();
			maximiseButton.Dock = DockStyle.Right;
			maximiseButton.Width = 20;
			maximiseButton.Text = "+";
			maximiseButton.FlatStyle = FlatStyle.Flat;
			maximiseButton.Font = new Font( maximiseButton.Font.FontFamily, 6f );
			maximiseButton.Click += new EventHandler( maximiseButton_Click );

			titlePanel = new Panel();
			titlePanel.Dock = DockStyle.Top;
			titlePanel.Height = 20;
			titlePanel.BackColor = SystemColors.ControlDark;
			// The filling label comes first so that it is docked after the button.
			titlePanel.Controls.Add( titleLabel );
			titlePanel.Controls.Add( maximiseButton );

			itemPanel = new Panel();
			itemPanel.Dock = DockStyle.Fill;

			focusTrackBar = new TrackBar();
			focusTrackBar.Dock = DockStyle.Bottom;
			focusTrackBar.Minimum = 0;
			focusTrackBar.Maximum = 100;
			focusTrackBar.TickFrequency = 10;
			focusTrackBar.Visible = false;

			// The filling panel comes first so that it is docked after the top and bottom ones.
			this.Controls.Add( itemPanel );
			this.Controls.Add( titlePanel );
			this.Controls.Add( focusTrackBar );
			this.BackColor = SystemColors.Control;
			this.Size = new Size( 150, titlePanel.Height + 150 );
		}

		/// <summary>
		/// A view for an item: its focus track bar sets the item's UserFocus.
		/// </summary>
		public TooltipView( Item viewItem ) : this()
		{
			this.viewItem = viewItem;
			focusTrackBar.Value = viewItem.UserFocus;
			focusTrackBar.Scroll += new EventHandler( focusTrackBar_Scroll );
		}

		public void SetTitle( string title )
		{
			titleLabel.Text = title;
		}

		/// <summary>
		/// Puts the view in itemPanel in place of whatever was there.
		/// </summary>
		public void SetView( Control view )
		{
			itemPanel.Controls.Clear();
			itemPanel.Controls.Add( view );
		}

		/// <summary>
		/// Called by the maximise button. Does nothing here.
		/// </summary>
		public virtual void Maximise()
		{
		}

		/// <summary>
		/// The track bar shows the item's focus again each time the view is put in a window.
		/// </summary>
		protected override void OnParentChanged( EventArgs e )
		{
			if( viewItem != null && this.Parent != null )
				focusTrackBar.Value = viewItem.UserFocus;
			base.OnParentChanged( e );
		}

		private void maximiseButton_Click( object sender, EventArgs e )
		{
			Maximise();
		}

		private void focusTrackBar_Scroll( object sender, EventArgs e )
		{
			viewItem.UserFocus = focusTrackBar.Value;
		}
	}
}
