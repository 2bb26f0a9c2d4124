/*
 * Holds a watermark's text with its font and optional background colour, and derives from them the
 * lines, line spacing and size that TextWatermarker uses to build the mark.
 */
using System.Drawing;
using iTextSharp.text;

using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{

    /// <summary>
    /// The text for watemarker
    /// </summary>
    public class Text
    {
        private const float LineSpacingRatioToFontSize = 0.15f;
        public string MarkText;
        public bool AutoLayoutMultilineText = true;
        public bool UseBackColor;
        public BaseColor BackColor;
        public iTextSharp.text.Font Font;

        public Text()
        {
        }

        public string[] Lines
        {
            get
            {
                // Empty entries are dropped, so blank lines in MarkText take up no space.
                return Helper.SplitTextIntoLines(MarkText, System.StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public float LineSpacing
        {
            get
            {
                // The spacing is 15% of the font size, so a 20-point font gives 3 points; Font
                // must be set before this is read.
                return LineSpacingRatioToFontSize * Font.Size;
            }
        }

        public Rectangle Size
        {
            get
            {
                // Returns null instead of measuring when either the font or the text is missing.
                if (Font == null || string.IsNullOrEmpty(MarkText))
                {
                    return null;
                }

                Rectangle rt = SharpHelper.MeasureMultilineText(Font, Lines, LineSpacing);

                // The background colour travels with the returned rectangle rather than being
                // drawn here.
                if (UseBackColor)
                    rt.BackgroundColor = BackColor;

                return rt;
            }
        }
    }
}
