/*
 * Delegates and event argument classes that each hand one model object (a person, place, item or
 * contact list) to handlers. ContactList raises its contact events with PersonEventArgs, and
 * MainModel raises its place events with PlaceEventArgs. Each argument object just keeps the
 * reference it was given.
 */
using System;

namespace CbModel
{
	public delegate void PersonEventHandler(object sender, PersonEventArgs e);
	public delegate void PlaceEventHandler(object sender, PlaceEventArgs e);
	public delegate void ItemEventHandler(object sender, ItemEventArgs e);
	public delegate void ContactListEventHandler(object sender, ContactListEventArgs e);

	public class PersonEventArgs : EventArgs
	{
		private Person person;

		/// <summary>
		/// Nothing is checked, so a null person is kept and returned as given.
		/// </summary>
		public PersonEventArgs(Person person)
		{
			this.person = person;
		}

		public Person Person
		{
			get { return person; }
		}
	}

	public class PlaceEventArgs : EventArgs
	{
		private Place place;

		public PlaceEventArgs(Place place)
		{
			this.place = place;
		}

		public Place Place
		{
			get { return place; }
		}
	}

	public class ItemEventArgs : EventArgs
	{
		private Item item;

		public ItemEventArgs(Item item)
		{
			this.item = item;
		}

		public Item Item
		{
			get { return item; }
		}
	}

	public class ContactListEventArgs : EventArgs
	{
		private ContactList contactList;

		public ContactListEventArgs(ContactList contactList)
		{
			this.contactList = contactList;
		}

		public ContactList ContactList
		{
			get { return contactList; }
		}
	}
}
