using System;
using System.Collections;
using GroupLab.Networking;

namespace CbModel
{
	/// <summary>
	/// A place, kept at /places/&lt;id&gt; with its name as the value, its members under member/ and
	/// its items under items/. Focus is local to this bar.
	/// </summary>
	public class Place
	{
		private MainModel model;
		private string key;
		private string name;
		private int focus;
		private ArrayList items;
		private ArrayList people;

		public event EventHandler FocusChanged;
		public event ItemEventHandler ItemAdded;
		public event ItemEventHandler ItemRemoved;
		public event PersonEventHandler PersonSubscribed;
		public event PersonEventHandler PersonUnsubscribed;

		internal Place(MainModel model, string key)
		{
			this.model = model;
			this.key = key;
			focus = 50;
			items = new ArrayList();
			people = new ArrayList();
		}

		public string Name
		{
			get { return name; }
		}

		public override string ToString()
		{
			return name;
		}

		internal string Key
		{
			get { return key; }
		}

		/// <summary>
		/// How much room this place's items get on this bar, from 0 to 100.
		/// </summary>
		public int Focus
		{
			get { return focus; }
			set
			{
				focus = value;
				if (FocusChanged != null)
					FocusChanged(this, EventArgs.Empty);
			}
		}

		public ICollection Items
		{
			get { return items; }
		}

		public ICollection People
		{
			get { return people; }
		}

		public int NumPeople
		{
			get { return people.Count; }
		}

		/// <summary>
		/// Adds an item of the given type owned by the current user. A second Presence of the
		/// same owner is not added.
		/// </summary>
		public void CreateItem(string type)
		{
			if (type == "Presence" && PresencePath(model.Owner.Key) != null)
				return;
			model.Dictionary[key + "/items/" + Guid.NewGuid().ToString()] = MainModel.NewItemMap(type, model.Owner.Key, key);
		}

		/// <summary>
		/// Removes the place and everything below it.
		/// </summary>
		public void Delete()
		{
			model.Dictionary.Remove(key);
		}

		/// <summary>
		/// The path of the owner's Presence item here, as the dictionary holds it now, or null.
		/// </summary>
		internal string PresencePath(string ownerKey)
		{
			foreach (SharedDictionary.Entry entry in (IEnumerable)model.Dictionary[key + "/items/?"])
			{
				Map map = entry.Value as Map;
				if (map["type"] as string == "Presence" && map["owner"] as string == ownerKey)
					return entry.Path;
			}
			return null;
		}

		internal void SetName(string name)
		{
			this.name = name;
		}

		internal void AddItem(Item item)
		{
			items.Add(item);
			if (ItemAdded != null)
				ItemAdded(this, new ItemEventArgs(item));
		}

		internal void RemoveItem(Item item)
		{
			if (items.Contains(item))
			{
				items.Remove(item);
				if (ItemRemoved != null)
					ItemRemoved(this, new ItemEventArgs(item));
			}
		}

		internal void AddPerson(Person person)
		{
			if (!people.Contains(person))
			{
				people.Add(person);
				if (PersonSubscribed != null)
					PersonSubscribed(this, new PersonEventArgs(person));
			}
		}

		internal void RemovePerson(Person person)
		{
			if (people.Contains(person))
			{
				people.Remove(person);
				if (PersonUnsubscribed != null)
					PersonUnsubscribed(this, new PersonEventArgs(person));
			}
		}
	}
}
