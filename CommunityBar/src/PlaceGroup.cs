using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	/// <summary>
	/// Sidebar group for one place. itemModelToView maps each model item to its ItemItem so that
	/// every item is shown at most once.
	/// </summary>
	public class PlaceGroup : Group
	{
		private CbModel.Place place;
		private MainModel mainModel;
		private PlaceTooltipView toolView;
		private Hashtable itemModelToView;
        private ItemItem invitation;
		private Form separate;

		public PlaceGroup(MainModel mainModel, Section section, Place place)
		{
			InitializeComponent();
			this.Section = section;
			itemModelToView = new Hashtable();
			this.mainModel = mainModel;
			this.place = place;
			this.Title = place.Name;
			separate = null;
			this.place.ItemAdded+=new ItemEventHandler(place_ItemAdded);
			this.place.ItemRemoved +=new ItemEventHandler(place_ItemRemoved);
			// A Presence item is created only outside contacts mode and only when the place is not
			// merely an invitation.
			if (!mainModel.ContactsMode)
				if (!mainModel.Owner.IsInvited(this.place))
					this.place.CreateItem("Presence");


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
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Layout is suspended so that adding many items causes a single relayout.
		/// </summary>
		public void InitialiseItems()
		{
			SuspendLayout();
			foreach (CbModel.Item item in place.Items)
			{
				AddItemView(item);
			}
			ResumeLayout(true);
		}

		private System.ComponentModel.Container components = null;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// PlaceGroup
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "PlaceGroup";
		}
		#endregion

		private void place_ItemAdded(object sender, ItemEventArgs e)
		{
			AddItemView(e.Item);
		}

		public CbModel.Place Place
		{
			get
			{
				return place; 
			}
		}

		public void ShowInvitation()
		{
			invitation = new ItemItem(this, mainModel.Owner.Invitation(place));
			AddItem(invitation);
		}

		/// <summary>
		/// This expects ShowInvitation to have run first. Otherwise the invitation field is null.
		/// </summary>
		public void RemoveInvitation()
		{
			RemoveItem(invitation);
			invitation = null;
		}

		private void AddItemView(CbModel.Item item)
		{
			if (!itemModelToView.Contains(item))
			{
				ItemItem i= new ItemItem(this, item);
				itemModelToView.Add(item, i);
				AddItem(i);
			}
		}
		private void place_ItemRemoved(object sender, ItemEventArgs e)
		{
			// Removals for null items or items never shown are ignored. The item is stopped before
			// its view is removed and disposed.
			if (e.Item!=null)
				if (itemModelToView.Contains(e.Item))
				{
					e.Item.StopItem();
					ItemItem i = (ItemItem)itemModelToView[e.Item];
					itemModelToView.Remove(e.Item);
					RemoveItem(i);
					i.Dispose();
				}
		}

		public override TooltipView GetTooltipView() 
		{
			// A new view is built on every call, and the last one, no longer shown, is disposed
			// first; its Disposed handler clears the field.
			if (toolView != null)
				toolView.Dispose();
			toolView = new PlaceTooltipView(this.mainModel, this.place, this);
			toolView.Disposed +=new EventHandler(toolView_Disposed);
			return toolView;
		}

		/// <summary>
		/// A call while the window is open brings that window forward and adds nothing to it.
		/// </summary>
		public void ShowSeparate()
		{
			if (separate==null)
			{
				separate = new Form();
				separate.Closed+=new EventHandler(separate_Closed);
			}
			else
			{
				separate.Activate();
				return;
			}

			PlaceTooltipView tt = new PlaceTooltipView(this.mainModel, this.place, this);
			tt.Resize +=new EventHandler(tt_Resize);
			separate.Controls.Add(tt);
			separate.ClientSize = tt.Size;
			separate.Disposed +=new EventHandler(separate_Disposed);
			separate.Show();
		}

		/// <summary>
		/// Both Closed and Disposed reset the field, so the next ShowSeparate builds a fresh
		/// window.
		/// </summary>
		private void separate_Closed(object sender, EventArgs e)
		{
			separate = null;
		}

		private void tt_Resize(object sender, EventArgs e)
		{
			// The window follows the view's size, because AddItem resizes the view as items
			// arrive.
			if (separate != null)
				separate.ClientSize = ((PlaceTooltipView)sender).Size;
		}

		private void toolView_Disposed(object sender, EventArgs e)
		{
			toolView = null;
		}

		private void separate_Disposed(object sender, EventArgs e)
		{
			separate = null;
		}
	}
}
