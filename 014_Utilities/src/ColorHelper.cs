using System;

namespace Utilities
{
    public static class ColorHelper
    {
        /// <summary>
        /// For example, opaque red gives "FF0000".
        /// </summary>
        public static string ColorToHashlessHexString(System.Drawing.Color color)
        {
            return ColorToHexString(color).Replace("#", "");            
        }

        /// <summary>
        /// ToHtml would return a colour name such as "White" for a named colour; stripping the name
        /// forces the "#RRGGBB" form, and alpha is dropped.
        /// </summary>
        public static string ColorToHexString(System.Drawing.Color color)
        {
            color = ColorToNamelessColor(color);
            return System.Drawing.ColorTranslator.ToHtml(color);
        }

        private static System.Drawing.Color ColorToNamelessColor(System.Drawing.Color color)
        {
            // calling FromArgb returns an unnamed Color object with the exact same values as
            // the given color (the returned Color will not be white even if the named color is white)
            return System.Drawing.Color.FromArgb(color.ToArgb());
        }
    }
}
