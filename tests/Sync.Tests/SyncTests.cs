using System;
using System.IO;
using System.Threading;
using FenneRo;
using synclib;
using Xunit;

namespace Sync.Tests
{
  /// <summary>
  /// Folders synced through synclib.Sync as the program drives it: a folder is added, then one
  /// sync runs (Sync.start_all + sync_folder_thread).
  /// </summary>
  public partial class SyncTests : IDisposable
  {
    readonly string root = Path.Combine(Path.GetTempPath(), "synctest_" + Guid.NewGuid().ToString("N"));
    readonly string lcl, rmt;
    static readonly DateTime T = DateTime.Today.AddHours(-20);

    public SyncTests()
    {
      string work = Path.Combine(root, "work");
      lcl = Path.Combine(root, "lcl");
      rmt = Path.Combine(root, "rmt");
      Directory.CreateDirectory(work);
      Directory.CreateDirectory(lcl);
      Directory.CreateDirectory(rmt);
      clib.set_work(work);
      clib.set_log(work);
      clib.set_tmp(work);
      Ini.init(clib.work("config.dat"));
      Ini.do_set(En.paused, false);
      // no main form here to answer the Changes dialog that Sync raises before local deletes
      Ini.do_set(En.automodify, true);
      synclib.Sync.list.Clear();
      synclib.Sync.load(clib.work("sync.dat"));
      synclib.Sync.is_online = true;
    }

    public void Dispose()
    {
      clib.imsg_flush();
      Directory.Delete(root, true);
    }

    // as the program's add-folder handlers do
    Folder add(string rem_url, string rem_path, string user = "", string pass = "")
    {
      Folder f = new Folder { rem_url = rem_url, rem_path = rem_path, lclpath = lcl, user = user, pass = pass };
      synclib.Sync.clean(f);
      synclib.Sync.add(f);
      synclib.Sync.save();
      return f;
    }

    static void sync(Folder f)
    {
      synclib.Sync.start_all();
      synclib.Sync.sync_folder_thread(f);
    }

    static void write(string path, string text, DateTime when)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, text);
      File.SetLastWriteTime(path, when);
    }

    static string read(string path)
    {
      return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>
    /// Local new files (one in a new folder) go up, the remote's come down, with their date.
    /// </summary>
    void first_sync(Folder f, string rdir)
    {
      write(lcl + "/l.txt", "local", T);
      write(lcl + "/ls/x.txt", "local x", T);
      write(rdir + "/sub/r 1.txt", "remote", T);
      sync(f);
      Assert.Equal(FState.good, f.fstate);
      Assert.Equal("local", read(rdir + "/l.txt"));
      Assert.Equal("local x", read(rdir + "/ls/x.txt"));
      Assert.Equal("remote", read(lcl + "/sub/r 1.txt"));
      Assert.Equal(T, File.GetLastWriteTime(lcl + "/sub/r 1.txt"));
    }

    [Fact]
    public void LocalRemote_FirstSyncExchangesNewFiles()
    {
      first_sync(add("", rmt), rmt);
    }

    [Fact]
    public void LocalRemote_ChangesAndDeletesFollowTheIndexes()
    {
      Folder f = add("", rmt);
      foreach (string n in new[] { "a", "b", "c", "d" }) write(lcl + "/" + n + ".txt", n, T);
      sync(f);
      Assert.Equal("d", read(rmt + "/d.txt"));

      write(rmt + "/a.txt", "a remote", T.AddHours(1));
      write(lcl + "/b.txt", "b local", T.AddHours(1));
      File.Delete(lcl + "/c.txt");
      File.Delete(rmt + "/d.txt");
      sync(f);
      Assert.Equal(FState.good, f.fstate);
      Assert.Equal("a remote", read(lcl + "/a.txt"));
      Assert.Equal("b local", read(rmt + "/b.txt"));
      Assert.False(File.Exists(rmt + "/c.txt"));
      Assert.False(File.Exists(lcl + "/d.txt"));
    }

    [Fact]
    public void LocalRemote_ConflictKeepsBothCopies()
    {
      Folder f = add("", rmt);
      write(lcl + "/a.txt", "a", T);
      write(lcl + "/b.txt", "b", T);
      sync(f);

      // a: the server's copy is newer; b: the local one is
      write(lcl + "/a.txt", "a local", T.AddHours(1));
      write(rmt + "/a.txt", "a remote, longer", T.AddHours(2));
      write(lcl + "/b.txt", "b local, longer", T.AddHours(2));
      write(rmt + "/b.txt", "b remote", T.AddHours(1));
      sync(f);
      string a_lcl = "/a.txt_ISYNC_LCL_" + T.AddHours(2).ToString("yyyy_MMM_dd_hh_mm");
      string b_rmt = "/b.txt_ISYNC_RMT_" + T.AddHours(2).ToString("yyyy_MMM_dd_hh_mm");
      foreach (string side in new[] { lcl, rmt })
      {
        Assert.Equal("a remote, longer", read(side + "/a.txt"));
        Assert.Equal("a local", read(side + a_lcl));
        Assert.Equal("b local, longer", read(side + "/b.txt"));
        Assert.Equal("b remote", read(side + b_rmt));
      }
    }

    [Fact]
    public void LocalRemote_DownloadThatFailsInThePoolEndsTheSync()
    {
      Folder f = add("", rmt);
      write(rmt + "/a.txt", "a", T);
      sync(f);
      // the local file is replaced by a folder of the same name, and the server's copy changes
      File.Delete(lcl + "/a.txt");
      Directory.CreateDirectory(lcl + "/a.txt");
      write(rmt + "/a.txt", "a remote", T.AddHours(1));
      // as the sync loop starts it: in the pool, the folder busy until the sync ends
      synclib.Sync.start_all();
      synclib.Sync.sync_folder(f);
      for (int i = 0; i < 300 && f.busy; i++) Thread.Sleep(100);
      Assert.False(f.busy);
      Assert.Equal(FState.bad, f.fstate);
      Assert.True(Directory.Exists(lcl + "/a.txt"));
    }

    [Fact]
    public void Paused_DoesNotSync()
    {
      Ini.do_set(En.paused, true);
      Folder f = add("", rmt);
      write(lcl + "/p.txt", "p", T);
      sync(f);
      Assert.False(File.Exists(rmt + "/p.txt"));
      Assert.Equal("Paused", f.get_state());
    }

    [Fact]
    public void SyncDat_RoundTripsAndRemovingAFolderErasesItsIndexes()
    {
      Folder f = add("", rmt, "me", "p~a:s s");
      f.exclude = "*.tmp";
      f.send_only = true;
      synclib.Sync.save();
      synclib.Sync.list.Clear();
      synclib.Sync.load(clib.work("sync.dat"));
      Folder g = Assert.Single(synclib.Sync.list);
      Assert.Equal(f.tofile(), g.tofile());
      Assert.Equal(rmt, g.url);
      Assert.Equal("p~a:s s", g.pass);
      Assert.True(g.send_only);

      write(lcl + "/k.txt", "k", T);
      write(lcl + "/k.tmp", "excluded", T);
      sync(g);
      Assert.Equal("k", read(rmt + "/k.txt"));
      Assert.False(File.Exists(rmt + "/k.tmp"));
      string idx = OldIdx.folder_to_file_raw(g.url, "lcl", g.user);
      Assert.True(File.Exists(idx));

      g.remove = true;
      synclib.Sync.sync_do();
      Assert.Empty(synclib.Sync.list);
      Assert.False(File.Exists(idx));
      Assert.False(File.Exists(OldIdx.folder_to_file_raw(g.url, "rmt", g.user)));
      Assert.Equal("", File.ReadAllText(clib.work("sync.dat")));
      Assert.True(File.Exists(lcl + "/k.txt"));
    }

    [Fact]
    public void WebDav_RunTestAndFirstSync()
    {
      using (Peer dav = Peer.Dav("u", "pw"))
      {
        string reason;
        Folder bad = new Folder { rem_url = "http://127.0.0.1:" + dav.Port, rem_path = "/dav", user = "u", pass = "wrong" };
        Assert.False(synclib.Sync.run_test(bad, out reason));
        Assert.Contains("401", reason);

        Folder f = add("http://127.0.0.1:" + dav.Port, "/dav", "u", "pw");
        Assert.True(synclib.Sync.run_test(f, out reason), reason);
        first_sync(f, dav.Dir + "/www/dav");
      }
    }

    [Fact]
    public void WebDav_CancelledDownloadLeavesTheLocalFileAsItWas()
    {
      using (Peer dav = Peer.Dav("u", "pw"))
      {
        write(dav.Dir + "/www/dav/a.txt", new string('r', 5000), T);
        write(lcl + "/a.txt", "local", T);
        string reason;
        // the size is not known, and the progress callback cancels at the first chunk
        Assert.False(WebDavRequest.get_file("http://127.0.0.1:" + dav.Port + "/dav/a.txt", lcl + "/a.txt", "u", "pw", out reason, n => false, 0));
        Assert.Equal("local", read(lcl + "/a.txt"));
      }
    }

    [Fact]
    public void Ftp_FirstSync()
    {
      using (Peer ftp = Peer.Ftp("u", "pw"))
      {
        Directory.CreateDirectory(ftp.Dir + "/data");
        Folder f = add("ftp://127.0.0.1:" + ftp.Port, "/data", "u", "pw");
        first_sync(f, ftp.Dir + "/data");
        // the server keeps the uploaded file's date, so the next sync finds nothing to move
        Assert.Equal(T, File.GetLastWriteTime(ftp.Dir + "/data/l.txt"));
        sync(f);
        Assert.Equal(0, f.nuploaded + f.ndownloaded + f.nbad);
      }
    }
  }
}
