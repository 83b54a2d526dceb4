using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	/// <summary>
	/// The bar's view of the shared dictionary. Start opens the dictionary, marks the user online
	/// and reports what it holds through the events of the model objects. There is one object per
	/// user, place, item and contact list for the life of one connection, kept by path.
	/// </summary>
	public class MainModel : Component
	{
		private const string USERS = "/users/";
		private static Hashtable itemTypes;

		private string url;
		private bool contactsMode;
		private string userName;
		private ISynchronizeInvoke synchronizingObject;

		private SharedDictionary sd;
		private ArrayList subscriptions;
		private Person owner;
		private ArrayList people;
		private Hashtable persons;
		private Hashtable places;
		private Hashtable items;
		private Hashtable contactLists;

		public event EventHandler Started;
		public event EventHandler Stopped;
		public event PlaceEventHandler PlaceAdded;
		public event PlaceEventHandler PlaceRemoved;

		public MainModel(IContainer container)
		{
			container.Add(this);
			// The settings sit in CommunityBar.exe.config beside this assembly, whatever program
			// runs it.
			Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(MainModel).Assembly.Location);
			url = config.AppSettings.Settings["DictionaryUrl"].Value;
			contactsMode = bool.Parse(config.AppSettings.Settings["ContactsMode"].Value);
		}

		public ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizingObject; }
			set { synchronizingObject = value; }
		}

		/// <summary>
		/// The shared dictionary's address, for example tcp://127.0.0.1:5100.
		/// </summary>
		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public bool ContactsMode
		{
			get { return contactsMode; }
			set { contactsMode = value; }
		}

		/// <summary>
		/// The name the user logs in with. Their key is "/users/" followed by it.
		/// </summary>
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public Person Owner
		{
			get { return owner; }
		}

		public ICollection People
		{
			get { return people; }
		}

		/// <summary>
		/// The item types the user can add to a place: Presence has its own button and
		/// invitations are made by the presence item.
		/// </summary>
		public ICollection ItemTypes
		{
			get
			{
				ArrayList names = new ArrayList();
				foreach (string name in ItemTypeTable.Keys)
					if (name != "Presence" && name != "invitation")
						names.Add(name);
				return names;
			}
		}

		/// <summary>
		/// Asks for the user's name. OK sets UserName.
		/// </summary>
		public DialogResult PromptForLogin()
		{
			LoginForm form = new LoginForm();
			DialogResult result = form.ShowDialog();
			if (result == DialogResult.OK)
				userName = form.UserName;
			form.Dispose();
			return result;
		}

		public void Start()
		{
			subscriptions = new ArrayList();
			people = new ArrayList();
			persons = new Hashtable();
			places = new Hashtable();
			items = new Hashtable();
			contactLists = new Hashtable();

			sd = new SharedDictionary();
			sd.Url = url;
			sd.SynchronizingObject = synchronizingObject;
			sd.Disconnected += new EventHandler(sd_Disconnected);
			try
			{
				sd.Open();
			}
			catch (Exception)
			{
				sd = null;
				OnStopped();
				return;
			}

			string key = USERS + userName;
			if (!sd.Contains(key))
				sd[key] = userName;
			// The presence is written before the online mark, so that others know it when they
			// see this user come online.
			if (contactsMode && !sd.Contains(key + "/presence"))
				sd[key + "/presence"] = NewItemMap("Presence", key, key);
			sd[key + "/online"] = true;
			owner = GetPerson(key);

			if (Started != null)
				Started(this, EventArgs.Empty);

			// Each subscription first reports what is there, in the order they are made: a
			// place's name, members, items and invitations are known before the owner's
			// membership of it is reported.
			Subscribe("/users/?", new SubscriptionEventHandler(users_Notified));
			Subscribe("/users/?/online", new SubscriptionEventHandler(online_Notified));
			Subscribe("/places/?", new SubscriptionEventHandler(places_Notified));
			Subscribe("/places/?/member/?", new SubscriptionEventHandler(members_Notified));
			Subscribe("/places/?/items/?", new SubscriptionEventHandler(items_Notified));
			Subscribe("/places/?/invited/?", new SubscriptionEventHandler(invitations_Notified));
			Subscribe("/places/?/member/" + owner.Id, new SubscriptionEventHandler(ownerMember_Notified));
			if (contactsMode)
			{
				Subscribe("/users/?/presence", new SubscriptionEventHandler(userPresence_Notified));
				Subscribe("/users/?/contactlists/?", new SubscriptionEventHandler(lists_Notified));
				Subscribe("/users/?/contactlists/?/presence", new SubscriptionEventHandler(listPresence_Notified));
				Subscribe("/users/?/contactlists/?/contact/?", new SubscriptionEventHandler(contacts_Notified));
			}
		}

		/// <summary>
		/// Removes the online mark and closes the dictionary.
		/// </summary>
		public void Stop()
		{
			if (sd == null)
				return;
			sd.Remove(owner.Key + "/online");
			Drop();
			sd.Close();
			sd = null;
		}

		/// <summary>
		/// Makes the place and subscribes the owner to it.
		/// </summary>
		public void CreatePlace(string name)
		{
			string key = "/places/" + Guid.NewGuid().ToString();
			sd[key] = name;
			sd[key + "/member/" + owner.Id] = owner.Key;
		}

		internal SharedDictionary Dictionary
		{
			get { return sd; }
		}

		internal Person GetPerson(string key)
		{
			Person person = (Person)persons[key];
			if (person == null)
			{
				person = new Person(this, key, sd[key] as string);
				persons[key] = person;
				people.Add(person);
			}
			return person;
		}

		internal Place GetPlace(string key)
		{
			Place place = (Place)places[key];
			if (place == null)
			{
				place = new Place(this, key);
				places[key] = place;
			}
			return place;
		}

		internal Item GetItem(string path, Map map)
		{
			Item item = (Item)items[path];
			if (item == null)
			{
				item = new Item(this, path, map);
				items[path] = item;
			}
			return item;
		}

		internal ContactList GetContactList(string key)
		{
			ContactList list = (ContactList)contactLists[key];
			if (list == null)
			{
				list = new ContactList(this, key, GetPerson(Head(key, 2)));
				contactLists[key] = list;
			}
			return list;
		}

		internal static Map NewItemMap(string type, string ownerKey, string placeKey)
		{
			Map map = new Map();
			map["type"] = type;
			map["owner"] = ownerKey;
			map["place"] = placeKey;
			return map;
		}

		/// <summary>
		/// The first count segments of a path: Head("/places/p1/member/u2", 2) is "/places/p1".
		/// </summary>
		internal static string Head(string path, int count)
		{
			return "/" + string.Join("/", path.Split('/'), 1, count);
		}

		/// <summary>
		/// Item names to the IItem classes that carry them, from every assembly beside this one.
		/// </summary>
		internal static Hashtable ItemTypeTable
		{
			get
			{
				if (itemTypes == null)
				{
					itemTypes = new Hashtable();
					string folder = Path.GetDirectoryName(typeof(MainModel).Assembly.Location);
					ArrayList files = new ArrayList(Directory.GetFiles(folder, "*.dll"));
					files.AddRange(Directory.GetFiles(folder, "*.exe"));
					foreach (string file in files)
					{
						Type[] types;
						try
						{
							types = Assembly.LoadFrom(file).GetExportedTypes();
						}
						catch (Exception)
						{
							continue;
						}
						foreach (Type type in types)
						{
							object[] names = type.GetCustomAttributes(typeof(ItemNameAttribute), false);
							if (names.Length > 0 && typeof(IItem).IsAssignableFrom(type))
								itemTypes[((ItemNameAttribute)names[0]).Name] = type;
						}
					}
				}
				return itemTypes;
			}
		}

		private void Subscribe(string pattern, SubscriptionEventHandler handler)
		{
			Subscription subscription = new Subscription();
			subscription.BeginInit();
			subscription.Dictionary = sd;
			subscription.Pattern = pattern;
			subscription.Notified += handler;
			subscription.EndInit();
			subscriptions.Add(subscription);
		}

		/// <summary>
		/// Stops every subscription of this connection, so nothing more is reported.
		/// </summary>
		private void Drop()
		{
			foreach (Subscription subscription in subscriptions)
				subscription.Enabled = false;
			subscriptions.Clear();
		}

		private void OnStopped()
		{
			if (Stopped != null)
				Stopped(this, EventArgs.Empty);
		}

		private void sd_Disconnected(object sender, EventArgs e)
		{
			Drop();
			// The items of a lost connection stop too, so that none keeps its camera or timers.
			foreach (Item item in items.Values)
				item.StopItem();
			sd = null;
			OnStopped();
		}

		private void users_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.NewValue)
				GetPerson(e.Path);
		}

		private void online_Notified(object sender, SubscriptionEventArgs e)
		{
			GetPerson(Head(e.Path, 2)).SetOnline(e.Reason == SubscriptionNotification.NewValue);
		}

		private void places_Notified(object sender, SubscriptionEventArgs e)
		{
			Place place = GetPlace(e.Path);
			if (e.Reason == SubscriptionNotification.NewValue)
			{
				place.SetName(e.Value as string);
				if (!e.HasPreviousValue && PlaceAdded != null)
					PlaceAdded(this, new PlaceEventArgs(place));
			}
			else if (PlaceRemoved != null)
				PlaceRemoved(this, new PlaceEventArgs(place));
		}

		private void members_Notified(object sender, SubscriptionEventArgs e)
		{
			Place place = GetPlace(Head(e.Path, 2));
			if (e.Reason == SubscriptionNotification.NewValue)
				place.AddPerson(GetPerson(e.Value as string));
			else
				place.RemovePerson(GetPerson(e.PreviousValue as string));
		}

		private void ownerMember_Notified(object sender, SubscriptionEventArgs e)
		{
			Place place = GetPlace(Head(e.Path, 2));
			if (e.Reason == SubscriptionNotification.NewValue)
				owner.AddPlace(place);
			else
				owner.RemovePlace(place);
		}

		private void items_Notified(object sender, SubscriptionEventArgs e)
		{
			Place place = GetPlace(Head(e.Path, 2));
			if (e.Reason == SubscriptionNotification.NewValue)
			{
				if (!items.Contains(e.Path))
					place.AddItem(GetItem(e.Path, (Map)e.Value));
			}
			else if (items.Contains(e.Path))
				place.RemoveItem((Item)items[e.Path]);
		}

		private void invitations_Notified(object sender, SubscriptionEventArgs e)
		{
			Place place = GetPlace(Head(e.Path, 2));
			if (e.Reason == SubscriptionNotification.NewValue)
			{
				Map map = (Map)e.Value;
				if (map["invitee"] as string == owner.Key && !items.Contains(e.Path))
					owner.AddInvitation(place, GetItem(e.Path, map));
			}
			else if (items.Contains(e.Path))
				owner.RemoveInvitation(place, (Item)items[e.Path]);
		}

		private void userPresence_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.NewValue)
				GetPerson(Head(e.Path, 2)).SetPresence(GetItem(e.Path, (Map)e.Value));
		}

		private void lists_Notified(object sender, SubscriptionEventArgs e)
		{
			ContactList list = GetContactList(e.Path);
			if (e.Reason == SubscriptionNotification.NewValue)
			{
				list.SetName(e.Value as string);
				ReportList(list);
			}
			else
				list.Person.RemoveContactList(list);
		}

		private void listPresence_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.NewValue)
			{
				ContactList list = GetContactList(Head(e.Path, 4));
				list.SetPresence(GetItem(e.Path, (Map)e.Value));
				ReportList(list);
			}
		}

		/// <summary>
		/// A list is reported to its person once both its name and its presence are known.
		/// </summary>
		private void ReportList(ContactList list)
		{
			if (list.Name != null && list.Presence != null)
				list.Person.AddContactList(list);
		}

		private void contacts_Notified(object sender, SubscriptionEventArgs e)
		{
			ContactList list = GetContactList(Head(e.Path, 4));
			if (e.Reason == SubscriptionNotification.NewValue)
				list.AddPerson(GetPerson(e.Value as string));
			else
				list.RemovePerson(GetPerson(e.PreviousValue as string));
		}
	}
}
