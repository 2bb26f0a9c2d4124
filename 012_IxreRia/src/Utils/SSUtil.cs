using System;
using System.Drawing;

namespace IxreRia.Utils
{
    /// <summary>
    /// Conversions between the stored column forms and the in-memory values: colours as ARGB
    /// integers, key (HID) arrays as "a|b|c" text.
    /// </summary>
    public static class SSUtil
    {
        public static int ColorToInt(Color color)
        {
            return color.ToArgb();
        }

        public static Color IntToColor(int color)
        {
            return Color.FromArgb(color);
        }

        /// <summary>
        /// "144|145" gives { 144, 145 }; an empty or null text gives an empty array.
        /// </summary>
        public static int[] ConvertKeyStringToArray(string keys)
        {
            if (string.IsNullOrEmpty(keys))
                return new int[0];
            string[] parts = keys.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            int[] ret = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                ret[i] = int.Parse(parts[i].Trim());
            return ret;
        }

        public static string ConvertKeyArrayToString(int[] keys)
        {
            if (keys == null)
                return string.Empty;
            return string.Join("|", Array.ConvertAll(keys, k => k.ToString()));
        }

        /// <summary>
        /// Compares ignoring case and surrounding whitespace; two nulls are equal.
        /// </summary>
        public static bool EqualStrings(string one, string two)
        {
            if (one == null || two == null)
                return one == two;
            return string.Equals(one.Trim(), two.Trim(), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
