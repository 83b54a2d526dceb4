/*
 * This bar item shows a model item within a place group and adjusts its UserFocus from two
 * sources. When the place's focus changes, UserFocus is scaled by the ratio of new to old place
 * focus. Fractions are kept in pendingPlaceFocusChange and applied only once they pass 1. The
 * model's importance events push UserFocus up to at most 100, or down to no lower than the place's
 * focus. Dispose detaches the handlers attached in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using CbModel;
using BarInterface;
using SideItem;

namespace CommunityBar
{
	/// <summary>
	/// Summary description for ItemItem.
	/// </summary>
	public class ItemItem : BarInterface.Item
	{
		private CbModel.Item modelItem;
		private PlaceGroup placeGroup;
		private ItemTooltipView tooltip;
		/// <summary>
		/// This is the place focus seen at the last FocusChanged, used as the base of the next
		/// ratio.
		/// </summary>
		private int oldPlaceFocus;
		/// <summary>
		/// This holds the fractional part of place-driven focus changes not yet applied to
		/// UserFocus.
		/// </summary>
		private float pendingPlaceFocusChange;


		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ItemItem( PlaceGroup placeGroup, CbModel.Item modelItem )
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			this.Group = placeGroup;
			
			this.placeGroup = placeGroup;
			oldPlaceFocus = 	this.placeGroup.Place.Focus; //harvest the default value.
			pendingPlaceFocusChange = 0f;
			this.modelItem = modelItem;
			this.modelItem.ImportanceChangedUp += new ChangeEventHandler( modelItem_ImportanceChangedUp ); 
			this.modelItem.ImportanceChangedDown += new ChangeEventHandler( modelItem_ImportanceChangedDown ); 
			this.placeGroup.Place.FocusChanged += new EventHandler( Place_FocusChanged );
			this.ResetView();
			
			tooltip = new ItemTooltipView( this, this.modelItem ); 
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Detaching lets the model item and the place stop calling into this disposed
				// item.
				modelItem.ImportanceChangedUp -= new ChangeEventHandler( modelItem_ImportanceChangedUp );
				modelItem.ImportanceChangedDown -= new ChangeEventHandler( modelItem_ImportanceChangedDown );
				placeGroup.Place.FocusChanged -= new EventHandler( Place_FocusChanged );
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
		
		protected override void closeButton_Click(object sender, System.EventArgs e)
		{
			// When Master is true the item is deleted at once; otherwise it is deleted only if the
			// user answers Yes.
			if (modelItem.Master)
			{
				modelItem.Delete();
			}
			else
			{
				DialogResult result = MessageBox.Show("You are about to delete an item that someone else has posted.  Are you sure you want to do this?", "Delete Item Check", MessageBoxButtons.YesNo );
				if (result==DialogResult.Yes)
				{
					modelItem.Delete();
				}
			}
		}
		
		public override BarInterface.TooltipView GetTooltipView()
		{
			tooltip.RefreshView( new Size( 150, 150 ) );
			return tooltip;
		}
		
		public override System.Windows.Forms.Control GetView( int focus )
		{
			return modelItem.GetTile( focus );
		}


		private void modelItem_ImportanceChanged(object sender, ChangeEventArgs e)
		{
		} 
		
		private void Place_FocusChanged(object sender, EventArgs e)
		{
			// The float cast avoids integer division. Example: if the old place focus is 20 and
			// the new one is 30, the ratio is 1.5, and a UserFocus of 40 gives a tmpFocus of 60
			// and a change of 20.
			float placeChangeRatio = (float) placeGroup.Place.Focus / oldPlaceFocus;


			float tmpFocus = placeChangeRatio * UserFocus;
			float tmpFocusChange = tmpFocus - UserFocus;
			// A focus of 0 gives no ratio, so from 0 the item grows by the place's new focus.
			if( oldPlaceFocus == 0 )
				tmpFocusChange = placeGroup.Place.Focus;
			pendingPlaceFocusChange += tmpFocusChange; 
			
			// Only whole units are applied, and only when the total passes 1 strictly. Example:
			// 0.6 plus 0.7 gives 1.3, so UserFocus goes up by 1 and 0.3 is kept. With -1.4, the
			// cast truncates to -1 and -0.4 is kept.
			if( Math.Abs( pendingPlaceFocusChange ) > 1 )
			{
				UserFocus += 	(int) pendingPlaceFocusChange;
				pendingPlaceFocusChange -= (int) pendingPlaceFocusChange;
			}
			
			// This stores the new place focus as the base for the next ratio.
			oldPlaceFocus = placeGroup.Place.Focus;
		}

		private void modelItem_ImportanceChangedUp(object sender, ChangeEventArgs e)
		{
			// UserFocus is capped at 100. Example: at 90 with an importance of 15 it becomes 100;
			// at 100 or above nothing changes.
			if( UserFocus < 100 )
			{
				if ( UserFocus + e.Importance > 100 )
					UserFocus = 100;
				else
				  UserFocus = UserFocus + e.Importance;
			}
		}
		
		private void modelItem_ImportanceChangedDown(object sender, ChangeEventArgs e)
		{
			// The floor is the place's focus. Example: with UserFocus 50, place focus 30 and an
			// importance of 25, the result is 30, not 25.
			int placeFocus = placeGroup.Place.Focus;
			if( UserFocus > placeFocus )
			{
				
				if ( UserFocus - e.Importance < placeFocus )
					UserFocus = placeFocus;
				else
					UserFocus = UserFocus - e.Importance;
			}
		}
	}
}
