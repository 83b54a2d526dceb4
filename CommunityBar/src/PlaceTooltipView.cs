/*
 * Shows one place as a pop-up: online and offline member lists, a menu of item-creation buttons, a
 * leave button and a focus slider, plus a grid of 150-pixel item views. The constructor fills
 * these from the place. After that, the place's item and membership events and each member's
 * status events keep them current until Dispose detaches them. Views sit in numbered slots in
 * itemViews, found per item through itemsToViewIndex; a removed item leaves a null slot that the
 * next addition reuses.
 */
using System;using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class PlaceTooltipView : TooltipView
	{
		private const int GRID_WIDTH = 4;
		private const int ITEM_SIDE = 150;
		private CbModel.Place place;
		private MainModel mainModel;
		private System.Windows.Forms.Panel viewPanel;
		private System.Windows.Forms.Panel menuPanel;
		private System.Windows.Forms.Panel memberPanel;
		private System.Windows.Forms.Label onlineLbl;
		private System.Windows.Forms.Label offlineLbl;
		private System.Windows.Forms.ListBox onlineMemberListBox;
		private System.Windows.Forms.ListBox offlineMemberListBox;
		private PlaceGroup placeGroup;
		private ArrayList itemViews;
		private Hashtable itemsToViewIndex;
		private TrackBar focusBar;
		/// <summary>
		/// Views currently shown; it trails itemViews.Count while slots are free, and drives
		/// CalculateSize and the slot-0 position.
		/// </summary>
		private int viewCount;
		private System.ComponentModel.Container components = null;
		
	
		
		public PlaceTooltipView(MainModel mainModel, Place place, PlaceGroup placeGroup)
		{
			this.place = place;
			InitializeComponent();
			// The slider holds a tenth of the focus: a focus of 57 shows as 5, and focusBar_Scroll
			// then writes back 50.
			focusBar.Value = this.place.Focus/10;
			this.placeGroup = placeGroup;
			this.Size = new System.Drawing.Size(menuPanel.Width+memberPanel.Width, menuPanel.Height+titlePanel.Height);
			// Set before CreateMenu, which reads the model's item types.
			this.mainModel = mainModel;
			CreateMenu();
			ListMembers();
			InitialiseItems();
			SetTitle(this.place.Name);
			this.place.ItemAdded +=new ItemEventHandler(place_ItemAdded);
			this.place.ItemRemoved+=new ItemEventHandler(place_ItemRemoved);
			this.place.PersonSubscribed +=new PersonEventHandler(place_PersonSubscribed);
			this.place.PersonUnsubscribed +=new PersonEventHandler(place_PersonUnsubscribed);
		}


		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// Detaching keeps the place and its members from calling into a disposed view; an
				// equal delegate for the same method and instance removes the earlier one.
				place.ItemAdded -=new ItemEventHandler(place_ItemAdded);
				place.ItemRemoved-=new ItemEventHandler(place_ItemRemoved);
				place.PersonSubscribed -=new PersonEventHandler(place_PersonSubscribed);
				place.PersonUnsubscribed -=new PersonEventHandler(place_PersonUnsubscribed);
				foreach (CbModel.Person p in place.People)
					p.StatusChanged -=new PersonEventHandler(p_StatusChanged);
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
			this.viewPanel = new System.Windows.Forms.Panel();
			this.memberPanel = new System.Windows.Forms.Panel();
			this.offlineMemberListBox = new System.Windows.Forms.ListBox();
			this.onlineMemberListBox = new System.Windows.Forms.ListBox();
			this.offlineLbl = new System.Windows.Forms.Label();
			this.onlineLbl = new System.Windows.Forms.Label();
			this.menuPanel = new System.Windows.Forms.Panel();
			this.focusBar = new System.Windows.Forms.TrackBar();
			this.itemPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).BeginInit();
			this.viewPanel.SuspendLayout();
			this.memberPanel.SuspendLayout();
			this.menuPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.focusBar)).BeginInit();
			this.SuspendLayout();
			// 
			// itemPanel
			// 
			this.itemPanel.Controls.Add(this.viewPanel);
			this.itemPanel.Name = "itemPanel";
			this.itemPanel.Size = new System.Drawing.Size(300, 150);
			// 
			// titlePanel
			// 
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(300, 24);
			// 
			// focusTrackBar
			// 
			this.focusTrackBar.Name = "focusTrackBar";
			this.focusTrackBar.Size = new System.Drawing.Size(300, 42);
			// 
			// viewPanel
			// 
			this.viewPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.viewPanel.Controls.Add(this.memberPanel);
			this.viewPanel.Controls.Add(this.menuPanel);
			this.viewPanel.Location = new System.Drawing.Point(0, 0);
			this.viewPanel.Name = "viewPanel";
			this.viewPanel.Size = new System.Drawing.Size(300, 150);
			this.viewPanel.TabIndex = 0;
			// 
			// memberPanel
			// 
			this.memberPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.memberPanel.Controls.Add(this.offlineMemberListBox);
			this.memberPanel.Controls.Add(this.onlineMemberListBox);
			this.memberPanel.Controls.Add(this.offlineLbl);
			this.memberPanel.Controls.Add(this.onlineLbl);
			this.memberPanel.Location = new System.Drawing.Point(0, 0);
			this.memberPanel.Name = "memberPanel";
			this.memberPanel.Size = new System.Drawing.Size(200, 150);
			this.memberPanel.TabIndex = 1;
			// 
			// offlineMemberListBox
			// 
			this.offlineMemberListBox.Location = new System.Drawing.Point(100, 20);
			this.offlineMemberListBox.Name = "offlineMemberListBox";
			this.offlineMemberListBox.Size = new System.Drawing.Size(100, 121);
			this.offlineMemberListBox.TabIndex = 3;
			// 
			// onlineMemberListBox
			// 
			this.onlineMemberListBox.Location = new System.Drawing.Point(0, 20);
			this.onlineMemberListBox.Name = "onlineMemberListBox";
			this.onlineMemberListBox.Size = new System.Drawing.Size(100, 121);
			this.onlineMemberListBox.TabIndex = 2;
			// 
			// offlineLbl
			// 
			this.offlineLbl.Location = new System.Drawing.Point(100, 0);
			this.offlineLbl.Name = "offlineLbl";
			this.offlineLbl.Size = new System.Drawing.Size(100, 20);
			this.offlineLbl.TabIndex = 1;
			this.offlineLbl.Text = "Offline";
			this.offlineLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// onlineLbl
			// 
			this.onlineLbl.Location = new System.Drawing.Point(0, 0);
			this.onlineLbl.Name = "onlineLbl";
			this.onlineLbl.Size = new System.Drawing.Size(100, 20);
			this.onlineLbl.TabIndex = 0;
			this.onlineLbl.Text = "Online";
			this.onlineLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// menuPanel
			// 
			this.menuPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.menuPanel.Controls.Add(this.focusBar);
			this.menuPanel.Location = new System.Drawing.Point(200, 0);
			this.menuPanel.Name = "menuPanel";
			this.menuPanel.Size = new System.Drawing.Size(100, 150);
			this.menuPanel.TabIndex = 0;
			// 
			// focusBar
			// 
			this.focusBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.focusBar.Location = new System.Drawing.Point(0, 0);
			this.focusBar.Name = "focusBar";
			this.focusBar.Size = new System.Drawing.Size(100, 42);
			this.focusBar.TabIndex = 2;
			this.focusBar.Value = 10;
			this.focusBar.Scroll+=new EventHandler(focusBar_Scroll);
			// 
			// PlaceTooltipView
			// 
			this.Name = "PlaceTooltipView";
			this.Size = new System.Drawing.Size(300, 216);
			this.itemPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).EndInit();
			this.viewPanel.ResumeLayout(false);
			this.memberPanel.ResumeLayout(false);
			this.menuPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.focusBar)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void CreateMenu()
		{
			// Re-adding the slider after the buttons puts it last in the panel's control order,
			// which decides where it docks among them.
			menuPanel.Controls.Remove(focusBar);
			Button btnLeave = new Button();
			btnLeave.Height = 18;
			btnLeave.Text = "Leave this Place";
			btnLeave.Click +=new EventHandler(leaveGroupBtn_Click);
			btnLeave.Dock = DockStyle.Bottom;
			menuPanel.Controls.Add(btnLeave);

			//
			// Need a button to propose Items
			//
			foreach (string itemType in mainModel.ItemTypes)
			{
				Button btnItem = new Button();
				btnItem.Height = 18;
				btnItem.Text = itemType;
				btnItem.Dock = DockStyle.Top;
				// Each button's own text is the item type that itemBtn_Click creates, including
				// the Presence button below.
				btnItem.Click +=new EventHandler(itemBtn_Click);
				menuPanel.Controls.Add(btnItem);
			}
			Button btnPresence = new Button();
			btnPresence.Height = 18;
			btnPresence.Text = "Presence";
			btnPresence.Dock = DockStyle.Top;
			btnPresence.Click +=new EventHandler(itemBtn_Click);
			menuPanel.Controls.Add(btnPresence);
			//
			// Need a zoom bar to set how focussed new Items should be
			focusBar.Dock = DockStyle.Top;
			menuPanel.Controls.Add(focusBar);
			
		}

		private void ListMembers()
		{
			foreach (CbModel.Person p in place.People)
			{		
				AddPerson(p);
			}

		}

		private void AddPerson (CbModel.Person p)
		{
			// Only a status of exactly "Online" counts as online; any other value goes to the
			// offline list.
			if (p.Status == "Online")
				onlineMemberListBox.Items.Add(p);
			else
				offlineMemberListBox.Items.Add(p);
			p.StatusChanged +=new PersonEventHandler(p_StatusChanged);
		}

		private void InitialiseItems()
		{
			itemViews = new ArrayList();
			itemsToViewIndex = new Hashtable();
			viewCount = 0;
			foreach (CbModel.Item i in place.Items)
			{
				AddItem(i);
			}
		}

		private void place_ItemAdded(object sender, ItemEventArgs e)
		{
			AddItem(e.Item);
		}

		private void place_ItemRemoved(object sender, ItemEventArgs e)
		{
			int pos = (int)itemsToViewIndex[e.Item];
			System.Windows.Forms.Control removed = itemViews[pos] as System.Windows.Forms.Control; 
			viewPanel.Controls.Remove(removed);
			// The slot is nulled rather than removed so other views keep their indices and
			// FindViewSlot can reuse it.
			itemViews[pos] = null;
			itemsToViewIndex.Remove(e.Item);
			viewCount--;
		}

		private void AddItem(CbModel.Item item)
		{
			Control view = item.GetTransientFocus(new Size(ITEM_SIDE, ITEM_SIDE));
			view.Size = new Size (ITEM_SIDE,ITEM_SIDE);
			view.Dock = DockStyle.None;
			// Each addition builds a new viewPanel, moves the member and menu panels and every
			// existing view into it, and hands it to SetView.
			viewPanel = new Panel();
			// Both use viewCount before it grows, so the size counts the shown views and leaves
			// room for the new one.
			int slotNum = FindViewSlot();
			Size size = CalculateSize();
			viewPanel.Size = size;
			this.Size = new System.Drawing.Size(size.Width, size.Height+titlePanel.Height);
			// The first two views share the top row with the 300-wide member and menu block. When
			// the second view arrives, the width grows to 600 and a view in slot 0 moves to x = 150;
			// when slot 0 is free, the new view takes it there.
			if (viewCount == 0 || viewCount == 1)
			{
				// For example, a width of 450 puts the member panel at x = 150 and the menu at
				// 350.
				memberPanel.Location = new System.Drawing.Point(viewPanel.Width-300, 0);
				menuPanel.Location = new System.Drawing.Point(viewPanel.Width-100, 0);
				if (viewCount == 1)
				{
					Control lastAdded = itemViews[0] as System.Windows.Forms.Control;
					if (lastAdded != null)
						lastAdded.Location = new Point(viewPanel.Width-450, 0);
				}
			}
			viewPanel.Controls.Add(memberPanel);
			viewPanel.Controls.Add(menuPanel);
			for (int i = 0; i < itemViews.Count; i++)
			{
				Control c = itemViews[i] as System.Windows.Forms.Control;
				if (c!=null)
					viewPanel.Controls.Add(c);
			}
			view.Location = CalculateViewPosition(slotNum);
			view.Anchor= AnchorStyles.Top | AnchorStyles.Right;
			viewPanel.Controls.Add(view);
			SetView(viewPanel);
			// FindViewSlot returns at most Count, so this appends at most one null.
			while (slotNum >= itemViews.Count)
				itemViews.Add(null);
			itemViews[slotNum] = view;
			itemsToViewIndex.Add(item, slotNum);
			viewCount++;
		}

		private Size CalculateSize()
		{
			int w;
			int h;
			// Cells across and down: no views gives 3 by 1 (one view beside the 300-wide block),
			// one view gives 4 by 1, then an extra row per four views; for example, viewCount 6
			// gives h = 4/4+2 = 3, so 600 by 450.
			if (viewCount == 0)
			{
				w = 3;
				h = 1;
			}
			else 
			{
				w = GRID_WIDTH;
				if (viewCount == 1)
					h = 1;
				else
					h = (viewCount - 2)/ GRID_WIDTH +2;
			}
			return new Size(w*ITEM_SIDE, h*ITEM_SIDE);
		}

		private Point CalculateViewPosition(int n)
		{
			int x;
			int y;
			// Slot 0 takes column 1 once any view is shown and column 0 only as the first view,
			// while slot 1 takes column 0; from slot 2, rows of four start below, so slot 7 is
			// column 1, row 2, at (150, 300).
			if (n == 0)
			{
				if (viewCount == 0)
					x = 0;
				else
					x = 1;
				y = 0;
			}
			else if (n == 1)
			{
				x = 0;
				y = 0;
			}
			else 
			{
				x = (n-2) % GRID_WIDTH; 
				y = (n-2) / GRID_WIDTH + 1;
			}
			return new Point(x*ITEM_SIDE, y*ITEM_SIDE);
		}


		private int FindViewSlot()
		{
			int slot = itemViews.Count;
			for (int i = 0; i < itemViews.Count; i++)
			{
				if (itemViews[i] == null)
				{
					slot = i;
					break;
				}
			}
			return slot;
		}


		private void leaveGroupBtn_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Really leave the Place called \"" + place.Name+"\"", "Leave Place", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// A sole remaining member may delete the place; declining still unsubscribes.
				if (place.NumPeople == 1)
				{
					if (MessageBox.Show("You are the last person subscribed to the Place called \""+place.Name+"\".\n\nDo you want to delete this place?", "Delete "+place.Name+" confirmation", MessageBoxButtons.YesNo)==DialogResult.Yes)
						place.Delete();
					else
						mainModel.Owner.UnsubscribePlace(place);
				}
				else
					mainModel.Owner.UnsubscribePlace(place);

			}		
		}

		private void itemBtn_Click(object sender, EventArgs e)
		{
			string itemType = ((Button)sender).Text;
			place.CreateItem(itemType);
		}

		private void place_PersonSubscribed(object sender, PersonEventArgs e)
		{
			AddPerson(e.Person);
		}

		private void place_PersonUnsubscribed(object sender, PersonEventArgs e)
		{
			if (onlineMemberListBox.Items.Contains(e.Person))
				onlineMemberListBox.Items.Remove(e.Person);
			if (offlineMemberListBox.Items.Contains(e.Person))
				offlineMemberListBox.Items.Remove(e.Person);
			e.Person.StatusChanged -=new PersonEventHandler(p_StatusChanged);
		}

		public override void Maximise()
		{
			placeGroup.ShowSeparate();
		}

		private void p_StatusChanged(object sender, PersonEventArgs e)
		{
			// Removing the member from both lists and re-adding by the new status moves them to
			// the list that matches it.
			if (onlineMemberListBox.Items.Contains(e.Person))
				onlineMemberListBox.Items.Remove(e.Person);
			if (offlineMemberListBox.Items.Contains(e.Person))
				offlineMemberListBox.Items.Remove(e.Person);
			if (e.Person.Status == "Online")
				onlineMemberListBox.Items.Add(e.Person);
			else
				offlineMemberListBox.Items.Add(e.Person);
		}

		private void focusBar_Scroll(object sender, EventArgs e)
		{
			place.Focus = focusBar.Value*10;
		}

	}
}
