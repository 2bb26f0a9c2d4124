/*
 * Keeps a saved index of file entries, the Tree Items, for one folder URL, user and index type.
 * The constructor loads Items from a file under the work directory's old folder, and save writes
 * it back with one line per entry. Between these calls, add, delete and addmissing change Items in
 * memory only, so nothing reaches disk until save runs. The file name is built from the URL, the
 * user and itype together, so each combination has its own file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenneRo;

namespace synclib
{
  public class OldIdx
  {
    private string url;
    private string itype;
    private string user;
    public Tree Items = new Tree();

    public OldIdx(string url, string itype, string user)
    {
      this.url = url;
      this.user = user;
      this.itype = itype;
      load();
    }

    /// <summary>
    /// Deletes the index file for the given key without loading it. Unlike erase, a failing delete
    /// throws to the caller.
    /// </summary>
    public static void remove(string url, string itype, string user)
    {
      string path = folder_to_file_raw(url, itype, user);
      clib.imsg("removing {0}", path);
      File.Delete(path);
    }

    public void erase()
    {
      string path = folder_to_file(url);
      try
      {
        File.Delete(path);
      }
      catch (Exception e)
      {
        clib.imsg("erase failed {0} {1}\n", path, e.Message);
      }
    }

    public void addmissing(Tree tadd)
    {
      tadd = tadd.not_in(Items);
      foreach (KeyValuePair<string, Finfo> item in tadd.tree)
      {
        add(item.Value);
      }
    }

    public Tree scan()
    {
      return Items.clone();
    }

    public static string folder_to_file_raw(string path, string itype, string user)
    {
      path = clib.trim_trailing(path, "/");
      path = clib.url_to_file(path);
      path = "old/" + clib.path_encode(path) + "_" + clib.path_encode(user) + "_" + itype + ".idx";
      path = clib.work(path);
      return path;
    }

    public string folder_to_file(string path)
    {
      // Always uses this index's own itype and user, whatever path is given.
      return folder_to_file_raw(path, itype, user);
    }

    public void test(string whence)
    {
      // Takes the same lock on Items.tree as save, so this walk does not overlap with other
      // holders of that lock.
      lock (Items.tree)
      {
        foreach (KeyValuePair<string, Finfo> item in Items.tree)
        {
          if (item.Value == null)
          {
            clib.imsg("tree has null {0}", whence);
            clib.imsg_flush();
            // The log is flushed before throwing, so the message is written out before the
            // exception unwinds.
            throw new IndexOutOfRangeException();
          }
        }
      }
    }

    public void save()
    {
      string path = folder_to_file(url);
      // Creates the old folder if needed. The file is then overwritten with one CRLF-terminated
      // line per entry from Finfo.tostring, which load reads back with fromstring.
      Directory.CreateDirectory(stringextensions.path_only(path));
      TextWriter sw = new StreamWriter(path);
      clib.imsg("save {0}", path);
      clib.imsg_flush();
      lock (Items.tree)
      {
        foreach (KeyValuePair<string, Finfo> item in Items.tree)
        {
          sw.Write(item.Value.tostring() + "\r\n");
        }
      }
      sw.Close();
    }

    public void delete(string fname)
    {
      clib.imsg("oldidx: delete {0}", fname);
      Items.delete(fname);
    }

    public void add(Finfo fi)
    {
      Items.add(fi);
    }

    public void load()
    {
      string path = folder_to_file(url);
      try
      {
        TextReader sr = new StreamReader(path);
        try
        {
          while (true)
          {
            string line = sr.ReadLine();
            if (line == null) break;
            Finfo fi = new Finfo();
            fi.fromstring(line);
            // A line that Items.add rejects is dropped silently and reading continues. A read
            // error stops the loop but keeps the entries read so far.
            try
            {
              Items.add(fi);
            }
            catch
            {
            }
          }
        }
        catch (Exception e)
        {
          clib.imsg("load failed {0}", e.ToString());
        }
        sr.Close();
      }
      catch (Exception e)
      {
        // A missing or unreadable file is not an error, and Items keeps what it held, which is
        // empty at construction.
        clib.imsg("Could not open Old data {0} {1} - Not serious, using defaults", path, e.Message);
      }
      clib.imsg("OLD: load {0} loaded {1}", path, Items.count());
    }
  }
}
