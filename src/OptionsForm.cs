/*
 * Lets the user edit the user name, password and bookmark folder. The constructor copies them in
 * from an Options object, and the read-only properties hand back the edited text, leaving it to
 * the caller to store it.
 */
using System;
using System.Windows.Forms;

namespace del.icio.us.net
{
	public class OptionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label bookmarkFolderLabel;
		private System.Windows.Forms.TextBox bookmarkFolderTextBox;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Read live from the text boxes, so they return typed text even after Cancel; they hold
		/// accepted settings only when the dialog ended with OK.
		/// </summary>
		public string UserName
		{
			get
			{
				return userNameTextBox.Text;
			}
		}

		public string Password
		{
			get
			{
				return passwordTextBox.Text;
			}
		}

		public string BookmarkFolder
		{
			get
			{
				return bookmarkFolderTextBox.Text;
			}
		}

		public OptionsForm(Options options)
		{
			InitializeComponent();
			userNameTextBox.Text = options.UserName;
			passwordTextBox.Text = options.Password;
			bookmarkFolderTextBox.Text = options.BookmarkFolder;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.userNameLabel = new System.Windows.Forms.Label();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.bookmarkFolderLabel = new System.Windows.Forms.Label();
			this.bookmarkFolderTextBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// userNameLabel
			// 
			this.userNameLabel.Location = new System.Drawing.Point(10, 13);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(100, 20);
			this.userNameLabel.Text = "&User name:";
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Location = new System.Drawing.Point(110, 10);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new System.Drawing.Size(190, 20);
			this.userNameTextBox.TabIndex = 0;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(10, 43);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(100, 20);
			this.passwordLabel.Text = "&Password:";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(110, 40);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(190, 20);
			this.passwordTextBox.TabIndex = 1;
			// 
			// bookmarkFolderLabel
			// 
			this.bookmarkFolderLabel.Location = new System.Drawing.Point(10, 73);
			this.bookmarkFolderLabel.Name = "bookmarkFolderLabel";
			this.bookmarkFolderLabel.Size = new System.Drawing.Size(100, 20);
			this.bookmarkFolderLabel.Text = "&Bookmark folder:";
			// 
			// bookmarkFolderTextBox
			// 
			this.bookmarkFolderTextBox.Location = new System.Drawing.Point(110, 70);
			this.bookmarkFolderTextBox.Name = "bookmarkFolderTextBox";
			this.bookmarkFolderTextBox.Size = new System.Drawing.Size(190, 20);
			this.bookmarkFolderTextBox.TabIndex = 2;
			// 
			// browseButton
			// 
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.browseButton.Location = new System.Drawing.Point(225, 95);
			this.browseButton.Name = "browseButton";
			this.browseButton.TabIndex = 3;
			this.browseButton.Text = "B&rowse...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.okButton.Location = new System.Drawing.Point(145, 130);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cancelButton.Location = new System.Drawing.Point(225, 130);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(309, 160);
			this.Controls.Add(this.userNameLabel);
			this.Controls.Add(this.userNameTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.bookmarkFolderLabel);
			this.Controls.Add(this.bookmarkFolderTextBox);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens at the current text; only OK replaces it, so a cancelled browse keeps what was
		/// typed.
		/// </summary>
		private void browseButton_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.SelectedPath = bookmarkFolderTextBox.Text;
			if(folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				bookmarkFolderTextBox.Text = folderBrowserDialog.SelectedPath;
			}
		}
	}
}
