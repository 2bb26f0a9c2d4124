using System;
using System.IO;
using FenneRo;
using FluentFTP;
using FluentFTP.Exceptions;

namespace synclib
{
  /// <summary>
  /// Remote on an FTP server, f.url being ftp://host[:port]/path. Remote paths are relative to
  /// that path and come URL-encoded, as for WebDAV. One control connection, used by one call at
  /// a time.
  /// </summary>
  internal class FtpRmt : Traffic, Iface
  {
    private Folder f;
    private FtpClient client;
    private string root;

    public FtpRmt(Folder f)
    {
      this.f = f;
      Uri u = new Uri(f.url);
      root = clib.trim_trailing(clib.url_decode(u.AbsolutePath), "/");
      FtpConfig cfg = new FtpConfig();
      cfg.TimeConversion = FtpDate.LocalTime;
      client = new FtpClient(u.Host, f.user, f.pass, u.Port, cfg);
    }

    string full(string rmtpath)
    {
      string p = root.path_add(clib.url_decode(rmtpath));
      return p.StartsWith("/") ? p : "/" + p;
    }

    /// <summary>
    /// Runs one operation on the connection, connecting first when needed. A server refusal
    /// gives its reply code in brackets, e.g. "(550) ...".
    /// </summary>
    bool run(Func<bool> op, out string reason)
    {
      lock (client)
      {
        try
        {
          if (!client.IsConnected) client.Connect();
          reason = "ok";
          return op();
        }
        catch (Exception e)
        {
          reason = e.Message;
          if (e is FtpCommandException) reason = "(" + ((FtpCommandException)e).CompletionCode + ") " + e.Message;
          else if (e.InnerException != null) reason += " " + e.InnerException.Message;
          clib.imsg("ftp: failed {0}", reason);
          return false;
        }
      }
    }

    public int max_qued() { return 1; }
    public string get_locktoken() { return ""; }
    public bool lock_exclusive(out string result) { result = ""; return true; }
    public bool unlock(string rmtpath, out string result) { result = ""; return true; }

    public void cleanup()
    {
      lock (client)
      {
        client.Dispose();
      }
    }

    /// <summary>
    /// FluentFTP reports running totals; the folder's progress wants each step.
    /// </summary>
    static Action<FtpProgress> stepper(WebDavRequest.Progress prog, long[] done)
    {
      return p =>
      {
        long step = p.TransferredBytes - done[0];
        done[0] = p.TransferredBytes;
        if (prog != null && step > 0) prog(step);
      };
    }

    public bool upload(string lclpath, string rmtpath, out string reason, WebDavRequest.Progress prog)
    {
      long[] done = { 0 };
      string path = full(rmtpath);
      clib.imsg("ftp: put {0} to {1}", lclpath, path);
      bool ok = run(() => client.UploadFile(lclpath, path, FtpRemoteExists.Overwrite, true, FtpVerify.None, stepper(prog, done)) == FtpStatus.Success, out reason);
      tot_out += clib.file_size(lclpath);
      if (!ok && prog != null) prog(-done[0]);
      return ok;
    }

    /// <summary>
    /// Gets the file through a temporary file; a size other than sizewanted (when above 0)
    /// fails and leaves lclpath as it was.
    /// </summary>
    public bool download(string rmtpath, string lclpath, out string reason, Folder f, WebDavRequest.Progress prog, long sizewanted)
    {
      long[] done = { 0 };
      string path = full(rmtpath);
      string tmp = lclpath + clib.isyncu_temp();
      clib.imsg("ftp: get {0} to {1}", path, lclpath);
      clib.create_path_if(lclpath);
      bool ok = run(() => client.DownloadFile(tmp, path, FtpLocalExists.Overwrite, FtpVerify.None, stepper(prog, done)) == FtpStatus.Success, out reason);
      tot_in += clib.file_size(tmp);
      if (ok && sizewanted > 0 && sizewanted != clib.file_size(tmp))
      {
        reason = "wrong size " + clib.file_size(tmp);
        ok = false;
      }
      if (ok)
      {
        File.Delete(lclpath);
        File.Move(tmp, lclpath);
      }
      else
      {
        File.Delete(tmp);
        if (prog != null) prog(-done[0]);
      }
      return ok;
    }

    public bool delete(string rmtpath, out string result)
    {
      string path = full(rmtpath);
      bool found = true;
      bool ok = run(() =>
      {
        found = client.FileExists(path);
        if (found) client.DeleteFile(path);
        return found;
      }, out result);
      if (!found) result = "(404) not found " + path;
      return ok;
    }

    public bool MakeDirectory(string rmtpath, out string result)
    {
      string path = full(rmtpath);
      return run(() => { client.CreateDirectory(path, true); return true; }, out result);
    }

    public bool rmdir(string rmtpath, out string result)
    {
      string path = full(rmtpath);
      return run(() => { client.DeleteDirectory(path); return true; }, out result);
    }

    /// <summary>
    /// Moves a file or folder, making the new parent folders and replacing what is there.
    /// </summary>
    public bool rename(string rmtpath, string newpath, out string result)
    {
      string from = full(rmtpath);
      string to = full(newpath);
      return run(() =>
      {
        string parent = to.path_only();
        if (parent.Length > 0 && !client.DirectoryExists(parent)) client.CreateDirectory(parent, true);
        if (client.DirectoryExists(from)) return client.MoveDirectory(from, to, FtpRemoteExists.Overwrite);
        return client.MoveFile(from, to, FtpRemoteExists.Overwrite);
      }, out result);
    }

    public bool set_date(string rmtpath, DateTime dt, out string reason)
    {
      string path = full(rmtpath);
      return run(() => { client.SetModifiedTime(path, dt); return true; }, out reason);
    }

    /// <summary>
    /// Depth 0 gives the path itself named "this"; deeper lists everything below it (one level
    /// when listing folders). A missing path is an empty, successful scan; no connection or
    /// login fails it.
    /// </summary>
    public Tree Scan(string path, out bool scanok, bool deeper, bool list_folders)
    {
      Tree t = new Tree();
      string reason;
      string p = full(clib.trim_trailing(path, "/"));
      scanok = run(() =>
      {
        if (!deeper)
        {
          FtpListItem it = client.GetObjectInfo(p);
          if (it != null) t.add(new Finfo("this", it.Modified, it.Size, it.Type == FtpObjectType.Directory));
          return true;
        }
        if (!client.DirectoryExists(p)) return true;
        string start = clib.trim_trailing(p, "/");
        foreach (FtpListItem it in client.GetListing(p, list_folders ? FtpListOption.Auto : FtpListOption.Recursive))
        {
          if (!it.FullName.StartsWith(start + "/")) continue;
          bool isfolder = it.Type == FtpObjectType.Directory;
          t.add(new Finfo(it.FullName.Substring(start.Length), it.Modified, isfolder ? 0 : it.Size, isfolder));
        }
        return true;
      }, out reason);
      if (!scanok) f.log("ftp: scan of {0} failed {1}", p, reason);
      return t;
    }
  }
}
