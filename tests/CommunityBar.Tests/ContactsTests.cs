/*
 * Drives the bar in contacts mode through its own window and model, as users logged in to the
 * shared test server, and checks contact lists, the offline count, the Add/Remove Contacts form
 * and which presence one person shows another. The private helpers reach controls and fields by
 * name through Shared.Get and Shared.Call. Every wait for a posted change goes through
 * Shared.Until, which pumps the message loop and fails after ten seconds. Group, Shown and
 * PersonOf give null, or keep polling, until the model has caught up, so the tests call them
 * inside Until instead of asserting at once.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using BarInterface;
using CbModel;
using CommunityBar;
using Xunit;
using Presence = PresenceItem.PresenceItem;

namespace CommunityBar.Tests
{
	/// <summary>
	/// Contacts mode as people use it: each User is the program's own window and model with its
	/// Contacts section.
	/// </summary>
	public class ContactsTests : UsersTest
	{
		/// <summary>
		/// Passing true makes each LogIn start its User in contacts mode, which sets the model's
		/// ContactsMode and gives the bar a ContactsSection.
		/// </summary>
		public ContactsTests() : base(true)
		{
		}

		private static ContactsSection Contacts(User user)
		{
			return Shared.Get<ContactsSection>(user.Bar, "contacts");
		}

		private static ContactListGroup Group(User user, string list)
		{
			// Matches on the title, so if two lists share a name the first one wins. The tests add
			// a Guid to each name to keep titles apart on the shared server. It returns null until
			// the list has appeared, which CreateList polls for.
			foreach(Group g in Shared.Get<ArrayList>(Contacts(user), "children"))
				if(g.Title == list)
					return (ContactListGroup)g;
			return null;
		}

		/// <summary>Types the list's name in the Contacts section's tooltip and presses Enter.</summary>
		private static ContactListGroup CreateList(User user, string name)
		{
			ContactsTooltipView view = (ContactsTooltipView)Contacts(user).GetTooltipView();
			Shared.Get<TextBox>(view, "newContactListTextBox").Text = name;
			// The KeyUp handler is invoked directly with Enter, because the text box has no focus
			// and no key is actually sent.
			Shared.Call(view, "newContactListTextBox_KeyUp", null, new KeyEventArgs(Keys.Enter));
			// The group appears only after the change is posted back, so the lookup is repeated
			// once it exists.
			Shared.Until(() => Group(user, name) != null);
			return Group(user, name);
		}

		/// <summary>The other user as the viewer's model knows them.</summary>
		private static Person PersonOf(User viewer, User other)
		{
			Person found = null;
			// Polls until the viewer's People holds someone with the other user's owner key who
			// also has a presence for the owner. Without the second check, a caller could get a
			// person whose presence is still null.
			Shared.Until(() =>
			{
				foreach(Person p in viewer.Model.People)
					if(p.Key == other.Model.Owner.Key && p.GetPresenceForOwner() != null)
						found = p;
				return found != null;
			});
			return found;
		}

		private static ContactItem Shown(ContactListGroup group, Person contact)
		{
			// Finds the bar item bound to this person through each ContactItem's contact field. It
			// returns null when the person is not shown, as after they log out or are removed.
			foreach(BarInterface.Item i in User.Items(group))
				if(i is ContactItem && Shared.Get<Person>(i, "contact") == contact)
					return (ContactItem)i;
			return null;
		}

		/// <summary>The presence item whose tile the bar item shows.</summary>
		private static Presence ShownPresence(BarInterface.Item item)
		{
			// Reads the presence through the item's view control, so it checks what the tile
			// displays rather than what the model holds.
			return Shared.Get<Presence>(Shared.Get<Control>(item, "view"), "presence");
		}

		private static Presence Presence(CbModel.Item item)
		{
			return Shared.Get<Presence>(item, "item");
		}

		private static string OfflineLabel(ContactListGroup group)
		{
			// The label reads as "N Offline", which the tests compare as a whole string.
			return Shared.Get<Label>(Shared.Get<OfflineContactsItem>(group, "offlineItem"), "display").Text;
		}

		private static int OfflineCount(ContactListGroup group)
		{
			OfflineContactsItem item = Shared.Get<OfflineContactsItem>(group, "offlineItem");
			// The count comes from the tooltip view, and it is checked beside the label so that
			// both must agree.
			return ((OfflineContactsTooltipView)item.GetTooltipView()).OfflineCount;
		}

		/// <summary>Opens the group's Add/Remove Contacts form and gives its list.</summary>
		private static CheckedListBox Manage(ContactListGroup group)
		{
			// The click opens ManageContactsForm, which OpenForm then finds. If an earlier one is
			// still open, OpenForm returns whichever it meets first.
			Shared.Get<Button>(group.GetTooltipView(), "manageContactsBtn").PerformClick();
			return Shared.Get<CheckedListBox>(Shared.OpenForm<ManageContactsForm>(), "contactsCheckedListBox");
		}

		[Fact]
		public void AListTypedInTheTooltipShowsWithTheOfflineCountAndTheOwnersPresenceForIt()
		{
			User ann = LogIn("ann"), bob = LogIn("bob");
			// The Guid keeps this list apart from lists that other tests make on the same server.
			string name = "Friends" + Guid.NewGuid();
			ContactListGroup group = CreateList(ann, name);
			ArrayList items = User.Items(group);
			// An empty new list holds two items, and the second is the owner's own presence item.
			Assert.Equal(2, items.Count);
			Assert.Equal("0 Offline", OfflineLabel(group));
			OwnerPresenceItem mine = Assert.IsType<OwnerPresenceItem>(items[1]);
			// The owner is master of the list's presence, and the bar item shows that very
			// presence object.
			Assert.True(group.ContactList.Presence.Master);
			Assert.Same(Presence(group.ContactList.Presence), ShownPresence(mine));

			// The general presence is kept so the test can check at the end that the list's status
			// left it alone.
			CbModel.Item general = PersonOf(bob, ann).GetPresenceForOwner();
			group.ContactList.AddContact(PersonOf(ann, bob));
			// Once bob is a contact, the presence bob sees for ann switches to the list's
			// presence, whose place name is the list name.
			Shared.Until(() => Presence(PersonOf(bob, ann).GetPresenceForOwner()).PlaceName == name);
			// The first control in the owner item's tooltip panel is the master editor. Typing
			// Busy and sending Enter to its handler sets the list's status.
			PresenceItem.MasterTransient t = (PresenceItem.MasterTransient)Shared.Get<Panel>(mine.GetTooltipView(), "itemPanel").Controls[0];
			Shared.Get<ComboBox>(t, "statusCombo").Text = "Busy";
			Shared.Call(t, "statusCombo_KeyUp", null, new KeyEventArgs(Keys.Enter));
			Presence(group.ContactList.Presence).Nimbus = 30;
			Presence seen = Presence(PersonOf(bob, ann).GetPresenceForOwner());
			// Both the status and the nimbus must reach the copy bob sees, while ann's general
			// presence stays Online.
			Shared.Until(() => seen.Status == "Busy" && seen.Nimbus == 30);
			Assert.Equal("Online", Presence(general).Status);
		}

		[Fact]
		public void AddRemoveContactsOffersEveryoneButTheOwnerMembersFirstAndTickingChangesTheList()
		{
			User ann = LogIn("ann"), bob = LogIn("bob"), carl = LogIn("carl");
			ContactListGroup group = CreateList(ann, "Team" + Guid.NewGuid());
			Person b = PersonOf(ann, bob), c = PersonOf(ann, carl);
			CheckedListBox box = Manage(group);
			// The owner is never offered as a contact of their own list.
			Assert.Equal(-1, box.Items.IndexOf(ann.Model.Owner));
			Assert.Empty(box.CheckedItems);
			// Ticking alone changes the list, with no OK needed. The bar items appear once the
			// change comes back.
			box.SetItemChecked(box.Items.IndexOf(b), true);
			box.SetItemChecked(box.Items.IndexOf(c), true);
			Shared.Until(() => Shown(group, b) != null && Shown(group, c) != null);
			Assert.True(group.ContactList.IsContact(b) && group.ContactList.IsContact(c));

			// OK closes the form, so the next Manage finds a fresh one instead of this one.
			Shared.Get<Button>(Shared.OpenForm<ManageContactsForm>(), "okBtn").PerformClick();
			box = Manage(group);
			Assert.Equal(2, box.CheckedItems.Count);
			// Members are listed first, so with two ticked the first two rows are exactly b and c.
			Assert.True(box.GetItemChecked(0) && box.GetItemChecked(1));
			Assert.True(box.Items.IndexOf(b) < 2 && box.Items.IndexOf(c) < 2);
			// Unticking removes the contact at once, and the bar item goes with it.
			box.SetItemChecked(box.Items.IndexOf(b), false);
			Shared.Until(() => !group.ContactList.IsContact(b) && Shown(group, b) == null);
			Assert.True(group.ContactList.IsContact(c));
		}

		[Fact]
		public void AContactShowsThePresenceTheyShowTheOwnerAndGoesToTheOfflineCountWhileLoggedOut()
		{
			User ann = LogIn("ann"), bob = LogIn("bob");
			ContactListGroup group = CreateList(ann, "Pals" + Guid.NewGuid());
			Person b = PersonOf(ann, bob);
			group.ContactList.AddContact(b);
			Shared.Until(() => Shown(group, b) != null);
			ContactItem item = Shown(group, b);
			// With no lists of bob's own yet, bob shows ann his general presence, whose place name
			// is his user name.
			Assert.Equal(bob.Model.UserName, ShownPresence(item).PlaceName);

			string work = "Work" + Guid.NewGuid();
			// Once bob has a list holding ann, ann's tile must move to that list's presence, which
			// is the same object b reports for the owner.
			CreateList(bob, work).ContactList.AddContact(PersonOf(bob, ann));
			Shared.Until(() => ShownPresence(item).PlaceName == work);
			Assert.Same(Presence(b.GetPresenceForOwner()), ShownPresence(item));

			// Logging out closes bob's bar. His item leaves the list and the offline label and
			// count go to 1. After he logs in again under the same name, both go back to 0.
			LogOut(bob);
			Shared.Until(() => Shown(group, b) == null && OfflineLabel(group) == "1 Offline");
			Assert.Equal(1, OfflineCount(group));
			bob = LogInAgain(bob);
			Shared.Until(() => Shown(group, b) != null && OfflineLabel(group) == "0 Offline");
			Assert.Equal(0, OfflineCount(group));
		}

		[Fact]
		public void PlacesWorkBesideContactsAndEnteringOneMakesNoPresence()
		{
			User ann = LogIn("ann"), bob = LogIn("bob");
			// The contacts and places sections both sit in the bar.
			Assert.True(ann.Bar.Controls.Contains(Contacts(ann)) && ann.Bar.Controls.Contains(ann.Places));
			string name = "Garage" + Guid.NewGuid();
			CbModel.Place place = ann.CreatePlace(name);
			// bob joins by ticking the place in his places list. NumPeople of 2 confirms that both
			// users are in.
			bob.Tick(name, true);
			Shared.Until(() => bob.Group(name) != null && place.NumPeople == 2);
			place.CreateItem("Chat");
			Shared.Until(() => User.Items(bob.Group(name)).Count == 1);
			// Settle lets late posts arrive, so a stray presence item made on entering would break
			// the single-item check.
			Shared.Settle();
			foreach(User user in new User[] { ann, bob })
			{
				ItemItem only = (ItemItem)Assert.Single(User.Items(user.Group(name)));
				Assert.Equal("Chat", Shared.Get<CbModel.Item>(only, "modelItem").ToString());
			}
		}

		[Fact]
		public void AtLoginAListIsReportedBeforeItsContactsAndAnOnlineContactLogsInAfterBeingAdded()
		{
			User ann = LogIn("ann"), bob = LogIn("bob"), carl = LogIn("carl");
			ContactListGroup group = CreateList(ann, "Club" + Guid.NewGuid());
			group.ContactList.AddContact(PersonOf(ann, bob));
			group.ContactList.AddContact(PersonOf(ann, carl));
			Shared.Until(() => group.ContactList.Contacts.Count == 2);
			LogOut(carl);
			// Carl stays offline, and ann's stored list is then read by the fresh model below.
			LogOut(ann);

			ArrayList events = new ArrayList();
			Form ui = new Form();
			// Reading Handle creates the window handle, so the model can post to the form even
			// though it is never shown.
			IntPtr handle = ui.Handle;
			// A bare MainModel, without the bar, lets the test record model events in the order
			// they fire.
			MainModel model = new MainModel(new Container());
			model.SynchronizingObject = ui;
			model.Url = Shared.Url;
			model.ContactsMode = true;
			model.UserName = ann.Model.UserName;
			// Owner is read only once Started fires. Each reported list gets its handlers in the
			// same handler that reports it.
			model.Started += delegate
			{
				model.Owner.ContactListAdded += (s, e) =>
				{
					events.Add("list");
					e.ContactList.ContactAdded += (s2, e2) => events.Add("added " + e2.Person);
					e.ContactList.ContactLoggedIn += (s2, e2) => events.Add("in " + e2.Person);
				};
			};
			model.Start();
			// Four events are expected: the list, two contacts added, and bob logging in. Carl,
			// being offline, gives no "in".
			Shared.Until(() => events.Count == 4);
			// Settling after the count is reached makes any extra event fail the exact count
			// check.
			Shared.Settle();
			model.Stop();
			ui.Dispose();
			Assert.Equal(4, events.Count);
			Assert.Equal("list", events[0]);
			Assert.True(events.IndexOf("added " + bob.Model.UserName) < events.IndexOf("in " + bob.Model.UserName));
			Assert.True(events.Contains("added " + carl.Model.UserName));
		}

		[Fact]
		public void APersonsPresenceForTheOwnerIsTheirFirstListHoldingTheOwnerElseTheirGeneralOne()
		{
			User ann = LogIn("ann"), bob = LogIn("bob");
			Person b = PersonOf(ann, bob), a = PersonOf(bob, ann);
			int changes = 0;
			// Counts every change of the presence b shows ann.
			b.PresenceChanged += delegate { changes++; };
			CbModel.Item general = b.GetPresenceForOwner();
			string first = "A" + Guid.NewGuid(), second = "B" + Guid.NewGuid();
			ContactList one = CreateList(bob, first).ContactList, two = CreateList(bob, second).ContactList;
			// Lists that do not hold ann must raise no change.
			Shared.Settle();
			Assert.Equal(0, changes);

			// The presence follows the first of bob's lists that holds ann. Adding to the second
			// list switches to it, adding to the first then wins, removing the first falls back to
			// the second, and removing both returns the very same general object.
			two.AddContact(a);
			Shared.Until(() => changes == 1);
			Assert.Equal(second, Presence(b.GetPresenceForOwner()).PlaceName);
			one.AddContact(a);
			Shared.Until(() => changes == 2);
			Assert.Equal(first, Presence(b.GetPresenceForOwner()).PlaceName);
			one.RemoveContact(a);
			Shared.Until(() => changes == 3);
			Assert.Equal(second, Presence(b.GetPresenceForOwner()).PlaceName);
			two.RemoveContact(a);
			Shared.Until(() => changes == 4);
			Assert.Same(general, b.GetPresenceForOwner());
		}

		[Fact]
		public void TheOfflineCountFollowsContactsAddedAndRemoved()
		{
			User ann = LogIn("ann"), bob = LogIn("bob"), carl = LogIn("carl");
			Person b = PersonOf(ann, bob), c = PersonOf(ann, carl);
			LogOut(carl);
			// Waiting for Offline first makes the added contact count as offline straight away.
			Shared.Until(() => c.Status == "Offline");
			ContactListGroup group = CreateList(ann, "Kin" + Guid.NewGuid());

			// Offline c raises the count to 1. Online b is shown as an item and leaves the count
			// alone. Removing c brings it back to 0, and removing b does not change it.
			group.ContactList.AddContact(c);
			Shared.Until(() => OfflineLabel(group) == "1 Offline");
			Assert.Equal(1, OfflineCount(group));
			group.ContactList.AddContact(b);
			Shared.Until(() => Shown(group, b) != null);
			Assert.Equal("1 Offline", OfflineLabel(group));
			group.ContactList.RemoveContact(c);
			Shared.Until(() => OfflineLabel(group) == "0 Offline");
			Assert.Equal(0, OfflineCount(group));
			group.ContactList.RemoveContact(b);
			Shared.Until(() => Shown(group, b) == null);
			Assert.Equal("0 Offline", OfflineLabel(group));
		}
	}
}
