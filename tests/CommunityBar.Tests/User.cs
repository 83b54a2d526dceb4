using System;
using System.Collections;
using System.Windows.Forms;
using BarInterface;
using CbModel;
using CommunityBar;
using Bar = CommunityBar.CommunityBar;

namespace CommunityBar.Tests
{
	/// <summary>
	/// A person running the bar: the program's own window and model, logged in through its dialog,
	/// against the tests' server unless given another.
	/// </summary>
	public class User : IDisposable
	{
		public Bar Bar;
		public MainModel Model;

		public User(string name, bool contactsMode = false, string url = null)
		{
			Bar = new Bar();
			Model = Shared.Get<MainModel>(Bar, "mainModel");
			Model.Url = url ?? Shared.Url;
			if(contactsMode)
			{
				// As the bar's constructor does when the config file says so.
				Model.ContactsMode = true;
				typeof(Bar).GetField("contacts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Bar, new ContactsSection(Model));
			}
			Shared.Answer(DialogResult.OK, f => Shared.Get<TextBox>(f, "nameTextBox").Text = name);
			Bar.Show();
			Shared.Settle();
		}

		public PlacesSection Places
		{
			get { return Shared.Get<PlacesSection>(Bar, "places"); }
		}

		/// <summary>The places section's groups whose title is the place's name.</summary>
		public PlaceGroup Group(string place)
		{
			foreach(Group g in Shared.Get<ArrayList>(Places, "children"))
				if(g.Title == place)
					return (PlaceGroup)g;
			return null;
		}

		public static ArrayList Items(Group group)
		{
			return Shared.Get<ArrayList>(group, "children");
		}

		public CbModel.Place CreatePlace(string name)
		{
			PlacesTooltipView view = (PlacesTooltipView)Places.GetTooltipView();
			Shared.Get<TextBox>(view, "newPlaceTextBox").Text = name;
			Shared.Call(view, "newPlaceTextBox_KeyUp", null, new KeyEventArgs(Keys.Enter));
			Shared.Until(() => Group(name) != null);
			return Group(name).Place;
		}

		/// <summary>Ticks or unticks the place in the places tooltip's list.</summary>
		public void Tick(string place, bool check)
		{
			CheckedListBox list = PlaceList;
			Shared.Until(() => IndexOf(place) >= 0);
			list.SetItemChecked(IndexOf(place), check);
		}

		public CheckedListBox PlaceList
		{
			get { return Shared.Get<CheckedListBox>(Places.GetTooltipView(), "placeList"); }
		}

		public int IndexOf(string place)
		{
			CheckedListBox list = PlaceList;
			for(int i = 0; i < list.Items.Count; i++)
				if(list.Items[i].ToString() == place)
					return i;
			return -1;
		}

		public void Dispose()
		{
			Model.Stop();
			Bar.Dispose();
		}
	}

	/// <summary>
	/// Tests with people running the bar. Names get a suffix of this run; whoever is still logged
	/// in at the end logs out.
	/// </summary>
	public abstract class UsersTest : IDisposable
	{
		private ArrayList users = new ArrayList();
		private bool contactsMode;

		protected UsersTest(bool contactsMode)
		{
			this.contactsMode = contactsMode;
		}

		protected User LogIn(string name, string url = null)
		{
			User user = new User(name + Guid.NewGuid().ToString("N").Substring(0, 6), contactsMode, url);
			users.Add(user);
			return user;
		}

		/// <summary>Closes the user's bar.</summary>
		protected void LogOut(User user)
		{
			user.Dispose();
			users.Remove(user);
		}

		/// <summary>Closes the user's bar and starts another under the same name.</summary>
		protected User LogInAgain(User user)
		{
			LogOut(user);
			User again = new User(user.Model.UserName, contactsMode);
			users.Add(again);
			return again;
		}

		public void Dispose()
		{
			foreach(User user in users)
				user.Dispose();
			foreach(Form f in new ArrayList(Application.OpenForms))
				f.Dispose();
		}
	}
}
