using System;
using System.IO;
using System.Text;
using FenneRo;

namespace synclib
{
  /// <summary>
  /// One synced folder: its settings (one line in sync.dat), counters, state and event log.
  /// </summary>
  public class Folder
  {
    public enum AskResult { ok, retry, none }

    // settings, saved by tofile
    public string rem_url = "";
    public string rem_path = "";
    public string user = "";
    public string pass = "";
    public string lclpath = "";
    public string exclude = "";
    public bool local_only;
    public bool send_only;
    public bool is_backintime;
    public bool is_pause;
    public int display_order;

    // run state
    public bool busy, needsync, check_remote, remove, stop_sync, path_missing, fix_gui, done_purge;
    public int nbad, nuploaded, ndownloaded, nlcldel, nrmtdel, nrmtrename, nqued, npoolup, npooldown, nfiles, fix_count;
    public long size, tosync, was, total_in, total_out, retry_seconds;
    public DateTime last_sync = DateTime.MinValue, last_remote = DateTime.MinValue, last_success = DateTime.MinValue, start = DateTime.Now;
    public FState fstate = FState.unknown;
    public OldIdx oldlcl, oldrmt, uploading, downloading;
    public Tree ask_delete;
    public AskResult ask_result = AskResult.none;
    string state = "";

    /// <summary>
    /// Base of every remote call: the server URL (or remote folder) and the path on it.
    /// </summary>
    public string url
    {
      get { return rem_url.path_add(rem_path); }
    }

    /// <summary>
    /// Server path of the folder relative to url, which already holds it.
    /// </summary>
    public string svrpath_none()
    {
      return "";
    }

    public bool is_ftp()
    {
      return url.ToLower().StartsWith("ftp:");
    }

    public bool is_webdav()
    {
      string u = url.ToLower();
      return u.StartsWith("http:") || u.StartsWith("https:");
    }

    public string tofile()
    {
      return string.Format("url:{0}~path:{1}~user:{2}~pass:{3}~lcl:{4}~exclude:{5}~local_only:{6}~send_only:{7}~backintime:{8}~pause:{9}~order:{10}~",
        clib.simple_encode(rem_url), clib.simple_encode(rem_path), clib.simple_encode(user), clib.simple_encode(pass),
        clib.simple_encode(lclpath), clib.simple_encode(exclude), local_only, send_only, is_backintime, is_pause, display_order);
    }

    /// <summary>
    /// Reads a line written by tofile; null when it holds no local path.
    /// </summary>
    public static Folder fromstring(string line)
    {
      Folder f = new Folder();
      foreach (string s in line.Split("~\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
      {
        int c = s.IndexOf(':');
        if (c < 0) continue;
        string v = s.Substring(c + 1);
        switch (s.Substring(0, c))
        {
          case "url": f.rem_url = clib.simple_decode(v); break;
          case "path": f.rem_path = clib.simple_decode(v); break;
          case "user": f.user = clib.simple_decode(v); break;
          case "pass": f.pass = clib.simple_decode(v); break;
          case "lcl": f.lclpath = clib.simple_decode(v); break;
          case "exclude": f.exclude = clib.simple_decode(v); break;
          case "local_only": f.local_only = v == "True"; break;
          case "send_only": f.send_only = v == "True"; break;
          case "backintime": f.is_backintime = v == "True"; break;
          case "pause": f.is_pause = v == "True"; break;
          case "order": f.display_order = (int)clib.atol(v); break;
        }
      }
      if (f.lclpath.Length == 0) return null;
      return f;
    }

    public string logfile()
    {
      return clib.log_file("folder_" + clib.path_encode(url) + ".log");
    }

    /// <summary>
    /// Adds a line to this folder's event log and to the debug log.
    /// </summary>
    public void log(string fmt, params object[] args)
    {
      string s = fmt;
      if (args != null && args.Length > 0)
      {
        try { s = string.Format(fmt, args); }
        catch (FormatException) { }
      }
      clib.imsg("folder {0}: {1}", lclpath, s);
      lock (this)
      {
        try
        {
          File.AppendAllText(logfile(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + s + "\r\n");
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Keeps the event log short: over 1 MB only its last 100 kB stay.
    /// </summary>
    public void purge()
    {
      lock (this)
      {
        try
        {
          if (clib.file_size(logfile()) > 1000000)
            File.WriteAllText(logfile(), clib.tail(logfile(), 100000));
        }
        catch (Exception)
        {
        }
      }
    }

    public void set_state(string s)
    {
      if (s != state) fix_gui = true;
      state = s;
    }

    public string get_state()
    {
      return state;
    }

    /// <summary>
    /// Transfer progress: x bytes moved (negative undoes a failed transfer). False asks the
    /// transfer to stop.
    /// </summary>
    public bool progress(long x)
    {
      lock (this)
      {
        tosync -= x;
        if (tosync < 0) tosync = 0;
      }
      fix_gui = true;
      return !(stop_sync || clib.is_exit() || remove);
    }

    /// <summary>
    /// Bytes per second since this sync started, e.g. "12.5k".
    /// </summary>
    public string speed()
    {
      double secs = DateTime.Now.Subtract(start).TotalSeconds;
      if (secs < 1) secs = 1;
      return clib.nice_n((long)((was - tosync) / secs));
    }

    public void update_stats(Iface r)
    {
      total_in += r.get_total_in();
      total_out += r.get_total_out();
      fix_gui = true;
    }

    public void set_totals(Tree t)
    {
      nfiles = t.exclude_folders().count();
      size = t.total_size();
    }
  }
}
