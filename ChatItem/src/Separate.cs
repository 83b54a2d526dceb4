/*
 * Shows a full chat window with the message history, a send box and a People tree split into
 * Online and Offline groups. The constructor fills the history from the shared dictionary, builds
 * the tree and subscribes to the place's member entries and to each member's online key. Later
 * messages arrive through UpdateText, which Chat calls. personKeyToNode links each user key to its
 * tree node, so membership and online notifications can find and move that node. Every
 * subscription is added to components, so disposing the form disposes them too.
 */
namespace ChatItem {
  using System;
  using System.Drawing;
  using System.Collections;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Windows.Forms;
  using GroupLab.Networking;

  public class Separate : System.Windows.Forms.Form {
    private System.Windows.Forms.Panel sendPanel;
    private System.Windows.Forms.RichTextBox sendMsgBox;
    private System.Windows.Forms.Button sendBtn;
    private System.Windows.Forms.Panel sendBtnPanel;
    private System.Windows.Forms.RichTextBox messagesBox;
    private System.Windows.Forms.TreeView peopleList;
    private System.Windows.Forms.TreeNode peopleNode;
    private System.Windows.Forms.TreeNode onlineNode;
    private System.Windows.Forms.TreeNode offlineNode;

    private GroupLab.Networking.SharedDictionary sd;
    private GroupLab.Networking.Subscription memberSub;
    private string key;
    private string currentUserKey;
    /// <summary>
    /// Maps a user key to its TreeNode; a listed node sits under exactly one of onlineNode or
    /// offlineNode.
    /// </summary>
    private Hashtable personKeyToNode;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = new System.ComponentModel.Container();

    /// <summary>
    /// InitializeComponent must run first because UpdateText and the tree setup use controls it
    /// creates.
    /// </summary>
    public Separate(SharedDictionary sd, string key, string currentUserKey) {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Show the messages that are already in the dictionary.
      this.sd = sd;
      this.key = key;
      this.currentUserKey = currentUserKey;

      if(this.sd.Contains(this.key + "/messages")) {
        SharedDictionary.Vector messages = this.sd[this.key + "/messages"] as SharedDictionary.Vector;
        for(int i = 0; i < messages.Count; i++) {
          Map message = messages[i] as Map;
          UpdateText(message);
        }
      }

      //Start the people list off.
      peopleNode= new TreeNode("People");
      peopleList.Nodes.Add(peopleNode);
      onlineNode = new TreeNode("Online");
      peopleNode.Nodes.Add(onlineNode);
      offlineNode= new TreeNode("Offline");
      peopleNode.Nodes.Add(offlineNode);

      personKeyToNode = new Hashtable();

      // The item's entry at key is a Map whose "place" field holds the place's key; the value
      // stored at that place key becomes the window title.
      string placeKey = ((Map)this.sd[this.key])["place"] as string;
      Text =  this.sd[placeKey] as string;

      memberSub= new GroupLab.Networking.Subscription();
      memberSub.BeginInit();
      memberSub.Dictionary = this.sd;
      // The same pattern is read at the foreach below, so the subscription and the initial listing
      // cover the same member entries.
      memberSub.Pattern = placeKey + "/member/?";
      memberSub.Notified += new SubscriptionEventHandler(memberSub_Notified);
      memberSub.EndInit();
      components.Add(memberSub);

      // Each entry's value is a user key, and the value stored at that user key is the name shown
      // in the tree. A user already listed here is skipped when memberSub later reports a NewValue
      // for them, so no second online subscription is made.
      foreach(SharedDictionary.Entry entry in (IEnumerable)this.sd[placeKey + "/member/?"]) {
        WatchOnline(entry.Value as string);

        TreeNode node = new TreeNode(this.sd[entry.Value as string] as string);
        personKeyToNode[entry.Value as string] = node;
        if(this.sd.Contains((entry.Value as string) + "/online")) {
          onlineNode.Nodes.Add(node);
        }
        else {
          offlineNode.Nodes.Add(node);
        }
      }

      peopleNode.ExpandAll();
    }

    /// <summary>
    /// Each call creates one more subscription, so callers make sure a user is watched only once
    /// (the constructor for initial members, memberSub_Notified only for unlisted ones).
    /// </summary>
    private void WatchOnline(string userKey) {
      GroupLab.Networking.Subscription onlineSub = new GroupLab.Networking.Subscription();
      onlineSub.BeginInit();
      onlineSub.Dictionary = this.sd;
      onlineSub.Pattern = userKey + "/online";
      onlineSub.Notified += new SubscriptionEventHandler(onlineSub_Notified);
      onlineSub.EndInit();
      components.Add(onlineSub);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.sendPanel = new System.Windows.Forms.Panel();
      this.sendMsgBox = new System.Windows.Forms.RichTextBox();
      this.sendBtnPanel = new System.Windows.Forms.Panel();
      this.sendBtn = new System.Windows.Forms.Button();
      this.peopleList = new System.Windows.Forms.TreeView();
      this.messagesBox = new System.Windows.Forms.RichTextBox();
      this.sendPanel.SuspendLayout();
      this.sendBtnPanel.SuspendLayout();
      this.SuspendLayout();

      // sendPanel
      this.sendPanel.BackColor = System.Drawing.Color.White;
      this.sendPanel.Controls.Add(this.sendMsgBox);
      this.sendPanel.Controls.Add(this.sendBtnPanel);
      this.sendPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.sendPanel.Location = new System.Drawing.Point(0, 485);
      this.sendPanel.Name = "sendPanel";
      this.sendPanel.Size = new System.Drawing.Size(492, 88);
      this.sendPanel.TabIndex = 0;

      // sendMsgBox
      this.sendMsgBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.sendMsgBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.sendMsgBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.sendMsgBox.Location = new System.Drawing.Point(0, 0);
      this.sendMsgBox.Name = "sendMsgBox";
      this.sendMsgBox.Size = new System.Drawing.Size(344, 88);
      this.sendMsgBox.TabIndex = 0;
      this.sendMsgBox.Text = "";
      this.sendMsgBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.sendMsgBox_KeyUp);

      // sendBtnPanel
      this.sendBtnPanel.BackColor = System.Drawing.Color.PowderBlue;
      this.sendBtnPanel.Controls.Add(this.sendBtn);
      this.sendBtnPanel.Dock = System.Windows.Forms.DockStyle.Right;
      this.sendBtnPanel.Location = new System.Drawing.Point(344, 0);
      this.sendBtnPanel.Name = "sendBtnPanel";
      this.sendBtnPanel.Size = new System.Drawing.Size(148, 88);
      this.sendBtnPanel.TabIndex = 2;

      // sendBtn
      this.sendBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.sendBtn.BackColor = System.Drawing.Color.MediumBlue;
      this.sendBtn.ForeColor = System.Drawing.Color.PowderBlue;
      this.sendBtn.Location = new System.Drawing.Point(32, 16);
      this.sendBtn.Name = "sendBtn";
      this.sendBtn.Size = new System.Drawing.Size(88, 56);
      this.sendBtn.TabIndex = 1;
      this.sendBtn.Text = "Send";
      this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);

      // peopleList
      this.peopleList.BackColor = System.Drawing.Color.PowderBlue;
      this.peopleList.Dock = System.Windows.Forms.DockStyle.Right;
      this.peopleList.ImageIndex = -1;
      this.peopleList.Indent = 5;
      this.peopleList.Location = new System.Drawing.Point(342, 0);
      this.peopleList.Name = "peopleList";
      this.peopleList.Scrollable = false;
      this.peopleList.SelectedImageIndex = -1;
      this.peopleList.Size = new System.Drawing.Size(150, 485);
      this.peopleList.TabIndex = 1;

      // messagesBox
      this.messagesBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.messagesBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.messagesBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.messagesBox.Location = new System.Drawing.Point(0, 0);
      this.messagesBox.Name = "messagesBox";
      this.messagesBox.ReadOnly = true;
      this.messagesBox.Size = new System.Drawing.Size(342, 485);
      this.messagesBox.TabIndex = 2;
      this.messagesBox.Text = "";
      this.messagesBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.messagesBox_LinkClicked);

      // Separate
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(492, 573);
      this.Controls.Add(this.messagesBox);
      this.Controls.Add(this.peopleList);
      this.Controls.Add(this.sendPanel);
      this.Name = "Separate";
      this.Text = "Place Chat";
      this.Activated += new System.EventHandler(this.Separate_Activated);
      this.sendPanel.ResumeLayout(false);
      this.sendBtnPanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Appends one message as a gray, unindented sender line followed by the text indented 8 pixels
    /// in black. The colour and indent are set before each AppendText so they apply to the text
    /// being added. A newline goes in first only when the box already has text, so the history does
    /// not start with a blank line.
    /// </summary>
    public void UpdateText(Map message) {
      if(messagesBox.Text.Length > 0) {
        messagesBox.AppendText("\n");
      }
      messagesBox.SelectionColor = System.Drawing.Color.Gray;
      messagesBox.SelectionIndent = 0;
      messagesBox.AppendText(message["sender"] + ":\n");
      messagesBox.SelectionIndent = 8;
      messagesBox.SelectionColor = System.Drawing.Color.Black;
      messagesBox.AppendText(message["message"] as string);
      // Focusing the history and then the send box leaves typing focus in the send box after each
      // append.
      messagesBox.Focus();
      sendMsgBox.Focus();
    }

    /// <summary>
    /// The message is not shown here; it appears once Chat's subscription on key/messages reports
    /// it and calls UpdateText. The sender field holds the display name read from the current
    /// user's key, not the key itself.
    /// </summary>
    private void sendMessage() {
      Map message = new Map();
      message["message"] = sendMsgBox.Text.Trim();
      message["sender"] = sd[currentUserKey];
      sd[key + "/messages#-0"] = message;
      sendMsgBox.Clear();
    }

    private void sendBtn_Click(object sender, System.EventArgs e) {
      sendMessage();
    }

    private void sendMsgBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
      // KeyUp fires after Enter has inserted its newline, so Trim in sendMessage removes it from
      // the sent text.
      if(e.KeyCode == Keys.Enter) {     // Enter
        sendMessage();
      }
    }

    private void memberSub_Notified(object sender, SubscriptionEventArgs e) {

      if(e.Reason == SubscriptionNotification.Deleted && e.HasPreviousValue) {
        // if the subscription deleted the value but also has a previous value it must be a
        // member leaving the place - people leaving/joining the computer aren't place members.
        string userKey = e.PreviousValue as string;
        // A user key that is not in the table gives a null node here; Hashtable.Remove of a
        // missing key does nothing.
        TreeNode node = personKeyToNode[userKey] as TreeNode;
        if(onlineNode.Nodes.Contains(node))
          onlineNode.Nodes.Remove(node);
        if(offlineNode.Nodes.Contains(node))
          offlineNode.Nodes.Remove(node);
        personKeyToNode.Remove(userKey);

      }
      else if(e.Reason == SubscriptionNotification.NewValue) {
        // if the subscription got a new value it must be a new member joining the place or the
        // shared dictionary when we were starting up or had a change in network connectivity.
        // Members already listed are left as they are.
        string userKey = e.Value as string;
        TreeNode node = personKeyToNode[userKey] as TreeNode;
        if(node == null) {
          node = new TreeNode(sd[userKey] as string);
          WatchOnline(userKey);
          if(sd.Contains(userKey + "/online")) {
            onlineNode.Nodes.Add(node);
          }
          else {
            offlineNode.Nodes.Add(node);
          }
          personKeyToNode.Add(userKey, node);
        }
      }
    }

    private void onlineSub_Notified(object sender, SubscriptionEventArgs e) {
      // Strips the 7 characters of "/online", e.g. "users/7/online" becomes "users/7".
      string userKey = e.Path.Substring(0, e.Path.Length - 7);  // remove the "/online"
      // Notifications for users no longer listed are ignored.
      if(personKeyToNode.Contains(userKey)) {
        TreeNode node = personKeyToNode[userKey] as TreeNode;
        if(e.Reason == SubscriptionNotification.NewValue) {
          // person has started to use this computer
          if(offlineNode.Nodes.Contains(node))
            offlineNode.Nodes.Remove(node);
          // The Contains checks keep a repeated notification from adding the node twice or putting
          // it under both groups.
          if(!onlineNode.Nodes.Contains(node))
            onlineNode.Nodes.Add(node);
        }
        else if(e.Reason == SubscriptionNotification.Deleted) {
          // person has stopped using this computer
          if(onlineNode.Nodes.Contains(node))
            onlineNode.Nodes.Remove(node);
          if(!offlineNode.Nodes.Contains(node))
            offlineNode.Nodes.Add(node);
        }
      }
    }

    private void messagesBox_LinkClicked(object sender, LinkClickedEventArgs e) {
      string call = e.LinkText;
      Uri uri;
      // Only absolute http or https links are opened; anything else is ignored without a message.
      if(!Uri.TryCreate(call, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) {
        return;
      }
      try {
        ProcessStartInfo psi;
        psi = new ProcessStartInfo(call);
        psi.UseShellExecute = true;
        psi.Verb = "open";
        psi.WindowStyle = ProcessWindowStyle.Normal;
        System.Diagnostics.Process.Start(psi);
      }
      catch(Exception x) {
        // Any failure to start the shell is reported to the user instead of escaping the handler.
        string err = "There was a problem loading your web page:\n" + x.Message;
        MessageBox.Show(err, "Error loading web page", MessageBoxButtons.OK);
      }
    }

    private void Separate_Activated(object sender, System.EventArgs e) {
      messagesBox.Focus();
      sendMsgBox.Focus();
    }
  }
}
