/*
 * Copies a user's del.icio.us bookmarks into a local folder as Internet shortcut files, with one
 * subfolder per tag, and shows progress in a small window. Main loads the saved options, or asks
 * for them on first run, and may check for a newer program version. It then either shows the
 * window, whose Load handler starts UpdateBookmarks on a worker thread, or calls UpdateBookmarks
 * directly with no window shown. UpdateBookmarks downloads the post list through libcurl into a
 * local XML file, parses it into a table from tag to posts, replaces the old shortcuts with new
 * ones and records the update time. The worker reaches the controls only through OnWindowThread,
 * and the shared updateFinished flag tells the Hide button whether to hide the window or close it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Xml;
using System.Text;
using SeasideResearch.LibCurlNet;

namespace del.icio.us.net
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// A relative name, so it resolves against the current working directory; the download and
		/// the parse must use the same file.
		/// </summary>
		private const string BookmarksFileName = "bookmarks.xml";
		/// <summary>
		/// Minimum number of hours between two updates, added to Options.LastUpdate by
		/// UpdateBookmarks.
		/// </summary>
		private const int UpdateDelay = 2;
		/// <summary>
		/// CheckForUpdate expects the body of this resource to be two words separated by a space:
		/// the latest version and a second value that is passed on to UpdateForm.
		/// </summary>
		private const string UpdateUrl = "http://www.updates.example/blog/projects/deliciousupdater/version";
		private string version;
		private Options options;
		public Options Options 
		{
			get
			{
				return this.options;
			}
			set
			{
				this.options = value;
			}
		}
		/// <summary>
		/// Set on the window thread once UpdateBookmarks succeeds, is held back by the delay, or
		/// fails; hideButton_Click reads it to choose between hiding and closing.
		/// </summary>
		private bool updateFinished = false;
		/// <summary>
		/// Body of the version check, appended chunk by chunk by OnWriteUpdateData and reset before
		/// each check.
		/// </summary>
		private string updateString;
		/// <summary>
		/// The bookmarks file while DownloadBookmarks runs; OnWriteData writes into it, so it must
		/// be open before Perform and is null outside a download.
		/// </summary>
		private System.IO.TextWriter tw;

		/// <summary>
		/// Runs UpdateBookmarks once the window has loaded; the Cancel button aborts it.
		/// </summary>
		private System.Threading.Thread workerThread;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem settingsMenuItem;
		private System.Windows.Forms.MenuItem helpMenuItem;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.Button hideButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.GroupBox progressGroupBox;
		private System.Windows.Forms.CheckBox closeWindowOnSuccessCheckBox;
		private System.Windows.Forms.CheckBox hideWindowCheckBox;
		private System.Windows.Forms.CheckBox showBalloonCheckBox;
		private System.Windows.Forms.CheckBox showInTaskBarCheckBox;
		private System.Windows.Forms.MenuItem checkForUpdateMenuItem;
		private System.Windows.Forms.MenuItem toolsMenuItem;
		private System.Windows.Forms.MenuItem importMenuItem;
	
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// UpdateFromOptions sets controls, so InitializeComponent has to run before it.
		/// </summary>
		public MainForm(Options options)
		{
			this.options = options;
			InitializeComponent();
			UpdateFromOptions();
			Version v = new Version(Application.ProductVersion);
			version = String.Format("{0}.{1}", v.Major, v.Minor);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.settingsMenuItem = new System.Windows.Forms.MenuItem();
			this.toolsMenuItem = new System.Windows.Forms.MenuItem();
			this.importMenuItem = new System.Windows.Forms.MenuItem();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.checkForUpdateMenuItem = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.progressGroupBox = new System.Windows.Forms.GroupBox();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.hideButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.closeWindowOnSuccessCheckBox = new System.Windows.Forms.CheckBox();
			this.hideWindowCheckBox = new System.Windows.Forms.CheckBox();
			this.showBalloonCheckBox = new System.Windows.Forms.CheckBox();
			this.showInTaskBarCheckBox = new System.Windows.Forms.CheckBox();
			this.progressGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.fileMenuItem,
																					 this.editMenuItem,
																					 this.toolsMenuItem,
																					 this.helpMenuItem});
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.exitMenuItem});
			this.fileMenuItem.Text = "&File";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 0;
			this.exitMenuItem.Text = "E&xit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Index = 1;
			this.editMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.settingsMenuItem});
			this.editMenuItem.Text = "&Edit";
			// 
			// settingsMenuItem
			// 
			this.settingsMenuItem.Index = 0;
			this.settingsMenuItem.Text = "&Settings";
			this.settingsMenuItem.Click += new System.EventHandler(this.settingsMenuItem_Click);
			// 
			// toolsMenuItem
			// 
			this.toolsMenuItem.Index = 2;
			this.toolsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.importMenuItem});
			this.toolsMenuItem.Text = "&Tools";
			// 
			// importMenuItem
			// 
			this.importMenuItem.Index = 0;
			this.importMenuItem.Text = "&Import Favorites";
			this.importMenuItem.Click += new System.EventHandler(this.importMenuItem_Click);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Index = 3;
			this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.checkForUpdateMenuItem,
																						 this.aboutMenuItem});
			this.helpMenuItem.Text = "&Help";
			// 
			// checkForUpdateMenuItem
			// 
			this.checkForUpdateMenuItem.Index = 0;
			this.checkForUpdateMenuItem.Text = "&Check for Update";
			this.checkForUpdateMenuItem.Click += new System.EventHandler(this.checkForUpdateMenuItem_Click);
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 1;
			this.aboutMenuItem.Text = "&About";
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressBar.Location = new System.Drawing.Point(3, 16);
			this.progressBar.Maximum = 4;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(294, 14);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 0;
			// 
			// progressGroupBox
			// 
			this.progressGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.progressGroupBox.Controls.Add(this.progressBar);
			this.progressGroupBox.Controls.Add(this.statusBar);
			this.progressGroupBox.Location = new System.Drawing.Point(5, 5);
			this.progressGroupBox.Name = "progressGroupBox";
			this.progressGroupBox.Size = new System.Drawing.Size(300, 55);
			this.progressGroupBox.TabIndex = 1;
			this.progressGroupBox.TabStop = false;
			this.progressGroupBox.Text = "Update Progress";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(3, 30);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(294, 22);
			this.statusBar.TabIndex = 1;
			// 
			// hideButton
			// 
			this.hideButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.hideButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.hideButton.Location = new System.Drawing.Point(230, 127);
			this.hideButton.Name = "hideButton";
			this.hideButton.TabIndex = 2;
			this.hideButton.Text = "&Hide";
			this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cancelButton.Location = new System.Drawing.Point(135, 127);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "&Cancel Update";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// closeWindowOnSuccessCheckBox
			// 
			this.closeWindowOnSuccessCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.closeWindowOnSuccessCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeWindowOnSuccessCheckBox.Location = new System.Drawing.Point(10, 80);
			this.closeWindowOnSuccessCheckBox.Name = "closeWindowOnSuccessCheckBox";
			this.closeWindowOnSuccessCheckBox.Size = new System.Drawing.Size(295, 24);
			this.closeWindowOnSuccessCheckBox.TabIndex = 6;
			this.closeWindowOnSuccessCheckBox.Text = "Close this window on successful finish";
			// 
			// hideWindowCheckBox
			// 
			this.hideWindowCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.hideWindowCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.hideWindowCheckBox.Location = new System.Drawing.Point(10, 60);
			this.hideWindowCheckBox.Name = "hideWindowCheckBox";
			this.hideWindowCheckBox.Size = new System.Drawing.Size(295, 24);
			this.hideWindowCheckBox.TabIndex = 7;
			this.hideWindowCheckBox.Text = "Hide this window when updating";
			// 
			// showBalloonCheckBox
			// 
			this.showBalloonCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.showBalloonCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.showBalloonCheckBox.Location = new System.Drawing.Point(5, 165);
			this.showBalloonCheckBox.Name = "showBalloonCheckBox";
			this.showBalloonCheckBox.Size = new System.Drawing.Size(40, 24);
			this.showBalloonCheckBox.TabIndex = 8;
			this.showBalloonCheckBox.Text = "Show balloon when update finishes";
			this.showBalloonCheckBox.Visible = false;
			// 
			// showInTaskBarCheckBox
			// 
			this.showInTaskBarCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.showInTaskBarCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.showInTaskBarCheckBox.Location = new System.Drawing.Point(10, 100);
			this.showInTaskBarCheckBox.Name = "showInTaskBarCheckBox";
			this.showInTaskBarCheckBox.Size = new System.Drawing.Size(295, 24);
			this.showInTaskBarCheckBox.TabIndex = 9;
			this.showInTaskBarCheckBox.Text = "Show in taskbar";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(309, 157);
			this.Controls.Add(this.showInTaskBarCheckBox);
			this.Controls.Add(this.showBalloonCheckBox);
			this.Controls.Add(this.hideWindowCheckBox);
			this.Controls.Add(this.closeWindowOnSuccessCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.hideButton);
			this.Controls.Add(this.progressGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BUD (del.icio.us Updater)";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.progressGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Stays null if the first-run settings dialog is cancelled, and the program then ends
			// without showing a window.
			Options options = null;
			try
			{
				// Any failure to read the saved options, such as a missing file on first launch,
				// is handled as a first run.
				options = Options.Deserialize();
			}
			catch(Exception)
			{
				MessageBox.Show("This appears to be the first time running this application.  Please set your user name and password for del.icio.us below.  You will also have to specify a folder to update your locally stored del.icio.us bookmarks in.  Make sure you select a folder that contains no other bookmarks because all bookmarks within the folder will get erased.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				options = new Options();
				OptionsForm oform = new OptionsForm(options);
				if(oform.ShowDialog() == DialogResult.OK)
				{
					options.UserName = oform.UserName;
					options.Password = oform.Password;
					options.BookmarkFolder = oform.BookmarkFolder;		
					options.Serialize();
				}
				else
				{
					options = null;
				}
			}

			// options was sucessfully initialized - we can continue loading application
			if(options != null)
			{
				MainForm mform = new MainForm(options);
				// The version check runs on the main thread before any window is shown, so
				// start-up waits for it.
				if(options.CheckForUpdateOnStart)
				{
					mform.CheckForUpdate(false);
				}
				// The single argument setup keeps the window open and visible whatever the saved
				// hide and close settings are.
				if(args.Length == 1 && args[0] == "setup")
				{
					mform.Options.CloseWindowOnSuccess = false;
					mform.Options.HideWindowWhenUpdating = false;
					mform.UpdateFromOptions();
					Application.Run(mform);
				}
				else if(mform.Options.HideWindowWhenUpdating || args.Length > 0)
				{
					// Any other arguments, or a saved hide setting, run the update here on the
					// main thread; the form is never shown, so OnWindowThread runs each piece of
					// work directly.
					mform.UpdateBookmarks();
				}
				else
				{
					Application.Run(mform);
				}
			}
		}

		/// <summary>
		/// Performs four progress steps to match the bar's maximum of 4: download, parse, copy and
		/// finish. The held-back branch takes one step and then fills the bar.
		/// </summary>
		public void UpdateBookmarks()
		{
			try
			{
				// stop people from updating their bookmarks too often (every x hours)
				DateTime nextUpdate = options.LastUpdate.AddHours(UpdateDelay);
				// Example: a last update at 10:00 allows the next one after 12:00; before that
				// nothing is downloaded.
				if(nextUpdate < DateTime.Now)
				{
					ProgressBarStep("Downloading bookmarks from del.icio.us");
					DownloadBookmarks(options.UserName, options.Password, options.GetAllApiUrl);

					ProgressBarStep("Parsing the downloaded bookmarks");
					Hashtable links = ParseBookmarksFile();
					ProgressBarStep("Copying links to bookmark folder");				
					CopyLinks(links);

					// The time is recorded only after the copy completes, so a failed run does not
					// start the waiting period.
					options.LastUpdate = DateTime.Now;
					options.Serialize();

					ProgressBarStep("Finished successfully");
				}
				else
				{
					ProgressBarStep("You can only update your bookmarks once every " + UpdateDelay.ToString() + " hours");
					OnWindowThread(delegate { progressBar.Value = progressBar.Maximum; });
				}

				// Runs after both branches, so a held-back update is also marked finished.
				OnWindowThread(delegate
				{
					cancelButton.Enabled = false;
					hideButton.Text = "&Close";
					updateFinished = true;

					// if the window is hidden while updating or if user has decided to close on success
					// or if window isnt visible to user

					if(options.CloseWindowOnSuccess || !this.Visible || options.HideWindowWhenUpdating)	
					{
						// Closes when the user chose to close on success, when the Hide button has
						// hidden the window, or when the hide setting is on.
						Close();
					}
				});
			}
			catch(ThreadAbortException)
			{
				// the user has cancelled the update
			}
			catch(Exception e)
			{
				// An error from any step ends up here. The message box is shown through the window
				// thread so that it runs there rather than on the worker.
				OnWindowThread(delegate
				{
					MessageBox.Show("Unable to update your bookmarks: " + e.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					cancelButton.Enabled = false;
					hideButton.Text = "&Close";
					updateFinished = true;

					// a hidden window would never come back
					if(!this.Visible)
					{
						Close();
					}
				});
			}

		}

		/// <summary>
		/// Saves the response from url into BookmarksFileName and lets libcurl pick the
		/// authentication scheme. FAILONERROR turns an HTTP error status such as 401 into a non-OK
		/// result instead of saving the error page as the body.
		/// </summary>
		private void DownloadBookmarks(string user, string password, string url)
		{
			try
			{
				Curl.GlobalInit((int)CURLinitFlag.CURL_GLOBAL_ALL);
				// false truncates any file left by an earlier run.
				tw = new StreamWriter(BookmarksFileName, false);
				Easy easy = new Easy();
				// Each chunk libcurl receives is handed to OnWriteData.
				Easy.WriteFunction wf = new Easy.WriteFunction(OnWriteData);
				easy.SetOpt(CURLoption.CURLOPT_HTTPAUTH, CURLhttpAuth.CURLAUTH_ANY);
				easy.SetOpt(CURLoption.CURLOPT_FAILONERROR, true);
				easy.SetOpt(CURLoption.CURLOPT_USERPWD, user + ":" + password);
				easy.SetOpt(CURLoption.CURLOPT_URL, url);
				easy.SetOpt(CURLoption.CURLOPT_WRITEFUNCTION, wf);					
				easy.SetOpt(CURLoption.CURLOPT_USERAGENT, "BUD/" + version); 

				CURLcode result = easy.Perform();

				easy.Cleanup();
				Curl.GlobalCleanup();
				// The file is closed before the result is checked, so a failed transfer leaves a
				// partial file, but the exception stops UpdateBookmarks before it parses that
				// file.
				tw.Flush();
				tw.Close();
				tw = null;

				if(result != CURLcode.CURLE_OK)
				{
					throw new Exception("the download from del.icio.us failed (" + result + ")");
				}
				return;
			}
			catch(Exception)
			{
				// close the bookmarks file and let the update report the error
				if(tw != null)
				{
					tw.Close();
					tw = null;
				}
				// Rethrown so that UpdateBookmarks reports it.
				throw;
			}
		}

		/// <summary>
		/// Returning size times nmemb tells libcurl the whole chunk was taken; a smaller count
		/// would make it stop the transfer.
		/// </summary>
		public int OnWriteData(Byte[] buf, int size, int nmemb, Object extraData)
		{
			// the bytes as they come: a character may be split between two chunks
			((StreamWriter)tw).BaseStream.Write(buf, 0, buf.Length);
			return (size * nmemb);
		}
		
		/// <summary>
		/// Deletes .url files depth first, then tries to remove a folder only if it had no
		/// subfolders when it was listed. Example: for root\a\b, b can go but a and root stay. A
		/// folder that still holds other files fails to delete, and that error is ignored.
		/// </summary>
		private void DeleteLinks(string folder)
		{
			if( Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder, "*.url");
				foreach(string file in files)
					File.Delete(file);
					
				string[] subdirs = Directory.GetDirectories(folder);			
				foreach(string subdir in subdirs)
					DeleteLinks(subdir);

				if( subdirs.Length == 0 )
				{
					try { Directory.Delete(folder); } catch(Exception) {}
				}
			}
		}

		/// <summary>
		/// Builds a table from each tag to the list of posts that carry it, so a post with three
		/// tags sits in three lists. The description and tags are cleaned first so they can serve
		/// as file and folder names.
		/// </summary>
		private Hashtable ParseBookmarksFile()
		{
			XmlTextReader r = new XmlTextReader(BookmarksFileName);
			// With no resolver, external DTDs or entities named in the download are not fetched.
			r.XmlResolver = null;
			Hashtable links = new Hashtable();
			while( r.Read() )
			{
				// Element names are compared in lower case, so POST or Post also match.
				if( r.NodeType == XmlNodeType.Element && r.Name.ToLower() == "post")
				{
					try
					{
						Post post = new Post();
						post.Url = r.GetAttribute("href");
						string tags = r.GetAttribute("tag");
						string desc = r.GetAttribute("description");

						// Path.InvalidPathChars does not include the characters that are invalid
						// only inside a single name, so those are replaced next. Slashes become
						// dashes so a tag cannot add folder levels. Example: "a/b: c?" becomes
						// "a-b_ c_".
						foreach(char c in Path.InvalidPathChars)
						{
							// A post without a tag or description attribute gives null here and
							// throws; the catch below reports it and skips that post.
							desc = desc.Replace(c,'_');
							tags = tags.Replace(c,'_');
						}
						desc = desc.Replace("?", "_");
						tags = tags.Replace("?", "_");
						desc = desc.Replace(":", "_");
						tags = tags.Replace(":", "_");
						desc = desc.Replace("\\", "-");
						tags = tags.Replace("\\", "-");
						desc = desc.Replace("/", "-");
						tags = tags.Replace("/", "-");
						post.Description = desc;
						// Example: a tag value of "web dev" gives two entries, web and dev.
						post.Tags = tags.Split(' ');
						
						foreach(string tag in post.Tags)
						{
							if(links[tag] == null)
							{
								links[tag] = new ArrayList();
							}
							((ArrayList)links[tag]).Add(post);
						}
					}
					catch(Exception e)
					{
						MessageBox.Show(e.ToString());
					}
				}
			}
			r.Close();
			return links;
		}

		/// <summary>
		/// With nothing parsed the folder is left as it is, so an empty download does not wipe the
		/// existing shortcuts.
		/// </summary>
		private void CopyLinks(Hashtable links)
		{
			if( links.Count > 0 )
			{
				// Old shortcuts are removed first so that bookmarks deleted on the server also
				// disappear locally; the folder is then recreated because DeleteLinks may have
				// removed it.
				DeleteLinks(options.BookmarkFolder);
				Directory.CreateDirectory(options.BookmarkFolder);
				foreach( DictionaryEntry de in links )
				{
					string key = null;
					try
					{
						key = (string)de.Key;
						CreateFolder(key);
						ArrayList arrayList = (ArrayList)de.Value;
						foreach(Post post in arrayList)
						{
							try
							{
								// A failure on one shortcut is reported and the remaining ones are
								// still written.
								CreateShortcut(key, post.Url, post.Description);
							}
							catch(Exception e)
							{
								MessageBox.Show(e.ToString());
							}						
						}
					}
					catch(Exception e)
					{
						MessageBox.Show(e.ToString() + " " + key);
					}

				}
			}			

		}

		private void CreateFolder(string name)
		{
			Directory.CreateDirectory(string.Format("{0}\\{1}",options.BookmarkFolder,name));
		}

		/// <summary>
		/// Writes a shortcut in the [InternetShortcut] format. Two posts with the same tag and
		/// description map to the same file, so the later URL wins.
		/// </summary>
		private void CreateShortcut(string tag, string url, string desc)
		{
			using(TextWriter tw = new StreamWriter(string.Format("{0}\\{1}\\{2}.url", options.BookmarkFolder, tag, desc)))
			{
				tw.WriteLine("[InternetShortcut]");
				tw.WriteLine("URL=" + url);
			}
		}

		/// <summary>
		/// The checkbox handlers are attached only here, after the constructor has set the boxes
		/// from the options, so that initial setting does not cause a save.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// start update
			workerThread = new Thread(new ThreadStart(UpdateBookmarks));
			workerThread.Start();

			// "flash" the window so the user sees that a window has popped up
			TopMost = true;
			TopMost = false;

			showInTaskBarCheckBox.CheckedChanged += new EventHandler(showInTaskBarCheckBox_CheckedChanged);
			closeWindowOnSuccessCheckBox.CheckedChanged += new EventHandler(closeWindowOnSuccessCheckBox_CheckedChanged);
			hideWindowCheckBox.CheckedChanged += new EventHandler(hideWindowCheckBox_CheckedChanged);
			showBalloonCheckBox.CheckedChanged += new EventHandler(showBalloonCheckBox_CheckedChanged);
		}

		/// <summary>
		/// Each call advances the bar by its step of 1 out of a maximum of 4.
		/// </summary>
		private void ProgressBarStep(string msg)
		{
			OnWindowThread(delegate
			{
				statusBar.Text = msg;
				progressBar.PerformStep();
			});
		}

		// the update runs on a worker thread, but the controls belong to the window's thread; the status bar
		// is asked, as under Mono the window knows its thread only once Load has returned
		private void OnWindowThread(MethodInvoker work)
		{
			// Without a handle Invoke cannot pass the work to the window thread, so it then runs
			// on the calling thread.
			if(statusBar.InvokeRequired && statusBar.IsHandleCreated)
			{
				statusBar.Invoke(work);
			}
			else
			{
				work();
			}
		}
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Abort raises ThreadAbortException inside UpdateBookmarks, which catches it and does
			// nothing more.
			workerThread.Abort();
			Close();
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		// option event handlers
		private void settingsMenuItem_Click(object sender, System.EventArgs e)
		{
			EditOptions();
		}

		/// <summary>
		/// Only the user name, password and folder are taken from the dialog; the other settings
		/// keep their values.
		/// </summary>
		private void EditOptions()
		{
			OptionsForm oForm = new OptionsForm(options);
			if(oForm.ShowDialog() == DialogResult.OK)
			{
				options.UserName = oForm.UserName;
				options.Password = oForm.Password;
				options.BookmarkFolder = oForm.BookmarkFolder;				
				options.Serialize();
			}
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutForm aboutForm = new AboutForm();
			aboutForm.ShowDialog();			
		}

		private void hideButton_Click(object sender, System.EventArgs e)
		{
			// hide window or close window if update finish
			if(!updateFinished)
			{
				// Hiding leaves the worker running; when it ends, UpdateBookmarks closes the form
				// because the window is no longer visible.
				Visible = false;
				ShowInTaskbar = false;
			}
			else
			{
				Close();
			}

		}

		// events for bookmark options
		private void hideWindowCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateOptions();
		}

		private void closeWindowOnSuccessCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateOptions();
		}

		private void showInTaskBarCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateOptions();
		}
		private void showBalloonCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateOptions();
		}

		/// <summary>
		/// Copies all four checkboxes into the shared options, saves them, and through
		/// UpdateFromOptions applies ShowInTaskbar to the form.
		/// </summary>
		private void UpdateOptions()
		{
			options.HideWindowWhenUpdating = hideWindowCheckBox.Checked;
			options.ShowBalloonOnFinish = showBalloonCheckBox.Checked;
			options.CloseWindowOnSuccess = closeWindowOnSuccessCheckBox.Checked;		
			options.ShowInTaskbar = showInTaskBarCheckBox.Checked;

			options.Serialize();

			UpdateFromOptions();
		}

		public void UpdateFromOptions()
		{
			// populate UI controls with options attributes
			ShowInTaskbar = options.ShowInTaskbar;
			showInTaskBarCheckBox.Checked = options.ShowInTaskbar;
			hideWindowCheckBox.Checked = options.HideWindowWhenUpdating;
			showBalloonCheckBox.Checked = options.ShowBalloonOnFinish;
			closeWindowOnSuccessCheckBox.Checked = options.CloseWindowOnSuccess;
		}

		private void checkForUpdateMenuItem_Click(object sender, System.EventArgs e)
		{
			CheckForUpdate(true);
		}
		
		/// <summary>
		/// With displayNoUpdate false, as at start-up, nothing is shown when the version is
		/// current; an unreadable reply still shows a warning.
		/// </summary>
		public void CheckForUpdate(bool displayNoUpdate)
		{
			// Exceptions are swallowed, so a failed check does not stop start-up.
			try
			{
				Curl.GlobalInit((int)CURLinitFlag.CURL_GLOBAL_ALL);
				updateString = "";
				Easy easy = new Easy();
				Easy.WriteFunction wf = new Easy.WriteFunction(OnWriteUpdateData);
				easy.SetOpt(CURLoption.CURLOPT_URL, UpdateUrl);
				easy.SetOpt(CURLoption.CURLOPT_WRITEFUNCTION, wf);					
				easy.Perform();

				easy.Cleanup();
				Curl.GlobalCleanup();

				// Example: a body of "1.4 link" splits into the version 1.4 and "link". A trailing
				// newline stays in the second value, and any extra space fails the length check.
				string[] values = updateString.Split(' ');
				if( values.Length == 2 )
				{
					Version version = new Version(Application.ProductVersion);
					string curVersion = String.Format("{0}.{1}", version.Major, version.Minor);
					// Only equality is tested, so a server version that is lower but different
					// also counts as an update.
					if( curVersion != values[0])
					{
						UpdateForm uf = new UpdateForm(curVersion, values[0], values[1]);
						uf.ShowDialog();
					}
					else if( displayNoUpdate)
					{
						MessageBox.Show("Your application is still up to date.", "No Update Needed", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					}
				}
				else
				{
					MessageBox.Show("Unable to check for update at this time.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
			}
			catch(Exception)
			{
				// do nothing
			}
		} 

		public int OnWriteUpdateData(Byte[] buf, int size, int nmemb, Object extraData)
		{
			updateString += Encoding.UTF8.GetString(buf);
			return (size * nmemb);
		}

		private void importMenuItem_Click(object sender, System.EventArgs e)
		{
			// Passes the stored credentials and the address template for adding a post.
			ImportForm importForm = new ImportForm(options.UserName, options.Password, "http://del.icio.us/api/posts/add?url={0}&description={1}&extended={2}&tags={3}&dt={4}");
			importForm.ShowDialog();
		}
	}
}
