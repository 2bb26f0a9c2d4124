using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;
using iTextSharp.text.xml.simpleparser;
using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
    using RectangleF = System.Drawing.RectangleF;
    
    /// <summary>
    /// A static helper class for using Sharp PDF
    /// </summary>
    public static class SharpHelper
    {
        private const string DefaultFontFamily = "Arial";

        /// <summary>
        /// Closes the document before the writer, and the writer before its stream, so the output
        /// is flushed before the stream is released. Null arguments are skipped.
        /// </summary>
        public static void ClosePdf(Document document, PdfWriter writer, Stream outputStream, PdfReader reader, Stream inputStream, bool collectGarbage)
        {
            #region Close
            if (document != null)
                document.Close();
            if (writer != null)
                writer.Close();
            if (outputStream != null)
                outputStream.Dispose();

            
            if (reader != null)
                reader.Close();
            if (inputStream != null)
                inputStream.Dispose();
            #endregion Close

            if (collectGarbage)
                Helper.CollectGarbage();
        }

        public static void ClosePdf(Document document, PdfWriter writer, Stream outputStream, PdfReader reader, Stream inputStream)
        {
            #region Close
            if (document != null)
                document.Close();
            if (writer != null)
                writer.Close();
            if (outputStream != null)
                outputStream.Dispose();


            if (reader != null)
                reader.Close();
            if (inputStream != null)
                inputStream.Dispose();
            #endregion Close
       }

        public static void ClosePdf(PdfStamper stamper, Stream outputStream, PdfReader reader, Stream inputStream)
        {
            #region Close
            if (stamper != null)
                stamper.Close();
            if (outputStream != null)
                outputStream.Dispose();


            if (reader != null)
                reader.Close();
            if (inputStream != null)
                inputStream.Dispose();
            #endregion Close
        }

        public static void ClosePdf(Document document, PdfWriter writer, Stream outputStream)
        {
            ClosePdf(document, writer, outputStream, null, null);
        }

        public static void ClosePdf(PdfReader reader, Stream inputStream)
        {
            ClosePdf(null, null, null, reader, inputStream);
        }

        /// <summary>
        /// Any failure, including a missing or corrupt file, returns 0 pages.
        /// </summary>
        public static int GetNumberOfPagesOfPdfFile(string pdfFileName)
        {
            PdfReader reader = null;
            try
            {
                // Only the reader is closed in the finally block, not this stream directly.
                var stream = File.OpenRead(pdfFileName);
                reader = new PdfReader(stream);
                return reader.NumberOfPages;
            }
            catch
            {
                return 0;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Draws lines from the bottom up, so the array is reversed. The canvas state is saved and
        /// restored, so font and colour settings do not leak out.
        /// </summary>
        public static void DrawTextOntoPdfCanvas(PdfContentByte canvas, string[] lines, Font font, float lineSpacing, bool alignCenterVertically)
        {
            // The lines are reversed because y grows upward from the bottom of the mark.
            string[] linesReversed = Enumerable.Reverse(lines).ToArray();
            Rectangle[] sizes = linesReversed.Select(line => MeasureLineText(font, line)).ToArray();
            float maxLineWidth = sizes.Max(size => size.Width);
            
            canvas.SaveState();
            // The library drops the colour's alpha, so the opacity it carries is set here.
            int alpha = (font.Color ?? BaseColor.Black).ToArgb() >> 24 & 0xFF;
            if (alpha < 255)
                canvas.SetGState(new PdfGState { FillOpacity = alpha / 255f });
            canvas.BeginText();
            // Starts one line spacing above the bottom, matching the (lines+1) spacing counted in
            // MeasureMultilineText.
            float y = lineSpacing; // a bit of spacing between the lines
            int index = 0;
            // The fallback font may have no base font of its own; it is then drawn in Helvetica.
            BaseFont baseFont = font.GetCalculatedBaseFont(false);

            #region Lag
            // pdfcontentbyte.moveto(x, y) 函数会重置馆用的坐标, 故在移动前需把现在活用的坐标先记下来
            float lagX = 0, lagY = 0;
            #endregion


            foreach (var line in linesReversed)
            {
                Rectangle lineSize = sizes[index];
                float x = (alignCenterVertically) ? (maxLineWidth - lineSize.Width) / 2 : 0;
                // Descent is negative for letters with tails. Adding its magnitude lifts the
                // baseline so the tails stay inside the box.
                float descentPoint = Math.Abs(baseFont.GetDescentPoint(line, font.Size));
                y += descentPoint;

                #region UnlagXY
                // MoveText is relative to the start of the previous line, so only the difference
                // from the last position is passed.
                float factX = x - lagX;
                float factY = y - lagY;
                canvas.MoveText(factX, factY);

                lagX = x;
                lagY = y;
                #endregion


                canvas.SetFontAndSize(baseFont, font.Size);
                canvas.SetColorFill(font.Color ?? BaseColor.Black);
                canvas.ShowText(line);


                index++;
                // The descent is removed again so the next line starts from the top of this line
                // plus spacing.
                y += lineSize.Height + lineSpacing - descentPoint;
            }
            canvas.EndText();
            canvas.RestoreState();
        }
        
        /// <summary>
        /// Height includes one spacing above, below and between each line. For example, two 20 pt
        /// lines with 3 pt spacing give 49.
        /// </summary>
        public static Rectangle MeasureMultilineText(Font font, string[] lines, float lineSpacing)
        {
            Rectangle[] sizes = lines.Select(line => MeasureLineText(font, line)).ToArray();
            // An empty line array makes Max throw.
            float maxLineWidth = sizes.Max(size => size.Width);
            float totalHeight = sizes.Sum(size => size.Height) + (lines.Length + 1) * lineSpacing;

            return new Rectangle(maxLineWidth, totalHeight);
        }

        /// <summary>
        /// Note: iTextSharp use a point in the render as the original point when it prints out a text.
        /// If the line is anchored by the left-bottom point of the Rectangle, you will see half 
        /// of the text is in bottom-left of the output.
        /// </summary>
        public static Rectangle MeasureLineText(Font font, string line)
        {
            var baseFont = font.GetCalculatedBaseFont(false);
            float width = baseFont.GetWidthPoint(line, font.Size);
            float ascent = baseFont.GetAscentPoint(line, font.Size);
            float descent = baseFont.GetDescentPoint(line, font.Size);
            // Descent is zero or negative, so the height covers everything from the lowest tail to
            // the highest ascender.
            float height = ascent - descent;
            return new Rectangle(width, height);
        }

        private static PdfArray GetXBox(PdfDictionary page, PdfName boxName)
        {
            return page.GetAsArray(boxName);
        }

        private static Rectangle GetRectFromBox(PdfArray box)
        {
            return PdfReader.GetNormalizedRectangle(box);
        }

        private static Rectangle GetPageActualSizeWithRotation(PdfReader reader, int pageNo, Rectangle rect)
        {
            var rotation = reader.GetPageRotation(pageNo);
            // Each 90 degree page rotation swaps width and height once.
            for (int n = rotation; n > 0; n -= 90)
                rect = rect.Rotate();
            return rect;
        }
       
        public static Rectangle GetActualPageSize(PdfReader reader, int pageNo)
        {
            // Out of range page numbers give an empty box instead of an exception.
            if ((pageNo < 1) || (pageNo > reader.NumberOfPages))
            {
                return new Rectangle(0, 0, 0, 0);
            }

            var page = reader.GetPageNRelease(pageNo);
            PdfArray box = null;

            // Art box has the priority, so check it first
            box = GetXBox(page, PdfName.Artbox);
            if (box != null) return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(box));

            // The trim box is the prefered one as a default context
            box = GetXBox(page, PdfName.Trimbox);
            if (box != null) return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(box));

            // Bleed box is still prefered to CropBox and MediaBox, so check it secondly
            box = GetXBox(page, PdfName.Bleedbox);
            if (box != null) return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(box));

            // CropBox may be useful but I worry it could cut off something that users want to have printed
            box = GetXBox(page, PdfName.Cropbox);
            if (box != null) return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(box));

            // Finally goes to the MediaBox if all the others do not avaiable
            box = GetXBox(page, PdfName.Mediabox);
            if (box != null) return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(box));

            return reader.GetPageSizeWithRotation(pageNo);
        }

        /// <summary>
        /// Gets an iTextSharp.text.pdf.PdfReader instance by given source file path
        /// </summary>
        /// <param name="filePath"> A string specifies the path of the source file</param>
        /// <returns>
        /// An new created iTextSharp.text.pdf.PdfReader instance
        /// </returns>
        public static PdfReader GetPdfReader(string filePath)
        {
            // The file is read whole, so no stream is left open.
            return new PdfReader(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Gets an iTextSharp.text.Font instance by given strings and values
        /// </summary>
        /// <param name="fontName">the font name, e.g.: Microsoft Sans Serif</param>
        /// <param name="embed">whether to embed the font or not</param>
        /// <param name="fontSize">the point size of the font</param>
        /// <param name="fontColor">the color of the font</param>
        /// <param name="style">
        /// the font style which be one or more of:
        /// iTextSharp.text.Font.NORMAL,
        /// iTextSharp.text.Font.BOLD,
        /// iTextSharp.text.Font.BOLDITALIC,
        /// iTextSharp.text.Font.ITALIC,
        /// iTextSharp.text.Font.STRIKETHRU,
        /// iTextSharp.text.Font.UNDERLINE
        /// </param>
        /// <returns>
        /// An new created iTextSharp.text.Font instance.
        /// If the given font family specified by the fontName
        /// could not be created, a the default "Arial" font 
        /// will be used instead.
        /// </returns>
        public static Font GetFont(string fontName, bool embed, float fontSize, BaseColor fontColor, int style)
        {
            // The font directories are registered on every call, before the lookup.
            FontUtility.RegisterFontDirectory();
            try
            {
                var font = FontFactory.GetFont(fontName, BaseFont.IDENTITY_H, embed, fontSize, style, fontColor);
                // An unknown family gives a font without a base font instead of an exception.
                if (font.BaseFont == null)
                    throw new DocumentException("Unknown font family " + fontName);
                return font;
            }
            catch 
            {
                Helper.WriteWarningToConsole("Cannot create font family " + fontName + " so default font family Arial will be used");
                // This fallback uses the library's default encoding and no embedding, instead of
                // the requested settings.
                return FontFactory.GetFont(DefaultFontFamily, fontSize, style, fontColor);
            }
        }
    }
}
