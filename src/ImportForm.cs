/*
 * Uploads Internet shortcut files from a chosen folder tree to the bookmark service, making one
 * blocking request per file on the UI thread. For each .url file, Import reads its address, turns
 * its subfolder path into tags and fills the caller's URL format. OnWriteData gathers the reply
 * into a shared field, and Import then checks that field.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SeasideResearch.LibCurlNet;

namespace del.icio.us.net
{
	public class ImportForm : System.Windows.Forms.Form
	{
		private string userName;
		private string password;
		private string addUrlFormat;
		private string reply;
		private System.Windows.Forms.TextBox folderTextBox;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Button importButton;
		private System.Windows.Forms.Button closeButton;

		public ImportForm(string userName, string password, string addUrlFormat)
		{
			this.userName = userName;
			this.password = password;
			this.addUrlFormat = addUrlFormat;
			InitializeComponent();
			folderTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.folderTextBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.importButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// folderTextBox
			// 
			this.folderTextBox.Location = new System.Drawing.Point(10, 10);
			this.folderTextBox.Name = "folderTextBox";
			this.folderTextBox.Size = new System.Drawing.Size(210, 20);
			this.folderTextBox.TabIndex = 0;
			// 
			// browseButton
			// 
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.browseButton.Location = new System.Drawing.Point(225, 8);
			this.browseButton.Name = "browseButton";
			this.browseButton.TabIndex = 1;
			this.browseButton.Text = "B&rowse...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(10, 40);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(290, 14);
			this.progressBar.Step = 1;
			// 
			// statusBar
			// 
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(309, 22);
			// 
			// importButton
			// 
			this.importButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.importButton.Location = new System.Drawing.Point(145, 65);
			this.importButton.Name = "importButton";
			this.importButton.TabIndex = 2;
			this.importButton.Text = "&Import";
			this.importButton.Click += new System.EventHandler(this.importButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeButton.Location = new System.Drawing.Point(225, 65);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = "&Close";
			// 
			// ImportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(309, 120);
			this.Controls.Add(this.folderTextBox);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.importButton);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Import Favorites";
			this.ResumeLayout(false);

		}
		#endregion

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.SelectedPath = folderTextBox.Text;
			if(folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				folderTextBox.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void importButton_Click(object sender, System.EventArgs e)
		{
			string folder = folderTextBox.Text;
			if(!Directory.Exists(folder))
			{
				statusBar.Text = "Folder not found, nothing imported";
				return;
			}
			// Subfolders are searched too; with no files found the loop is skipped and the status
			// reads 0 of 0.
			string[] files = Directory.GetFiles(folder, "*.url", SearchOption.AllDirectories);
			progressBar.Value = 0;
			progressBar.Maximum = files.Length;
			int imported = 0;
			Curl.GlobalInit((int)CURLinitFlag.CURL_GLOBAL_ALL);
			foreach(string file in files)
			{
				statusBar.Text = "Importing " + Path.GetFileName(file);
				try
				{
					// Substring cuts the chosen folder off the path: folder C:\Fav and file
					// C:\Fav\Dev Tools\Git.url give \Dev Tools\Git.url.
					if(Import(file, file.Substring(folder.Length)))
					{
						imported++;
					}
				}
				catch(Exception)
				{
					// counts as not imported
				}
				progressBar.PerformStep();
				Application.DoEvents();
			}
			Curl.GlobalCleanup();
			statusBar.Text = String.Format("Imported {0} of {1} favorites", imported, files.Length);
		}

		// sends one Internet shortcut to posts/add; its subfolders below the chosen folder are its tags
		private bool Import(string file, string relativePath)
		{
			string url = "";
			// ReadAllLines splits on CRLF or LF, so the address keeps no carriage return; the last
			// URL= line wins, and with none an empty address is sent.
			foreach(string line in File.ReadAllLines(file))
			{
				if(line.StartsWith("URL="))
				{
					url = line.Substring(4);
				}
			}
			// Example: \Dev Tools\Git.url has directory \Dev Tools, which becomes \Dev_Tools, then
			// " Dev_Tools", and is trimmed to the single tag Dev_Tools; a file at the top level
			// yields no tags.
			string tags = Path.GetDirectoryName(relativePath).Replace(' ', '_').Replace(Path.DirectorySeparatorChar, ' ').Trim();
			string dt = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
			// Each value is data-escaped, so characters such as & in a URL's query stay inside
			// their own parameter.
			object[] args = {Uri.EscapeDataString(url), Uri.EscapeDataString(Path.GetFileNameWithoutExtension(file)), "", Uri.EscapeDataString(tags), Uri.EscapeDataString(dt)};

			// Reset for each file because OnWriteData appends to it chunk by chunk.
			reply = "";
			Easy easy = new Easy();
			Easy.WriteFunction wf = new Easy.WriteFunction(OnWriteData);
			easy.SetOpt(CURLoption.CURLOPT_HTTPAUTH, CURLhttpAuth.CURLAUTH_ANY);
			easy.SetOpt(CURLoption.CURLOPT_USERPWD, userName + ":" + password);
			easy.SetOpt(CURLoption.CURLOPT_URL, String.Format(addUrlFormat, args));
			easy.SetOpt(CURLoption.CURLOPT_WRITEFUNCTION, wf);
			easy.Perform();
			easy.Cleanup();

			return reply.IndexOf("code=\"done\"") >= 0;
		}

		public int OnWriteData(Byte[] buf, int size, int nmemb, Object extraData)
		{
			reply += Encoding.UTF8.GetString(buf);
			// Returning the full byte count tells curl that every byte was taken; libcurl aborts
			// the transfer on a smaller count.
			return (size * nmemb);
		}
	}
}
