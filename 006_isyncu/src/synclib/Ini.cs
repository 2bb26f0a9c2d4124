using System;
using System.IO;
using FenneRo;

namespace synclib
{
  /// <summary>
  /// Program settings, one "name=value" line per En entry in the settings file.
  /// </summary>
  public static class Ini
  {
    static string fname = null;
    static bool[] values = new bool[(int)En.last];

    public static void init(string path)
    {
      fname = path;
      try
      {
        foreach (string line in File.ReadAllLines(path))
        {
          int eq = line.IndexOf('=');
          En e;
          if (eq > 0 && Enum.TryParse(line.Substring(0, eq).Trim(), out e) && e < En.last)
            values[(int)e] = line.Substring(eq + 1).Trim() == "true";
        }
      }
      catch (Exception e)
      {
        clib.imsg("Ini: could not read {0} {1}, using defaults", path, e.Message);
      }
    }

    public static void save()
    {
      if (fname == null) return;
      try
      {
        using (StreamWriter sw = new StreamWriter(fname))
        {
          for (En e = 0; e < En.last; e++)
            sw.Write("{0}={1}\r\n", e, values[(int)e] ? "true" : "false");
        }
      }
      catch (Exception e)
      {
        clib.imsg("Ini: could not save {0} {1}", fname, e.Message);
      }
    }

    public static bool istrue(En e)
    {
      return values[(int)e];
    }

    public static void do_set(En e, bool x)
    {
      values[(int)e] = x;
    }
  }
}
