using System.Drawing;
using iTextSharp.text;

using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
    
    /// <summary>
    /// Sellanex custom layout is used to custom layout a sellanex(watermark or stamp).
    /// In sellanex custom layout you can define where to embed and how to embed your sellanex.
    /// </summary>
    public class SellanexCustomLayout : SellanexLayout
    {   
        /// <summary>
        /// In sellanex custom layout we can define sellanex's coordinate and rotation angle for a PDF page.
        /// </summary>
        public SellanexPosition Position;

        public SellanexCustomLayout()
        {
            Kind = SellanexLayoutKind.Custom;
            EmbeddingLayer = MarkEmbeddingLayer.Underlay;
            MarkOnPage = MarkOnPage.AllPages;
        }

        /// <summary>
        /// Position units are converted to points relative to the page box. Percentages place the
        /// element's centre at that fraction of the box.
        /// </summary>
        public override System.Drawing.Drawing2D.Matrix PerformLayoutOnPdfPage(Rectangle actualBox, Rectangle elementSize)
        {
            System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();

            matrix.Translate(actualBox.Left, actualBox.Bottom);

            PositionUnit xUnit = Position.XUnit;
            PositionUnit yUnit = Position.YUnit;
            float x = Position.X;
            float y = Position.Y;

            // Any unit other than Inch or Percentage is taken as points, unchanged.
            switch (xUnit)
            {
                case PositionUnit.Inch:
                    x = Helper.InchToPoints(x);
                    break;
                case PositionUnit.Percentage:
                    // For example, 50% on a 612 pt box with a 100 pt element gives x = 306 - 50 =
                    // 256.
                    x = actualBox.Width * x / 100 - elementSize.Width / 2;
                    break;
            }

            switch (yUnit)
            {
                case PositionUnit.Inch:
                    y = Helper.InchToPoints(y);
                    break;
                case PositionUnit.Percentage:
                    y = actualBox.Height * y / 100 - elementSize.Height / 2;
                    break;
            }

            var pageSize = new SizeF(actualBox.Width, actualBox.Height);
            // Y is taken as measured from the top down to the element's top edge, then flipped to
            // PDF space.
            float newY = pageSize.Height - y - elementSize.Height;
            matrix.Translate(x, newY);
            matrix.RotateAt(-Position.Rotation, new PointF(elementSize.Width / 2, elementSize.Height / 2));
            return matrix;
        }
    }
}
