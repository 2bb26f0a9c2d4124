/*
 * Marker whose mark is the System.Drawing image held in the option's Element. The image's pixel
 * size becomes the size of the mark page, and DrawMark re-encodes the image and adds it to the
 * mark document.
 */
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;

using Image = System.Drawing.Image;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
	public class ImageWatermarker : Marker
    {

        public ImageWatermarker()
            : base()
        {
        }

        private Image WaterImage
        {
            // Option.Element must hold an Image; otherwise this is null and both ElementSize and
            // DrawMark fail.
            get { return Option.Element as Image; }
        }

        protected override iTextSharp.text.Rectangle ElementSize
        {
            get
            {
                return new iTextSharp.text.Rectangle(WaterImage.Size.Width, WaterImage.Size.Height);
            }
        }

        protected override void DrawMark(PdfWriter writer, Document document)
        {
            var imageBytes = new System.IO.MemoryStream();
            // The image is saved as PNG bytes so iTextSharp builds its own image from a single
            // known format.
            WaterImage.Save(imageBytes, System.Drawing.Imaging.ImageFormat.Png);
            document.Add(iTextSharp.text.Image.GetInstance(imageBytes.ToArray()));
        }
    }
}
