/*
 * Prepares an image stamp. The setters load the image, turn the scale and opacity percentages into
 * fractions, and parse a custom position from inches into points. Each read of Actor resizes the
 * image when needed and builds the layout for the chosen kind, adding the parsed position only for
 * Custom. It then picks the overlay or underlay layer and sets a new MarkOption on the base actor
 * with parallel running off.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("stamp", HelpText = "Add image stamp to PDF documents")]
    internal class StampOptions : CommonOptions<Stamper>
    {
        /// <summary>
        /// Keeps its default value unless --position is given, and is used only when the layout
        /// kind is Custom.
        /// </summary>
        private SellanexPosition position;
        private Image image;
        private float scale;
        /// <summary>
        /// Starts at 1, so leaving out --opacity, which has no Default, means full opacity.
        /// </summary>
        private float opacity = 1f;

        [Option("image", Required = true, MetaValue = "IMAGE FILE", HelpText = "The image file")]
        public string Image
        {
            get
            {
                return string.Empty;
            }
            set
            {
                // The checks are the same as for the watermark image: the file must exist, have an
                // image extension and load without error.
                if (File.Exists(value))
                {
                    if (FileFormat.Images.IsOneOf(value))
                    {
                        try
                        {
                            image = Helper.ImageFromFile(value);
                        }
                        catch
                        {
                            throw new Exception("Invalid image");
                        }
                    }
                    else
                        throw new Exception("Invalid image extension");
                }
                else
                    throw new Exception($"Cannot file the path of the image file: {value}");
            }
        }

        [Option("scale", Required = false, Default = 100, HelpText = "The scale of the image in percentage. Example: --scale 120")]
        public float Scale
        {
            get
            {
                return scale * 100;
            }
            set
            {
                // Zero or negative input falls back to 1 with a warning; otherwise 120 gives 1.2.
                if (value <= 0)
                {
                    Helper.WriteWarningToConsole("Invalid scale, 100 will be used");
                    scale = 1;
                }
                else
                    scale = value / 100;
            }
        }

        [Option("foreground", Required = false, Default = false, HelpText = "If present, indicates that the watermark will be on top of other layers. Default to be not")]
        public bool Foreground { get; set; }

        [Option("opacity", Required = false, HelpText = "The opacity in percentage, default to 100. Example: --opacity 40")]
        public float Opacity
        {
            get
            {
                return opacity * 100;
            }
            set
            {
                // 40 becomes 0.4; zero or negative input falls back to 1 with a warning.
                if (value <= 0)
                {
                    Helper.WriteWarningToConsole("Invalid opacity, 100 will be used");
                    opacity = 1;
                }
                else
                    opacity = value / 100;
            }
        }

        /// <summary>
        /// Custom is the default, so a position is needed unless another layout is chosen.
        /// </summary>
        [Option("layout", Required = false, Default = SellanexLayoutKind.Custom, HelpText = "The layout. Possible values: UpperLeft, LowerLeft, UpperRight, LowerRight, UpperMiddle, LowerMiddle, Center, LowerLeftToUpperRight, UpperLeftToLowerRight, Custom. If set to custom, you have to specify position")]
        public SellanexLayoutKind LayoutKind { get; set; }

        [Option("position", Required = false, HelpText = "The position of the watermark. Format: horizontal(in inch), vertical(in inch), rotation(in degree). Example: 4,3,40")]
        public string Position
        {
            get { return string.Empty; }
            set
            {
                try
                {
                    // "4,3,40" gives X and Y as 4 and 3 inches converted to points, and a rotation
                    // of 40 degrees. Fewer than three parts, or a part that is not a number, ends
                    // as "Invalid position". Parsing here uses the current culture.
                    var parts = value.Split(',').Select(float.Parse).ToArray();
                    position = new SellanexPosition
                    {
                        X = Helper.InchToPoints(parts[0]),
                        XUnit = PositionUnit.Point,
                        Y = Helper.InchToPoints(parts[1]),
                        YUnit = PositionUnit.Point,
                        Rotation = parts[2]
                    };
                }
                catch
                {
                    throw new Exception("Invalid position");
                }
            }
        }

        /// <summary>
        /// A scale factor within this distance of 1 skips the resize.
        /// </summary>
        private const double EPSILON = 1e-6;

        public override Stamper Actor
        {
            get
            {
                // A factor of 0.5 on a 400 by 200 image gives 200 by 100. The checked casts throw
                // OverflowException if a product goes beyond the int range.
                if (Math.Abs(scale - 1) > EPSILON)
                {
                    int width = checked((int)(image.Width * scale));
                    int height = checked((int)(image.Height * scale));
                    image = image.ResizeImage(width, height, false);
                }
                var layout = SellanexLayout.CreateLayout(LayoutKind);
                if (LayoutKind == SellanexLayoutKind.Custom)
                {
                    // The cast requires CreateLayout to return a SellanexCustomLayout for the
                    // Custom kind; any other type throws InvalidCastException.
                    var customLayout = (SellanexCustomLayout)layout;
                    customLayout.Position = position;
                }
                layout.EmbeddingLayer = Foreground ? MarkEmbeddingLayer.Overlay : MarkEmbeddingLayer.Underlay;
                base.Actor.Option = new MarkOption
                {
                    Element = image.Transparentify(opacity),
                    Layout = layout,
                    CanBeParallel = false,
                };
                return base.Actor;
            }
        }
    }
}
