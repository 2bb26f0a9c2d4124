/*
 * Holds the margins and orientation for HTML-to-PDF conversion and declares HTML files as the
 * source format. The Margin setter parses a CSS-like list of centimetre values into four private
 * floats. Each read of Actor turns those floats into centimetre strings in a new HtmlToPdfOption.
 */
using System;
using System.Linq;
using BatchPDFCommand.Core;
using BatchPDFCommand.Core.Actors;
using CommandLine;
using WkHtmlToXSharp;

namespace BatchPDFCommand.Main.Options
{
    [Verb("html", HelpText = "Convert html documents to PDF documents")]
    internal class HtmlToPdfOptions : CommonOptions<HtmlConverter>
    {
        /// <summary>
        /// Keeps the raw text given to --margin so the getter can return it as it was typed.
        /// </summary>
        private string _marginString;

        [Option("margin", Required = false, Default = "", HelpText = "The margin in cm. \nFormat: top,right,bottom,left or one value for all sides, similar to CSS margin. \nUsage: --margin 3,4,4,5 or --margin 3 or --margin 3,4")]
        public string Margin
        {
            get
            {
                return _marginString;
            }
            set
            {
                try
                {
                    _marginString = value;
                    // Null or empty input leaves every margin at its current value, which is 0
                    // unless it was set before.
                    if (string.IsNullOrEmpty(_marginString))
                        return;
                    // Parsing with the invariant culture means the decimal separator is always a
                    // dot. A non-number makes float.Parse throw, and the catch below turns that
                    // into "Invalid margin".
                    var parts = value.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    var length = parts.Length;
                    if (length == 0 || length > 4)
                        throw new Exception("Invalid margin");
                    if (parts.Any(x => x < 0))
                        throw new Exception("Invalid margin");
                    // One value sets all four sides. With two values, "3,4" gives top 3 and right
                    // 4, while bottom and left keep their current values. With three values,
                    // "3,4,5" also sets bottom to 5.
                    if (length == 1)
                        MarginLeft = MarginBottom = MarginRight = MarginTop = parts[0];
                    else
                    {
                        MarginTop = parts[0];
                        MarginRight = parts[1];
                        if (length >= 3)
                            MarginBottom = parts[2];

                        if (length == 4)
                            MarginLeft = parts[3];
                    }
                }
                catch
                {
                    // Every failure in the block, including the explicit throws above, comes out
                    // with the same "Invalid margin" message.
                    throw new Exception("Invalid margin");
                }
            }
        }

        private float MarginTop { get; set; }
        private float MarginBottom { get; set; }
        private float MarginLeft { get; set; }
        private float MarginRight { get; set; }

        [Option("landscape", Required = false, HelpText = "Specify whether the orientation is landscape")]
        public bool Landscape
        {
            get;
            set;
        }

        public override HtmlConverter Actor
        {
            get
            {
                // Each float becomes invariant-culture text followed by "cm", so 2.5 becomes
                // "2.5cm" whatever the culture of the machine.
                base.Actor.Option = new HtmlToPdfOption()
                {
                    MarginTop = MarginTop.ToString(System.Globalization.CultureInfo.InvariantCulture) + "cm",
                    MarginBottom = MarginBottom.ToString(System.Globalization.CultureInfo.InvariantCulture) + "cm",
                    MarginLeft = MarginLeft.ToString(System.Globalization.CultureInfo.InvariantCulture) + "cm",
                    MarginRight = MarginRight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "cm",
                    Orientation = Landscape ? PdfOrientation.Landscape : PdfOrientation.Portrait,
                    CanBeParallel = false
                };
                return base.Actor;
            }
        }

        public override FileFormat SourceFormat => FileFormat.HtmlFiles;
    }
}
