/*
 * Wraps an SVG path element. The write-only D property stores the path data string in the d
 * attribute.
 */
using MonoMac.Foundation;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
	public class SVGPath:Control
	{
		public SVGPath (DomElement bound):base(bound)
		{ 
		}

		public string D { 
			set { bound.SetAttribute("d", value.ToString ()); }
		}
		
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			HandlePostBind (document);
		}
	}
}
