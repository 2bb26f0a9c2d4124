using System;
using System.IO;
using FenneRo;

namespace synclib
{
  /// <summary>
  /// Scans a local folder into a Tree. Names are relative, start with "/" and use "/" between
  /// parts, as the remote scans give them.
  /// </summary>
  public static class Local
  {
    public static Tree scan(Folder f, string root)
    {
      Tree t = new Tree();
      scan_dir(t, new DirectoryInfo(root), "", -1);
      return t;
    }

    /// <summary>
    /// Adds the files and folders below dir to t, down to depth levels (-1: all).
    /// </summary>
    public static void scan_dir(Tree t, DirectoryInfo dir, string prefix, int depth)
    {
      if (depth == 0) return;
      FileSystemInfo[] entries;
      try
      {
        entries = dir.GetFileSystemInfos();
      }
      catch (Exception e)
      {
        clib.imsg("Local scan: cannot read {0} {1}", dir.FullName, e.Message);
        return;
      }
      foreach (FileSystemInfo e in entries)
      {
        string rel = prefix + "/" + e.Name;
        if (e is DirectoryInfo)
        {
          t.add(rel, (DirectoryInfo)e, true);
          scan_dir(t, (DirectoryInfo)e, rel, depth - 1);
        }
        else t.add(rel, (FileInfo)e, false);
      }
    }
  }
}
