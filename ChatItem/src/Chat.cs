namespace ChatItem {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Collections;
  using SideItem;
  using GroupLab.Networking;

  [ItemName("Chat")]
  public class Chat : IItem {
    private GroupLab.Networking.SharedDictionary sd;
    private string key;
    private string currentUserKey;
    private GroupLab.Networking.Subscription msgSub;

    private Separate separate;
    private ArrayList transients;

    private Tile tile;

    public Chat() {
      tile = new Tile(this);
      transients = new ArrayList();
    }

    /// <summary>
    /// Only one window exists at a time, and a second call focuses it. separate_Disposed clears the
    /// field so the next call opens a fresh one.
    /// </summary>
    public void SeparateItem() {
      // open a new a full window showing this item
      if(separate == null) {
        separate = new Separate(this.sd, this.key, this.currentUserKey);
        separate.Disposed += new EventHandler(separate_Disposed);
        separate.Show();
      }
      else {
        separate.Focus();
      }
    }

    /// <summary>
    /// Opening a transient view counts as looking, so the highlight clears. The view stays in
    /// transients to get new messages until it is disposed.
    /// </summary>
    public Control GetTransientFocus(Size size) {
      // create a user control that allows the user to interact with this item.
      tile.LookedAt();
      Transient t = new Transient(this.sd, this.key, this.currentUserKey);
      t.Disposed += new EventHandler(t_Disposed);
      transients.Add(t);
      t.FocusSwitch();
      return t;
    }

    /// <summary>
    /// Closing a form that was shown with Show disposes it, which also runs separate_Disposed.
    /// </summary>
    public void StopItem() {
      // Stop monitoring and free resources.
      if (separate != null) {
        separate.Close();
        separate = null;
      }
      if(transients != null)
        transients.Clear();
      msgSub.Notified -= new SubscriptionEventHandler(msgSub_Notified);
      msgSub.Dispose();
    }

    public event ChangeEventHandler ItemChanged;

    public int MaxHeight() {
      // return the height of the item when it is in its maximal view.
      return 100;
    }

    /// <summary>
    /// The single tile is reused. Each call only changes its focus.
    /// </summary>
    public Control GetTile(int focus) {
      // create a user control that represents what this item is about.
      tile.UserFocus = focus;
      return tile;
    }

    public int MinHeight() {
      // return the height of the item when it is in its minimized view.
      return 32;
    }

    /// <summary>
    /// Must run before SeparateItem or GetTransientFocus, which pass on the dictionary, key and
    /// user it stores.
    /// </summary>
    public void StartItem(SharedDictionary sd, string path, bool master, string currentUserKey) {
      // start monitoring this item.
      this.sd = sd;
      this.key = path;
      this.currentUserKey = currentUserKey;

      msgSub = new GroupLab.Networking.Subscription();
      msgSub.BeginInit();
      msgSub.Dictionary = this.sd;
      msgSub.Pattern = this.key+"/messages";
      msgSub.Notified += new SubscriptionEventHandler(msgSub_Notified);
      msgSub.EndInit();
    }

    public void SetWidth(int width) {
      // set the width of the tile.
      tile.Width = width;
    }

    private void msgSub_Notified(object sender, SubscriptionEventArgs e) {
      // there has been a message notification, either
      // * it is a new message -> we should display it.
      // * it is the whole message list -> we show its last message.

      if(e.Reason == SubscriptionNotification.NewValue) {
        // this is supposedly a new message that we should display.
        if(e.HasIndex) {
          // should get "messages#N".
          Map message = e.Value as Map;
          tile.UpdateText(message["sender"] as string, message["message"] as string);
          foreach(Transient t in transients) {
            t.Update(message);
          }
          if(this.separate != null)
            separate.UpdateText(message);
          // Raised only for single new messages, not for whole-list notifications.
          OnChanged(new ChangeEventArgs(ChangeEventType.Width));
        }
        else {
          SharedDictionary.Vector msgs = e.Value as SharedDictionary.Vector;
          Map message = msgs[msgs.Count-1] as Map;
          tile.UpdateText(message["sender"] as string, message["message"] as string);
        }
        // Both kinds of notification mark the tile as changed.
        tile.ShowChange();
      }
    }

    private void OnChanged(ChangeEventArgs e) {
      if (ItemChanged != null) {
        ItemChanged(this, e);
      }
    }

    private void t_Disposed(object sender, EventArgs e) {
      // remove the transients from the list of transients.
      transients.Remove(sender);
      sender = null;
    }

    private void separate_Disposed(object sender, EventArgs e) {
      separate = null;
    }
  }
}
