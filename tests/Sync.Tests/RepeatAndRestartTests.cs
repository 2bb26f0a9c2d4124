using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FenneRo;
using isyncu;
using isyncu.UI;
using MonoMac.AppKit;
using synclib;
using Xunit;

namespace Sync.Tests
{
  public partial class SyncTests
  {
    [Fact]
    public void WebDav_TwentySyncsInARowAllSucceed()
    {
      using (Peer dav = Peer.Dav("u", "pw"))
      {
        Folder f = add("http://127.0.0.1:" + dav.Port, "/dav", "u", "pw");
        for (int i = 0; i < 20; i++)
        {
          write(lcl + "/" + i + ".txt", "n" + i, T);
          sync(f);
          Assert.Equal("n" + i, read(dav.Dir + "/www/dav/" + i + ".txt"));
        }
      }
    }
  }

  public partial class FormsTests
  {
    [Fact]
    public void License_DeclinedIsAskedAgainOnTheNextStart()
    {
      main = new Mainform();
      for (int run = 0; ; run++)
      {
        bool asked = false;
        answer<License>(d =>
        {
          asked = true;
          ((Button)get(d, "cancel")).PerformClick();
        });
        main.Show();
        Assert.True(wait_for(() => !main.Visible));
        Assert.True(asked);
        if (run == 1) break;
        // the next start is a new process: the first one's lock and flags are gone
        main.Dispose();
        Thread.Sleep(1200);
        ((Stream)typeof(Mainform).GetField("iStream", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Dispose();
        clear_flags();
        main = new Mainform();
      }
      Misc.set_startup(false);
    }

    [Fact]
    public void Missing_RedownloadBringsTheServersFilesBack()
    {
      string lcl = dir("lcl", "a.txt"), target = dir("target");
      start(new Folder { lclpath = lcl, rem_url = target });
      Folder f = synclib.Sync.list[0];
      Assert.True(wait_for(() => File.Exists(Path.Combine(target, "a.txt")) && !f.busy));
      Directory.Delete(lcl, true);
      answer<isyncu.UI.Missing>(d => ((Button)get(d, "redownload")).PerformClick());
      // the folder's own Sync Now: the missing folder is found and the dialog answered
      right_click(0);
      click(main, "syncNowToolStripMenuItem1");
      Assert.True(wait_for(() => File.Exists(Path.Combine(lcl, "a.txt"))));
    }
  }

  public partial class MacUITests
  {
    [Fact]
    public void AddedRule_AppearsInTheFoldersWindow()
    {
      File.WriteAllText(Path.Combine(work, "agree.done"), "done agree\n");
      string lcl = dir("lcl", "one.txt"), target = dir("target");
      AppDelegate app = new AppDelegate();
      app.FinishedLaunching(null);
      var folders = (FoldersWindowController)NSApplication.SharedApplication.KeyWindow.WindowController;
      var table = (NSTableView)get(folders, "myTableView");
      isyncu.GC.SharedInstance().show_addfolder();
      var settings = (SettingsWindowController)NSApplication.SharedApplication.KeyWindow.WindowController;
      click(settings.Window, "To Local or Network Drive");
      var editor = (SettingsManyController)get(settings, "wiz_vc");
      ((NSTextField)get(editor, "LPathInput")).TypeText(lcl);
      ((NSTextField)get(editor, "RPathInput")).TypeText(target);
      click(settings.Window, "Save");
      try
      {
        Assert.True(run_until(() => ((FoldersWindowController.TableViewDataSource)table.DataSource).NumberOfRowsInTableView(table) == 1));
      }
      finally
      {
        app.WillTerminate(null);
      }
    }
  }
}
