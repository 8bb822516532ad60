/*
 * Drives the whole program from xUnit. A local HTTP process serves the version reply and the
 * posts, and WebRequest's default proxy sends requests to it whatever their host. Each test saves
 * options, runs Main or a MainForm, and then checks the bookmark folder, the saved options and the
 * dialog texts. Modal dialogs block the calling thread, so OnDialogs answers them from a timer,
 * and private members are reached by reflection. Tests run one at a time because they share the
 * current directory and the default proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using del.icio.us.net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a working folder of its own, against the stand-in server of stubs/ used as the HTTP proxy.
public class JobTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	readonly string bookmarks;
	Process server;
	System.Windows.Forms.Timer timer;

	public JobTests()
	{
		bookmarks = Path.Combine(dir, "bookmarks");
		Directory.CreateDirectory(dir);
		Environment.CurrentDirectory = dir;
		// Makes WinForms throw when a control is touched from a thread other than its creator, so
		// a worker thread that updates the window directly fails the test.
		Control.CheckForIllegalCrossThreadCalls = true;
	}

	public void Dispose()
	{
		timer?.Dispose();
		server?.Kill();
		server?.WaitForExit();
	}

	void StartServer(string version, string posts)
	{
		File.WriteAllText("posts.xml", "<posts>" + posts + "</posts>");
		// Binding port 0 lets the system pick a free port, which is released again so that the
		// server process can take it.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/delicious_api.py");
		server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} alice secret \"{version}\" posts.xml") { UseShellExecute = false });
		// Every WebRequest now goes through the local server, whatever host its URL names.
		WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
		for (int i = 0; ; i++)
		{
			// Polls until the server accepts connections: failures 0 to 49 sleep 100 ms, and the
			// exception filter lets the next failure escape, which fails the test after about five
			// seconds.
			try { new TcpClient("127.0.0.1", port).Close(); return; }
			catch (SocketException) when (i < 50) { Thread.Sleep(100); }
		}
	}

	Options SaveOptions(string password, DateTime lastUpdate)
	{
		Options options = new Options { UserName = "alice", Password = password, BookmarkFolder = bookmarks, LastUpdate = lastUpdate };
		options.Serialize();
		return options;
	}

	static object Call(object target, string name, params object[] args)
	{
		// A Type target selects a static method, which is invoked with a null instance; otherwise
		// the object's own type is searched, private members included.
		Type type = target as Type ?? target.GetType();
		return type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
	}

	static T Field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	// hands each modal dialog that opens to the next handler, from a WinForms timer, until none is left
	void OnDialogs(params Action<Form>[] handlers)
	{
		int next = 0;
		timer?.Dispose();
		// A WinForms timer ticks on this thread even while a modal dialog runs its own message
		// loop, which is how a handler reaches a dialog opened with ShowDialog.
		timer = new System.Windows.Forms.Timer { Interval = 200 };
		timer.Tick += (s, e) =>
		{
			// Only a visible modal form counts, so the main window and closed dialogs are skipped,
			// and a tick without one just waits.
			Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
			if (dialog == null)
				return;
			// The counter and timer advance before the handler runs, because a handler that pumps
			// messages, like the import loop's DoEvents, would let another tick hand out the same
			// dialog again. With two handlers, the first dialog leaves the timer on and the second
			// turns it off.
			timer.Enabled = ++next < handlers.Length;
			handlers[next - 1](dialog);
		};
		timer.Start();
	}

	static string Texts(Control control)
	{
		// Joins the text of a control and all its descendants, so an assertion can search a whole
		// dialog at once.
		return control.Text + " " + string.Join(" ", control.Controls.Cast<Control>().Select(Texts));
	}

	/// <summary>
	/// Looks the button up by Name among the form's direct children; a button with a DialogResult
	/// also closes its modal dialog with that result.
	/// </summary>
	static void Click(Form dialog, string button)
	{
		((Button)dialog.Controls[button]).PerformClick();
	}

	void Main(params string[] args)
	{
		Call(typeof(MainForm), "Main", new object[] { args });
	}

	// the update's worker thread hands its window work to this thread, so wait with the messages running
	static void WaitForUpdate(MainForm form)
	{
		while (Field<Thread>(form, "workerThread").IsAlive)
			Application.DoEvents();
		Application.DoEvents();
	}

	MainForm ShowAndWaitForUpdate(Options options)
	{
		MainForm form = new MainForm(options);
		form.Show();
		WaitForUpdate(form);
		return form;
	}

	string Shortcut(string tag, string description)
	{
		return File.ReadAllText(Path.Combine(bookmarks, tag, description + ".url"));
	}

	[Fact]
	public void UpdateWithoutWindowWritesAFolderATagAndErasesOldShortcuts()
	{
		// The title and tag hold characters a file name cannot, to check how they are mapped: ?
		// and : become _, / becomes -, and each space-separated tag gets its own folder.
		StartServer("1.0 x", "<post href='http://a.example/?q=1' description='What? A: b/c' tag='news tech/web' />");
		SaveOptions("secret", new DateTime(2000, 1, 1));
		Directory.CreateDirectory(Path.Combine(bookmarks, "old"));
		File.WriteAllText(Path.Combine(bookmarks, "old", "stale.url"), "");

		Main("now");

		Assert.Contains("URL=http://a.example/?q=1", Shortcut("news", "What_ A_ b-c"));
		Assert.Contains("URL=http://a.example/?q=1", Shortcut("tech-web", "What_ A_ b-c"));
		Assert.False(File.Exists(Path.Combine(bookmarks, "old", "stale.url")));
		Assert.True(Options.Deserialize().LastUpdate > DateTime.Now.AddMinutes(-1));
	}

	[Theory]
	[InlineData("secret", 1, null)]
	[InlineData("wrong", 3, "Warning")]
	public void RecentUpdateOrWrongPasswordLeavesTheFolderAsItWas(string password, int hoursSinceLastUpdate, string expectedDialog)
	{
		StartServer("1.0 x", "<post href='http://a.example/' description='A' tag='news' />");
		// With the right password, an update one hour old is expected to end the run silently; a
		// wrong password three hours on is expected to show a Warning. In both cases the stale
		// shortcut and the saved date stay, and no news folder appears.
		DateTime lastUpdate = DateTime.Now.AddHours(-hoursSinceLastUpdate);
		SaveOptions(password, lastUpdate);
		Directory.CreateDirectory(Path.Combine(bookmarks, "old"));
		File.WriteAllText(Path.Combine(bookmarks, "old", "kept.url"), "");
		string opened = null;
		OnDialogs(dialog =>
		{
			opened = dialog.Text;
			dialog.Close();
		});

		Main("now");

		Assert.Equal(expectedDialog, opened);
		Assert.True(File.Exists(Path.Combine(bookmarks, "old", "kept.url")));
		Assert.False(Directory.Exists(Path.Combine(bookmarks, "news")));
		Assert.Equal(lastUpdate, Options.Deserialize().LastUpdate);
	}

	[Fact]
	public void FirstRunAsksForSettingsAndCancelEndsWithoutOptions()
	{
		// With no options file the program is expected to warn, then open the settings dialog;
		// Cancel must leave no file behind, while OK saves the entered values and runs the update.
		StartServer("1.0 x", "<post href='http://a.example/' description='A' tag='news' />");
		OnDialogs(warning => warning.Close(), settings => Click(settings, "cancelButton"));
		Main("now");
		Assert.False(File.Exists(Options.FileName));

		OnDialogs(warning => warning.Close(), settings =>
		{
			settings.Controls["userNameTextBox"].Text = "alice";
			settings.Controls["passwordTextBox"].Text = "secret";
			settings.Controls["bookmarkFolderTextBox"].Text = bookmarks;
			Click(settings, "okButton");
		});
		Main("now");
		Assert.Equal("secret", Options.Deserialize().Password);
		Assert.Contains("URL=http://a.example/", Shortcut("news", "A"));
	}

	[Fact]
	public void WindowUpdatesThenCheckBoxesAndSettingsAreSaved()
	{
		StartServer("1.0 x", "<post href='http://a.example/' description='A' tag='news' />");
		MainForm form = ShowAndWaitForUpdate(SaveOptions("secret", new DateTime(2000, 1, 1)));
		Assert.Equal("Finished successfully", Field<StatusBar>(form, "statusBar").Text);
		Assert.True(File.Exists(Path.Combine(bookmarks, "news", "A.url")));

		Field<CheckBox>(form, "hideWindowCheckBox").Checked = true;
		Assert.True(Options.Deserialize().HideWindowWhenUpdating);

		string shown = null;
		OnDialogs(settings =>
		{
			shown = settings.Controls["userNameTextBox"].Text;
			settings.Controls["userNameTextBox"].Text = "bob";
			Click(settings, "okButton");
		});
		// The settings dialog is expected to open prefilled with the saved name; OK saves the
		// edit, and Cancel in the next call keeps it.
		Call(form, "settingsMenuItem_Click", null, EventArgs.Empty);
		Assert.Equal("alice", shown);
		Assert.Equal("bob", Options.Deserialize().UserName);

		OnDialogs(settings =>
		{
			settings.Controls["userNameTextBox"].Text = "carol";
			Click(settings, "cancelButton");
		});
		Call(form, "settingsMenuItem_Click", null, EventArgs.Empty);
		Assert.Equal("bob", Options.Deserialize().UserName);
		form.Close();
	}

	[Fact]
	public void WindowReportsAFailedUpdateThenHideClosesIt()
	{
		StartServer("1.0 x", "");
		string opened = null;
		OnDialogs(warning =>
		{
			opened = warning.Text;
			warning.Close();
		});
		MainForm form = ShowAndWaitForUpdate(SaveOptions("wrong", new DateTime(2000, 1, 1)));
		Assert.Equal("Warning", opened);
		Call(form, "hideButton_Click", null, EventArgs.Empty);
		Assert.True(form.IsDisposed);
	}

	[Fact]
	public void CloseOnSuccessClosesTheWindowWhenTheUpdateEnds()
	{
		StartServer("1.0 x", "");
		Options options = SaveOptions("secret", DateTime.Now);
		options.CloseWindowOnSuccess = true;
		Assert.True(ShowAndWaitForUpdate(options).IsDisposed);
	}

	[Theory]
	[InlineData("9.9 http://dl.example/bud.zip", "UpdateForm")]
	[InlineData("{0} http://dl.example/bud.zip", null)]
	[InlineData("no version here", "Warning")]
	public void CheckForUpdateOpensTheUpdateWindowOnlyForAnotherVersion(string reply, string expectedDialog)
	{
		Version version = typeof(MainForm).Assembly.GetName().Version;
		// string.Format changes only the middle reply, which becomes the running Major.Minor and
		// so must open no window; the other replies pass through unchanged.
		StartServer(string.Format(reply, version.Major + "." + version.Minor), "");
		MainForm form = new MainForm(SaveOptions("secret", DateTime.Now));
		string opened = null, texts = null;
		OnDialogs(dialog =>
		{
			opened = dialog is UpdateForm ? "UpdateForm" : dialog.Text;
			texts = Texts(dialog);
			dialog.Close();
		});
		form.CheckForUpdate(false);
		Application.DoEvents();
		Assert.Equal(expectedDialog, opened);
		if (opened == "UpdateForm")
			Assert.Matches("1\\.0.*9\\.9.*http://dl.example/bud.zip", texts);
	}

	[Fact]
	public void AboutShowsTheVersion()
	{
		string texts = null;
		OnDialogs(about =>
		{
			texts = Texts(about);
			Click(about, "okButton");
		});
		Call(new MainForm(new Options()), "aboutMenuItem_Click", null, EventArgs.Empty);
		Assert.Contains("Version 1.0", texts);
	}

	[Fact]
	public void ImportSendsFavoritesTaggedByTheirSubfolders()
	{
		StartServer("1.0 x", "");
		string favorites = Path.Combine(dir, "Favorites");
		Directory.CreateDirectory(Path.Combine(favorites, "Dev Tools"));
		File.WriteAllText(Path.Combine(favorites, "Top.url"), "[InternetShortcut]\r\nURL=http://top.example/\r\n");
		File.WriteAllText(Path.Combine(favorites, "Dev Tools", "Git.url"), "[InternetShortcut]\nURL=http://git.example/?a=1&b=2\n");
		File.WriteAllText(Path.Combine(favorites, "Dev Tools", "Mono Docs.url"), "[InternetShortcut]\nURL=http://mono.example/\n");
		MainForm form = new MainForm(SaveOptions("secret", new DateTime(2000, 1, 1)));
		string missing = null, status = null;
		OnDialogs(import =>
		{
			import.Controls["folderTextBox"].Text = Path.Combine(dir, "none");
			Click(import, "importButton");
			missing = import.Controls["statusBar"].Text;
			import.Controls["folderTextBox"].Text = favorites;
			Click(import, "importButton");
			status = import.Controls["statusBar"].Text;
			Click(import, "closeButton");
		});
		Call(form, "importMenuItem_Click", null, EventArgs.Empty);
		Assert.Contains("not found", missing);
		Assert.Contains("3 of 3", status);

		// Pulling the posts back shows what the server stored: Top.url at the folder root with no
		// tag, and the other two under Dev_Tools.
		form.UpdateBookmarks();

		Assert.Contains("URL=http://top.example/", File.ReadAllText(Path.Combine(bookmarks, "Top.url")));
		Assert.Contains("URL=http://git.example/?a=1&b=2", Shortcut("Dev_Tools", "Git"));
		Assert.Contains("URL=http://mono.example/", Shortcut("Dev_Tools", "Mono Docs"));
	}

	[Theory]
	[InlineData("cancelButton_Click")]
	[InlineData("hideButton_Click")]
	[InlineData("exitMenuItem_Click")]
	public void CancelHideAndExitEndTheWindow(string handler)
	{
		StartServer("1.0 x", "");
		MainForm form = new MainForm(SaveOptions("secret", DateTime.Now));
		form.Show();
		// Each handler is called while the update started by Show may still be running; the wait
		// then lets the worker finish before the disposal check.
		Call(form, handler, null, EventArgs.Empty);
		WaitForUpdate(form);
		Assert.True(form.IsDisposed);
	}
}
