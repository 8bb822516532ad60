/*
 * Tells the user that another version is available: the constructor puts both version strings into
 * the message and the download address into the link, and clicking the link starts that address.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace del.icio.us.net
{
	public class UpdateForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.LinkLabel urlLinkLabel;
		private System.Windows.Forms.Button closeButton;

		public UpdateForm(string currentVersion, string newVersion, string url)
		{
			InitializeComponent();
			messageLabel.Text = String.Format("You have version {0} installed. Version {1} is available at:", currentVersion, newVersion);
			urlLinkLabel.Text = url;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.urlLinkLabel = new System.Windows.Forms.LinkLabel();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(10, 10);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(290, 30);
			// 
			// urlLinkLabel
			// 
			this.urlLinkLabel.Location = new System.Drawing.Point(10, 45);
			this.urlLinkLabel.Name = "urlLinkLabel";
			this.urlLinkLabel.Size = new System.Drawing.Size(290, 20);
			this.urlLinkLabel.TabIndex = 0;
			this.urlLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.urlLinkLabel_LinkClicked);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeButton.Location = new System.Drawing.Point(225, 75);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "&Close";
			// 
			// UpdateForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(309, 105);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.urlLinkLabel);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Update Available";
			this.ResumeLayout(false);

		}
		#endregion

		private void urlLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Starts the link text itself as a process, so the text must be something the system
			// can open.
			Process.Start(urlLinkLabel.Text);
		}
	}
}
