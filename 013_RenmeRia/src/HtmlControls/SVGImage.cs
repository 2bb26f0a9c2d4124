/*
 * Wraps an SVG image element and exposes its position, size and link as attributes on the bound
 * element. The center setters derive the top-left corner from the current width or height. Bind
 * runs HandlePostBind after the base binding.
 */
using System;
using System.Globalization;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    public class SVGImage : Control
    {
        public SVGImage(DomElement bound)
            : base(bound)
        {
        }

        public double X
        {
            set { this.bound.SetAttribute("x", value.ToString()); }
        }

        public double Y
        {
            set { this.bound.SetAttribute("y", value.ToString()); }
        }

        public double CenterX
        {
            set
            {
                // Reads the width attribute, so Width must be set before CenterX. For example, a
                // center of 100 with width 25 gives X = Math.Round(87.5) = 88.
                double offset = Width / 2;
                this.X = Math.Round(value - offset);
            }
        }

        public double CenterY
        {
            set
            {
                double offset = Height / 2;
                this.Y = Math.Round(value - offset);
            }
        }

        public double Width
        {
            // Parsed with the invariant culture, matching how it is written; a missing or
            // non-numeric attribute throws.
            get { return double.Parse(this.bound.GetAttribute("width"), CultureInfo.InvariantCulture); }
            set { this.bound.SetAttribute("width", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public double Height
        {
            get { return double.Parse(this.bound.GetAttribute("height"), CultureInfo.InvariantCulture); }
            set { this.bound.SetAttribute("height", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string href
        {
            // Written in the XLink namespace, where SVG looks for an image's href.
            set { this.bound.SetAttributeNS("http://www.w3.org/1999/xlink", "xlink:href", value); }
        }

        override protected void Bind(DomDocument document)
        {
            base.Bind(document);

            this.HandlePostBind(document);
        }
    }
}
