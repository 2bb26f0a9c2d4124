/*
 * Holds the metadata of one synced entry: relative name, time, size and folder flag. tostring and
 * fromstring turn it to and from a tilde-separated line using the same n:, m:, z: and f: prefixes.
 * setit truncates times to whole seconds, so entries from different sources compare equal despite
 * sub-second differences.
 */
using System;
using System.Linq;

using FenneRo;

namespace synclib
{
    public class Finfo
    {
        public string relname;
        public string newname;
        public DateTime modified;
        public long size;
        public bool isupstream;
        public bool isfolder;

        public Finfo()
        {
        }
        /// <summary>
        /// isupstream is not copied, so a copy always starts with it false.
        /// </summary>
        public Finfo(Finfo a)
        {
            relname = a.relname;
            newname = a.newname;
            modified = a.modified;
            size = a.size;
            isfolder = a.isfolder;
        }
        public Finfo(string name, DateTime modified, long size, bool isfolder)
        {
            setit(name, modified, size, isfolder);
        }

        public void setit(string relname, DateTime date, long size, bool isfolder)
        {
            this.relname = relname;

            this.isfolder = isfolder;

            /* drop the milliseconds, so
             * compare only on whole seconds */
            modified = new DateTime(date.Year,date.Month,date.Day,
                    date.Hour,date.Minute,date.Second,
                    date.Kind);
            this.size = size;
        }

        public string tostring()
        {
            // newname and isupstream are not written. The time uses the default DateTime text of
            // the current culture, which fromstring reads back with DateTime.Parse.
            return string.Format("n:{0}~m:{1}~z:{2}~f:{3}~",
                clib.simple_encode(relname),
                modified,
                size,
                isfolder? "true": "false");

        }

        void clear()
        {
            relname = "";
            size = 0;

            modified = DateTime.Now;
        }
        public bool fromstring(string inbf)
        {

            /* possible exceptions in here, when it gets borked
             * just pass the exception up to try/catch of
             * a router, to decide what to do.
             */
            clear();
            // Splitting on '~', CR and LF gives one token per field; for example
            // "n:a~m:t~z:42~f:false~" gives four. Fields missing from the input keep the values
            // set by clear, and isfolder keeps its earlier value.
            string[] sp = inbf.Split("~\r\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            if (sp.Count() < 1) return false;

            foreach (string s in sp)
            {
                // A token needs its two-character prefix plus at least one value character, so a
                // bare "z:" is skipped.
                if (s.Length < 3) continue;

                string rest = s.Substring(2);

                if (s.StartsWith("n:")) this.relname = clib.simple_decode(rest);
                if (s.StartsWith("m:")) this.modified = DateTime.Parse(rest);
                if (s.StartsWith("z:")) this.size = clib.atol(rest);
                if (s.StartsWith("f:")) this.isfolder = rest.Equals("true", StringComparison.OrdinalIgnoreCase);

            }
            return true;

        }
    }
}
