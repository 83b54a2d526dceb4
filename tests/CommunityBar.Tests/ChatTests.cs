/*
 * Exercises the Chat item directly on two dictionaries, one for each person, which share the place
 * and item keys set up by the base class. Start begins a Chat on a person's dictionary and passes
 * whether that user is Ann. Post writes a message as Ann and waits until Bob's messages vector has
 * the same count, so later checks already see the message. The tests then read the tile, the
 * transients and the separate window to check what each one shows, and when the item raises
 * itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ChatItem;
using GroupLab.Networking;
using SideItem;
using Xunit;

namespace CommunityBar.Tests
{
	/// <summary>
	/// Two people, each with a dictionary of their own on the server, sharing one place with a Chat
	/// item in it.
	/// </summary>
	public class ChatTests : TwoPeopleTest
	{
		public ChatTests() : base("Chat")
		{
		}

		private Chat Start(SharedDictionary sd, string userKey)
		{
			Chat chat = new Chat();
			// The third argument is true only when the user key is Ann's.
			chat.StartItem(sd, itemKey, userKey == annKey, userKey);
			return chat;
		}

		private void Post(string text)
		{
			Map message = new Map();
			message["sender"] = "Ann";
			message["message"] = text;
			ann[itemKey + "/messages#-0"] = message;
			// The count is read from Ann's vector after the write, and it is the count that Bob's
			// copy must reach before Post returns.
			int count = ((SharedDictionary.Vector)ann[itemKey + "/messages"]).Count;
			Shared.Until(() => bob[itemKey + "/messages"] is SharedDictionary.Vector v && v.Count == count);
		}

		private static string Text(object view, string box)
		{
			return Shared.Get<RichTextBox>(view, box).Text;
		}

		[Fact]
		public void MessageTypedInATransientReachesTheOtherPersonsTileTransientsAndWindow()
		{
			Chat annChat = Start(ann, annKey);
			Chat bobChat = Start(bob, bobKey);
			Transient bobTransient = (Transient)bobChat.GetTransientFocus(new Size(150, 150));
			bobChat.SeparateItem();
			Form bobWindow = Shared.Get<Separate>(bobChat, "separate");
			Control bobTile = bobChat.GetTile(100);

			Transient annTransient = (Transient)annChat.GetTransientFocus(new Size(150, 150));
			Shared.Get<RichTextBox>(annTransient, "sendMsgBox").Text = "hello\n";
			// Enter in the send box sends the first line, and the button sends the second.
			Shared.Call(annTransient, "sendMsgBox_KeyUp", null, new KeyEventArgs(Keys.Enter));
			Shared.Get<RichTextBox>(annTransient, "sendMsgBox").Text = "again";
			Shared.Get<Button>(annTransient, "sendBtn").PerformClick();

			Shared.Until(() => Text(bobWindow, "messagesBox").Contains("again"));
			Assert.Equal("Ann", Shared.Get<Label>(bobTile, "senderLbl").Text);
			Assert.Equal("again", Shared.Get<Label>(bobTile, "messageLbl").Text);
			Assert.Equal(Color.Red, Shared.Get<Panel>(bobTile, "titlePanel").BackColor);
			// Transients show each message as "sender : text" on one line, while the window puts
			// "sender:" on a line of its own above the text.
			Assert.Equal("Ann : hello\nAnn : again", Text(bobTransient, "messagesBox"));
			Assert.Equal("Ann:\nhello\nAnn:\nagain", Text(bobWindow, "messagesBox"));

			// Opening a transient again turns the tile's title from red back to PowderBlue.
			bobChat.GetTransientFocus(new Size(150, 150));
			Assert.Equal(Color.PowderBlue, Shared.Get<Panel>(bobTile, "titlePanel").BackColor);
			bobWindow.Close();
		}

		[Fact]
		public void ATransientShowsTheNewestTenMessagesAndTheWindowAllOldestFirst()
		{
			// With m0 to m11 posted, the transient holds the newest ten, m2 to m11. "m1\n" is
			// absent because m1 is not shown, and the line for m10 continues with "0", not a
			// newline.
			for(int i = 0; i < 12; i++)
				Post("m" + i);
			Chat bobChat = Start(bob, bobKey);
			string shown = Text(bobChat.GetTransientFocus(new Size(150, 150)), "messagesBox");
			Assert.StartsWith("Ann : m2\n", shown);
			Assert.EndsWith("Ann : m11", shown);
			Assert.DoesNotContain("m1\n", shown);

			bobChat.SeparateItem();
			Separate window = Shared.Get<Separate>(bobChat, "separate");
			string all = Text(window, "messagesBox");
			Assert.StartsWith("Ann:\nm0\n", all);
			Assert.EndsWith("Ann:\nm11", all);
			window.Close();
		}

		[Fact]
		public void OnlySingleNewMessagesRaiseTheItemAndEveryNotificationMarksTheTile()
		{
			// A message already there when the chat starts marks the tile red but raises nothing.
			// One new message raises the item once, with importance 20.
			Post("before");
			Chat bobChat = Start(bob, bobKey);
			int raised = 0, importance = 0;
			bobChat.ItemChanged += delegate(object s, ChangeEventArgs e) { raised++; importance = e.Importance; };
			Control tile = bobChat.GetTile(100);
			Shared.Until(() => Shared.Get<Label>(tile, "messageLbl").Text == "before");
			Assert.Equal(0, raised);
			Assert.Equal(Color.Red, Shared.Get<Panel>(tile, "titlePanel").BackColor);

			Post("after");
			Shared.Until(() => raised == 1);
			Assert.Equal(20, importance);
		}

		[Fact]
		public void AStoppedChatTakesNoMoreMessagesAndLetsItsTransientsGo()
		{
			Post("before");
			Chat bobChat = Start(bob, bobKey);
			Control tile = bobChat.GetTile(100);
			Control transient = bobChat.GetTransientFocus(new Size(150, 150));
			Shared.Until(() => Shared.Get<Label>(tile, "messageLbl").Text == "before");
			int raised = 0;
			bobChat.ItemChanged += delegate { raised++; };

			// After StopItem, with its transient disposed, the chat lets a later post change
			// neither the tile nor the raise count.
			bobChat.StopItem();
			transient.Dispose();
			Post("after");
			Shared.Settle();
			Assert.Equal("before", Shared.Get<Label>(tile, "messageLbl").Text);
			Assert.Equal(0, raised);
		}

		[Fact]
		public void TheTileShowsLessAsItsFocusShrinks()
		{
			Post("hi");
			Chat bobChat = Start(bob, bobKey);
			Control tile = bobChat.GetTile(100);
			Shared.Until(() => Shared.Get<Label>(tile, "messageLbl").Text == "hi");

			// GetTile resizes the same tile. At 20 only the sender shows, at 10 the sender is
			// blank, and at 32 the message shows again.
			bobChat.GetTile(20);
			Assert.Equal(20, tile.Height);
			Assert.Equal("Ann", Shared.Get<Label>(tile, "senderLbl").Text);
			Assert.False(Shared.Get<Label>(tile, "messageLbl").Visible);
			bobChat.GetTile(10);
			Assert.Equal("", Shared.Get<Label>(tile, "senderLbl").Text);
			bobChat.GetTile(32);
			Assert.True(Shared.Get<Label>(tile, "messageLbl").Visible);
		}

		[Fact]
		public void TheWindowsPeopleListFollowsMembersJoiningLeavingAndGoingOnline()
		{
			Chat bobChat = Start(bob, bobKey);
			bobChat.SeparateItem();
			Separate window = Shared.Get<Separate>(bobChat, "separate");
			TreeNode online = Shared.Get<TreeNode>(window, "onlineNode");
			TreeNode offline = Shared.Get<TreeNode>(window, "offlineNode");
			Assert.Equal("Kitchen", window.Text);
			Assert.Equal("Ann", online.Nodes[0].Text);

			// Making Bob a member lists him offline until his online flag is set. Removing Ann's
			// membership then leaves only Bob online.
			bob[placeKey + "/member/bob"] = bobKey;
			Shared.Until(() => offline.Nodes.Count == 1);
			Assert.Equal("Bob", offline.Nodes[0].Text);

			bob[bobKey + "/online"] = true;
			Shared.Until(() => offline.Nodes.Count == 0 && online.Nodes.Count == 2);

			ann.Remove(placeKey + "/member/ann");
			Shared.Until(() => online.Nodes.Count == 1);
			Assert.Equal("Bob", online.Nodes[0].Text);
			window.Close();
		}
	}
}
