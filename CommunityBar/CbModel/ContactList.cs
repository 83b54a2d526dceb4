using System.Collections;

namespace CbModel
{
	/// <summary>
	/// A person's contact list, kept at /users/&lt;name&gt;/contactlists/&lt;id&gt; with its name as
	/// the value, its contacts under contact/ and the person's presence for it at presence.
	/// </summary>
	public class ContactList
	{
		private MainModel model;
		private string key;
		private Person person;
		private string name;
		private Item presence;
		private ArrayList contacts;

		public event PersonEventHandler ContactAdded;
		public event PersonEventHandler ContactRemoved;
		public event PersonEventHandler ContactLoggedIn;
		public event PersonEventHandler ContactLoggedOut;

		internal ContactList(MainModel model, string key, Person person)
		{
			this.model = model;
			this.key = key;
			this.person = person;
			contacts = new ArrayList();
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The presence item the list's person shows to the contacts of this list.
		/// </summary>
		public Item Presence
		{
			get { return presence; }
		}

		public ICollection Contacts
		{
			get { return contacts; }
		}

		/// <summary>
		/// The person whose list this is.
		/// </summary>
		internal Person Person
		{
			get { return person; }
		}

		public bool IsContact(Person contact)
		{
			return contacts.Contains(contact);
		}

		public void AddContact(Person contact)
		{
			model.Dictionary[key + "/contact/" + contact.Id] = contact.Key;
		}

		public void RemoveContact(Person contact)
		{
			model.Dictionary.Remove(key + "/contact/" + contact.Id);
		}

		internal void SetName(string name)
		{
			this.name = name;
		}

		internal void SetPresence(Item presence)
		{
			this.presence = presence;
		}

		/// <summary>
		/// A contact already online is reported logged in after being reported added.
		/// </summary>
		internal void AddPerson(Person contact)
		{
			if (contacts.Contains(contact))
				return;
			contacts.Add(contact);
			contact.StatusChanged += new PersonEventHandler(contact_StatusChanged);
			Raise(ContactAdded, contact);
			if (contact.Status == "Online")
				Raise(ContactLoggedIn, contact);
			person.CheckPresence();
		}

		/// <summary>
		/// A contact removed while online is reported logged out first, so that views of online
		/// contacts drop it.
		/// </summary>
		internal void RemovePerson(Person contact)
		{
			if (!contacts.Contains(contact))
				return;
			contacts.Remove(contact);
			contact.StatusChanged -= new PersonEventHandler(contact_StatusChanged);
			if (contact.Status == "Online")
				Raise(ContactLoggedOut, contact);
			Raise(ContactRemoved, contact);
			person.CheckPresence();
		}

		private void contact_StatusChanged(object sender, PersonEventArgs e)
		{
			if (e.Person.Status == "Online")
				Raise(ContactLoggedIn, e.Person);
			else
				Raise(ContactLoggedOut, e.Person);
		}

		private void Raise(PersonEventHandler handler, Person contact)
		{
			if (handler != null)
				handler(this, new PersonEventArgs(contact));
		}
	}
}
