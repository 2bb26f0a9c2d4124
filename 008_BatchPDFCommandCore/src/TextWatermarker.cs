/*
 * Marker that draws the Text held in the option. The Text's measured size becomes the mark page,
 * and DrawMark writes the lines onto that page's direct content, each centred within the widest
 * line.
 */
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;

using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
	public class TextWatermarker : Marker
    {
        private Rectangle _textSize;

        public TextWatermarker()
            : base()
        {
        }
        
        private Text WaterText
        {
            get { return Option.Element as Text; }
        }


        protected override iTextSharp.text.Rectangle ElementSize
        {
            get
            {
                // The size is measured once and cached for this instance, so changing the Text
                // afterwards does not resize the mark.
                if (_textSize == null)
                {
                    _textSize = WaterText.Size;
                }

                return _textSize;
            }
        }

        protected override void DrawMark(PdfWriter writer, Document document)
        {
            Font font = WaterText.Font;
            string[] lines = WaterText.Lines;
            float lineSpacing = WaterText.LineSpacing;

            SharpHelper.DrawTextOntoPdfCanvas(writer.DirectContent, lines, font, lineSpacing, true);
        }
    }
}
