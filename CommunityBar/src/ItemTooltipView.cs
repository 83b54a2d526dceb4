using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	/// <summary> 
	/// Summary description for ItemTooltipView.
	/// </summary>
	public class ItemTooltipView : BarInterface.TooltipView
	{
		private CbModel.Item modelItem;
		
		private System.ComponentModel.Container components = null;

		public ItemTooltipView( BarInterface.Item viewItem, CbModel.Item modelItem ) : base( viewItem )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			this.modelItem = modelItem;
			// Titled with the owner when the model item has one, otherwise with the item itself.
			if( this.modelItem.Owner != null )
				this.SetTitle( this.modelItem.Owner.ToString() );
			else
				this.SetTitle( this.modelItem.ToString() );
				
			focusTrackBar.Visible = true;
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
			this.Name = "ItemTooltipView";
		}
		#endregion

		public void RefreshView( Size size )
		{
			// Height is the title bar plus the requested content plus the focus track bar. The
			// width is the requested width.
			int panelHeight = titlePanel.Height + size.Height ;
			panelHeight += focusTrackBar.Height;
			this.Size = new Size( size.Width, panelHeight );
						
			// The transient view is requested at the content size, not at the total height.
			Control control = modelItem.GetTransientFocus( size );
			control.Dock = DockStyle.Fill;

			// The title is refreshed only when there is an owner. Otherwise the constructor's
			// title stays.
			if( modelItem.Owner != null )
				this.SetTitle( modelItem.Owner.ToString() );

			this.SetView( control );
		}
		
		public override void Maximise()
		{
			modelItem.SeparateItem();
		}
	}
}
