/*
 * Checks one presence item held in two dictionaries on the shared server. Ann's instance runs as
 * master and Bob's as the other side on the same item key, so each change made through Ann's
 * controls or properties must arrive in Bob's instance, tile and windows. The TwoPeopleTest base
 * writes the user, place and item entries before the constructor starts both instances. Dispose
 * stops them before the base closes forms and dictionaries. SetNimbus and Shared.Until wait for
 * posted changes, and most assertions read private controls by name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using GroupLab.Networking;
using PresenceItem;
using SideItem;
using Xunit;
using Presence = PresenceItem.PresenceItem;

namespace CommunityBar.Tests
{
	/// <summary>
	/// Ann's presence item in a place, seen by Ann (the master) and by Bob, each through a dictionary
	/// of their own.
	/// </summary>
	public class PresenceTests : TwoPeopleTest
	{
		/// <summary>
		/// Two instances of the same item, one per dictionary.
		/// </summary>
		private Presence annPresence, bobPresence;

		public PresenceTests() : base("Presence")
		{
			annPresence = new Presence();
			// The third argument makes ann's instance the master. Both use itemKey, but each reads
			// through its own dictionary.
			annPresence.StartItem(ann, itemKey, true, annKey);
			bobPresence = new Presence();
			bobPresence.StartItem(bob, itemKey, false, bobKey);
		}

		public override void Dispose()
		{
			// Both are stopped before base.Dispose closes the dictionaries they read from.
			annPresence.StopItem();
			bobPresence.StopItem();
			base.Dispose();
		}

		/// <summary>
		/// Waits until both instances report the value, so later checks see the band that the
		/// nimbus falls in.
		/// </summary>
		private void SetNimbus(int nimbus)
		{
			annPresence.Nimbus = nimbus;
			Shared.Until(() => bobPresence.Nimbus == nimbus && annPresence.Nimbus == nimbus);
		}

		private static string PictureFile()
		{
			// Writes a blank 320 by 240 PNG under a fresh name in the temp folder for SetPicture.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using(Bitmap b = new Bitmap(320, 240))
				b.Save(file, ImageFormat.Png);
			return file;
		}

		[Fact]
		public void TheMastersStatusMessagePictureAndSnapshotReachTheOtherPerson()
		{
			// bob's transient, tile and separate window are built first, so they must update from
			// the later changes rather than be built with them.
			SlaveTransient bobTransient = (SlaveTransient)bobPresence.GetTransientFocus(new Size(150, 150));
			Control bobTile = bobPresence.GetTile(100);
			bobPresence.SeparateItem();
			PresenceFull bobWindow = Shared.Get<PresenceFull>(bobPresence, "separate");
			// The title joins the owner's name and the place name written by the base.
			Assert.Equal("Ann (Kitchen)", bobWindow.Text);

			MasterTransient annTransient = (MasterTransient)annPresence.GetTransientFocus(new Size(150, 150));
			Shared.Get<ComboBox>(annTransient, "statusCombo").Text = "Busy";
			// Status is set as a user would set it, by typing in the combo and sending Enter to
			// its KeyUp handler.
			Shared.Call(annTransient, "statusCombo_KeyUp", null, new KeyEventArgs(Keys.Enter));
			Shared.Get<RichTextBox>(annTransient, "messageBox").Text = "at lunch";
			annPresence.SetPicture(PictureFile());

			Shared.Until(() => Shared.Get<Label>(bobTransient, "messageLbl").Text == "at lunch");
			Shared.Until(() => Shared.Get<Label>(bobTransient, "statusLbl").Text == "Busy");
			Assert.Equal("at lunch", Shared.Get<Label>(bobTile, "messageLbl").Text);
			Assert.Equal(Color.Gray, Shared.Get<Label>(bobTile, "nameLbl").BackColor);
			Assert.Equal("at lunch", Shared.Get<Label>(bobWindow, "messageMessageLbl").Text);
			// The picture is stored under the place and ann's user key, not under the item.
			Assert.True(bob.Contains(placeKey + "/" + annKey + "/picture"));
			Shared.Until(() => bob[itemKey + "/snapshot"] is Collabrary.Buffer);
			// The snapshot image is expected at the requested height.
			Image snapshot = bobPresence.GetImage(new Size(150, 79));
			Assert.Equal(79, snapshot.Height);
		}

		[Fact]
		public void TheMastersNimbusSliderSetsWhatTheOtherPersonSees()
		{
			annPresence.SeparateItem();
			PresenceFull annWindow = Shared.Get<PresenceFull>(annPresence, "separate");
			annPresence.Message = "hello";
			SlaveTransient bobTransient = (SlaveTransient)bobPresence.GetTransientFocus(new Size(150, 150));
			Control bobTile = bobPresence.GetTile(100);

			// A slider value of 30 is expected to give bob a nimbus of 45, and bob's tile height
			// follows the nimbus.
			TrackBar slider = Shared.Get<TrackBar>(annWindow, "nimbusSlider");
			slider.Value = 30;
			Shared.Call(annWindow, "nimbusSlider_Scroll", null, EventArgs.Empty);
			Shared.Until(() => bobPresence.Nimbus == 45);
			Assert.Equal(45, bobTile.Height);
			Assert.Equal("hello", Shared.Get<Label>(bobTransient, "messageLbl").Text);
			// At this nimbus, bob's transient shows its no-picture label while his tile hides the
			// picture box.
			Assert.True(Shared.Get<Label>(bobTransient, "pictureLbl").Visible);
			Assert.False(Shared.Get<PictureBox>(bobTile, "pictureBox").Visible);
		}

		[Fact]
		public void EachNimbusBandShowsOneMoreThing()
		{
			annPresence.Message = "hello";
			SlaveTransient bobTransient = (SlaveTransient)bobPresence.GetTransientFocus(new Size(150, 150));
			Control bobTile = bobPresence.GetTile(100);
			Label message = Shared.Get<Label>(bobTransient, "messageLbl");
			Label noPicture = Shared.Get<Label>(bobTransient, "pictureLbl");
			PictureBox tilePicture = Shared.Get<PictureBox>(bobTile, "pictureBox");

			SetNimbus(23);
			Assert.Equal("", message.Text);
			Assert.False(Shared.Get<Label>(bobTile, "messageLbl").Visible);
			SetNimbus(24);
			Assert.Equal("hello", message.Text);
			Assert.True(noPicture.Visible);
			SetNimbus(60);
			Assert.False(noPicture.Visible);
			Assert.True(tilePicture.Visible);
			SetNimbus(89);
			Assert.Null(Shared.Get<Collabrary.Camera>(annPresence, "camera"));
			SetNimbus(90);
			Assert.NotNull(Shared.Get<Collabrary.Camera>(annPresence, "camera"));
			Assert.Equal(90, bobTile.Height);
		}

		[Fact]
		public void AFileThatIsNotAnImageIsRefused()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "not a picture");
			Assert.ThrowsAny<Exception>(() => annPresence.SetPicture(file));
			Assert.False(ann.Contains(placeKey + "/" + annKey + "/picture"));
		}

		[Fact]
		public void NoInputForTheIdleTimeTurnsOnlineToAwayAndBack()
		{
			// The tracker's tick handler is called directly. An interval of 0 is expected to find
			// ann idle, and int.MaxValue to find her active.
			IdleInputTracker idle = Shared.Get<IdleInputTracker>(annPresence, "idle");
			idle.Interval = 0;
			Shared.Call(idle, "timer_Tick", null, EventArgs.Empty);
			Shared.Until(() => bobPresence.Status == "Away");
			idle.Interval = int.MaxValue;
			Shared.Call(idle, "timer_Tick", null, EventArgs.Empty);
			Shared.Until(() => bobPresence.Status == "Online");

			// A status set by hand is kept through both idle and return. Settle is used because
			// the check is that nothing changes.
			annPresence.Status = "Busy";
			idle.Interval = 0;
			Shared.Call(idle, "timer_Tick", null, EventArgs.Empty);
			Shared.Settle();
			Assert.Equal("Busy", bobPresence.Status);
			idle.Interval = int.MaxValue;
			Shared.Call(idle, "timer_Tick", null, EventArgs.Empty);
			Shared.Settle();
			Assert.Equal("Busy", bobPresence.Status);
		}

		[Fact]
		public void TheMastersMessageOutlivesANimbusTooLowToShowIt()
		{
			annPresence.Message = "at lunch";
			Shared.Until(() => annPresence.Message == "at lunch");
			MasterTransient annTransient = (MasterTransient)annPresence.GetTransientFocus(new Size(150, 150));
			// At nimbus 20, ann's own editor shows "No Message", yet the stored message is not
			// overwritten, so bob still reads it.
			SetNimbus(20);
			Assert.Equal("No Message", Shared.Get<RichTextBox>(annTransient, "messageBox").Text);
			Shared.Settle();
			Assert.Equal("at lunch", bobPresence.Message);
		}

		[Fact]
		public void ARepaintLeavesTheMessageTheUserIsEditing()
		{
			Form window = new Form();
			MasterTransient annTransient = (MasterTransient)annPresence.GetTransientFocus(new Size(150, 150));
			window.Controls.Add(annTransient);
			window.Show();
			annTransient.Refresh();
			RichTextBox message = Shared.Get<RichTextBox>(annTransient, "messageBox");
			// With the cursor at the end and nothing selected, the repaint that follows must not
			// select the text.
			message.Select(message.TextLength, 0);
			annTransient.Refresh();
			Assert.Equal(0, message.SelectionLength);
		}

		[Fact]
		public void StoppingTheItemDisposesItsTransientsAndClosingTheFullWindowLetsGoOfIt()
		{
			annPresence.SeparateItem();
			// Closing the full window must take it off the handlers of all five change events,
			// which are read by field name.
			Shared.Get<PresenceFull>(annPresence, "separate").Close();
			foreach(string e in new string[] { "nimbusChanged", "statusChanged", "messageChanged", "pictureChanged", "imageChanged" })
				foreach(Delegate d in Shared.Get<EventHandler>(annPresence, e).GetInvocationList())
					Assert.IsNotType<PresenceFull>(d.Target);

			// A separate instance is used so that stopping it does not stop bobPresence a second
			// time in Dispose.
			Presence presence = new Presence();
			presence.StartItem(bob, itemKey, false, bobKey);
			Control transient = presence.GetTransientFocus(new Size(150, 150));
			presence.StopItem();
			Assert.True(transient.IsDisposed);
		}

		[Fact]
		public void TheFullWindowShowsEachLevelThatTheNimbusShowsAndNoMore()
		{
			// At nimbus 15, the picture and video panels are gray and empty.
			SetNimbus(15);
			annPresence.SeparateItem();
			PresenceFull window = Shared.Get<PresenceFull>(annPresence, "separate");
			Assert.Null(Shared.Get<PictureBox>(window, "picturePictureBox").Image);
			Assert.Null(Shared.Get<PictureBox>(window, "videoPictureBox").Image);
			Assert.Equal(Color.Gray, Shared.Get<Panel>(window, "picturePresencePanel").BackColor);
			Assert.Equal(Color.Gray, Shared.Get<Panel>(window, "videoPresencePanel").BackColor);

			// At 100, every level shows, including the video image.
			SetNimbus(100);
			Assert.Equal(23, Shared.Get<Panel>(window, "statusPresencePanel").Height);
			Assert.Equal(59, Shared.Get<Panel>(window, "messagePresencePanel").Height);
			Assert.Equal(Color.Plum, Shared.Get<Panel>(window, "messagePresencePanel").BackColor);
			Assert.NotNull(Shared.Get<PictureBox>(window, "videoPictureBox").Image);

			// Lowering the nimbus to 40 clears the video images again.
			SetNimbus(40);
			Assert.Null(Shared.Get<PictureBox>(window, "videoPictureBox").Image);
			Assert.Null(Shared.Get<PictureBox>(window, "videoStatusPictureBox").Image);
		}

		[Fact]
		public void InviteOffersTheInvitersPlacesThatTheInviteeIsNotInAndWritesTheInvitation()
		{
			// bob is a member of both places, while ann is a member only of the base place, so
			// Garden is the only one offered.
			string other = Shared.NewKey("/places");
			bob[other] = "Garden";
			bob[other + "/member/bob"] = bobKey;
			bob[placeKey + "/member/bob"] = bobKey;
			SlaveTransient bobTransient = (SlaveTransient)bobPresence.GetTransientFocus(new Size(150, 150));
			// The button opens the form non-modally, so it is found by scanning the open forms.
			Shared.Get<Button>(bobTransient, "inviteBtn").PerformClick();
			InviteForm invite = null;
			foreach(Form f in Application.OpenForms)
				if(f is InviteForm)
					invite = (InviteForm)f;
			ListBox places = Shared.Get<ListBox>(invite, "placeListBox");
			Assert.Equal("Invite Ann", invite.Text);
			Assert.Equal("Garden", Assert.Single(places.Items).ToString());

			places.SelectedIndex = 0;
			Shared.Get<Button>(invite, "okBtn").PerformClick();
			Map invitation = null;
			// Reads the entries that the query under the place's invited key returns, keeping the
			// last value.
			foreach(SharedDictionary.Entry e in (System.Collections.IEnumerable)bob[other + "/invited/?"])
				invitation = (Map)e.Value;
			Assert.Equal("invitation", invitation["type"]);
			Assert.Equal(bobKey, invitation["inviter"]);
			Assert.Equal(annKey, invitation["invitee"]);
			Assert.Equal(other, invitation["place"]);

			// With the invitation written, a new form for the same pair is expected to offer no
			// place and to show its no-place label.
			InviteForm again = new InviteForm(bob, annKey, bobKey);
			again.Show();
			Assert.True(Shared.Get<Label>(again, "noPlaceLbl").Visible);
			again.Dispose();
		}
	}
}
