/*
 * Drives the community bar end to end through its own windows and models. Each test logs users in,
 * makes, joins and leaves places by ticking entries in the place list, and then waits for the
 * effects to show in each user's groups, items, tooltips and windows. Count and Find scan a
 * group's items by the text of their model item and by the owner's key. Share and Invite wrap the
 * multi-step flows for giving two users one place and for sending an invitation through the
 * presence item's invite form. Where an action raises a question, the test sets the answer with
 * Shared.Answer before taking the action.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using BarInterface;
using CbModel;
using CommunityBar;
using GroupLab.Networking;
using Xunit;

namespace CommunityBar.Tests
{
	/// <summary>
	/// The bar program as people use it: each User is the program's own window and model.
	/// </summary>
	public class BarTests : UsersTest
	{
		public BarTests() : base(false)
		{
		}

		/// <summary>
		/// Counts the items whose model item prints as the given type, such as "Presence" or
		/// "Chat". The type comes from the model item's ToString, so an item that prints
		/// differently is never counted.
		/// </summary>
		private static int Count(Group group, string type)
		{
			int n = 0;
			foreach(ItemItem i in User.Items(group))
				if(Shared.Get<CbModel.Item>(i, "modelItem").ToString() == type)
					n++;
			return n;
		}

		/// <summary>
		/// Returns the first item of the type whose owner key matches the user's own owner key,
		/// comparing keys rather than user objects. It returns null while no such item has arrived,
		/// which lets the conditions passed to Until wait for one.
		/// </summary>
		private static ItemItem Find(Group group, string type, User owner)
		{
			foreach(ItemItem i in User.Items(group))
			{
				CbModel.Item m = Shared.Get<CbModel.Item>(i, "modelItem");
				if(m.ToString() == type && m.Owner.Key == owner.Model.Owner.Key)
					return i;
			}
			return null;
		}

		[Fact]
		public void TheBarConnectsAndOffersToConnectAgainWhileTheServerIsAway()
		{
			// The address is built from server.Port, read after Start, and the same port is used
			// again when the server comes back.
			DictionaryServer server = new DictionaryServer(0);
			server.Start();
			User ann = LogIn("ann", "tcp://127.0.0.1:" + server.Port);
			Button button = Shared.Get<Button>(ann.Bar, "disconnectedButton");
			PlacesSection first = ann.Places;
			Assert.True(ann.Bar.Controls.Contains(first));
			Assert.False(button.Visible);
			ann.CreatePlace("Room");
			Shared.Until(() => Count(ann.Group("Room"), "Presence") == 1);
			CbModel.Item presence = Shared.Get<CbModel.Item>(User.Items(ann.Group("Room"))[0], "modelItem");
			// While connected, the presence item's inner item holds a camera. The camera is
			// expected to be gone once the server stops.
			Assert.NotNull(Shared.Get<Collabrary.Camera>(Shared.Get<SideItem.IItem>(presence, "item"), "camera"));

			// Losing the server must enable the disconnected button and take the first places
			// section out of the bar.
			server.Stop();
			Shared.Until(() => button.Enabled);
			Assert.Equal("Disconnected. Connect?", button.Text);
			Assert.Null(Shared.Get<Collabrary.Camera>(Shared.Get<SideItem.IItem>(presence, "item"), "camera"));
			Assert.False(ann.Bar.Controls.Contains(first));
			// A click made while nothing listens must leave the button enabled and visible, so
			// that it can be tried again.
			button.PerformClick();
			Assert.True(button.Enabled && button.Visible);

			// A new server on the same port stands for the server coming back. The second click
			// then reconnects, and the bar again holds ann.Places, which is read fresh rather than
			// compared with first.
			server = new DictionaryServer(server.Port);
			server.Start();
			button.PerformClick();
			Shared.Until(() => ann.Bar.Controls.Contains(ann.Places) && ann.Model.Owner.Status == "Online");
			server.Stop();
		}

		[Fact]
		public void ABarWhosePlaceWasLeftStillStopsWhenItsServerGoes()
		{
			DictionaryServer server = new DictionaryServer(0);
			server.Start();
			User ann = LogIn("ann", "tcp://127.0.0.1:" + server.Port);
			string name = "Study" + Guid.NewGuid();
			ann.CreatePlace(name);
			Shared.Until(() => Count(ann.Group(name), "Presence") == 1);
			// No answers the delete question that unticking the last member raises. The place
			// therefore stays, but the bar no longer holds a group for it.
			Shared.Answer(DialogResult.No);
			ann.Tick(name, false);
			Shared.Until(() => ann.Group(name) == null);
			// The Stopped handler is added only after the place is left, so the check is that the
			// model still stops with no place group around.
			bool stopped = false;
			ann.Model.Stopped += delegate { stopped = true; };

			server.Stop();
			Shared.Until(() => stopped);
			Assert.Equal("Disconnected. Connect?", Shared.Get<Button>(ann.Bar, "disconnectedButton").Text);
		}

		[Fact]
		public void ATooltipHiddenWhileADialogIsUpLeavesNoWindowBehind()
		{
			User ann = LogIn("ann");
			// Putting the pointer over the places title makes the bar open its tooltip window.
			Cursor.Position = Shared.Get<Label>(ann.Places, "titleLabel").PointToScreen(new Point(5, 5));
			Shared.Until(() => Shared.Get<Form>(ann.Bar, "tooltipWindow") != null);
			Form tooltip = Shared.Get<Form>(ann.Bar, "tooltipWindow");

			// The pointer leaves while the dialog is up, and the dialog goes once the bar has
			// hidden the tooltip.
			Form dialog = new Form();
			// ShowDialog blocks, so the timer does its work inside the dialog's message loop.
			// Every 50 ms it moves the pointer away, and it closes the dialog only once the bar
			// has dropped tooltipWindow. The tooltip form held from before must then be hidden.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				Cursor.Position = Point.Empty;
				if(Shared.Get<Form>(ann.Bar, "tooltipWindow") == null)
				{
					timer.Dispose();
					dialog.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			dialog.ShowDialog();
			Shared.Settle();
			Assert.False(tooltip.Visible);
		}

		[Fact]
		public void APlaceMadeInTheTooltipIsJoinedAndSeenByTheOtherBar()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Kitchen" + Guid.NewGuid();
			CbModel.Place place = ann.CreatePlace(name);
			// The maker joins at once: the place is ticked in the list and the owner is subscribed
			// to it.
			Assert.True(ann.PlaceList.GetItemChecked(ann.IndexOf(name)));
			Assert.True(ann.Model.Owner.IsSubscribed(place));

			// Bob's tick shows both in his own group and on Ann's place object, whose NumPeople
			// goes from 1 to 2 and back to 1 after the untick.
			bob.Tick(name, true);
			Shared.Until(() => bob.Group(name) != null && place.NumPeople == 2);
			Assert.True(bob.PlaceList.GetItemChecked(bob.IndexOf(name)));

			bob.Tick(name, false);
			Shared.Until(() => bob.Group(name) == null && place.NumPeople == 1);
		}

		[Fact]
		public void UntickingAsTheLastMemberAsksWhetherToDeleteThePlace()
		{
			User ann = LogIn("ann");
			string name = "Attic" + Guid.NewGuid();
			ann.CreatePlace(name);
			Shared.Answer(DialogResult.No);
			ann.Tick(name, false);
			Shared.Until(() => ann.Group(name) == null);
			// After No, the place is still listed although its group is gone, so it can be ticked
			// again. After Yes it is deleted and IndexOf turns negative.
			Assert.True(ann.IndexOf(name) >= 0);

			ann.Tick(name, true);
			Shared.Until(() => ann.Group(name) != null);
			Shared.Answer(DialogResult.Yes);
			ann.Tick(name, false);
			Shared.Until(() => ann.IndexOf(name) < 0 && ann.Group(name) == null);
		}

		[Fact]
		public void APlacesTooltipListsMembersAddsItemsRescalesThemAndOpensAWindow()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Hall" + Guid.NewGuid();
			CbModel.Place place = Share(ann, bob, name);
			PlaceGroup group = ann.Group(name);
			PlaceTooltipView view = (PlaceTooltipView)group.GetTooltipView();
			ListBox online = Shared.Get<ListBox>(view, "onlineMemberListBox");
			ListBox offline = Shared.Get<ListBox>(view, "offlineMemberListBox");
			// Both members are listed online at first. Stopping Bob's model moves him to the
			// offline list, shown by his user name.
			Shared.Until(() => online.Items.Count == 2);

			bob.Model.Stop();
			Shared.Until(() => online.Items.Count == 1 && offline.Items.Count == 1);
			Assert.Equal(bob.Model.UserName, offline.Items[0].ToString());

			// Clicks the menu button whose text is Chat, which adds a Chat item owned by Ann at
			// focus 50.
			foreach(Control c in Shared.Get<Panel>(view, "menuPanel").Controls)
				if(c.Text == "Chat")
					((Button)c).PerformClick();
			Shared.Until(() => Count(group, "Chat") == 1);
			ItemItem chat = Find(group, "Chat", ann);
			Assert.Equal(50, chat.UserFocus);

			// Setting Value does not raise Scroll, so the handler is called by name. A bar value
			// of 8 gives a place focus of 80, and the chat item's focus follows it to 80.
			TrackBar focus = Shared.Get<TrackBar>(view, "focusBar");
			focus.Value = 8;
			Shared.Call(view, "focusBar_Scroll", null, EventArgs.Empty);
			Assert.Equal(80, place.Focus);
			Assert.Equal(80, chat.UserFocus);

			// Maximise shows the group's separate window.
			view.Maximise();
			Form window = Shared.Get<Form>(group, "separate");
			Assert.True(window.Visible);
		}

		[Fact]
		public void APlacesTooltipTakesNewItemsInTheSlotsOfItemsThatWent()
		{
			User ann = LogIn("ann");
			string name = "Nook" + Guid.NewGuid();
			CbModel.Place place = ann.CreatePlace(name);
			PlaceGroup group = ann.Group(name);
			Shared.Until(() => Count(group, "Presence") == 1);
			PlaceTooltipView view = (PlaceTooltipView)group.GetTooltipView();
			// itemsToViewIndex maps each shown model item to its slot number.
			Hashtable shown = Shared.Get<Hashtable>(view, "itemsToViewIndex");

			// Deleting the only presence empties the table. The first chat then makes the view 450
			// wide.
			Shared.Get<CbModel.Item>(Find(group, "Presence", ann), "modelItem").Delete();
			Shared.Until(() => shown.Count == 0);
			place.CreateItem("Chat");
			Shared.Until(() => shown.Count == 1);
			Assert.Equal(450, view.Width);

			place.CreateItem("Chat");
			Shared.Until(() => shown.Count == 2);
			// Deletes the item in slot 0, walking a copy of the keys because the table can change
			// under the delete. The next chat must take the freed slot, and the width then reads
			// 600, the same as for the earlier two items.
			foreach(CbModel.Item i in new ArrayList(shown.Keys))
				if((int)shown[i] == 0)
					i.Delete();
			Shared.Until(() => shown.Count == 1);
			place.CreateItem("Chat");
			Shared.Until(() => shown.Count == 2);
			Assert.Equal(600, view.Width);
		}

		[Fact]
		public void APlacesTooltipShownAgainLetsGoOfTheLastOne()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Gallery" + Guid.NewGuid();
			CbModel.Place place = Share(ann, bob, name);
			Shared.Until(() => place.NumPeople == 2);
			PlaceGroup group = ann.Group(name);
			PlaceTooltipView first = (PlaceTooltipView)group.GetTooltipView();
			// Totals the handlers on the place's ItemAdded and on each person's StatusChanged.
			Func<int> handlers = () =>
			{
				int n = Shared.Get<ItemEventHandler>(place, "ItemAdded").GetInvocationList().Length;
				foreach(Person p in place.People)
					n += Shared.Get<PersonEventHandler>(p, "StatusChanged").GetInvocationList().Length;
				return n;
			};
			int before = handlers();

			// Asking for the tooltip again must dispose the first view and leave the total at its
			// earlier count, so the old view's handlers have been removed.
			group.GetTooltipView();
			Assert.True(first.IsDisposed);
			Assert.Equal(before, handlers());
		}

		[Fact]
		public void ItemsShrinkWithTheirPlaceToZeroAndGrowBackWithIt()
		{
			User ann = LogIn("ann");
			string name = "Cove" + Guid.NewGuid();
			CbModel.Place place = ann.CreatePlace(name);
			Shared.Until(() => Count(ann.Group(name), "Presence") == 1);
			ItemItem presence = Find(ann.Group(name), "Presence", ann);
			// A place focus of 0 takes the presence item to 0, and 50 brings it back to 50.
			place.Focus = 0;
			Assert.Equal(0, presence.UserFocus);
			place.Focus = 50;
			Assert.Equal(50, presence.UserFocus);
		}

		[Fact]
		public void AnItemShowsItsTileAndItsOwnersTooltipAndOpensItsWindow()
		{
			User ann = LogIn("ann");
			string name = "Den" + Guid.NewGuid();
			CbModel.Place place = ann.CreatePlace(name);
			place.CreateItem("Chat");
			PlaceGroup group = ann.Group(name);
			Shared.Until(() => Count(group, "Chat") == 1);
			ItemItem chat = Find(group, "Chat", ann);
			// At focus 50 the chat item's view is the chat tile.
			Assert.IsType<ChatItem.Tile>(chat.GetView(50));

			TooltipView tooltip = chat.GetTooltipView();
			string title = "";
			// Joins the text of every title control, so the owner's name is found whichever
			// control holds it.
			foreach(Control c in Shared.Get<Panel>(tooltip, "titlePanel").Controls)
				title += c.Text;
			Assert.Contains(ann.Model.UserName, title);
			Assert.IsType<ChatItem.Transient>(Shared.Get<Panel>(tooltip, "itemPanel").Controls[0]);
			// Maximise must open the chat's separate window.
			tooltip.Maximise();
			Assert.NotNull(Shared.OpenForm<ChatItem.Separate>());
		}

		[Fact]
		public void NewActivityRaisesAnItemAndLookingAtItLowersIt()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Porch" + Guid.NewGuid();
			CbModel.Place place = ann.CreatePlace(name);
			place.CreateItem("Chat");
			bob.Tick(name, true);
			PlaceGroup annGroup = ann.Group(name);
			Shared.Until(() => Count(annGroup, "Chat") == 1 && bob.Group(name) != null && Count(bob.Group(name), "Chat") == 1);
			ItemItem annChat = Find(annGroup, "Chat", ann);

			// Bob sends "hi" through the transient of Ann's chat in his own group. Ann's chat item
			// rises from 50 to 70, and opening its tooltip brings it back to 50.
			TooltipView tooltip = Find(bob.Group(name), "Chat", ann).GetTooltipView();
			ChatItem.Transient t = (ChatItem.Transient)Shared.Get<Panel>(tooltip, "itemPanel").Controls[0];
			Shared.Get<RichTextBox>(t, "sendMsgBox").Text = "hi";
			Shared.Get<Button>(t, "sendBtn").PerformClick();
			Shared.Until(() => annChat.UserFocus == 70);

			annChat.GetTooltipView();
			Assert.Equal(50, annChat.UserFocus);
		}

		[Fact]
		public void ClosingAnItemDeletesItAskingFirstWhenSomeoneElsePostedIt()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Shed" + Guid.NewGuid();
			CbModel.Place place = Share(ann, bob, name);
			bob.Group(name).Place.CreateItem("Chat");
			place.CreateItem("Chat");
			PlaceGroup group = ann.Group(name);
			Shared.Until(() => Count(group, "Chat") == 2);

			// Closing an item of one's own deletes it for both users without a question.
			Shared.Call(Find(group, "Chat", ann), "closeButton_Click", null, EventArgs.Empty);
			Shared.Until(() => Count(group, "Chat") == 1 && Count(bob.Group(name), "Chat") == 1);

			// Bob posted this item, so closing it asks first. No leaves it there after Settle, and
			// Yes deletes it from both groups.
			Shared.Answer(DialogResult.No);
			Shared.Call(Find(group, "Chat", bob), "closeButton_Click", null, EventArgs.Empty);
			Shared.Settle();
			Assert.Equal(1, Count(group, "Chat"));
			Shared.Answer(DialogResult.Yes);
			Shared.Call(Find(group, "Chat", bob), "closeButton_Click", null, EventArgs.Empty);
			Shared.Until(() => Count(group, "Chat") == 0 && Count(bob.Group(name), "Chat") == 0);
		}

		[Fact]
		public void EachMembersPresenceIsMadeOnceWhenTheyEnterAndGoesWhenTheyLeave()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Yard" + Guid.NewGuid();
			ann.CreatePlace(name);
			PlaceGroup group = ann.Group(name);
			Shared.Until(() => Count(group, "Presence") == 1);
			bob.Tick(name, true);
			Shared.Until(() => Count(group, "Presence") == 2);

			// Logging Bob in again must not add a second presence, so both groups still count two.
			// After he unticks, only Ann's presence remains.
			bob = LogInAgain(bob);
			Shared.Until(() => bob.Group(name) != null);
			Shared.Settle();
			Assert.Equal(2, Count(group, "Presence"));
			Assert.Equal(2, Count(bob.Group(name), "Presence"));

			bob.Tick(name, false);
			Shared.Until(() => Count(group, "Presence") == 1);
			Assert.NotNull(Find(group, "Presence", ann));
		}

		[Fact]
		public void AnInvitationShowsAsAGroupAndTickingThePlaceJoinsIt()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string shared = "Lobby" + Guid.NewGuid(), other = "Loft" + Guid.NewGuid();
			Share(ann, bob, shared);
			ann.CreatePlace(other);
			Shared.Until(() => Find(ann.Group(shared), "Presence", bob) != null);
			// Ann invites Bob from his presence item in the shared place. Bob then sees the other
			// place as a group holding only the invitation, whose view text names the inviter and
			// the place.
			Invite(Find(ann.Group(shared), "Presence", bob), other);

			Shared.Until(() => bob.Group(other) != null);
			ItemItem invitation = (ItemItem)Assert.Single(User.Items(bob.Group(other)));
			Assert.Equal(ann.Model.UserName + " invited you to " + other, invitation.GetView(50).Text);

			// Ticking joins the place: the presence count reaches two, no invitation is left, and
			// Bob is subscribed.
			bob.Tick(other, true);
			Shared.Until(() => Count(bob.Group(other), "Presence") == 2);
			Assert.Equal(0, Count(bob.Group(other), "invitation"));
			Assert.True(bob.Model.Owner.IsSubscribed(bob.Group(other).Place));
		}

		[Fact]
		public void AJoinedPlaceStaysWhenAnInvitationLeftFromBeforeJoiningGoes()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string name = "Vault" + Guid.NewGuid();
			CbModel.Place place = Share(ann, bob, name);
			// Ann's invitation crossed Bob's joining, so Bob's next login finds both.
			SharedDictionary sd = Shared.Get<SharedDictionary>(ann.Model, "sd");
			string key = Shared.Get<string>(place, "key"), path = key + "/invited/" + Guid.NewGuid();
			Map invitation = new Map();
			invitation["type"] = "invitation";
			invitation["owner"] = invitation["inviter"] = ann.Model.Owner.Key;
			invitation["place"] = key;
			invitation["invitee"] = bob.Model.Owner.Key;
			sd[path] = invitation;
			bob = LogInAgain(bob);
			Shared.Until(() => bob.Group(name) != null && Count(bob.Group(name), "Presence") == 2);

			// Removing that invitation must not take away the group of the place Bob has joined.
			sd.Remove(path);
			Shared.Settle();
			Assert.NotNull(bob.Group(name));
		}

		[Fact]
		public void ClosingAnInvitationDeclinesIt()
		{
			User ann = LogIn("ann");
			User bob = LogIn("bob");
			string shared = "Cellar" + Guid.NewGuid(), other = "Tower" + Guid.NewGuid();
			Share(ann, bob, shared);
			CbModel.Place place = ann.CreatePlace(other);
			Shared.Until(() => Find(ann.Group(shared), "Presence", bob) != null);
			Invite(Find(ann.Group(shared), "Presence", bob), other);
			Shared.Until(() => bob.Group(other) != null);

			// Closing the invitation asks first, and Yes declines it. Bob's group goes, he is no
			// longer invited, and the place keeps one person.
			Shared.Answer(DialogResult.Yes);
			Shared.Call(User.Items(bob.Group(other))[0], "closeButton_Click", null, EventArgs.Empty);
			Shared.Until(() => bob.Group(other) == null);
			Assert.False(bob.Model.Owner.IsInvited(place));
			Assert.Equal(1, place.NumPeople);
		}

		/// <summary>The first user makes the place and the second joins it.</summary>
		private static CbModel.Place Share(User maker, User joiner, string name)
		{
			// Waits until the joiner's group exists, so callers can use both users' groups
			// straight away.
			CbModel.Place place = maker.CreatePlace(name);
			joiner.Tick(name, true);
			Shared.Until(() => joiner.Group(name) != null);
			return place;
		}

		/// <summary>Invites the presence item's owner to the place, from its transient view.</summary>
		private static void Invite(ItemItem presence, string place)
		{
			// The presence tooltip's item panel holds the slave transient, whose invite button
			// opens the invite form. The place is chosen by its name before OK is clicked; if no
			// entry matches, nothing is selected and OK is still clicked.
			Panel itemPanel = Shared.Get<Panel>(presence.GetTooltipView(), "itemPanel");
			PresenceItem.SlaveTransient slave = (PresenceItem.SlaveTransient)itemPanel.Controls[0];
			Shared.Get<Button>(slave, "inviteBtn").PerformClick();
			PresenceItem.InviteForm form = Shared.OpenForm<PresenceItem.InviteForm>();
			ListBox list = Shared.Get<ListBox>(form, "placeListBox");
			for(int i = 0; i < list.Items.Count; i++)
				if(list.Items[i].ToString() == place)
					list.SelectedIndex = i;
			Shared.Get<Button>(form, "okBtn").PerformClick();
		}

		[Fact]
		public void TheItemTypesAreTheItemsBesideTheProgramLessPresenceAndInvitations()
		{
			User ann = LogIn("ann");
			// Only Chat is expected, because presence and invitation items are not offered as
			// types.
			Assert.Equal(new object[] { "Chat" }, new ArrayList(ann.Model.ItemTypes).ToArray());
		}
	}
}
