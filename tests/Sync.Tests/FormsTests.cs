using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenneRo;
using isyncu.UI;
using synclib;
using Xunit;

// Sync, Ini and clib are static: the test classes take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sync.Tests
{
  /// <summary>
  /// The Windows Forms program's own forms and handlers (run under xvfb-run). Each test has a
  /// fresh config folder, so the main form's work folder and main.lock are its own.
  /// </summary>
  public partial class FormsTests : ConfigFolder, IDisposable
  {
    Mainform main;

    public FormsTests()
    {
      Ini.init(Path.Combine(work, "config.dat"));
      Ini.do_set(En.paused, false);
      Ini.do_set(En.automodify, false);
    }

    public void Dispose()
    {
      if (main != null)
      {
        // as the Exit item does: save, set the exit flag, wait for the sync threads
        call(main, "Mainform_FormClosing", null, null);
        main.Dispose();
        // sync_idle sees the exit flag within its 1 s sleep; then the other tests may sync again
        Thread.Sleep(1200);
        clear_flags();
      }
      synclib.Sync.list.Clear();
      Directory.Delete(root, true);
    }

    // the closing and exit flags back as a new process has them
    static void clear_flags()
    {
      foreach (string n in new[] { "do_close", "allow_close", "in_close" }) set(typeof(Mainform), n, false);
      set(typeof(clib), "exit_flag", false);
      set(typeof(clib), "shutdown_flag", false);
    }

    static MemberInfo member(object o, string name)
    {
      for (Type t = o.GetType(); ; t = t.BaseType)
      {
        MemberInfo m = t.GetMember(name, BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault();
        if (m != null) return m;
      }
    }

    static object get(object o, string name)
    {
      return ((FieldInfo)member(o, name)).GetValue(o);
    }

    static void set(Type t, string name, object v)
    {
      t.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);
    }

    static void call(object o, string name, params object[] args)
    {
      ((MethodInfo)member(o, name)).Invoke(o, args);
    }

    static void click(object o, string name)
    {
      object c = get(o, name);
      if (c is ToolStripItem) ((ToolStripItem)c).PerformClick();
      else ((Button)c).PerformClick();
    }

    /// <summary>
    /// The mouse's right button pressed on the row of the main form's list, as before its menu opens.
    /// </summary>
    void right_click(int row)
    {
      ListBox list = (ListBox)get(main, "list");
      System.Drawing.Rectangle r = list.GetItemRectangle(row);
      typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Right, 1, r.X + 1, r.Y + 1, 0) });
    }

    /// <summary>
    /// Runs act on the dialog of type T once its modal loop shows it.
    /// </summary>
    static void answer<T>(Action<T> act) where T : Form
    {
      System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
      t.Tick += (s, e) =>
      {
        T d = Application.OpenForms.OfType<T>().FirstOrDefault();
        if (d == null) return;
        t.Stop();
        act(d);
      };
      t.Start();
    }

    static bool wait_for(Func<bool> done)
    {
      for (int i = 0; i < 150 && !done(); i++)
      {
        Application.DoEvents();
        Thread.Sleep(100);
      }
      return done();
    }

    void start(params Folder[] folders)
    {
      File.WriteAllText(Path.Combine(work, "sync.dat"), string.Concat(folders.Select(f => f.tofile() + "\n")));
      main = new Mainform();
    }

    [Fact]
    public void MainForm_ListsAndDrawsTheFoldersOfSyncDat()
    {
      Exception error = null;
      ThreadExceptionEventHandler h = (s, e) => error = e.Exception;
      Application.ThreadException += h;
      try
      {
        start(new Folder { lclpath = dir("a", "a.txt"), rem_url = dir("b") });
        ListBox list = (ListBox)get(main, "list");
        Assert.Equal(dir("a"), ((Folder)Assert.Single(list.Items.Cast<object>())).lclpath);
        main.WindowState = FormWindowState.Normal;
        main.Show();
        // the ticks draw the row and set the tray icon while the folder syncs
        Assert.True(wait_for(() => synclib.Sync.list[0].fstate == FState.good));
        Application.DoEvents();
        Assert.Null(error);
        Assert.Equal("All folders synced ok", ((NotifyIcon)get(main, "taskbar")).Text);
      }
      finally
      {
        Application.ThreadException -= h;
      }
    }

    [Fact]
    public void AddLocal_TestedAndSavedFolderIsListedSavedAndSynced()
    {
      start();
      string lcl = dir("lcl", "one.txt"), target = dir("target");
      string status = null;
      answer<AddLocal>(d =>
      {
        ((TextBox)get(d, "t_lclpath")).Text = lcl;
        ((TextBox)get(d, "t_url")).Text = target;
        click(d, "test");
        status = ((Label)get(d, "l_status")).Text;
        click(d, "save");
      });
      click(main, "localOrMappedDriveToolStripMenuItem");

      Assert.StartsWith("Connection ok", status);
      Assert.Single(((ListBox)get(main, "list")).Items);
      Folder saved = Folder.fromstring(File.ReadAllLines(Path.Combine(work, "sync.dat")).Single());
      Assert.Equal(lcl, saved.lclpath);
      Assert.Equal(target, saved.url);
      Assert.True(wait_for(() => File.Exists(Path.Combine(target, "one.txt"))));
    }

    [Fact]
    public void AddWebdav_TestListsTheServerFoldersAndTheSavedFolderSyncs()
    {
      using (Peer dav = Peer.Dav("u", "pw"))
      {
        start();
        string lcl = dir("lcl", "w.txt");
        string status = null;
        string[] folders = null;
        answer<AddWebdav>(d =>
        {
          ((TextBox)get(d, "t_url")).Text = "http://127.0.0.1:" + dav.Port;
          ((TextBox)get(d, "t_user")).Text = "u";
          ((TextBox)get(d, "t_pass")).Text = "pw";
          ((TextBox)get(d, "t_lclpath")).Text = lcl;
          click(d, "test");
          status = ((Label)get(d, "l_status")).Text;
          ComboBox rem = (ComboBox)get(d, "c_rem_path");
          folders = rem.Items.Cast<string>().ToArray();
          rem.Text = "/dav";
          click(d, "save");
        });
        click(main, "webDavSyncToolStripMenuItem");

        Assert.StartsWith("Connection ok", status);
        Assert.Contains("/dav", folders);
        Assert.Equal("http://127.0.0.1:" + dav.Port + "/dav", Assert.Single(synclib.Sync.list).url);
        Assert.True(wait_for(() => File.Exists(dav.Dir + "/www/dav/w.txt")));
      }
    }

    [Fact]
    public void PropertiesEditIsSavedAndRemoveDropsTheFolder()
    {
      start(new Folder { lclpath = dir("lcl"), rem_url = dir("target") });
      string dat = Path.Combine(work, "sync.dat");
      right_click(0);
      answer<AddLocal>(d =>
      {
        ((TextBox)get(d, "t_exclude")).Text = "*.tmp";
        click(d, "save");
      });
      click(main, "propertiesToolStripMenuItem");
      Assert.Equal("*.tmp", Folder.fromstring(File.ReadAllText(dat)).exclude);

      right_click(0);
      click(main, "removeFromListToolStripMenuItem");
      ListBox list = (ListBox)get(main, "list");
      Assert.True(wait_for(() => list.Items.Count == 0 && File.ReadAllText(dat) == ""));
    }

    [Fact]
    public void Config_SaveWritesTheSettingsFile()
    {
      Config c = new Config();
      ((CheckBox)get(c, "c_automodify")).Checked = true;
      ((CheckBox)get(c, "c_autosync_off")).Checked = true;
      answer<Config>(d => click(d, "save"));
      Assert.Equal(DialogResult.OK, c.ShowDialog());
      Ini.do_set(En.automodify, false);
      Ini.init(Path.Combine(work, "config.dat"));
      Assert.True(Ini.istrue(En.automodify));
      Assert.True(Ini.istrue(En.autosync_off));
      Assert.False(Ini.istrue(En.bad_modified));
      Ini.do_set(En.autosync_off, false);
    }

    [Fact]
    public void PauseThisOne_StopsOnlyThatFolder()
    {
      string t1 = dir("t1"), t2 = dir("t2");
      start(new Folder { lclpath = dir("l1", "p.txt"), rem_url = t1 }, new Folder { lclpath = dir("l2", "q.txt"), rem_url = t2 });
      right_click(0);
      click(main, "pausethis");

      Assert.True(wait_for(() => File.Exists(Path.Combine(t2, "q.txt"))));
      Assert.False(File.Exists(Path.Combine(t1, "p.txt")));
      Assert.Contains("pause:True", File.ReadAllText(Path.Combine(work, "sync.dat")));
    }

    [Fact]
    public void Changes_AnswersReUploadThenDeleteFiles()
    {
      string lcl = dir("lcl", "a.txt"), target = dir("target");
      start(new Folder { lclpath = lcl, rem_url = target });
      main.WindowState = FormWindowState.Normal;
      main.Show();
      string a = Path.Combine(target, "a.txt");
      Folder f = synclib.Sync.list[0];
      // a Sync Now while the folder is busy is dropped, so each round waits for the sync to end
      Assert.True(wait_for(() => File.Exists(a) && !f.busy));
      foreach (string button in new[] { "reupload", "accept" })
      {
        File.Delete(a);
        answer<Changes>(d => ((Button)get(d, button)).PerformClick());
        click(main, "m_sync");
        if (button == "reupload")
          Assert.True(wait_for(() => File.Exists(a) && !f.busy));
        else
          Assert.True(wait_for(() => !File.Exists(Path.Combine(lcl, "a.txt"))));
      }
    }

    [Fact]
    public void License_ShowsTheTextOnFirstRunAndCancelCloses()
    {
      main = new Mainform();
      string text = null;
      answer<License>(d =>
      {
        text = ((TextBox)get(d, "web")).Text;
        ((Button)get(d, "cancel")).PerformClick();
      });
      main.Show();
      Assert.True(wait_for(() => !main.Visible));
      Assert.StartsWith("End User License Agreement", text);
      Misc.set_startup(false);
    }

    [Fact]
    public void Upgrade_OfferedWhenTheServedVersionIsNewer()
    {
      TcpListener l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      HttpListener http = new HttpListener();
      http.Prefixes.Add("http://127.0.0.1:" + port + "/");
      http.Start();
      http.GetContextAsync().ContinueWith(t =>
      {
        byte[] b = Encoding.ASCII.GetBytes(t.Result.Request.Url.AbsolutePath == "/app/version.dat" ? "9.5" : "");
        t.Result.Response.OutputStream.Write(b, 0, b.Length);
        t.Result.Response.Close();
      });
      set(typeof(synclib.Sync), "done_check_version", false);
      synclib.Sync.enable_upgrade = false;
      string server = synclib.Sync.update_server;
      try
      {
        start();
        synclib.Sync.update_server = "http://127.0.0.1:" + port;
        main.WindowState = FormWindowState.Normal;
        main.Show();
        Assert.True(wait_for(() => ((Button)get(main, "m_upgrade")).Visible));
      }
      finally
      {
        synclib.Sync.update_server = server;
        http.Close();
      }
    }
  }
}
