/*
 * Lists every place the model reports in a checkable list, each check showing whether the owner
 * subscribes to it. The user subscribes, unsubscribes or deletes by toggling a check, and creates
 * a place by typing a name and pressing Enter. Model events add and remove list entries; once the
 * model starts, the owner's subscription events keep the checks in step.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class PlacesTooltipView : TooltipView
	{
		private System.Windows.Forms.TextBox newPlaceTextBox;
		private System.Windows.Forms.CheckedListBox placeList;
		private MainModel model;
		private System.ComponentModel.Container components = null;

		public PlacesTooltipView(MainModel model)
		{
			InitializeComponent();
			this.model = model;
			this.model.PlaceAdded+=new PlaceEventHandler(model_PlaceAdded);
			this.model.PlaceRemoved +=new PlaceEventHandler(model_PlaceRemoved);
			this.model.Started+=new EventHandler(model_Started);
			SetTitle("Create and Subscribe");
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.newPlaceTextBox = new System.Windows.Forms.TextBox();
			this.placeList = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// newPlaceTextBox
			// 
			this.newPlaceTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.newPlaceTextBox.Location = new System.Drawing.Point(0, 0);
			this.newPlaceTextBox.Name = "newPlaceTextBox";
			this.newPlaceTextBox.Size = new System.Drawing.Size(150, 20);
			this.newPlaceTextBox.TabIndex = 0;
			this.newPlaceTextBox.Text = "[New Place Name]";
			this.newPlaceTextBox.KeyUp+=new KeyEventHandler(newPlaceTextBox_KeyUp);
			// 
			// placeList
			// 
			this.placeList.CheckOnClick = true;
			this.placeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.placeList.Location = new System.Drawing.Point(0, 20);
			this.placeList.Name = "placeList";
			this.placeList.Size = new System.Drawing.Size(150, 124);
			this.placeList.TabIndex = 1;
			this.placeList.ItemCheck+=new ItemCheckEventHandler(placeList_ItemCheck);
			// 
			// PlacesTooltipView
			// 
			this.itemPanel.Controls.Add(this.placeList);
			this.itemPanel.Controls.Add(this.newPlaceTextBox);
			this.Name = "PlacesTooltipView";
			this.ResumeLayout(false);
		}
		#endregion

		private void placeList_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// Setting a check from Owner_SubscribedPlace or Owner_UnsubscribedPlace raises this
			// handler too; the IsSubscribed tests skip any change the owner already has.
			CbModel.Place p = (CbModel.Place)placeList.Items[e.Index];
			if (e.NewValue == CheckState.Checked)
			{
				if (!model.Owner.IsSubscribed(p))
					model.Owner.SubscribePlace(p);
			}
			else if (e.NewValue == CheckState.Unchecked)
			{
				if (model.Owner.IsSubscribed(p))
				{
					// The last subscriber is asked whether to delete the place; answering no just
					// unsubscribes.
					if (p.NumPeople == 1)
					{
						if (MessageBox.Show("You are the last person subscribed to the Place called \""+p.Name+"\".\n\nDo you want to delete this place?", "Delete "+p.Name+" confirmation", MessageBoxButtons.YesNo)==DialogResult.Yes)
							p.Delete();
						else
							model.Owner.UnsubscribePlace(p);
					}
					else
						model.Owner.UnsubscribePlace(p);

				}
			}
		}

		private void model_PlaceAdded(object sender, PlaceEventArgs e)
		{
			// The second argument starts the entry checked when the owner already subscribes.
			placeList.Items.Add(e.Place, model.Owner.IsSubscribed(e.Place));

		}

		private void model_PlaceRemoved(object sender, PlaceEventArgs e)
		{
			placeList.Items.Remove(e.Place);
		}

		private void Owner_SubscribedPlace(object sender, PlaceEventArgs e)
		{
			int pos = placeList.Items.IndexOf(e.Place);
			if (pos > -1)
				placeList.SetItemChecked(pos, true);
		}

		private void Owner_UnsubscribedPlace(object sender, PlaceEventArgs e)
		{
			int pos = placeList.Items.IndexOf(e.Place);
			if (pos > -1)
				placeList.SetItemChecked(pos, false);
		}

		private void newPlaceTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			// Empty text or the placeholder itself makes no place.
			if (e.KeyCode == Keys.Enter )
			{
				string name = newPlaceTextBox.Text;
				if (name != "" && name != "[New Place Name]")
					model.CreatePlace(name);
				// The box returns to the placeholder after every Enter, whether or not a place was
				// made.
				newPlaceTextBox.Text = "[New Place Name]";
			}
		}

		private void model_Started(object sender, EventArgs e)
		{
			// Owner events are hooked only here, so checks follow subscription changes only after
			// Started.
			model.Owner.SubscribedPlace+= new PlaceEventHandler(Owner_SubscribedPlace);
			model.Owner.UnsubscribedPlace +=new PlaceEventHandler(Owner_UnsubscribedPlace);
		}
	}
}
