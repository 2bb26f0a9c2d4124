using iTextSharp.text;
using System.IO;
using System.Drawing;
using iTextSharp.text.pdf;

using Image = System.Drawing.Image;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
	internal static class ImageToPdfConverter
	{
        /// <summary>
        /// Writes a single image file as a PDF, sending TIFF files to the multi-page converter.
        /// </summary>
        public static void ImageToPdfPage(string imageFilePath, string destination)
        {
            // special cases handled by other converters
            if (TiffToPdfConverter.IsTiffFile(imageFilePath))
            {
                TiffToPdfConverter.ImageToPdfPage(imageFilePath, destination);
                return;
            }

            Document doc = null;
            PdfWriter writer = null;
            using (var stream = File.OpenRead(imageFilePath))
            using (var output = File.Create(destination))
            {
                // The doc and writer start as null, so the call creates them with a page sized to
                // the image.
                ConvertImageToPdfPage(ref doc, ref writer, stream, output);
                doc.Close();
                writer.Close();
            }
        }

        /// <summary>
        /// Adds one image as a full-bleed page. If doc is null, it creates the document and writer
        /// on the destination stream. Otherwise it appends a new page sized to this image. The caller
        /// must close both, and then the destination stream.
        /// </summary>
        public static void ConvertImageToPdfPage(ref Document doc, ref PdfWriter writer, Stream stream, Stream destination)
        {
            Rectangle size;
            Image image = ConvertToTempPngImage(stream, out size);

            if (doc == null)
            {
                doc = new Document(size, 0f, 0f, 0f, 0f);
                writer = PdfWriter.GetInstance(doc, destination);
                doc.Open();
            }
            else
            {
                // The page size must be set before NewPage so the new page takes this image's
                // dimensions.
                doc.SetPageSize(size);
                doc.NewPage();
            }

            var imageBytes = new MemoryStream();
            image.Save(imageBytes, System.Drawing.Imaging.ImageFormat.Png);
            var img = iTextSharp.text.Image.GetInstance(imageBytes.ToArray());
            doc.Add(img);
        }

        public static Image ConvertToTempPngImage(Stream stream, out Rectangle size)
        {
            Image img = Image.FromStream(stream);
            int imgWidth = img.Width;
            int imgHeight = img.Height;
            // Image pixels are used directly as PDF points, so a 600x800 image gives a 600x800 pt
            // page.
            size = new Rectangle(imgWidth, imgHeight);
            return img;
        }
    }
}
