/*
 * Helpers that find the folder of an assembly by three different means: parsing CodeBase by hand,
 * the entry assembly's Location, or the LocalPath of the CodeBase URI.
 */
using System;
using System.IO;
using System.Reflection;

namespace BatchPDFCommand.Core
{
    public class MiscUtils
    {
        //http://stackoverflow.com/questions/364516/why-does-assembly-getexecutingassembly-codebase-provide-a-strange-string
        public MiscUtils()
        {
        }
        public static string GetAssemblyPath(Assembly assembly) {
            var codeBase = assembly.CodeBase;
            var uri = new Uri(codeBase);
            // A CodeBase that is not a file URI falls back to Location.
            if (!uri.IsFile) { return assembly.Location; }
            if (uri.IsUnc) {
                return codeBase.Substring(Uri.UriSchemeFile.Length + 1);
            }
            var i = Uri.UriSchemeFile.Length + Uri.SchemeDelimiter.Length;
            if (codeBase[i] == '/' && codeBase[i + 2] == ':') i++;
            return codeBase.Substring(i);
        }
        public static string GetExecutingAssemblyDirectory() {
            return Path.GetDirectoryName(GetAssemblyPath(Assembly.GetExecutingAssembly()));
        }

        public static string GetExecutingAssemblyDirectory2()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public static string GetExecutingAssemblyDirectory3()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }


        
    }
}
