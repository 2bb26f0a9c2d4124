/*
 * Computes where a mark sits on a PDF page and returns it as a System.Drawing matrix, which Marker
 * applies to the page content. CreateLayout returns a SellanexCustomLayout for Custom and a nested
 * BuiltInLayout for every other kind, and the static fields hold one ready-made instance per kind.
 * BuiltInLayout derives a horizontal slot, a vertical slot and an optional diagonal rotation from
 * Kind. It measures positions from the page's top-left corner with a margin of 1.25% of each side,
 * then flips y into PDF's bottom-up coordinates.
 */
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing.Drawing2D;

using PointF = System.Drawing.PointF;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{

    /// <summary>
    /// The base class to layout a mark on PDF page
    /// </summary>
    public abstract class SellanexLayout
    {
        /// <summary>
        /// Sellanex layout kind. 
        /// </summary>
        public SellanexLayoutKind Kind;
        
        /// <summary>
        /// Where to embed the mark on a PDF page
        /// </summary>
        public MarkEmbeddingLayer EmbeddingLayer;

        /// <summary>
        /// Where to mark when there are more than one pages in the file
        /// </summary>
        public MarkOnPage MarkOnPage;

        /// <summary>
        /// Only the references are readonly; the instances are shared and their fields are public,
        /// so setting EmbeddingLayer or MarkOnPage on one affects every user of that field.
        /// </summary>
        public readonly static SellanexLayout UpperLeftLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.UpperLeft);
        public readonly static SellanexLayout UpperMiddleLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.UpperMiddle);
        public readonly static SellanexLayout UpperRightLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.UpperRight);
        public readonly static SellanexLayout CenterLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.Center);
        public readonly static SellanexLayout LowerLeftLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.LowerLeft);
        public readonly static SellanexLayout LowerMiddleLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.LowerMiddle);
        public readonly static SellanexLayout LowerRightLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.LowerRight);
        public readonly static SellanexLayout UpperLeftToLowerRightLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.UpperLeftToLowerRight);
        public readonly static SellanexLayout LowerLeftToUpperRightLayout = SellanexLayout.CreateLayout(SellanexLayoutKind.LowerLeftToUpperRight);

        /// <summary>
        /// This field is typed as SellanexCustomLayout, so callers can set its Position without a
        /// cast.
        /// </summary>
        public static SellanexCustomLayout CustomLayout = (SellanexCustomLayout)SellanexLayout.CreateLayout(SellanexLayoutKind.Custom);

        /// <summary>
        /// Any kind other than Custom, including values not named in the enum, yields a
        /// BuiltInLayout.
        /// </summary>
        public static SellanexLayout CreateLayout(SellanexLayoutKind kind)
        {

            switch (kind)
            {
                case SellanexLayoutKind.Custom:
                    return new SellanexCustomLayout();
                default:
                    return new BuiltInLayout(kind);
            }
        }

        /// <summary>
        /// Calculate the mark's position to embed it on a PDF page
        /// </summary>
        public abstract System.Drawing.Drawing2D.Matrix PerformLayoutOnPdfPage(Rectangle actualBox, Rectangle elementSize);

        /// <summary>
        /// Build-in layout, a sellanex layout can be defined via the kind which is taken from the SellanexLayoutKind.
        /// </summary>
        class BuiltInLayout : SellanexLayout
        {
            /// <summary>
            /// The margin is 1.25% of the page side, so the left margin on a 612-point-wide page is
            /// 7.65 points.
            /// </summary>
            protected const float HorizontalMarginRatio = 0.0125f;
            protected const float VerticalMarginRatio = 0.0125f;

            public BuiltInLayout(SellanexLayoutKind kind)
            {
                this.Kind = kind;
                EmbeddingLayer = MarkEmbeddingLayer.Underlay;
                MarkOnPage = MarkOnPage.AllPages;
            }

            protected enum LocationType
            {
                None,
                Left,
                Right,
                Center,
                Top,
                Bottom,
                Middle,
            }

            protected enum RotationType
            {
                None,
                TopLeftToBottomRight,
                BottomLeftToTopRight,
            }

            /// <summary>
            /// The result is measured from the page's left edge; Right subtracts the element width
            /// so the element's right edge stops one margin short of the page edge. With a
            /// 612-point page and a 100-point element, Right gives 612 - 100 - 7.65 = 504.35 and
            /// Center gives 256.
            /// </summary>
            protected static float CalculateHorizontalPosition(Rectangle pageSize, Rectangle elementSize, LocationType type)
            {
                switch (type)
                {
                    case LocationType.Left:
                        return pageSize.Width * HorizontalMarginRatio;
                    case LocationType.Right:
                        return pageSize.Width - elementSize.Width - pageSize.Width * HorizontalMarginRatio;
                    case LocationType.Center:
                        return pageSize.Width / 2 - elementSize.Width / 2;
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// The result is measured downward from the top edge, and PerformLayoutOnPdfPage later
            /// flips it. Bottom on a 792-point-high page with a 50-point element gives 792 - 9.9 -
            /// 50 = 732.1.
            /// </summary>
            protected static float CalculateVerticalPosition(Rectangle pageSize, Rectangle elementSize, LocationType type)
            {
                switch (type)
                {
                    case LocationType.Top:
                        return pageSize.Height * VerticalMarginRatio;
                    case LocationType.Bottom:
                        return pageSize.Height - pageSize.Height * VerticalMarginRatio - elementSize.Height;
                    case LocationType.Middle:
                        return pageSize.Height / 2 - elementSize.Height / 2;
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// basicAngle is the slope of the page diagonal; for 612 x 792 it is about 0.913 rad,
            /// or 52.3 degrees. The other diagonal uses 2π minus that angle, which is the same
            /// slope taken the other way round.
            /// </summary>
            protected static double CalculateRotation(Rectangle pageSize, RotationType type)
            {
                double basicAngle = System.Math.Atan2(pageSize.Height, pageSize.Width);

                switch (type)
                {
                    case RotationType.TopLeftToBottomRight:
                        return basicAngle;
                    case RotationType.BottomLeftToTopRight:
                        return 2 * System.Math.PI - basicAngle;
                    case RotationType.None:
                        return 0;
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Kinds not listed return None, which CalculateHorizontalPosition turns into 0.
            /// </summary>
            protected LocationType GetHorizontalLocationTypeByLayoutKind()
            {
                switch (this.Kind)
                {
                    case SellanexLayoutKind.UpperLeft:
                    case SellanexLayoutKind.LowerLeft:
                        return LocationType.Left;
                    case SellanexLayoutKind.UpperRight:
                    case SellanexLayoutKind.LowerRight:
                        return LocationType.Right;
                    case SellanexLayoutKind.UpperMiddle:
                    case SellanexLayoutKind.LowerMiddle:
                    case SellanexLayoutKind.Center:
                    case SellanexLayoutKind.LowerLeftToUpperRight:
                    case SellanexLayoutKind.UpperLeftToLowerRight:
                        return LocationType.Center;
                    default:
                        return LocationType.None;
                }
            }

            protected LocationType GetVerticalLocationTypeByLayoutKind()
            {
                switch (this.Kind)
                {
                    case SellanexLayoutKind.UpperLeft:
                    case SellanexLayoutKind.UpperRight:
                    case SellanexLayoutKind.UpperMiddle:
                        return LocationType.Top;
                    case SellanexLayoutKind.LowerLeft:
                    case SellanexLayoutKind.LowerRight:
                    case SellanexLayoutKind.LowerMiddle:
                        return LocationType.Bottom;
                    case SellanexLayoutKind.Center:
                    case SellanexLayoutKind.LowerLeftToUpperRight:
                    case SellanexLayoutKind.UpperLeftToLowerRight:
                        return LocationType.Middle;
                    default:
                        return LocationType.None;
                }
            }

            protected RotationType GetRotationTypeByLayoutKind()
            {
                switch (this.Kind)
                {
                    case SellanexLayoutKind.UpperLeftToLowerRight:
                        return RotationType.TopLeftToBottomRight;
                    case SellanexLayoutKind.LowerLeftToUpperRight:
                        return RotationType.BottomLeftToTopRight;
                    default:
                        return RotationType.None;
                }
            }

            /// <summary>
            /// The origin first moves to the box's lower-left corner, because the actual box may
            /// not start at 0,0. y is then converted from distance below the top into PDF's
            /// bottom-up coordinate: Bottom on a 792-point page with a 50-point element gives 792 -
            /// 732.1 - 50 = 9.9, which is one margin above the bottom edge.
            /// </summary>
            public override System.Drawing.Drawing2D.Matrix PerformLayoutOnPdfPage(Rectangle actualBox, Rectangle elementSize)
            {
                Matrix matrix = new Matrix();
                matrix.Translate(actualBox.Left, actualBox.Bottom);

                var pageSize = new Rectangle(actualBox.Width, actualBox.Height);
                var x = CalculateHorizontalPosition(pageSize, elementSize, GetHorizontalLocationTypeByLayoutKind());
                var y = CalculateVerticalPosition(pageSize, elementSize, GetVerticalLocationTypeByLayoutKind());
                y = pageSize.Height - y - elementSize.Height;
                matrix.Translate(x, y);

                var radians = CalculateRotation(pageSize, GetRotationTypeByLayoutKind());
                float angle = (float)Helper.RadiansToDegrees(radians);
                // The rotation is about the element's centre in its own frame, applied before the
                // translations. Negating the angle turns the mark clockwise on the page for
                // UpperLeftToLowerRight, while 2π minus the angle turns it counter-clockwise for
                // the other diagonal.
                matrix.RotateAt(-angle, new PointF(elementSize.Width / 2, elementSize.Height / 2));
                return matrix;
            }
        }
    }
}
