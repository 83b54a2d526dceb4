using System;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;

namespace SideItem
{
	/// <summary>
	/// The contract between the bar and an item. The bar makes the item, starts it on its path in
	/// the shared dictionary, shows its tile and transient view, and stops it when it goes.
	/// </summary>
	public interface IItem
	{
		void StartItem(SharedDictionary sd, string path, bool master, string currentUserKey);
		void StopItem();
		Control GetTile(int focus);
		Control GetTransientFocus(Size size);
		void SeparateItem();
		event ChangeEventHandler ItemChanged;
	}

	/// <summary>
	/// The item type's name, as stored in the "type" entry of an item's map.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ItemNameAttribute : Attribute
	{
		private string name;

		public ItemNameAttribute(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}

	public delegate void ChangeEventHandler(object sender, ChangeEventArgs e);

	public enum ChangeEventType
	{
		Width
	}

	/// <summary>
	/// How much an item's change matters, from 0 to 100. A change given by its type carries a fixed
	/// importance of 20.
	/// </summary>
	public class ChangeEventArgs : EventArgs
	{
		private const int TYPE_IMPORTANCE = 20;
		private int importance;

		public ChangeEventArgs(int importance)
		{
			this.importance = importance;
		}

		public ChangeEventArgs(ChangeEventType type) : this(TYPE_IMPORTANCE)
		{
		}

		public int Importance
		{
			get { return importance; }
		}
	}
}
