using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// The borderless window that shows one tooltip view just left of the bar. It follows the
	/// view's size, and gives the view back, undisposed, when it closes: the same view may be
	/// shown again in a later window.
	/// </summary>
	internal class TooltipWindow : Form
	{
		private TooltipView view;
		private int right;
		private int top;

		/// <summary>
		/// right is the bar's left edge and top the pointer's height, both on the screen.
		/// </summary>
		public TooltipWindow( TooltipView view, int right, int top )
		{
			this.view = view;
			this.right = right;
			this.top = top;
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.Manual;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			// A one pixel frame of this colour shows around the view.
			this.BackColor = SystemColors.ControlDarkDark;

			view.Dock = DockStyle.None;
			view.Location = new Point( 1, 1 );
			this.Controls.Add( view );
			view.Resize += new EventHandler( view_Resize );
			FitView();
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				view.Resize -= new EventHandler( view_Resize );
				this.Controls.Remove( view );
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Sizes the window to the view, left of the bar and at the pointer's height, kept on the
		/// screen.
		/// </summary>
		private void FitView()
		{
			this.ClientSize = new Size( view.Width + 2, view.Height + 2 );
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			this.Location = new Point( right - this.Width, Math.Max( area.Top, Math.Min( top, area.Bottom - this.Height ) ) );
		}

		private void view_Resize( object sender, EventArgs e )
		{
			FitView();
		}
	}
}
