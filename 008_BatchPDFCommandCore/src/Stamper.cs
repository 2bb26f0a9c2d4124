/*
 * An ImageWatermarker that Marker.Manipulate recognises by its exact type and therefore marks on
 * the first page only.
 */
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;

using Image = System.Drawing.Image;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
	public class Stamper : ImageWatermarker
    {

        public Stamper()
            : base()
        {
        }
    }
}
