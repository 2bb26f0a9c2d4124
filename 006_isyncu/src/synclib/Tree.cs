/*
 * Keeps a set of Finfo entries keyed by relative name and derives new sets from it for sync
 * decisions. These cover differences with another tree, filters by name validity, pattern or kind,
 * and time comparisons. Each derived method builds a fresh Tree through add, which stores copies,
 * so changing a result leaves the source entries untouched. add_tree locks the other tree's
 * dictionary and then, through add, its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenneRo;

namespace synclib
{
    public class Tree
    {
        /// <summary>
        /// Each key equals its entry's relname.
        /// </summary>
        public Dictionary<string, Finfo> tree = new Dictionary<string, Finfo>();

        public void add(string relname, FileInfo f, bool isfolder)
        {
            Finfo one = new Finfo();

            // The time comes from clib.last_change instead of LastWriteTime, and setit then drops
            // the milliseconds.
            one.setit(relname, clib.last_change(f), f.Length, isfolder);

            add(one);
        }
        public void add(string relname, DirectoryInfo f, bool isfolder)
        {
            Finfo one = new Finfo();

            // Folders get size zero, so they add nothing to total_size.
            one.setit(relname, f.LastWriteTime, 0 , isfolder);

            add(one);
        }

        public Tree clone()
        {
            Tree copy = new Tree();

            lock (tree)
            {
                foreach (KeyValuePair<string, Finfo> f in tree)
                    copy.add(f.Value);
            }
            return copy;
        }

        public void delete(string key)
        {
            lock (tree)
            {
                tree.Remove(key);
            }
        }

        public void show(string reason)
        {
            lock (tree)
            {
                foreach (KeyValuePair<string, Finfo> p in tree)
                    clib.imsg("Tree: {0} {1} {2} {3} {4}", reason, p.Value.relname, p.Value.size, p.Value.modified.ToString(), p.Value.isfolder);
            }
        }

        public long total_size()
        {
            long l = 0;
            lock (tree)
            {
                foreach (KeyValuePair<string, Finfo> f in tree)
                    l += f.Value.size;
            }
            return l;
        }

        public void add_tree(Tree t)
        {

            lock (t.tree)
            {
                foreach (KeyValuePair<string, Finfo> pair in t.tree)
                    add(pair.Value);
            }
        }

        public void add(Finfo f)
        {

            lock (tree)
            {

                // Entries with a null or empty name are dropped without notice.
                if (f == null) return;
                if (f.relname == null) return;
                if (f.relname.Length == 0) return;

                Finfo l;
                // For an existing key only the time is updated, and size and isfolder keep their
                // stored values. For example, adding a 10-byte entry at 12:00:07 over a stored
                // 5-byte one at 12:00:05 leaves size 5 with time 12:00:07.
                if (tree.TryGetValue(f.relname, out l))
                {
                    l.modified = f.modified;
                }
                else
                {
                    // A new key stores a copy, so later changes to f do not reach the tree.
                    Finfo fc = new Finfo(f);
                    tree.Add(fc.relname, fc);
                }
            }
        }

        public int count()
        {
            return tree.Count();
        }

        /// <summary>
        /// all that are in this, that are not in a
        /// </summary>
        public Tree not_in(Tree a)
        {
            Tree n = new Tree();

            Finfo l;
            foreach (KeyValuePair<string, Finfo> p in tree)
            {
                // Membership is by key alone; times, sizes and kinds are not compared.
                if (!a.tree.TryGetValue(p.Key, out l))
                    n.add(p.Value);
            }

            return n;
        }
        public Tree is_in(Tree a)
        {
            Tree n = new Tree();

            Finfo l;
            foreach (KeyValuePair<string, Finfo> p in tree)
            {
                if (a.tree.TryGetValue(p.Key, out l))
                    n.add(p.Value);
            }

            return n;
        }

        public Tree valid_names()
        {
            Tree n = new Tree();

            foreach (KeyValuePair<string, Finfo> p in tree)
            {

                if (! clib.path_valid(p.Key))
                {
                    clib.imsg("Invalid filename {0} on remote server is going to be ignored", p.Key);
                    continue;
                }

                n.add(p.Value);
            }

            return n;
        }

        public Tree exclude(string elist)
        {
            bool exc = false;
            // A null or empty list returns this same tree, not a copy, so the caller then shares
            // its dictionary.
            if (elist == null) return this;
            if (elist.Length == 0) return this;
            

            // Patterns are comma-separated and used untrimmed. An entry is left out when any
            // pattern matches its key; for example "*.tmp,*.bak" drops both kinds.
            string[] r = elist.Split(",".ToCharArray());

           
            Tree n = new Tree();
 
            foreach (KeyValuePair<string, Finfo> p in tree)
            {
                exc = false;
                foreach (string f in r)
                {
                    if (clib.wildmatch(p.Key, f)) 
                        exc = true;
                }
                if (!exc) n.add(p.Value);
            }
            
            return n;
        }

        public Tree exclude_files()
        {
            Tree n = new Tree();
            Finfo f;
            foreach (KeyValuePair<string, Finfo> p in tree)
            {
                f = p.Value;
                // Only folders pass, so the result holds no files.
                if (!f.isfolder) continue;

                n.add(p.Value);

            }
            return n;
        }

        public Tree exclude_folders()
        {
            Tree n = new Tree();
            Finfo f;
            foreach (KeyValuePair<string, Finfo> p in tree)
            {
                f = p.Value;
                if (f.isfolder) continue;
               
                n.add(p.Value);

            }
            return n;
        }

        public void set_isupstream(Tree b)
        {
            Finfo dummy;
            lock (tree)
            {
                foreach (KeyValuePair<string, Finfo> p in tree)
                {
                    // Every flag is reset first, so afterwards it is true exactly for keys also
                    // present in b.
                    p.Value.isupstream = false;
                    if (b.tree.TryGetValue(p.Key, out dummy))
                    {
                        p.Value.isupstream = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps files of this tree that are strictly newer than their counterpart in b. For
        /// example, 12:00:05 here against 12:00:03 in b is kept, while equal times are not. A key
        /// absent from b is kept only when ornone is true. A folder on either side is skipped.
        /// </summary>
        public Tree newer(Tree b, bool ornone)
        {
            Tree n = new Tree();
            Finfo f;
            Finfo fthis;
            lock (tree)
            {

                foreach (KeyValuePair<string, Finfo> p in tree)
                {
                    fthis = p.Value;
                    // don't want to copy directories
                    if (fthis.isfolder) continue;

                    if (b.tree.TryGetValue(p.Key, out f))
                    {

                        if (f.isfolder) continue;
                        TimeSpan ts = f.modified.Subtract(p.Value.modified);
                        if (f.modified.CompareTo(p.Value.modified) < 0)
                        {
                            clib.imsg("Newer Found this={0} {1} {2} {3}", f.modified, p.Value.modified, f.modified.CompareTo(p.Value.modified), f.relname);
                            n.add(p.Value);

                        }
                    }
                    else
                    {
                        if (ornone) n.add(p.Value);
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// Like newer, but a time difference in either direction counts and folders are not
        /// skipped. With ornone, keys absent from b are included as well.
        /// </summary>
        public Tree changed(Tree b, bool ornone)
        {
            Tree n = new Tree();
            clib.imsg("changed SCAN");
            Finfo f;
            lock (tree)
            {
                foreach (KeyValuePair<string, Finfo> p in tree)
                {
                    if (b.tree.TryGetValue(p.Key, out f))
                    {
                        TimeSpan ts = f.modified.Subtract(p.Value.modified);
                        clib.imsg("changed test {0} {1} {2}", p.Key, f.modified, p.Value.modified);


                        // any difference in time counts, so files
                        // replaced by older ones are caught too
                        if (f.modified.CompareTo(p.Value.modified) != 0)
                        {
                            clib.imsg("changed Found this={0} {1} {2} {3}", f.modified, p.Value.modified, f.modified.CompareTo(p.Value.modified), f.relname);
                            n.add(p.Value);
                        }
                    }
                    else
                    {
                        if (ornone) n.add(p.Value);
                    }
                }
            }
            return n;
        }

    }/* class Tree */
}
