using System;
using GroupLab.Networking;
using SideItem;
using System.Drawing;
using System.Windows.Forms;

namespace ChatItem
{
	/// <summary>
	/// The Transient class is a user control that represents a chat window
	/// opened by any client.
	/// </summary>
	public class Transient : System.Windows.Forms.UserControl
	{
		// The maximum number of messages displayed in the chat window.
		private const int NUM_MSGS_DISPLAYED = 10;
		// The messages the user receives are displayed in this box.
		private System.Windows.Forms.RichTextBox messagesBox;
		// Users type in messages in this box.
		private System.Windows.Forms.RichTextBox sendMsgBox;
		private System.Windows.Forms.Panel sendPanel;
		// A user clicks on this button to send the typed message.
		private System.Windows.Forms.Button sendBtn;
		// A reference to the shared dictionary.
		private SharedDictionary sd;
		// The shared dictionary key for the chat session.
		private string key;
		// The shared dictionary key for the current user.
		private string currentUserKey;
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A parameterized contructor that initializes the fields.
		/// </summary>
		/// <param name="sd">A reference to the shared dictionary</param>
		/// <param name="key">The shared dictionary key for the chat window</param>
		/// <param name="currentUserKey">The shared dictionary key for the 
		/// current user.</param> 
		public Transient(SharedDictionary sd, string key, 
			string currentUserKey)
		{
			InitializeComponent();
			this.sd = sd;
			this.key = key;
			this.currentUserKey = currentUserKey;

			if (sd.Contains(key + "/messages"))
			{
				SharedDictionary.Vector messages = 
					sd[key + "/messages"] as SharedDictionary.Vector;
				int totalNumMsgs = messages.Count;
				int curMsg;
				// Show only the newest NUM_MSGS_DISPLAYED messages. For example, 25 stored
				// messages give curMsg 15, so messages 15 to 24 are shown. With 4 stored messages,
				// curMsg is 0 and all four are shown.
				if (totalNumMsgs < NUM_MSGS_DISPLAYED)
					curMsg = 0;
				else
					curMsg = totalNumMsgs - NUM_MSGS_DISPLAYED;
				for (int i = curMsg; i < totalNumMsgs; i++)
				{
					Map curMap = messages[i] as Map;				
					Update(curMap);
				}
			}
			this.Paint += new 
				System.Windows.Forms.PaintEventHandler(this.Transient_Paint);
		}

		/// <summary>
		/// Invokes when a transient window is created or moved to ensure
		/// focus. Used onto gain keyboard focus.
		/// </summary>
		public void FocusSwitch()
		{
			messagesBox.Focus();
			// The last Focus call wins, so the typing box ends up with keyboard focus.
			sendMsgBox.Focus();
		}

		/// <summary>
		/// The overridden dispose method that cleans up.
		/// </summary>
		/// <param name="disposing">Indicates if it is being disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.messagesBox = new System.Windows.Forms.RichTextBox();
			this.sendMsgBox = new System.Windows.Forms.RichTextBox();
			this.sendPanel = new System.Windows.Forms.Panel();
			this.sendBtn = new System.Windows.Forms.Button();
			this.sendPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// messagesBox
			// 
			this.messagesBox.BackColor = System.Drawing.Color.PowderBlue;
			this.messagesBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messagesBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messagesBox.Location = new System.Drawing.Point(0, 0);
			this.messagesBox.Name = "messagesBox";
			this.messagesBox.ReadOnly = true;
			this.messagesBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.messagesBox.Size = new System.Drawing.Size(150, 110);
			this.messagesBox.TabIndex = 1;
			this.messagesBox.TabStop = false;
			this.messagesBox.Text = "";
			this.messagesBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.messagesBox_LinkClicked);
			// 
			// sendMsgBox
			// 
			this.sendMsgBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sendMsgBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sendMsgBox.Location = new System.Drawing.Point(0, 0);
			this.sendMsgBox.Name = "sendMsgBox";
			this.sendMsgBox.Size = new System.Drawing.Size(110, 40);
			this.sendMsgBox.TabIndex = 0;
			this.sendMsgBox.Text = "";
			this.sendMsgBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.sendMsgBox_KeyUp);
			// 
			// sendPanel
			// 
			this.sendPanel.Controls.Add(this.sendMsgBox);
			this.sendPanel.Controls.Add(this.sendBtn);
			this.sendPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.sendPanel.Location = new System.Drawing.Point(0, 110);
			this.sendPanel.Name = "sendPanel";
			this.sendPanel.Size = new System.Drawing.Size(150, 40);
			this.sendPanel.TabIndex = 2;
			// 
			// sendBtn
			// 
			this.sendBtn.BackColor = System.Drawing.Color.MediumBlue;
			this.sendBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.sendBtn.Dock = System.Windows.Forms.DockStyle.Right;
			this.sendBtn.ForeColor = System.Drawing.Color.PowderBlue;
			this.sendBtn.Location = new System.Drawing.Point(110, 0);
			this.sendBtn.Name = "sendBtn";
			this.sendBtn.Size = new System.Drawing.Size(40, 40);
			this.sendBtn.TabIndex = 2;
			this.sendBtn.Text = "Send";
			this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
			// 
			// Transient
			// 
			this.BackColor = System.Drawing.Color.PowderBlue;
			this.Controls.Add(this.messagesBox);
			this.Controls.Add(this.sendPanel);
			this.Name = "Transient";
			this.sendPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region Event handling

		/// <summary>
		/// Updates the chat window.
		/// </summary>
		/// <param name="message">A dictionary object that came from the shared
		/// dictionary. Contains a message and the sender of that message. </param>
		public void Update(Map message)
		{
			// The line break goes only between messages, so the first message has no blank line
			// above it.
			if (messagesBox.Text.Length > 0)
				messagesBox.AppendText("\n");
			// SelectionFont applies to the text appended next. The sender is bold only because the
			// font is set before that append and reset to regular before the message body.
			messagesBox.SelectionFont = 
				new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			messagesBox.AppendText(message["sender"] + " : ");
			messagesBox.SelectionFont = 
				new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
			messagesBox.AppendText((message["message"] as string));
		}

		/// <summary>
		/// Sends the typed message when the user clicks on the send button and 
		/// empties the box.
		/// </summary>
		private void sendBtn_Click(object sender, System.EventArgs e)
		{
			sendMessage();
		}

		/// <summary>
		/// Sends the typed message to the shared dictionary and empties the
		/// message sending box.
		/// </summary>
		private void sendMessage()
		{
			Map message = new Map();
			// KeyUp fires after the Enter key has already put a line break in the box, so Trim
			// removes that break from the sent text.
			message["message"] = sendMsgBox.Text.Trim();
			message["sender"] = sd[currentUserKey];
			sd[key + "/messages#-0"] = message;
			sendMsgBox.Clear();
		}

		/// <summary>
		/// If enter button is pressed, the message will be sent.
		/// </summary>
		private void sendMsgBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				sendMessage();
		}

		/// <summary>
		/// Attempts to launch the URL that a user clicked on.
		/// </summary>
		private void messagesBox_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			string url = e.LinkText;

			Uri uri;
			// If the link text is not an absolute URI, it is retried with an http prefix, as for a
			// bare host name. If both attempts fail, uri stays null and is rejected below.
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				Uri.TryCreate("http://" + url, UriKind.Absolute, out uri);
			// Only http and https links reach the shell, so other schemes are never launched.
			if (uri == null || (uri.Scheme != Uri.UriSchemeHttp &&
				uri.Scheme != Uri.UriSchemeHttps))
			{
				MessageBox.Show("Only web links (http or https) can be opened:\n" + url,
					"Error loading web page", MessageBoxButtons.OK);
				return;
			}

			try
			{
				System.Diagnostics.ProcessStartInfo psi =
					new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri);
				// UseShellExecute hands the URL to the default handler, normally the browser.
				psi.UseShellExecute = true;
				psi.Verb = "open";
				psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
				System.Diagnostics.Process.Start(psi);
			}
			catch(Exception ex)
			{
				string temp = "There was a problem loading your web page:\n" + ex.Message;
				MessageBox.Show(temp, "Error loading web page", 
					MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Invokes when a transient window is created or moved to ensure
		/// focus. Used onto gain keyboard focus.
		/// </summary>
		private void Transient_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Set our focus to the transient control.
			this.Focus();

			// Call FocusSwitch to switch focus between the textboxes.
			FocusSwitch();
		}

		#endregion
	
	}
}
