using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace FenneRo
{
  /// <summary>
  /// Shared helpers: the work, log and temp folders, the debug log (imsg.log), the shutdown flags,
  /// and path, URL, number and date helpers.
  /// </summary>
  public static class clib
  {
    static string workdir = ".";
    static string logdir = ".";
    static string tmpdir = ".";
    static volatile bool exit_flag = false;
    static volatile bool shutdown_flag = false;
    static StringBuilder logbuf = new StringBuilder();
    static object loglock = new object();

    public static string Version()
    {
      return "1.0";
    }

    public static string VersionBuild()
    {
      return Version() + ".0";
    }

    // --- folders ---
    public static void set_work(string s) { workdir = s; }
    public static void set_log(string s) { logdir = s; }
    public static void set_tmp(string s) { tmpdir = s; }

    /// <summary>
    /// A path inside the work folder; rel may start with "/".
    /// </summary>
    public static string work(string rel)
    {
      return workdir.path_add(rel);
    }

    /// <summary>
    /// A file shipped beside the program.
    /// </summary>
    public static string app(string name)
    {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
    }

    // --- lifecycle ---
    public static bool is_exit() { return exit_flag; }
    public static void set_exit() { exit_flag = true; }
    public static void start_shutdown() { shutdown_flag = true; }
    public static bool is_start_shutdown() { return shutdown_flag; }

    // --- logging ---
    public static string log_file(string name)
    {
      return logdir.path_add(name);
    }

    public static string imsg_fname()
    {
      return log_file("imsg.log");
    }

    /// <summary>
    /// Creates the log folder and starts a new debug log, keeping the previous one as imsg.old;
    /// what is still buffered at exit is written out then.
    /// </summary>
    public static void init_log_files()
    {
      AppDomain.CurrentDomain.ProcessExit += (s, e) => imsg_flush();
      try
      {
        Directory.CreateDirectory(logdir);
        if (File.Exists(imsg_fname()))
        {
          File.Delete(log_file("imsg.old"));
          File.Move(imsg_fname(), log_file("imsg.old"));
        }
      }
      catch (Exception)
      {
      }
    }

    public static void imsg(string fmt, params object[] args)
    {
      string s = fmt;
      if (args != null && args.Length > 0)
      {
        try { s = string.Format(fmt, args); }
        catch (FormatException) { }
      }
      lock (loglock)
      {
        logbuf.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ').Append(s.TrimEnd('\r', '\n')).Append("\r\n");
        if (logbuf.Length > 100000) imsg_flush();
      }
    }

    public static void imsg_flush()
    {
      lock (loglock)
      {
        if (logbuf.Length == 0) return;
        try
        {
          File.AppendAllText(imsg_fname(), logbuf.ToString());
          logbuf.Clear();
        }
        catch (Exception)
        {
        }
      }
    }

    public static void log_flush() { imsg_flush(); }
    public static void log_idle() { imsg_flush(); }

    /// <summary>
    /// The last n characters of a text file, or "" when it cannot be read.
    /// </summary>
    public static string tail(string file, int n)
    {
      try
      {
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          if (fs.Length > n) fs.Seek(-n, SeekOrigin.End);
          return new StreamReader(fs).ReadToEnd();
        }
      }
      catch (Exception)
      {
        return "";
      }
    }

    // --- strings and paths ---
    public static string trim_trailing(string s, string t)
    {
      if (s == null || t.Length == 0) return s;
      while (s.EndsWith(t)) s = s.Substring(0, s.Length - t.Length);
      return s;
    }

    /// <summary>
    /// The last part of a path, e.g. "/a/b/c.txt" gives "c.txt".
    /// </summary>
    public static string fileonly(string path)
    {
      path = trim_trailing(trim_trailing(path, "/"), "\\");
      int i = path.LastIndexOfAny("/\\".ToCharArray());
      return i < 0 ? path : path.Substring(i + 1);
    }

    /// <summary>
    /// The first folder of a path, e.g. "/a/b/c" gives "/a"; "" when there is none.
    /// </summary>
    public static string pathstart(string path)
    {
      if (path == null) return "";
      string[] parts = path.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length == 0) return "";
      return "/" + parts[0];
    }

    /// <summary>
    /// Makes any text usable as one file name: characters other than letters, digits, '.' and '-'
    /// become %XX.
    /// </summary>
    public static string path_encode(string s)
    {
      return encode(s ?? "", "-.");
    }

    /// <summary>
    /// "http://host/x" gives "http_host/x".
    /// </summary>
    public static string url_to_file(string url)
    {
      return url.Replace("://", "_");
    }

    /// <summary>
    /// Percent-encodes a path for use in a URL, keeping '/' and ':'.
    /// </summary>
    public static string myurl_encode(string s)
    {
      return encode(s, "-._~/:");
    }

    public static string url_decode(string s)
    {
      return Uri.UnescapeDataString(s);
    }

    /// <summary>
    /// Encoding for names inside index and settings lines (no '~', ':' or line breaks).
    /// </summary>
    public static string simple_encode(string s)
    {
      return Uri.EscapeDataString(s ?? "").Replace("~", "%7E");
    }

    public static string simple_decode(string s)
    {
      return Uri.UnescapeDataString(s);
    }

    static string encode(string s, string keep)
    {
      StringBuilder sb = new StringBuilder();
      foreach (byte b in Encoding.UTF8.GetBytes(s))
      {
        char c = (char)b;
        if (b < 128 && (char.IsLetterOrDigit(c) || keep.IndexOf(c) >= 0)) sb.Append(c);
        else sb.AppendFormat("%{0:X2}", b);
      }
      return sb.ToString();
    }

    /// <summary>
    /// A relative name can be made locally: no part holds a character the file system refuses,
    /// and none is "." or "..".
    /// </summary>
    public static bool path_valid(string name)
    {
      char[] bad = Path.GetInvalidFileNameChars();
      foreach (string part in name.Split('/'))
      {
        if (part == "." || part == "..") return false;
        if (part.IndexOfAny(bad) >= 0) return false;
      }
      return true;
    }

    /// <summary>
    /// Matches a name against a pattern with * and ?, ignoring case.
    /// </summary>
    public static bool wildmatch(string name, string pattern)
    {
      pattern = pattern.Trim();
      if (pattern.Length == 0) return false;
      string rx = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
      return Regex.IsMatch(name, rx, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Where an old copy of path is kept: under root's .backintime folder, the same relative
    /// path with the time appended, ending ".backintime".
    /// </summary>
    public static string backintime(string path, string root)
    {
      if (path == null || root == null) return null;
      string rel = path;
      string r = trim_trailing(root, "/");
      if (r.Length > 0 && path.StartsWith(r)) rel = path.Substring(r.Length);
      return root.path_add(".backintime").path_add(rel) + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".backintime";
    }

    /// <summary>
    /// Suffix of files still being transferred.
    /// </summary>
    public static string isyncu_temp()
    {
      return ".isyncu_tmp";
    }

    // --- files ---
    public static long file_size(string path)
    {
      try
      {
        FileInfo fi = new FileInfo(path);
        return fi.Exists ? fi.Length : 0;
      }
      catch (Exception)
      {
        return 0;
      }
    }

    /// <summary>
    /// Creates the folder a file path lives in.
    /// </summary>
    public static void create_path_if(string path)
    {
      string dir = path.path_only();
      if (dir.Length > 0 && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
    }

    public static DateTime last_change(FileInfo f)
    {
      return f.LastWriteTime;
    }

    public static DateTime get_date_normal(string path)
    {
      return File.GetLastWriteTime(path);
    }

    // --- numbers ---
    public static long atol(string s)
    {
      long l;
      return long.TryParse(s.Trim(), out l) ? l : 0;
    }

    /// <summary>
    /// Seconds since 1970.
    /// </summary>
    public static long time()
    {
      return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Short size, e.g. 1536 gives "1.5k".
    /// </summary>
    public static string nice_n(long n)
    {
      string[] units = { "", "k", "M", "G", "T" };
      double d = n;
      int u = 0;
      while (Math.Abs(d) >= 1000 && u < units.Length - 1)
      {
        d /= 1024;
        u++;
      }
      return u == 0 ? n.ToString() : d.ToString("0.#") + units[u];
    }

    public static string nice_int(long n)
    {
      return n.ToString("#,##0");
    }

    /// <summary>
    /// A fraction as a percentage, e.g. 0.75 gives "75%".
    /// </summary>
    public static string percent(double d)
    {
      return ((int)(d * 100)).ToString() + "%";
    }

    // --- bytes ---
    public static byte[] string_to_byte(string s)
    {
      return Encoding.UTF8.GetBytes(s);
    }

    /// <summary>
    /// One character per byte, so the result is len characters long.
    /// </summary>
    public static string byte_to_string(byte[] buf, int len)
    {
      return Encoding.GetEncoding("iso-8859-1").GetString(buf, 0, len);
    }
  }
}
