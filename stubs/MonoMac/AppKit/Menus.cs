// Stand-in for MonoMac.AppKit's menus, status bar, alerts, open/save panels, colours, images and
// Bezier paths (Cocoa AppKit bindings): state in memory; an alert, panel or status item shown
// writes one line to stdout. An alert answers with its first button, an open panel with the paths
// in MONOMAC_OPEN_PANEL (separated by ';'), or Cancel when that is unset.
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
		public NSMenu (string aTitle) { }

		internal NSMenuItem [] ItemArray () => items.ToArray ();
		public int Count => items.Count;
		public NSMenuItem ItemAt (int index) => items [index];
		public void AddItem (NSMenuItem newItem) => items.Add (newItem);

		/// <summary>Does what choosing the item does: closes the menu if it was popped up, then the
		/// item raises its Activated event and sends its action (nothing when it is disabled).</summary>
		public void PerformActionForItem (int index)
		{
			if (ContextMenu == this)
				ContextMenu = null;
			items [index].Perform ();
		}

		/// <summary>The context menu on screen, until an item is chosen from it (the stand-in's way
		/// in for a user).</summary>
		public static NSMenu ContextMenu { get; private set; }

		/// <summary>Pops the menu up at the pointer: one line listing its items.</summary>
		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view)
		{
			ContextMenu = menu;
			menu.Show ();
		}

		/// <summary>One line listing the items (a disabled one in brackets).</summary>
		internal void Show ()
		{
			Console.WriteLine ("[menu] " + string.Join (" | ", items.Where (i => !i.IsSeparatorItem).Select (i => i.Enabled ? i.Title : "(" + i.Title + ")")));
		}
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
		internal bool IsSeparatorItem { get; private set; }
		public int Tag { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }

		event EventHandler Activated;

		/// <summary>As AppKit validates items: without a target the item works when it is joined to
		/// something; with one, when the target answers the action.</summary>
		internal bool Enabled => Target == null ? Activated != null || Action != null
			: Action != null && ExportedMethod (Target, Action.Name) != null;

		internal void Perform ()
		{
			if (!Enabled)
				return;
			Activated?.Invoke (this, EventArgs.Empty);
			PerformSelector (Target, Action?.Name, this);
		}
	}

	public partial class NSStatusBar : NSObject
	{
		readonly List<NSStatusItem> items = new List<NSStatusItem> ();

		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		/// <summary>The items in the menu bar (the stand-in's way in for a user, who sees them).</summary>
		public NSStatusItem [] Items => items.ToArray ();

		public NSStatusItem CreateStatusItem (float length)
		{
			var item = new NSStatusItem ();
			items.Add (item);
			return item;
		}

		public void RemoveStatusItem (NSStatusItem item) => items.Remove (item);
	}

	/// <summary>Shown in the menu bar once it has an image: one line on stdout, and one listing its
	/// menu's items whenever it gets another menu with items (once the work at hand is done).</summary>
	public partial class NSStatusItem : NSObject
	{
		NSImage image;
		NSMenu menu;
		bool shown;

		public NSMenu Menu {
			get => menu;
			set {
				if (value != menu && (menu = value) != null && shown)
					ShowMenu ();
			}
		}
		public bool HighlightMode { get; set; }
		public NSImage Image { get => image; set { image = value; Show (); } }

		/// <summary>Opens the menu under the item: one line listing its items.</summary>
		public void PopUpStatusItemMenu (NSMenu menu) => menu.Show ();

		void Show ()
		{
			if (shown)
				return;
			shown = true;
			Console.WriteLine ("[status item] " + (image?.Name ?? ""));
			ShowMenu ();
		}

		void ShowMenu ()
		{
			var shown = menu;
			BeginInvokeOnMainThread (() => {
				if (menu == shown && menu?.Count > 0)
					menu.Show ();
			});
		}
	}

	/// <summary>RunModal and sheets answer with the first button.</summary>
	public partial class NSAlert : NSObject
	{
		const int FirstButtonReturn = 1000;

		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";

		public NSButton AddButton (string title) => new NSButton { Title = title };

		void Show () => Console.WriteLine ("[alert] " + MessageText + (string.IsNullOrEmpty (InformativeText) ? "" : " - " + InformativeText));

		public int RunModal ()
		{
			Show ();
			return FirstButtonReturn;
		}

		/// <summary>Shows the alert on the window; the answer goes to the delegate's method exported
		/// under <paramref name="didEndSelector"/> (alert, response, context), from the main-thread queue.</summary>
		public void BeginSheet (NSWindow window, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
		{
			Show ();
			BeginInvokeOnMainThread (() => PerformSelector (modalDelegate, didEndSelector?.Name, this, FirstButtonReturn, null));
		}
	}

	public enum NSPanelButtonType { Cancel = 0, Ok = 1 }

	public delegate void NSSavePanelComplete (int result);

	/// <summary>A save panel answers Cancel: no user names a file here.</summary>
	public partial class NSSavePanel : NSPanel
	{
		public bool CanCreateDirectories { get; set; }

		internal virtual NSPanelButtonType Answer () => NSPanelButtonType.Cancel;

		/// <summary>Shows the panel as a sheet; the handler gets the answer from the main-thread queue.</summary>
		public void BeginSheet (NSWindow window, NSSavePanelComplete onComplete)
		{
			Console.WriteLine ("[panel] " + (string.IsNullOrEmpty (Title) ? GetType ().Name : Title));
			BeginInvokeOnMainThread (() => onComplete ((int) Answer ()));
		}
	}

	/// <summary>Answers as a user who picked the paths in MONOMAC_OPEN_PANEL (the first one only
	/// without multiple selection); Cancel when it is unset or empty.</summary>
	public partial class NSOpenPanel : NSSavePanel
	{
		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public NSUrl [] Urls { get; private set; } = new NSUrl [0];

		internal override NSPanelButtonType Answer ()
		{
			var paths = (Environment.GetEnvironmentVariable ("MONOMAC_OPEN_PANEL") ?? "").Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			Urls = paths.Take (AllowsMultipleSelection ? paths.Length : 1).Select (NSUrl.FromFilename).ToArray ();
			return Urls.Length > 0 ? NSPanelButtonType.Ok : NSPanelButtonType.Cancel;
		}
	}

	/// <summary>Nothing is drawn: a colour is its components, compared by value.</summary>
	public partial class NSColor : NSObject
	{
		readonly (float r, float g, float b, float a) rgba;

		NSColor (float r, float g, float b, float a) { rgba = (r, g, b, a); }

		public static NSColor FromCalibratedRgba (float red, float green, float blue, float alpha) => new NSColor (red, green, blue, alpha);

		public static NSColor Black => new NSColor (0, 0, 0, 1);
		public static NSColor White => new NSColor (1, 1, 1, 1);
		public static NSColor Red => new NSColor (1, 0, 0, 1);
		public static NSColor Green => new NSColor (0, 1, 0, 1);
		public static NSColor Yellow => new NSColor (1, 1, 0, 1);
		public static NSColor Gray => new NSColor (0.5f, 0.5f, 0.5f, 1);
		public static NSColor DarkGray => new NSColor (1 / 3f, 1 / 3f, 1 / 3f, 1);
		public static NSColor Clear => new NSColor (0, 0, 0, 0);

		public void Set () { }

		public override bool Equals (object obj) => obj is NSColor c && c.rgba.Equals (rgba);
		public override int GetHashCode () => rgba.GetHashCode ();
	}

	/// <summary>An image file; its size is read from the file's header (PNG), else zero.</summary>
	public partial class NSImage : NSObject
	{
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

		internal string Name { get; set; }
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

		/// <summary>The corners are kept square: only point containment is used here.</summary>
		public void AppendPathWithRoundedRect (RectangleF rect, float xRadius, float yRadius) => AppendPathWithRect (rect);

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
	}
}
