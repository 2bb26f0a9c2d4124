/*
 * Wraps an SVG circle element. Its centre and radius are written as attributes using
 * invariant-culture formatting, so decimals always use a dot. The radius can also be read back.
 */
using System.Globalization;
using MonoMac.Foundation;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
	public class SVGCircle:Control
	{
		public SVGCircle (DomElement bound):base(bound) {}
		
		public double CX { 
			// Setters only. The value is written with the invariant culture's ToString.
			set { bound.SetAttribute("cx", value.ToString(CultureInfo.InvariantCulture)); } 
		}
		
		public double CY { 
			set { bound.SetAttribute("cy", value.ToString(CultureInfo.InvariantCulture)); }
		}
		
		public double R { 
			// Parses the r attribute, so it must already hold a number, for example after R has
			// been set.
			get { return double.Parse(bound.GetAttribute("r"), CultureInfo.InvariantCulture); }
			set { bound.SetAttribute("r", value.ToString(CultureInfo.InvariantCulture)); }
		}
		
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			HandlePostBind (document);
		}
	}
}
