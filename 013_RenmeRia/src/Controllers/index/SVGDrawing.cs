/*
 * Draws a joystick diagram inside an SVG element, centred at (90,90) with an outer radius of 80.
 * It can draw a ring of 4 or 8 alternating sectors, or a gradient-filled circle, and each form
 * also gets an inner circle and a pointer image. Each Display method calls ClearDrawing first,
 * then creates fresh SVG elements through the stored document, wraps them in controls and binds
 * them. Gradient stops live in the SVGDefs child, and their colours are picked by index from a
 * fixed ten-entry table. Bind must run before any drawing, because it stores the document and
 * looks up SVGDefs.
 */
using System;
using MonoMac.Foundation;
using MonoMac.WebKit;
using System.IO;
using RenmeRia.HtmlControls;
using MonoMac.ObjCRuntime;

namespace RenmeRia.Controllers.index
{
	public class SVGDrawing: CustomPanel
	{
		/// <summary>
		/// Set by HandlePostBind during Bind and used to create every new SVG element.
		/// </summary>
		private DomDocument _Document;
		private SVGImage _ImageDot;
		private SVGCircle _InnerCircle;
		private SVGCircle _OuterCircle;
		private SVGPath[] _Paths;

		private SVGDefs svgDefs;

		public SVGDrawing(DomElement bound):base (bound)
		{
		}
		
		/// <summary>
		/// Indices 0 to 9 match speed values 1 to 10, after JoystickSettings subtracts one.
		/// </summary>
		string[] _ColorArray = new string[] {"2377BA", "3593CA", "47B1DF", "6FBC8B", "8EC549", "BBBE2C", "E6B810", "EEA422", "F59331", "D91E2B"};

		protected override void HandlePostBind (DomDocument document)
		{
			_Document = document;
		}
		
		private SVGCircle CreateCircle (string name, string className, double x, double y, double r)
		{
			// Creating the element in the SVG namespace makes it render as SVG rather than as an
			// unknown HTML element.
			DomElement newItem = _Document.CreateElementNS("http://www.w3.org/2000/svg", "circle");
			newItem.SetAttribute("class", className);
			bound.AppendChild (newItem);
			
			var control = new SVGCircle(newItem);
			control.SetTypeAndName("SVGCircle", name);
			control.BindControl(_Document);
			control.CX = x;
			control.CY = y;
			control.R = r;
			return control;
		}
		
		private bool isLeft = false;
		/// <summary>
		/// Creates a radial gradient for the chosen side, then adds stops from 50 to 95 that use
		/// the whole colour table.
		/// </summary>
		private void AddDefs (SVGDefs.GradientType type, bool isLeft)
		{
			svgDefs.CreateRadialGradient(isLeft);
			svgDefs.AddStopPoints(50, 95, _ColorArray, type);
		}

		public SVGImage Dot {
			get { return _ImageDot; }
		}
		
		/// <summary>
		/// For Instant, a single stop uses the colour at higher. Any other type needs lower ≤
		/// higher and takes the inclusive slice. For example, lower=2 and higher=6 give five
		/// colours, indices 2 to 6.
		/// </summary>
		public void ModifyStopPointsColors (int lower, int higher, SVGDefs.GradientType type)
		{
			if (type != SVGDefs.GradientType.Instant)
				if (lower > higher)
					return;
			string[] newStopsColors;
			if (type == SVGDefs.GradientType.Instant) {
				newStopsColors = new string[1];
				newStopsColors[0] = _ColorArray[higher];
			} else {
				newStopsColors = new string[higher - lower + 1];
				int j = 0;
				for (int i = lower; 
					(i <= higher) && (i < _ColorArray.Length); i++) {
					newStopsColors[j] = _ColorArray[i];
					j++;
				}
			}
			svgDefs.ModifyStopPointsColors(newStopsColors, type);
		}
		
		/// <summary>
		/// Every element reference is null-checked, so this can run before anything has been drawn.
		/// After clearing, all references are null again.
		/// </summary>
		private void ClearDrawing ()
		{
			svgDefs.Clear();
			if (_ImageDot != null)
				bound.RemoveChild (_ImageDot.Bound);

			if (_InnerCircle != null)
				bound.RemoveChild (_InnerCircle.Bound);

			if (_OuterCircle != null)
				bound.RemoveChild (_OuterCircle.Bound);
			
			if (_Paths != null)
			{
				for (int i = 0; i < _Paths.Length; i++)
				{
					bound.RemoveChild(_Paths[i].Bound);
					_Paths[i] = null;
				}
			}
			_ImageDot = null;
			_Paths = null;
			_InnerCircle = null;
			_OuterCircle = null;
		}
		
		/// <summary>
		/// Builds a closed SVG path for a ring sector between angles cor1 and cor2 in degrees, with
		/// inner radius r1 and outer radius r2 around (rx,ry). The path starts on the outer edge at
		/// cor2, arcs to the outer edge at cor1, draws a line inward, arcs back at the inner
		/// radius, and closes. Points are rounded to whole numbers. For example, centre (90,90),
		/// r2=80 and cor2=67.5 give the outer start point (121,164).
		/// </summary>
		private static string CreatePartOfCircle (double rx, double ry, double r1, double r2, double cor1, double cor2)
		{
			var pointIXOuter = Math.Round(rx + r2 * Math.Cos(cor2 * Math.PI / 180.0));
			var pointIYOuter = Math.Round(ry + r2 * Math.Sin(cor2 * Math.PI / 180.0));
			
			var pointFXOuter = Math.Round(rx + r2 * Math.Cos(cor1 * Math.PI / 180.0));
			var pointFYOuter = Math.Round(ry + r2 * Math.Sin(cor1 * Math.PI / 180.0));
			
			var pointFXInner = Math.Round(rx + r1 * Math.Cos(cor1 * Math.PI / 180.0));
			var pointFYInner = Math.Round(ry + r1 * Math.Sin(cor1 * Math.PI / 180.0));

			var pointIXInner = Math.Round(rx + r1 * Math.Cos(cor2 * Math.PI / 180.0));
			var pointIYInner = Math.Round(ry + r1 * Math.Sin(cor2 * Math.PI / 180.0));
			string arcPath = String.Format("M {0},{1} A {8},{9} 0 0,0 {2},{3} L {4},{5} A {8},{9} 0 0,1 {6},{7} Z",
			                               pointIXOuter, pointIYOuter,
			                               pointFXOuter, pointFYOuter,
			                               pointFXInner, pointFYInner,
			                               pointIXInner, pointIYInner,
			                               rx, ry);
			return (arcPath);
		}
		
		/// <summary>
		/// Requires _InnerCircle, so a Display method must have run first. The inner circle radius
		/// becomes four fifths of mod, rounded. Any sector paths are rebuilt with a fixed inner
		/// radius of 2; with 4 paths they span 45 to 135, 135 to 225, and so on. The gradient stops
		/// then start at the inner radius as a percentage of the outer: mod 50 gives a radius of 40
		/// and a start of 50.
		/// </summary>
		public void ModifyInnerRadius (double mod, SVGDefs.GradientType type)
		{
			double x = 90;
			double y = 90;
			
			var r1 = 4d * mod / 5d;
			var r2 = 80d;
			
			if (_Paths != null) {
				int count = _Paths.Length;
				double start = 180 / count;
				double end = 540 / count;
				for (int i = 0; i < _Paths.Length; i++) {
					_Paths[i].D = CreatePartOfCircle (x, y, 2, r2, start, end);
					start = end;
					end = end + 360 / count;	
				}
			}
			var r1p = Math.Round(r1);
			_InnerCircle.R = r1p;
			if (_OuterCircle != null) {
				var outerR = _OuterCircle.R;
				svgDefs.ModifyStopPointsStartPoint((int)(Math.Round(r1p / outerR * 100)), 95, type);
			}
		}
		
		/// <summary>
		/// Eight 45-degree sectors starting at 22.5 degrees, alternating between two fill classes.
		/// The paths are appended first, then the circles, then the dot, so the dot is painted on
		/// top.
		/// </summary>
		public void Display8Direction ()
		{
			ClearDrawing ();

			double x = 90;
			double y = 90;
			double r1 = 30;
			double r2 = 80;
			int numberOfPaths = 8;
			_Paths = new SVGPath[numberOfPaths];
			
			double start = 22.5;
			double end = 67.5;
			bool isWhite = false;
			
			for (int i = 0; i < 8; i++) {
				string path = CreatePartOfCircle(x, y, 2, r2, start, end);
				DomElement newItem = _Document.CreateElementNS("http://www.w3.org/2000/svg", "path");
				newItem.SetAttribute("class", (isWhite) ? "joystick-circle-fill1" : "joystick-circle-fill2");
				bound.AppendChild (newItem);
				
				
				start = end;
				end = end + 45;
				isWhite = !isWhite;
				var control = new SVGPath(newItem);
				control.SetTypeAndName("SVGPath", Guid.NewGuid().ToString());
				control.BindControl(_Document);
				control.D = path;
				_Paths[i] = control;
			}
			_OuterCircle = CreateCircle("circle1", "joystick-circle-outter", x, y, r2);
			_InnerCircle = CreateCircle("circle2", "joystick-circle-inner", x, y, r1);
			_ImageDot = CreateDotImage("dot1", x, y);
		}
		
		/// <summary>
		/// Adds the gradient before creating the circles. The outer circle's class depends on the
		/// side.
		/// </summary>
		public void DisplayCircle (SVGDefs.GradientType type, bool isLeft)
		{
			ClearDrawing();
			AddDefs (type, isLeft);
			double x = 90;
			double y = 90;
			double r1 = 30;
			double r2 = 80;
			
			if(isLeft)
				_OuterCircle = CreateCircle("circle1", "joystick-circle-outter-grad-left", x, y, r2);
			else
				_OuterCircle = CreateCircle("circle1", "joystick-circle-outter-grad-right", x, y, r2);
			_InnerCircle = CreateCircle("circle2", "joystick-circle-inner", x, y, r1);
			_ImageDot = CreateDotImage("dot1", x, y);
		}

		/// <summary>
		/// Four 90-degree sectors starting at 45 degrees, alternating fill classes, with the same
		/// outer circle, inner circle and dot as the eight-direction layout.
		/// </summary>
		public void Display4Direction ()
		{
			ClearDrawing ();
			
			double x = 90;
			double y = 90;
			double r1 = 30;
			double r2 = 80;
			int numberOfPaths = 4;
			_Paths = new SVGPath[numberOfPaths];
			
			double start = 45;
			double end = 135;
			bool isWhite = false;
			
			for (int i = 0; i < numberOfPaths; i++) {
				string path = CreatePartOfCircle(x, y, 2, r2, start, end);
				DomElement newItem = _Document.CreateElementNS("http://www.w3.org/2000/svg", "path");
				newItem.SetAttribute("class", (isWhite) ? "joystick-circle-fill1" : "joystick-circle-fill2");
				bound.AppendChild (newItem);
				
				start = end;
				end = end + 90;
				isWhite = !isWhite;
				var control = new SVGPath(newItem);
				control.SetTypeAndName("SVGPath", Guid.NewGuid().ToString());
				control.BindControl(_Document);
				control.D = path;
				_Paths[i] = control;	
			}
			_OuterCircle = CreateCircle("circle2", "joystick-circle-outter", x, y, r2);
			_InnerCircle = CreateCircle("circle1", "joystick-circle-inner", x, y, r1);
			_ImageDot = CreateDotImage("dot1", x, y);
		}
		
		/// <summary>
		/// Loads the pointer PNG from the skin's image folder in the app bundle. The image's width
		/// and height become the element's size, and the PNG bytes are embedded as a base64 data
		/// URI, so the SVG needs no file path.
		/// </summary>
		private SVGImage CreateDotImage (string name, double x, double y)
		{
			DomElement newItem = _Document.CreateElementNS("http://www.w3.org/2000/svg", "image");
			bound.AppendChild(newItem);
			
			var control = new SVGImage(newItem);
			control.SetTypeAndName("SVGImage", name);
			control.BindControl(_Document);
			
			var path = SkinsController.GetSkinFilePathRelative("img/FreeController");
			string filePath = NSBundle.MainBundle.PathForResource("Joystick-Pointer", "png", path, "");
			
			using (var fileImage = System.Drawing.Image.FromFile(filePath))
			{
				control.Width = fileImage.Width;
				control.Height = fileImage.Height;
				
				MemoryStream ms = new MemoryStream();
				fileImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				byte[] arrayElementdata = ms.ToArray(); ;
				
				control.href = string.Format("data:image/png;base64,{0}", Convert.ToBase64String(arrayElementdata));		
			}
			control.CenterX = x;
			control.CenterY = y;
			return control;
		}
		
		/// <summary>
		/// SVGDefs is looked up before HandlePostBind stores the document, so both are ready before
		/// any Display call.
		/// </summary>
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			svgDefs = this.AddRequiredField<SVGDefs> (document, bound, "SVGDefs", "svgDefs");
			HandlePostBind (document);
		}
	}
}
