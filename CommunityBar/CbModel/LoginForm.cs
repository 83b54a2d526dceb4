/*
 * Modal name prompt: MainModel.PromptForLogin shows it and reads UserName only when the result is
 * OK.
 */
using System.Windows.Forms;

namespace CbModel
{
	/// <summary>
	/// Asks for the user's name. Enter is OK and Escape is Cancel.
	/// </summary>
	public class LoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label nameLbl;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;

		public LoginForm()
		{
			InitializeComponent();
		}

		public string UserName
		{
			// Returned as typed, so it may be empty or carry spaces.
			get { return nameTextBox.Text; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.nameLbl = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameLbl
			// 
			this.nameLbl.Location = new System.Drawing.Point(8, 8);
			this.nameLbl.Name = "nameLbl";
			this.nameLbl.Size = new System.Drawing.Size(176, 16);
			this.nameLbl.TabIndex = 0;
			this.nameLbl.Text = "Your name:";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(8, 28);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(176, 20);
			this.nameTextBox.TabIndex = 1;
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Location = new System.Drawing.Point(24, 60);
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 2;
			this.okBtn.Text = "OK";
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(108, 60);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 3;
			this.cancelBtn.Text = "Cancel";
			// 
			// LoginForm
			// 
			this.AcceptButton = this.okBtn;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(192, 92);
			this.Controls.Add(this.nameLbl);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.cancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Log in";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
