using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	/// <summary>
	/// An invitation to a place, as written by the presence item's invite form. It only says who
	/// invited the user to which place.
	/// </summary>
	[ItemName("invitation")]
	public class InvitationItem : IItem
	{
		private string text;
		private Label tile;

		public void StartItem(SharedDictionary sd, string path, bool master, string currentUserKey)
		{
			// The inviter and place entries hold keys, and each key holds the name.
			Map invitation = (Map)sd[path];
			text = sd[invitation["inviter"] as string] + " invited you to " + sd[invitation["place"] as string];
			tile = NewLabel();
		}

		public void StopItem()
		{
			tile.Dispose();
		}

		public Control GetTile(int focus)
		{
			return tile;
		}

		public Control GetTransientFocus(Size size)
		{
			Label view = NewLabel();
			view.Size = size;
			return view;
		}

		public void SeparateItem()
		{
		}

		/// <summary>
		/// An invitation never changes.
		/// </summary>
		public event ChangeEventHandler ItemChanged
		{
			add { }
			remove { }
		}

		private Label NewLabel()
		{
			Label label = new Label();
			label.Text = text;
			label.TextAlign = ContentAlignment.MiddleCenter;
			return label;
		}
	}
}
