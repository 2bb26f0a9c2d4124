/*
 * Collects the names of application bundles, meaning directories ending in ".app", beneath a
 * folder. ListItems starts a recursive walk that does not descend into bundles and goes at most
 * maxDepth levels below the start. It returns each bundle name once, without its path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Utilities;

namespace RenmeRia
{
    public static class DirectorySearch
    {
        const string applicationExtension = ".app";
        const int maxDepth = 10; // Applications folder should not be traversed too deep

        /// <summary>
        /// The dictionary serves as a set of names. Directories that cannot be read are skipped by
        /// the empty catch, and the walk goes on with their siblings. currDepth 0 is the start
        /// folder, so with maxDepth 10 a folder 10 levels down is still listed but one 11 levels
        /// down is not.
        /// </summary>
        static Dictionary<string, string> ListItemsLimited(Dictionary<string, string> current, string path, int maxDepth, int currDepth)
        {
            if (currDepth > maxDepth)
                return current;
            try
            {
                string[] directories = Directory.GetDirectories(path);
                foreach (var dir in directories)
                {
                    if (dir.ToLowerInvariant().EndsWith(applicationExtension))
                    {
                        // Two bundles with the same name in different folders give one entry.
                        var key = RemovePath(dir);
                        if (!current.ContainsKey(key))
                            current[key] = "";
                    }
                    else
                        ListItemsLimited(current, dir, maxDepth, currDepth + 1);
                }
            }
            catch
            {
            }
            return current;
        }

        public static List<string> ListItems(string path)
        {
            var temp = new Dictionary<string, string>();
            var listItems = ListItemsLimited(temp, path, maxDepth, 0);
            return new List<string>(listItems.Keys);
        }
        
        /// <summary>
        /// Trims trailing separators and returns the last component: "/Applications/Foo.app/" gives
        /// "Foo.app". A string without separators comes back whole.
        /// </summary>
        public static string RemovePath(string appExeName)
        {
            appExeName = appExeName.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            int index = appExeName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (index < 0)
            {
                return appExeName;
            }
            return appExeName.Substring(index+1, appExeName.Length-index-1);
        }
    }
}
