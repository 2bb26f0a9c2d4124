// Stand-in for MonoMac.AppKit's menus, status bar, alerts, open/save panels, colours, images and
// Bezier paths (Cocoa AppKit bindings): state in memory; an alert, panel or status item shown
// writes one line to stdout. Modal answers come from static Default* properties a test may set.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
	public partial class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () { }
		public NSMenu (string aTitle) { Title = aTitle; }

		public string Title { get; set; } = "";
		public NSMenuItem [] ItemArray () => items.ToArray ();
		public int Count => items.Count;
		public NSMenuItem ItemAt (int index) => items [index];
		public void AddItem (NSMenuItem newItem) => items.Add (newItem);

		/// <summary>Does what choosing the item does: raises its Activated event and sends its action.</summary>
		public void PerformActionForItem (int index) => items [index].Perform ();
	}

	public partial class NSMenuItem : NSObject
	{
		public NSMenuItem () { }
		public NSMenuItem (string title) { Title = title; }
		public NSMenuItem (string title, EventHandler handler) : this (title) { Activated += handler; }
		public NSMenuItem (string title, string charCode, EventHandler handler) : this (title, handler) { }

		public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

		public string Title { get; set; } = "";
		public NSAttributedString AttributedTitle { get => new NSAttributedString (Title); set => Title = value?.ToString (); }
		public bool IsSeparatorItem { get; private set; }
		public bool Enabled { get; set; } = true;
		public int Tag { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }

		public event EventHandler Activated;

		internal void Perform ()
		{
			if (!Enabled)
				return;
			Activated?.Invoke (this, EventArgs.Empty);
			PerformSelector (Target ?? NSApplication.SharedApplication.Delegate, Action?.Name, this);
		}
	}

	public partial class NSStatusBar : NSObject
	{
		readonly List<NSStatusItem> items = new List<NSStatusItem> ();

		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		public NSStatusItem CreateStatusItem (float length)
		{
			var item = new NSStatusItem { Length = length };
			items.Add (item);
			return item;
		}

		public void RemoveStatusItem (NSStatusItem item) => items.Remove (item);
	}

	/// <summary>Shown in the menu bar once it has an image or title: one line on stdout.</summary>
	public partial class NSStatusItem : NSObject
	{
		NSImage image;
		string title;
		bool shown;

		public float Length { get; set; }
		public NSMenu Menu { get; set; }
		public bool HighlightMode { get; set; }
		public string ToolTip { get; set; }
		public NSImage Image { get => image; set { image = value; Show (); } }
		public string Title { get => title; set { title = value; Show (); } }

		/// <summary>Opens the menu under the item: one line listing its items.</summary>
		public void PopUpStatusItemMenu (NSMenu menu)
		{
			Console.WriteLine ("[menu] " + string.Join (" | ", menu.ItemArray ().Where (i => !i.IsSeparatorItem).Select (i => i.Title)));
		}

		void Show ()
		{
			if (shown)
				return;
			shown = true;
			Console.WriteLine ("[status item] " + (string.IsNullOrEmpty (title) ? image?.Name ?? "" : title));
		}
	}

	public enum NSAlertButtonReturn { First = 1000, Second = 1001, Third = 1002 }

	/// <summary>RunModal and sheets answer with DefaultResponse (first button unless a test sets it).</summary>
	public partial class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton> ();

		public static int DefaultResponse { get; set; } = (int) NSAlertButtonReturn.First;

		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";
		public NSButton [] Buttons => buttons.ToArray ();
		public NSWindow Window { get; } = new NSPanel ();

		public NSButton AddButton (string title)
		{
			var b = new NSButton { Title = title };
			buttons.Add (b);
			return b;
		}

		void Show () => Console.WriteLine ("[alert] " + MessageText + (string.IsNullOrEmpty (InformativeText) ? "" : " - " + InformativeText));

		public int RunModal ()
		{
			Show ();
			return DefaultResponse;
		}

		/// <summary>Shows the alert on the window; the answer goes to the delegate's method exported
		/// under <paramref name="didEndSelector"/> (alert, response, context), from the main-thread queue.</summary>
		public void BeginSheet (NSWindow window, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
		{
			Show ();
			int response = DefaultResponse;
			BeginInvokeOnMainThread (() => PerformSelector (modalDelegate, didEndSelector?.Name, this, response, null));
		}
	}

	public enum NSPanelButtonType { Cancel = 0, Ok = 1 }

	public delegate void NSSavePanelComplete (int result);

	/// <summary>Answers with DefaultResponse (Cancel unless a test sets it).</summary>
	public partial class NSSavePanel : NSPanel
	{
		public static int DefaultResponse { get; set; } = (int) NSPanelButtonType.Cancel;

		public NSSavePanel () { }
		public NSSavePanel (IntPtr handle) : base (handle) { }
		public NSSavePanel (NSCoder coder) : base (coder) { }

		public string Message { get; set; } = "";
		public virtual NSUrl Url { get; protected set; }
		public bool CanCreateDirectories { get; set; }

		protected virtual void Answer (int response) { }

		int Present ()
		{
			Console.WriteLine ("[panel] " + (string.IsNullOrEmpty (Message) ? (string.IsNullOrEmpty (Title) ? GetType ().Name : Title) : Message));
			int response = DefaultResponse;
			Answer (response);
			return response;
		}

		public int RunModal () => Present ();

		/// <summary>Shows the panel as a sheet; the handler gets the answer from the main-thread queue.</summary>
		public void BeginSheet (NSWindow window, NSSavePanelComplete onComplete)
		{
			int response = Present ();
			BeginInvokeOnMainThread (() => onComplete (response));
		}
	}

	/// <summary>On an OK answer, the chosen URLs are DefaultUrls (a test sets them).</summary>
	public partial class NSOpenPanel : NSSavePanel
	{
		public static NSUrl [] DefaultUrls { get; set; } = new NSUrl [0];

		public NSOpenPanel () { }
		public NSOpenPanel (IntPtr handle) : base (handle) { }
		public NSOpenPanel (NSCoder coder) : base (coder) { }

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public NSUrl [] Urls { get; private set; } = new NSUrl [0];
		public override NSUrl Url { get => Urls.FirstOrDefault (); protected set { } }

		protected override void Answer (int response)
		{
			Urls = response == (int) NSPanelButtonType.Ok ? DefaultUrls.Take (AllowsMultipleSelection ? int.MaxValue : 1).ToArray () : new NSUrl [0];
		}
	}

	public partial class NSColor : NSObject
	{
		NSColor (float r, float g, float b, float a)
		{
			RedComponent = r; GreenComponent = g; BlueComponent = b; AlphaComponent = a;
		}

		public float RedComponent { get; private set; }
		public float GreenComponent { get; private set; }
		public float BlueComponent { get; private set; }
		public float AlphaComponent { get; private set; }

		public static NSColor FromCalibratedRgba (float red, float green, float blue, float alpha) => new NSColor (red, green, blue, alpha);

		public static NSColor Black => new NSColor (0, 0, 0, 1);
		public static NSColor White => new NSColor (1, 1, 1, 1);
		public static NSColor Red => new NSColor (1, 0, 0, 1);
		public static NSColor Green => new NSColor (0, 1, 0, 1);
		public static NSColor Yellow => new NSColor (1, 1, 0, 1);
		public static NSColor Gray => new NSColor (0.5f, 0.5f, 0.5f, 1);
		public static NSColor DarkGray => new NSColor (1 / 3f, 1 / 3f, 1 / 3f, 1);
		public static NSColor Clear => new NSColor (0, 0, 0, 0);

		/// <summary>The colour drawing uses next.</summary>
		public static NSColor Current { get; private set; } = Black;
		public void Set () => Current = this;

		public override bool Equals (object obj) => obj is NSColor c && c.RedComponent == RedComponent && c.GreenComponent == GreenComponent
			&& c.BlueComponent == BlueComponent && c.AlphaComponent == AlphaComponent;
		public override int GetHashCode () => (RedComponent, GreenComponent, BlueComponent, AlphaComponent).GetHashCode ();
	}

	/// <summary>An image file; its size is read from the file's header (PNG), else zero.</summary>
	public partial class NSImage : NSObject
	{
		public NSImage () { }
		public NSImage (SizeF size) { Size = size; }

		public NSImage (string filename)
		{
			Name = filename;
			try {
				var b = File.ReadAllBytes (filename);
				if (b.Length >= 24 && b [1] == 'P' && b [2] == 'N' && b [3] == 'G')
					Size = new SizeF ((b [16] << 24) | (b [17] << 16) | (b [18] << 8) | b [19], (b [20] << 24) | (b [21] << 16) | (b [22] << 8) | b [23]);
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			} catch (ArgumentException) {
			}
		}

		public string Name { get; set; }
		public SizeF Size { get; set; }

		/// <summary>The named image from the bundle's resources (name.png, .tiff, .icns), else null.</summary>
		public static NSImage ImageNamed (string name)
		{
			var path = new [] { "png", "tiff", "icns", "jpg" }.Select (ext => NSBundle.MainBundle.PathForResource (name, ext)).FirstOrDefault (p => p != null);
			return path == null ? null : new NSImage (path) { Name = name };
		}

		public void LockFocus () { }
		public void UnlockFocus () { }
	}

	/// <summary>A path of straight segments; Contains tests a point with the even-odd rule.</summary>
	public partial class NSBezierPath : NSObject
	{
		readonly List<List<PointF>> figures = new List<List<PointF>> ();

		public void MoveTo (PointF point) => figures.Add (new List<PointF> { point });

		public void LineTo (PointF point)
		{
			if (figures.Count == 0)
				figures.Add (new List<PointF> ());
			figures [figures.Count - 1].Add (point);
		}

		public void ClosePath ()
		{
			if (figures.Count > 0 && figures [figures.Count - 1].Count > 0)
				MoveTo (figures [figures.Count - 1] [0]);
		}

		void AppendPathWithRect (RectangleF rect)
		{
			MoveTo (rect.Location);
			LineTo (new PointF (rect.Right, rect.Top));
			LineTo (new PointF (rect.Right, rect.Bottom));
			LineTo (new PointF (rect.Left, rect.Bottom));
			ClosePath ();
		}

		/// <summary>The corners are kept square: only point containment and bounds are used here.</summary>
		public void AppendPathWithRoundedRect (RectangleF rect, float xRadius, float yRadius) => AppendPathWithRect (rect);

		public RectangleF Bounds {
			get {
				var pts = figures.SelectMany (f => f).ToList ();
				if (pts.Count == 0)
					return RectangleF.Empty;
				float x0 = pts.Min (p => p.X), y0 = pts.Min (p => p.Y);
				return new RectangleF (x0, y0, pts.Max (p => p.X) - x0, pts.Max (p => p.Y) - y0);
			}
		}

		public bool Contains (PointF point)
		{
			bool inside = false;
			foreach (var f in figures)
				for (int i = 0, j = f.Count - 1; i < f.Count; j = i++)
					if ((f [i].Y > point.Y) != (f [j].Y > point.Y)
						&& point.X < (f [j].X - f [i].X) * (point.Y - f [i].Y) / (f [j].Y - f [i].Y) + f [i].X)
						inside = !inside;
			return inside;
		}

		public void Stroke () { }
		public void Fill () { }
	}
}
