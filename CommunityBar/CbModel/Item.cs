using System;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	/// <summary>
	/// The model side of one item map. It makes the IItem named by the map's type, starts it on
	/// the item's path and passes the bar's calls on to it.
	/// </summary>
	public class Item
	{
		private SharedDictionary sd;
		private string path;
		private string type;
		private Person owner;
		private bool master;
		private IItem item;
		private bool stopped;
		/// <summary>
		/// True when the item changed since the user last looked at it.
		/// </summary>
		private bool changed;

		public event ChangeEventHandler ImportanceChangedUp;
		public event ChangeEventHandler ImportanceChangedDown;

		internal Item(MainModel model, string path, Map map)
		{
			sd = model.Dictionary;
			this.path = path;
			type = map["type"] as string;
			owner = model.GetPerson(map["owner"] as string);
			master = owner == model.Owner;
			item = (IItem)Activator.CreateInstance((Type)MainModel.ItemTypeTable[type]);
			item.ItemChanged += new ChangeEventHandler(item_ItemChanged);
			item.StartItem(sd, path, master, model.Owner.Key);
		}

		public Person Owner
		{
			get { return owner; }
		}

		/// <summary>
		/// True when the current user owns the item.
		/// </summary>
		public bool Master
		{
			get { return master; }
		}

		public override string ToString()
		{
			return type;
		}

		public Control GetTile(int focus)
		{
			return item.GetTile(focus);
		}

		/// <summary>
		/// Looking at the item after a change lowers its importance again.
		/// </summary>
		public Control GetTransientFocus(Size size)
		{
			Control view = item.GetTransientFocus(size);
			if (changed)
			{
				changed = false;
				if (ImportanceChangedDown != null)
					ImportanceChangedDown(this, new ChangeEventArgs(100));
			}
			return view;
		}

		public void SeparateItem()
		{
			item.SeparateItem();
		}

		/// <summary>
		/// Stops the item once, however often it is asked: both the place's group and a lost
		/// connection ask.
		/// </summary>
		public void StopItem()
		{
			if (stopped)
				return;
			stopped = true;
			item.StopItem();
		}

		/// <summary>
		/// Removes the item's map and everything below it.
		/// </summary>
		public void Delete()
		{
			sd.Remove(path);
		}

		private void item_ItemChanged(object sender, ChangeEventArgs e)
		{
			changed = true;
			if (ImportanceChangedUp != null)
				ImportanceChangedUp(this, e);
		}
	}
}
