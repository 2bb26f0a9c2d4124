using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenneRo;
using isyncu.UI;
using synclib;
using Xunit;

namespace Sync.Tests
{
  public partial class FormsTests
  {
    [Fact]
    public void SecondStart_OnTheSameHomeEndsItselfWhileTheFirstKeepsSyncing()
    {
      string lcl = dir("lcl", "a.txt"), target = dir("target"), config = Path.Combine(work, "config.dat");
      File.WriteAllText(config, "paused=false\r\n");
      start(new Folder { lclpath = lcl, rem_url = target });
      main.WindowState = FormWindowState.Normal;
      main.Show();
      Folder f = synclib.Sync.list[0];
      Assert.True(wait_for(() => File.Exists(Path.Combine(target, "a.txt")) && !f.busy));
      // the same program started again as its own process, on the same config folder and display
      Process second = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "isyncu.exe") + "\"") { UseShellExecute = false });
      try
      {
        Assert.True(second.WaitForExit(20000));
      }
      finally
      {
        if (!second.HasExited) second.Kill();
      }
      Assert.Contains("Unable to get main.lock - so exiting", File.ReadAllText(Path.Combine(work, "imsg.log")));
      // the running copy's settings stay as they were
      Assert.Equal("paused=false\r\n", File.ReadAllText(config));
      File.WriteAllText(Path.Combine(lcl, "b.txt"), "b");
      ((Button)main.Controls["m_sync"]).PerformClick();
      Assert.True(wait_for(() => File.Exists(Path.Combine(target, "b.txt"))));
      Assert.False(main.IsDisposed);
    }

    [Fact]
    public void ExploreFolder_ThatCannotBeOpenedTellsTheUserAndKeepsRunning()
    {
      start(new Folder { lclpath = dir("lcl"), rem_url = dir("target") });
      bool told = false;
      Timer t = new Timer { Interval = 50 };
      t.Tick += (s, e) =>
      {
        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
        if (box == null) return;
        t.Stop();
        told = true;
        box.Close();
      };
      t.Start();
      right_click(0);
      click(main, "exploreFolderToolStripMenuItem");
      Assert.True(told);
    }

    [Fact]
    public void Missing_StopShutdownClosesTheDialogAndShutsDown()
    {
      start(new Folder { lclpath = Path.Combine(root, "gone"), rem_url = dir("target") });
      bool left_open = false;
      answer<Missing>(d =>
      {
        ((Button)d.Controls["shutdown"]).PerformClick();
        // a dialog still open later is closed here only so that the test ends
        Timer t = new Timer { Interval = 3000 };
        t.Tick += (s, e) =>
        {
          t.Stop();
          if (d.Visible) { left_open = true; d.Close(); }
        };
        t.Start();
      });
      main.WindowState = FormWindowState.Normal;
      main.Show();
      Assert.True(wait_for(() => main.IsDisposed));
      Assert.False(left_open);
      Assert.True(clib.is_exit());
    }
  }
}
