using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using CbModel;
using BarInterface;

namespace CommunityBar
{
	/// <summary>
	/// Sidebar section holding one PlaceGroup per place. A place sits in placesToGroups once
	/// subscribed and in invitationPlacesToGroups while an invitation is pending.
	/// </summary>
	public class PlacesSection : Section
	{
		private CbModel.MainModel model;
		private Hashtable placesToGroups;
		private Hashtable invitationPlacesToGroups;
		private PlacesTooltipView ttView;
		private System.ComponentModel.Container components = null;

		public PlacesSection(CbModel.MainModel model)
		{
			InitializeComponent();
			this.model = model;
			this.Title = "Places";
			placesToGroups = new Hashtable();
			invitationPlacesToGroups = new Hashtable();
			ttView = new PlacesTooltipView(this.model);
			// Owner events are hooked only after the model starts, since Owner is read inside
			// model_Started.
			this.model.Started+=new EventHandler(model_Started);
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
			this.Name = "PlacesSection";
		}
		#endregion

		private void model_Started(object sender, EventArgs e)
		{
			model.Owner.SubscribedPlace+= new PlaceEventHandler(Owner_SubscribedPlace);
			model.Owner.UnsubscribedPlace +=new PlaceEventHandler(Owner_UnsubscribedPlace);
			model.Owner.InvitedPlace +=new PlaceEventHandler(Owner_InvitedPlace);
			model.Owner.UninvitedPlace +=new PlaceEventHandler(Owner_UninvitedPlace);

		}

		public override TooltipView GetTooltipView()
		{
			return ttView;
		}

		private void Owner_SubscribedPlace(object sender, PlaceEventArgs e)
		{
			PlaceGroup p;
			// Three cases. A new place gets a new group. An invited place reuses its invitation
			// group and drops the invitation item. A place already known keeps its group. In every
			// case InitialiseItems runs afterwards, and PlaceGroup skips items it already shows.
			if (!placesToGroups.Contains(e.Place))
				if (!invitationPlacesToGroups.Contains(e.Place))
				{
					p = new PlaceGroup(this.model, this, e.Place);
					placesToGroups.Add(e.Place, p);
					AddGroup(p);
				}
				else
				{
					// The entry moves out of invitationPlacesToGroups, so a later Uninvited event
					// leaves this subscribed group in the section.
					p = (PlaceGroup)invitationPlacesToGroups[e.Place];
					invitationPlacesToGroups.Remove(e.Place);
					placesToGroups.Add(e.Place,p);
					p.RemoveInvitation();
				}
			else
				p = (PlaceGroup)placesToGroups[e.Place];
			p.InitialiseItems();
		}

		private void Owner_UnsubscribedPlace(object sender, PlaceEventArgs e)
		{
			// The group is looked up before the map entry is removed, because RemoveGroup needs
			// it.
			Group g = (Group)placesToGroups[e.Place];
			RemoveGroup(g);
			placesToGroups.Remove(e.Place);
		}

		private void Owner_InvitedPlace(object sender, PlaceEventArgs e)
		{
			PlaceGroup p = new PlaceGroup(this.model, this, e.Place);
			invitationPlacesToGroups.Add(e.Place, p);
			AddGroup(p);
			p.ShowInvitation();
		}

		private void Owner_UninvitedPlace(object sender, PlaceEventArgs e)
		{
			// Uninvited events for places with no pending invitation are ignored.
			if (invitationPlacesToGroups.Contains(e.Place))
			{
				PlaceGroup p = (PlaceGroup)invitationPlacesToGroups[e.Place];
				RemoveGroup(p);
				invitationPlacesToGroups.Remove(e.Place);
			}
		}
	}
}
