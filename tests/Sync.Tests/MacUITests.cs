using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FenneRo;
using isyncu;
using MonoMac.AppKit;
using MonoMac.Foundation;
using synclib;
using Xunit;

namespace Sync.Tests
{
  /// <summary>
  /// The macOS program on the Cocoa stand-in: start-up through its delegate, and the rule editor.
  /// Each test has a fresh config folder.
  /// </summary>
  public partial class MacUITests : ConfigFolder, IDisposable
  {
    public MacUITests()
    {
      Ini.do_set(En.paused, false);
      Ini.do_set(En.automodify, true);
    }

    public void Dispose()
    {
      stop();
      Directory.Delete(root, true);
    }

    internal static void stop()
    {
      // the folders window's timer and the controller go with the test; the sync thread ends on
      // the exit flag within its 1 s sleep
      var gc = (isyncu.GC)typeof(isyncu.GC).GetField("shared", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
      if (gc != null)
      {
        ((FoldersWindowController)get(gc, "folders"))?.tick_stop();
        typeof(isyncu.GC).GetField("shared", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      }
      Thread.Sleep(1200);
      typeof(clib).GetField("exit_flag", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      synclib.Sync.list.Clear();
    }

    internal static object get(object o, string name)
    {
      for (Type t = o.GetType(); ; t = t.BaseType)
      {
        MemberInfo m = t.GetMember(name, BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault();
        if (m is FieldInfo fi) return fi.GetValue(o);
        if (m is PropertyInfo pi) return pi.GetValue(o);
      }
    }

    // the view and all views inside it
    internal static IEnumerable<NSView> views(NSView v) => new[] { v }.Concat(v.Subviews.SelectMany(views));

    // a user's click on the button with this title (its lines joined by a space) in the window
    internal static void click(NSWindow w, string title) =>
      views(w.ContentView).OfType<NSButton>().First(b => b.Title.Replace("\n", " ") == title).PerformClick(null);

    internal static bool run_until(Func<bool> done)
    {
      for (int i = 0; i < 100 && !done(); i++)
        NSRunLoop.Main.RunUntil(NSDate.Now.AddSeconds(0.1));
      return done();
    }

    [Fact]
    public void Start_ListsTheFoldersOfSyncDatAndQuitSaves()
    {
      string lcl = dir("a", "a.txt"), rmt = dir("b");
      File.WriteAllText(Path.Combine(work, "sync.dat"), new Folder { lclpath = lcl, rem_url = rmt }.tofile() + "\n");
      int rows = -1;
      string shown = null;
      NSApplication app = NSApplication.SharedApplication;
      app.Delegate = new AppDelegate();
      app.BeginInvokeOnMainThread(() =>
      {
        var folders = (FoldersWindowController)app.KeyWindow.WindowController;
        var table = (NSTableView)get(folders, "myTableView");
        var rows_of = (FoldersWindowController.TableViewDataSource)table.DataSource;
        rows = rows_of.NumberOfRowsInTableView(table);
        shown = rows_of.ObjectValueForTableColumn(table, new NSTableColumn("folder"), 0).ToString();
        // the status menu's Quit
        NSMenu menu = ((NSStatusItem)get(get(isyncu.GC.SharedInstance(), "status"), "_statusItem")).Menu;
        menu.PerformActionForItem(Enumerable.Range(0, menu.Count).Single(i => menu.ItemAt(i).Title == "Quit ISyncU"));
      });
      NSApplication.Main(new string[0]);

      Assert.Equal(1, rows);
      Assert.Equal(lcl, shown);
      Assert.True(clib.is_exit());
      Assert.Equal(lcl, Folder.fromstring(File.ReadAllLines(Path.Combine(work, "sync.dat")).Single()).lclpath);
    }

    [Fact]
    public void AddNetworkRule_AfterTheLicenceAgreeIsListedAndSaved()
    {
      synclib.Sync.load(clib.work("sync.dat"));
      string lcl = dir("lcl", "one.txt"), target = dir("target");
      isyncu.GC.SharedInstance().show_addfolder();
      var settings = (SettingsWindowController)NSApplication.SharedApplication.KeyWindow.WindowController;
      click(settings.Window, "To Local or Network Drive");
      // not agreed yet: the licence comes first, then the editor of the chosen kind
      var licence = Assert.IsType<LicenceViewController>(get(settings, "wiz_vc"));
      var page = (MonoMac.WebKit.WebView)get(licence, "LicenseWebView");
      Assert.True(run_until(() => page.MainFrame.DomDocument != null));
      Assert.Contains("End User License Agreement", page.MainFrame.DomDocument.DocumentElement.TextContent);
      click(settings.Window, "Agree");
      Assert.True(File.Exists(Path.Combine(work, "agree.done")));
      var editor = Assert.IsType<SettingsManyController>(get(settings, "wiz_vc"));
      Assert.Equal(AddType.network, editor.add_type);

      ((NSTextField)get(editor, "LPathInput")).TypeText(lcl);
      Assert.Equal("/lcl", ((NSTextField)get(editor, "RPathInput")).StringValue);
      ((NSTextField)get(editor, "RPathInput")).TypeText(target);
      click(settings.Window, "Save");

      Assert.True(run_until(() => synclib.Sync.list.Count == 1));
      Assert.False(settings.Window.IsVisible);
      Folder saved = Folder.fromstring(File.ReadAllLines(Path.Combine(work, "sync.dat")).Single());
      Assert.Equal(lcl, saved.lclpath);
      Assert.Equal(target, saved.url);
      Assert.Equal("", saved.rem_url);
    }

    [Fact]
    public void AddCloudRule_FailedLoginShowsTheReasonAndSavesNothing()
    {
      synclib.Sync.load(clib.work("sync.dat"));
      File.WriteAllText(Path.Combine(work, "agree.done"), "done agree\n");
      var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      l.Start();
      int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      isyncu.GC.SharedInstance().show_addfolder();
      var settings = (SettingsWindowController)NSApplication.SharedApplication.KeyWindow.WindowController;
      click(settings.Window, "Sync Folder to Cloud");
      var editor = Assert.IsType<SettingsManyController>(get(settings, "wiz_vc"));
      Assert.Equal(AddType.folder, editor.add_type);
      ((NSTextField)get(editor, "LPathInput")).TypeText(dir("lcl", "one.txt"));
      ((NSTextField)get(editor, "SvrUrlInput")).TypeText("127.0.0.1:" + port + "/webdav");
      click(settings.Window, "Save");

      var status = (NSTextField)get(editor, "StatusLabel");
      Assert.True(run_until(() => status.StringValue.StartsWith("Connection failed")));
      Assert.Equal(NSColor.Red, status.TextColor);
      Assert.Empty(synclib.Sync.list);
      Assert.False(File.Exists(Path.Combine(work, "sync.dat")));
      Assert.True(settings.Window.IsVisible);
    }
  }
}
