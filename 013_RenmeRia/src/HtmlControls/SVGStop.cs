/*
 * Wraps an SVG stop element, whose color and offset are set as attributes, and CreateStop builds a
 * bound instance in one call.
 */
using System;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    public class SVGStop : Control
    {
        public SVGStop(DomElement bound)
            : base(bound)
        {

        }

        public string StopColor
        {
            // Takes the hex digits without '#', so "ff0000" gives stop-color: #ff0000, and it
            // replaces the whole style attribute.
            set { bound.SetAttribute("style", String.Format("stop-color: #{0}; stop-opacity: 1", value)); }
        }

        public int Offset
        {
            set { bound.SetAttribute("offset", String.Format("{0}%", value)); }
        }

        protected override void Bind(MonoMac.WebKit.DomDocument document)
        {
            base.Bind(document);

            HandlePostBind(document);
        }

        /// <summary>
        /// Creates the element in the SVG namespace and gives each stop a fresh Guid name. It sets
        /// color and offset before binding but never appends the element, so callers must attach
        /// it.
        /// </summary>
        public static SVGStop CreateStop(DomDocument document, int offset, string rgbColor)
        {
            DomElement stop = document.CreateElementNS("http://www.w3.org/2000/svg", "stop");
            SVGStop svg = new SVGStop(stop);
            svg.SetTypeAndName("SVGStop", Guid.NewGuid().ToString());
            svg.StopColor = rgbColor;
            svg.Offset = offset;
            svg.BindControl(document);
            return svg;
        }
    }
}
