/*
 * Wraps an SVG line element whose four endpoint coordinates are write-only integers. Each value is
 * stored in its attribute as the integer's ToString text.
 */
using MonoMac.Foundation;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
	public class SVGLine:Control
	{
		public SVGLine (DomElement bound):base(bound) {}
		
		public int X1 { 
			set { bound.SetAttribute("x1", value.ToString()); } 
		}
		
		public int X2 { 
			set { bound.SetAttribute("x2", value.ToString()); }
		}
		
		public int Y1 { 
			set { bound.SetAttribute("y1", value.ToString()); }
		}
		
		public int Y2 { 
			set { bound.SetAttribute("y2", value.ToString()); }
		}
		
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			HandlePostBind (document);
		}
	}
}
