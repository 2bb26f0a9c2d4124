/*
 * Finds the directory holding the running assembly. GetAssemblyPath turns an assembly's code-base
 * URI into a plain path, and each directory helper strips the file name from a different source.
 */
using System;
using System.Reflection;
using System.IO;

namespace BatchPDFCommand.Core
{
    public class MiscUtils
    {
        public MiscUtils()
        {
        }

        public static string GetAssemblyPath(Assembly assembly)
        {
            string path = assembly.CodeBase;
            var uri = new Uri(path);
            if (!uri.IsFile)
            {
                return assembly.Location;
            }

            if (uri.IsUnc)
            {
                return path.Substring(Uri.UriSchemeFile.Length + 1);
            }

            var startIndex = Uri.UriSchemeFile.Length + Uri.SchemeDelimiter.Length;
            if (path[startIndex] == '/' && path[startIndex + 2] == ':')
            {
                ++startIndex;
            }

            return path.Substring(startIndex);

        }

        public static string GetExecutingAssemblyDirectory()
        {
            return Path.GetDirectoryName(GetAssemblyPath(Assembly.GetExecutingAssembly()));
        }

        public static string GetExecutingAssemblyDirectory2()
        {
            return Path.GetDirectoryName(
                Assembly.GetEntryAssembly().Location
                );
        }

        public static string GetExecutingAssemblyDirectory3()
        {
            return Path.GetDirectoryName(
                new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath
                );
        }
    }
}
