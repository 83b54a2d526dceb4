using System;
using System.Collections;
using GroupLab.Networking;

namespace CbModel
{
	/// <summary>
	/// A user, kept at /users/&lt;name&gt; with the display name as its value. Places and
	/// invitations are followed for the owner only; contact lists and presence for everyone.
	/// </summary>
	public class Person
	{
		private MainModel model;
		private string key;
		private string name;
		private bool online;
		private ArrayList places;
		/// <summary>
		/// Maps a place to the list of its pending invitation items.
		/// </summary>
		private Hashtable invitations;
		private ArrayList contactLists;
		private Item presence;
		/// <summary>
		/// The last answer of GetPresenceForOwner, so that PresenceChanged is raised only when it
		/// changes.
		/// </summary>
		private Item presenceForOwner;

		public event PersonEventHandler StatusChanged;
		public event PersonEventHandler PresenceChanged;
		public event PlaceEventHandler SubscribedPlace;
		public event PlaceEventHandler UnsubscribedPlace;
		public event PlaceEventHandler InvitedPlace;
		public event PlaceEventHandler UninvitedPlace;
		public event ContactListEventHandler ContactListAdded;
		public event ContactListEventHandler ContactListRemoved;

		internal Person(MainModel model, string key, string name)
		{
			this.model = model;
			this.key = key;
			this.name = name;
			places = new ArrayList();
			invitations = new Hashtable();
			contactLists = new ArrayList();
		}

		public string Key
		{
			get { return key; }
		}

		public override string ToString()
		{
			return name;
		}

		public string Status
		{
			get { return online ? "Online" : "Offline"; }
		}

		/// <summary>
		/// The last segment of the key, used to name this person's entries in other paths.
		/// </summary>
		internal string Id
		{
			get { return key.Substring(key.LastIndexOf('/') + 1); }
		}

		public bool IsSubscribed(Place place)
		{
			return places.Contains(place);
		}

		/// <summary>
		/// Removes this person's invitations to the place, then makes them a member. The
		/// invitations are therefore reported gone before the membership is reported.
		/// </summary>
		public void SubscribePlace(Place place)
		{
			SharedDictionary sd = model.Dictionary;
			ArrayList paths = new ArrayList();
			foreach (SharedDictionary.Entry entry in (IEnumerable)sd[place.Key + "/invited/?"])
			{
				Map invitation = entry.Value as Map;
				if (invitation["invitee"] as string == key)
					paths.Add(entry.Path);
			}
			foreach (string path in paths)
				sd.Remove(path);
			sd[place.Key + "/member/" + Id] = key;
		}

		/// <summary>
		/// Removes this person's Presence item from the place and their membership.
		/// </summary>
		public void UnsubscribePlace(Place place)
		{
			string presencePath = place.PresencePath(key);
			if (presencePath != null)
				model.Dictionary.Remove(presencePath);
			model.Dictionary.Remove(place.Key + "/member/" + Id);
		}

		public bool IsInvited(Place place)
		{
			return invitations.Contains(place) && !IsSubscribed(place);
		}

		/// <summary>
		/// The item of the first pending invitation to the place.
		/// </summary>
		public Item Invitation(Place place)
		{
			ArrayList list = (ArrayList)invitations[place];
			if (list == null)
				return null;
			return (Item)list[0];
		}

		public void CreateContactList(string name)
		{
			string listKey = key + "/contactlists/" + Guid.NewGuid().ToString();
			model.Dictionary[listKey] = name;
			model.Dictionary[listKey + "/presence"] = MainModel.NewItemMap("Presence", key, listKey);
		}

		/// <summary>
		/// The presence of the first of this person's lists that holds the owner, else this
		/// person's general presence.
		/// </summary>
		public Item GetPresenceForOwner()
		{
			foreach (ContactList list in contactLists)
				if (list.IsContact(model.Owner))
					return list.Presence;
			return presence;
		}

		internal void SetOnline(bool online)
		{
			if (this.online != online)
			{
				this.online = online;
				if (StatusChanged != null)
					StatusChanged(this, new PersonEventArgs(this));
			}
		}

		internal void AddPlace(Place place)
		{
			if (!places.Contains(place))
			{
				places.Add(place);
				if (SubscribedPlace != null)
					SubscribedPlace(this, new PlaceEventArgs(place));
			}
		}

		internal void RemovePlace(Place place)
		{
			if (places.Contains(place))
			{
				places.Remove(place);
				if (UnsubscribedPlace != null)
					UnsubscribedPlace(this, new PlaceEventArgs(place));
			}
		}

		/// <summary>
		/// InvitedPlace is raised for the first invitation to a place this person is not in.
		/// </summary>
		internal void AddInvitation(Place place, Item invitation)
		{
			ArrayList list = (ArrayList)invitations[place];
			if (list == null)
			{
				list = new ArrayList();
				invitations[place] = list;
			}
			list.Add(invitation);
			if (list.Count == 1 && !IsSubscribed(place) && InvitedPlace != null)
				InvitedPlace(this, new PlaceEventArgs(place));
		}

		/// <summary>
		/// UninvitedPlace is raised when the last invitation to a place goes.
		/// </summary>
		internal void RemoveInvitation(Place place, Item invitation)
		{
			ArrayList list = (ArrayList)invitations[place];
			if (list == null || !list.Contains(invitation))
				return;
			list.Remove(invitation);
			if (list.Count == 0)
			{
				invitations.Remove(place);
				if (UninvitedPlace != null)
					UninvitedPlace(this, new PlaceEventArgs(place));
			}
		}

		internal void SetPresence(Item presence)
		{
			this.presence = presence;
			CheckPresence();
		}

		internal void AddContactList(ContactList list)
		{
			if (!contactLists.Contains(list))
			{
				contactLists.Add(list);
				if (ContactListAdded != null)
					ContactListAdded(this, new ContactListEventArgs(list));
				CheckPresence();
			}
		}

		internal void RemoveContactList(ContactList list)
		{
			if (contactLists.Contains(list))
			{
				contactLists.Remove(list);
				if (ContactListRemoved != null)
					ContactListRemoved(this, new ContactListEventArgs(list));
				CheckPresence();
			}
		}

		/// <summary>
		/// Raises PresenceChanged when GetPresenceForOwner gives another item than last time.
		/// </summary>
		internal void CheckPresence()
		{
			Item current = GetPresenceForOwner();
			if (current != presenceForOwner)
			{
				presenceForOwner = current;
				if (PresenceChanged != null)
					PresenceChanged(this, new PersonEventArgs(this));
			}
		}
	}
}
