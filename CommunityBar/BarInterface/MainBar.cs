using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// The bar window. It stands at the right edge of the primary screen's working area, full
	/// height, and shows its sections top to bottom. Pointing at a section title, a group title or
	/// an item shows that object's tooltip view in a window just left of the bar.
	/// </summary>
	public class MainBar : Form
	{
		private const int BarWidth = 160;

		private bool reorientable;
		private ArrayList sections;
		private System.Windows.Forms.Timer hoverTimer;
		/// <summary>
		/// The title label or item whose tooltip is shown, or null.
		/// </summary>
		private Control hovered;
		private TooltipWindow tooltipWindow;

		public MainBar()
		{
			sections = new ArrayList();
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.StartPosition = FormStartPosition.Manual;
			this.ShowInTaskbar = false;
			this.TopMost = true;

			// The pointer is polled rather than followed through MouseEnter and MouseLeave, which
			// the views' own child controls would swallow.
			hoverTimer = new System.Windows.Forms.Timer();
			hoverTimer.Interval = 100;
			hoverTimer.Tick += new EventHandler( hoverTimer_Tick );
			hoverTimer.Start();
		}

		/// <summary>
		/// Whether the bar may be moved to another edge of the screen. It always stands at the
		/// right edge.
		/// </summary>
		public bool Reorientable
		{
			get { return reorientable; }
			set { reorientable = value; }
		}

		/// <summary>
		/// Adds the section below the sections already shown.
		/// </summary>
		public void AddSection( Section section )
		{
			sections.Add( section );
			section.Dock = DockStyle.Top;
			this.Controls.Add( section );
			// Docked controls stack in reverse z-order, so the newest goes to the front to come
			// last.
			section.BringToFront();
		}

		/// <summary>
		/// Removes the section. A null section or one not shown is ignored.
		/// </summary>
		public void RemoveSection( Section section )
		{
			if( !sections.Contains( section ) )
				return;
			sections.Remove( section );
			this.Controls.Remove( section );
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			this.Bounds = new Rectangle( area.Right - BarWidth, area.Top, BarWidth, area.Height );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				hoverTimer.Dispose();
				HideTooltip();
			}
			base.Dispose( disposing );
		}

		private void hoverTimer_Tick( object sender, EventArgs e )
		{
			Point p = Cursor.Position;
			if( tooltipWindow != null )
			{
				if( tooltipWindow.Bounds.Contains( p ) || IsOver( hovered, p ) )
					return;
				HideTooltip();
			}

			Control target = TargetAt( p );
			if( target != null )
				ShowTooltip( target, p.Y );
		}

		/// <summary>
		/// The section title, group title or item under the screen point p, or null.
		/// </summary>
		private Control TargetAt( Point p )
		{
			foreach( Section s in sections )
			{
				if( IsOver( s.titleLabel, p ) )
					return s.titleLabel;
				foreach( Group g in s.children )
				{
					if( IsOver( g.titleLabel, p ) )
						return g.titleLabel;
					foreach( Item i in g.children )
						if( IsOver( i, p ) )
							return i;
				}
			}
			return null;
		}

		private bool IsOver( Control c, Point p )
		{
			return c != null && c.Visible && c.FindForm() == this
				&& c.RectangleToScreen( c.ClientRectangle ).Contains( p );
		}

		private void ShowTooltip( Control target, int y )
		{
			TooltipView view;
			if( target is Item )
				view = ((Item) target).GetTooltipView();
			else
				view = ((TitledStack) target.Parent).GetTooltipView();

			hovered = target;
			tooltipWindow = new TooltipWindow( view, this.Left, y );
			tooltipWindow.Show();
		}

		private void HideTooltip()
		{
			// Disposed rather than closed: Mono ignores Close() on a form while a modal dialog is
			// up, and the window would stay for good.
			if( tooltipWindow != null )
				tooltipWindow.Dispose();
			tooltipWindow = null;
			hovered = null;
		}
	}
}
