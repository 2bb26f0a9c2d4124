/*
 * Turns each frame of a TIFF file into its own page in a single PDF, reusing the image converter's
 * page step, and returns the number of frames.
 */
using System.IO;
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;

using Image = System.Drawing.Image;

namespace BatchPDFCommand.Core
{
    static class TiffToPdfConverter
    {
        public static bool IsTiffFile(string fileName)
        {
            return FileFormat.TiffImage.IsOneOf(fileName);
        }

        public static int ImageToPdfPage(string imageFilePath, string destination)
        {
            int count = TiffImageSplitter.GetPageCount(imageFilePath);

            using (var stream = File.OpenRead(imageFilePath))
            using (var output = File.Create(destination))
            {
                using(var image = Image.FromStream(stream))
                {
                    Document doc = null;
                    PdfWriter writer = null;
                    // The first pass creates doc and writer on output through
                    // ConvertImageToPdfPage, and later passes add pages sized to each frame. With
                    // a count of zero, doc stays null, so the Close calls below need at least one
                    // frame.
                    for (int i = 0; i < count; i++)
                    {
                        using (var imageStream = TiffImageSplitter.GetTiffImage(image, i))
                        {
                            ImageToPdfConverter.ConvertImageToPdfPage(ref doc, ref writer, imageStream, output);
                        }
                    }

                    // Document and writer are closed here, inside the using blocks, so they finish
                    // writing before output is disposed.
                    doc.Close();
                    writer.Close();
                }
            }

            return count;
        }
    }
}
