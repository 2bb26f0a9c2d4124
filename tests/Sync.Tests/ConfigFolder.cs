using System;
using System.IO;
using FenneRo;

namespace Sync.Tests
{
  /// <summary>
  /// A fresh config folder for a program test: its work folder is the program's own, and the
  /// folder list starts empty.
  /// </summary>
  public abstract class ConfigFolder
  {
    protected readonly string root = Path.Combine(Path.GetTempPath(), "uitest_" + Guid.NewGuid().ToString("N"));
    protected readonly string work;

    protected ConfigFolder()
    {
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
      work = Path.Combine(root, "isyncu");
      Directory.CreateDirectory(work);
      clib.set_work(work);
      synclib.Sync.list.Clear();
      synclib.Sync.is_online = true;
    }

    protected string dir(string name, params string[] files)
    {
      string d = Path.Combine(root, name);
      Directory.CreateDirectory(d);
      foreach (string f in files) File.WriteAllText(Path.Combine(d, f), f);
      return d;
    }
  }
}
