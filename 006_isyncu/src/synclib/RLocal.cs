using System;
using System.IO;
using FenneRo;

namespace synclib
{
  /// <summary>
  /// Remote on a local, mapped or mounted folder (f.url is its path). Remote paths are relative
  /// to it and come URL-encoded, as for WebDAV.
  /// </summary>
  internal class RLocal : Traffic, Iface
  {
    private Folder f;

    public RLocal(Folder f)
    {
      this.f = f;
    }

    string full(string rmtpath)
    {
      return f.url.path_add(clib.url_decode(rmtpath));
    }

    public int max_qued() { return 8; }
    public string get_locktoken() { return ""; }
    public bool lock_exclusive(out string result) { result = ""; return true; }
    public bool unlock(string rmtpath, out string result) { result = ""; return true; }
    public void cleanup() { }

    /// <summary>
    /// Copies src to dest through a temporary file, telling prog each chunk; a size other than
    /// sizewanted (when above 0) fails.
    /// </summary>
    static bool copy(string src, string dest, out string reason, WebDavRequest.Progress prog, long sizewanted)
    {
      string tmp = dest + clib.isyncu_temp();
      long done = 0;
      try
      {
        clib.create_path_if(dest);
        using (FileStream input = File.Open(src, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (FileStream output = File.Create(tmp))
        {
          byte[] buf = new byte[65536];
          int len;
          while ((len = input.Read(buf, 0, buf.Length)) > 0)
          {
            output.Write(buf, 0, len);
            done += len;
            if (prog != null && !prog(len)) throw new IOException("cancelled");
            if (clib.is_exit()) throw new IOException("exit");
          }
        }
        if (sizewanted > 0 && sizewanted != clib.file_size(tmp)) throw new IOException("wrong size " + clib.file_size(tmp));
        if (File.Exists(dest)) File.Delete(dest);
        File.Move(tmp, dest);
        reason = "ok";
        return true;
      }
      catch (Exception e)
      {
        reason = e.Message;
        if (e is FileNotFoundException || e is DirectoryNotFoundException) reason = "(404) " + reason;
        try { File.Delete(tmp); } catch (Exception) { }
        if (prog != null) prog(-done);
        return false;
      }
    }

    public bool upload(string lclpath, string rmtpath, out string reason, WebDavRequest.Progress prog)
    {
      bool ok = copy(lclpath, full(rmtpath), out reason, prog, 0);
      tot_out += clib.file_size(lclpath);
      return ok;
    }

    public bool download(string rmtpath, string lclpath, out string reason, Folder f, WebDavRequest.Progress prog, long sizewanted)
    {
      bool ok = copy(full(rmtpath), lclpath, out reason, prog, sizewanted);
      tot_in += clib.file_size(lclpath);
      return ok;
    }

    public bool delete(string rmtpath, out string result)
    {
      string path = full(rmtpath);
      result = "ok";
      try
      {
        if (!File.Exists(path))
        {
          result = "(404) not found " + path;
          return false;
        }
        File.Delete(path);
        return true;
      }
      catch (Exception e)
      {
        result = e.Message;
        return false;
      }
    }

    public bool MakeDirectory(string rmtpath, out string result)
    {
      result = "ok";
      try
      {
        Directory.CreateDirectory(full(rmtpath));
        return true;
      }
      catch (Exception e)
      {
        result = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Removes the folder with what is left in it, as a WebDAV DELETE does.
    /// </summary>
    public bool rmdir(string rmtpath, out string result)
    {
      result = "ok";
      try
      {
        Directory.Delete(full(rmtpath), true);
        return true;
      }
      catch (Exception e)
      {
        result = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Moves a file or folder, replacing a file already at the new path.
    /// </summary>
    public bool rename(string rmtpath, string newpath, out string result)
    {
      string from = full(rmtpath);
      string to = full(newpath);
      result = "ok";
      try
      {
        clib.create_path_if(to);
        if (Directory.Exists(from)) Directory.Move(from, to);
        else
        {
          if (File.Exists(to)) File.Delete(to);
          File.Move(from, to);
        }
        return true;
      }
      catch (Exception e)
      {
        result = e.Message;
        return false;
      }
    }

    public bool set_date(string rmtpath, DateTime dt, out string reason)
    {
      reason = "ok";
      try
      {
        File.SetLastWriteTime(full(rmtpath), dt);
        return true;
      }
      catch (Exception e)
      {
        reason = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Depth 0 gives the path itself named "this"; deeper gives everything below it (one level
    /// when listing folders). A missing path is an empty, successful scan; a missing remote
    /// folder (e.g. an unplugged drive) fails.
    /// </summary>
    public Tree Scan(string path, out bool scanok, bool deeper, bool list_folders)
    {
      Tree t = new Tree();
      scanok = Directory.Exists(f.url);
      if (!scanok)
      {
        f.log("local remote: folder {0} not found", f.url);
        return t;
      }
      string p = clib.trim_trailing(full(path), "/");
      if (!deeper)
      {
        if (File.Exists(p)) t.add("this", new FileInfo(p), false);
        else if (Directory.Exists(p)) t.add("this", new DirectoryInfo(p), true);
        return t;
      }
      if (Directory.Exists(p)) Local.scan_dir(t, new DirectoryInfo(p), "", list_folders ? 1 : -1);
      return t;
    }
  }
}
