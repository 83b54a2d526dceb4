/*
 * Draws the small chat tile: a title strip with the last sender and, when tall enough, the last
 * message text. How much appears depends on UserFocus, which also sets the tile's height. Chat
 * pushes each new message through UpdateText and marks it unread with ShowChange. LookedAt clears
 * that mark when the chat is opened.
 */
namespace ChatItem {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using GroupLab.Networking;

  public class Tile : System.Windows.Forms.UserControl {
    private System.Windows.Forms.Label senderLbl;
    private System.Windows.Forms.Label messageLbl;
    private Chat chat;
    private System.Windows.Forms.Panel titlePanel;

    /// <summary>
    /// Focus level that also serves as the tile height in pixels; it starts at 100.
    /// </summary>
    private int focus;
    private string sender;
    private string message;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public Tile(Chat chat) {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      this.chat = chat;
      this.focus = 100;
      this.sender = "";
      this.message = "<no message>";
      RefreshView();
    }

    /// <summary>
    /// Every set calls RefreshView, so the height and the visible labels change at once.
    /// </summary>
    public int UserFocus {
      set {
        this.focus = value;
        RefreshView();
      }
      get {
        return this.focus;
      }
    }

    /// <summary>
    /// Focus below 12 shows a blank title filling the tile; 12 to 23 shows only the sender; 24 and
    /// above adds a 15-pixel title strip with the message filling the rest. For example focus 20
    /// shows the sender alone in a 20-pixel-high tile.
    /// </summary>
    private void RefreshView() {
      this.Height = this.UserFocus;
      this.SuspendLayout();

      if (this.UserFocus < 12) {
        titlePanel.Dock = DockStyle.Fill;
        senderLbl.BringToFront();
        senderLbl.Text = string.Empty;
        messageLbl.Visible = false;
      }
      else if(this.UserFocus < 24) {
        titlePanel.Dock = DockStyle.Fill;
        senderLbl.BringToFront();
        senderLbl.Text = sender;
        messageLbl.Visible = false;
      }
      else {
        titlePanel.Dock = DockStyle.Top;
        titlePanel.Height = 15;
        senderLbl.BringToFront();
        senderLbl.Text = sender;
        messageLbl.Visible = true;
        messageLbl.Dock = DockStyle.Fill;
        messageLbl.Text = message;
      }
      this.ResumeLayout(true);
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
      this.senderLbl = new System.Windows.Forms.Label();
      this.messageLbl = new System.Windows.Forms.Label();
      this.titlePanel = new System.Windows.Forms.Panel();
      this.titlePanel.SuspendLayout();
      this.SuspendLayout();

      // senderLbl
      this.senderLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.senderLbl.BackColor = System.Drawing.Color.PowderBlue;
      this.senderLbl.Location = new System.Drawing.Point(0, 0);
      this.senderLbl.Name = "senderLbl";
      this.senderLbl.Size = new System.Drawing.Size(140, 16);
      this.senderLbl.TabIndex = 0;
      this.senderLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.senderLbl.Click += new System.EventHandler(this.senderLbl_Click);

      // messageLbl
      this.messageLbl.AllowDrop = true;
      this.messageLbl.BackColor = System.Drawing.Color.PowderBlue;
      this.messageLbl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.messageLbl.Location = new System.Drawing.Point(0, 15);
      this.messageLbl.Name = "messageLbl";
      this.messageLbl.Size = new System.Drawing.Size(150, 135);
      this.messageLbl.TabIndex = 1;
      this.messageLbl.Text = "<no message yet>";

      // titlePanel
      this.titlePanel.BackColor = System.Drawing.Color.PowderBlue;
      this.titlePanel.Controls.Add(this.senderLbl);
      this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.titlePanel.Location = new System.Drawing.Point(0, 0);
      this.titlePanel.Name = "titlePanel";
      this.titlePanel.Size = new System.Drawing.Size(150, 15);
      this.titlePanel.TabIndex = 2;
      this.titlePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.titlePanel_Paint);

      // Tile
      this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(153)), ((System.Byte)(102)));
      this.Controls.Add(this.messageLbl);
      this.Controls.Add(this.titlePanel);
      this.Name = "Tile";
      this.titlePanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Labels are written only at levels where they are visible, while the fields always keep the
    /// latest values so a later RefreshView can show them.
    /// </summary>
    public void UpdateText(string sender, string message) {
      if(UserFocus >= 12)
        senderLbl.Text = sender;
      if(UserFocus >= 24)
        messageLbl.Text = message;
      this.sender = sender;
      this.message = message;
    }

    /// <summary>
    /// Turns the tile red to mark an unseen message; it stays red until LookedAt runs.
    /// </summary>
    public void ShowChange() {
      titlePanel.BackColor = Color.Red;
      messageLbl.BackColor = Color.Red;
      senderLbl.BackColor = Color.Red;
    }

    public void LookedAt() {
      titlePanel.BackColor = Color.PowderBlue;
      messageLbl.BackColor = Color.PowderBlue;
      senderLbl.BackColor = Color.PowderBlue;
    }

    private void senderLbl_Click(object sender, System.EventArgs e) {

    }

    private void titlePanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {

    }
  }
}
