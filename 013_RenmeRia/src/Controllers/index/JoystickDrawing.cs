/*
 * Wraps an SVGDrawing child panel and adds two things of its own: a left or right flag that is
 * passed to the gradient circle, and the clamping of pointer input to the drawn ring. Bind looks
 * up the optional SVGDrawing child first and then subscribes to device changes. Every drawing call
 * forwards to that child, so none of them can be used before Bind has run.
 */
using System;
using MonoMac.Foundation;
using MonoMac.WebKit;

using IxreRia.BLManager.Entities;
using RenmeRia.HtmlControls;


namespace RenmeRia.Controllers.index
{
	public class JoystickDrawing: CustomPanel
	{
		private SVGDrawing svgDrawing;
		/// <summary>
		/// Read only by DisplayCircle, so SetIsLeft must be called before DisplayCircle for the
		/// side to take effect.
		/// </summary>
		private bool isLeft = false;
		
		public JoystickDrawing (DomElement bound) : base(bound)
		{
		}
		
		protected override void HandlePostBind (DomDocument document)
		{
			EventController.Instance.DeviceChanged += HandleDeviceChanged;
		}
		
		void HandleDeviceChanged (object sender, DeviceChangedEventArgs e)
		{
			if (e.Item.DeviceType != DeviceType.Controller) {
				return;
			}
		}

		public void Display4Direction ()
		{
			svgDrawing.Display4Direction();
		}	
		
		public void Display8Direction ()
		{
			svgDrawing.Display8Direction();
		}		
		
		public void ModifyInnerRadius (double mod, SVGDefs.GradientType type)
		{
			svgDrawing.ModifyInnerRadius(mod, type);
		}
		
		public void SetIsLeft (bool isLeft)
		{
			this.isLeft = isLeft;
		}
		
		public void DisplayCircle (SVGDefs.GradientType type)
		{
			svgDrawing.DisplayCircle(type, isLeft);
		}
		
		public void ModifyStopPointsColors (int lower, int higher, SVGDefs.GradientType type)
		{
			svgDrawing.ModifyStopPointsColors(lower, higher, type);
		}
		
		/// <summary>
		/// Scales raw input by 0.61, clamps the result to the outer radius of 80, and shifts it to
		/// the centre at (90,90). For example, x=100, y=0 gives rx=61 and dist=3721, so the dot
		/// sits at (151,90); x=200 gives rx=122 and dist=14884, so it is scaled by 80/122 to
		/// (170,90).
		/// </summary>
		public void MoveDot (int x, int y)
		{
			double rx = x * 0.61d;
			double ry = y * 0.61d;
			double dist = rx * rx + ry * ry;
			if (dist > 6400) //80 * 80
			{
				double mod = 80 / System.Math.Sqrt(dist);
				rx *= mod;
				ry *= mod;
			}
			svgDrawing.Dot.CenterX = rx + 90;
			svgDrawing.Dot.CenterY = ry + 90;			
		}

		#region SSEObject implementation
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			svgDrawing = this.TryAddOptionalField<SVGDrawing> (document, bound, "SVGDrawing", "svgDrawing");
			HandlePostBind (document);
		}
		#endregion
	}
}
