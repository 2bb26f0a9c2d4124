/*
 * Wraps an SVG radialGradient element with write-only geometry properties. Each setter writes one
 * attribute as a percentage.
 */
using System;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    public class SVGRadialGradient : Control
    {
        public SVGRadialGradient(DomElement bound)
            : base(bound)
        {

        }

        public int CX
        {
            // A value of 50 becomes cx="50%"; the other setters format their attributes the same
            // way.
            set { bound.SetAttribute("cx", String.Format("{0}%", value)); }
        }
        public int CY
        {
            set { bound.SetAttribute("cy", String.Format("{0}%", value)); }
        }
        public int R
        {
            set { bound.SetAttribute("r", String.Format("{0}%", value)); }
        }
        public int FX
        {
            set { bound.SetAttribute("fx", String.Format("{0}%", value)); }
        }
        public int FY
        {
            set { bound.SetAttribute("fy", String.Format("{0}%", value)); }
        }

        protected override void Bind(MonoMac.WebKit.DomDocument document)
        {
            base.Bind(document);

            HandlePostBind(document);
        }
    }
}
