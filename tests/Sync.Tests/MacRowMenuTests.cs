using System.IO;
using System.Linq;
using FenneRo;
using isyncu;
using MonoMac.AppKit;
using synclib;
using Xunit;

namespace Sync.Tests
{
  /// <summary>
  /// The macOS program's folder table: a row the user clicks is the one its menu's actions act on.
  /// </summary>
  public class MacRowMenuTests : ConfigFolder, System.IDisposable
  {
    public MacRowMenuTests()
    {
      Ini.do_set(En.paused, false);
    }

    public void Dispose()
    {
      MacUITests.stop();
      Directory.Delete(root, true);
    }

    [Fact]
    public void ClickedRow_DeleteFromItsMenuMarksThatFolderOnly()
    {
      string a = dir("a", "a.txt"), b = dir("b", "b.txt"), rmt = dir("r");
      File.WriteAllLines(Path.Combine(work, "sync.dat"), new[] { new Folder { lclpath = a, rem_url = rmt }.tofile(), new Folder { lclpath = b, rem_url = rmt }.tofile() });
      string clicked = null;
      Folder[] shown = null;
      NSApplication app = NSApplication.SharedApplication;
      app.Delegate = new AppDelegate();
      app.BeginInvokeOnMainThread(() =>
      {
        var folders = (FoldersWindowController)app.KeyWindow.WindowController;
        var table = MacUITests.views(folders.Window.ContentView).OfType<NSTableView>().Single();
        shown = synclib.Sync.list.ToArray();
        clicked = ((FoldersWindowController.TableViewDataSource)table.DataSource).ObjectValueForTableColumn(table, new NSTableColumn("folder"), 1).ToString();
        table.ClickRow(1);
        // the alert asking to delete answers with its first button, Delete
        table.Menu.PerformActionForItem(Enumerable.Range(0, table.Menu.Count).Single(i => table.Menu.ItemAt(i).Title == "Delete from list to sync"));
        app.BeginInvokeOnMainThread(() => app.Terminate(null));
      });
      NSApplication.Main(new string[0]);

      Assert.Equal(2, shown.Length);
      Assert.Equal(new[] { clicked }, shown.Where(f => f.remove).Select(f => f.lclpath));
    }
  }
}
