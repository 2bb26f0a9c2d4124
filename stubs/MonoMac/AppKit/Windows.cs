// Stand-in for MonoMac.AppKit's windows, controllers, views and controls (Cocoa AppKit bindings):
// their state is kept in memory; showing a window writes its title to stdout. Controllers made
// from a nib name build their window or view with the nib loader (see Application.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
	[Flags]
	public enum NSWindowStyle : uint
	{
		Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8,
		Utility = 16, DocModal = 64, NonactivatingPanel = 128, TexturedBackground = 256, Unscaled = 2048,
		UnifiedTitleAndToolbar = 4096, Hud = 8192,
	}

	public enum NSBackingStore : uint { Retained = 0, Nonretained = 1, Buffered = 2 }

	public enum NSWindowLevel : long
	{
		Normal = 0, Dock = 20, Floating = 3, ModalPanel = 8, MainMenu = 24, Status = 25,
		PopUpMenu = 101, ScreenSaver = 1000,
	}

	public enum NSWindowOrderingMode { Below = -1, Out = 0, Above = 1 }

	public partial class NSWindow : NSResponder
	{
		RectangleF frame = new RectangleF (0, 0, 480, 360);
		NSView contentView;

		public NSWindow () { Register (); }
		public NSWindow (IntPtr handle) : base (handle) { Register (); }
		public NSWindow (NSCoder coder) : base (coder) { Register (); }

		public NSWindow (RectangleF contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			frame = contentRect;
			StyleMask = aStyle;
			Register ();
		}

		void Register ()
		{
			var app = NSApplication.SharedApplication;
			lock (app.windows) app.windows.Add (this);
		}

		public string Title { get; set; } = "";
		public NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
		public NSColor BackgroundColor { get; set; }
		public bool HasShadow { get; set; } = true;
		public bool IsOpaque { get; set; } = true;
		public NSWindowLevel Level { get; set; }
		public NSToolbar Toolbar { get; set; }
		bool visible;

		public bool IsVisible {
			get => visible;
			set { if (value) Show (); else OrderOut (this); }
		}
		public NSWindowController WindowController { get; internal set; }
		public virtual bool PreventsApplicationTerminationWhenModal { get; set; } = true;
		public virtual bool CanBecomeKeyWindow => true;
		public virtual bool CanBecomeMainWindow => true;
		public virtual bool WorksWhenModal () => false;
		public RectangleF Frame => frame;

		public NSView ContentView {
			get {
				if (contentView == null)
					ContentView = new NSView { Frame = new RectangleF (PointF.Empty, frame.Size) };
				return contentView;
			}
			set {
				contentView = value;
				if (value != null)
					value.window = this;
			}
		}

		/// <summary>Puts the window on screen: one line with its title (or its class's name).</summary>
		internal void Show ()
		{
			if (visible)
				return;
			visible = true;
			var name = Title;
			if (string.IsNullOrEmpty (name))
				name = GetType ().Name;
			Console.WriteLine ("[window] " + name);
		}

		public void MakeKeyAndOrderFront (NSObject sender)
		{
			Show ();
			MakeKeyWindow ();
			BecomeMainWindow ();
		}

		public void MakeKeyWindow () { if (CanBecomeKeyWindow) NSApplication.SharedApplication.KeyWindow = this; }
		public void BecomeMainWindow () { if (CanBecomeMainWindow) NSApplication.SharedApplication.MainWindow = this; }
		public void Miniaturize (NSObject sender) { }

		public void OrderOut (NSObject sender)
		{
			visible = false;
			var app = NSApplication.SharedApplication;
			if (app.KeyWindow == this) app.KeyWindow = null;
			if (app.MainWindow == this) app.MainWindow = null;
		}

		public void Close ()
		{
			visible = false;
			NSApplication.SharedApplication.WindowClosed (this);
		}

		public void PerformClose (NSObject sender) => Close ();

		public virtual void SetFrame (RectangleF frameRect, bool display) => frame = frameRect;

		public void SetFrame (RectangleF frameRect, bool display, bool animate) => SetFrame (frameRect, display);
		public void SetFrameOrigin (PointF aPoint) => SetFrame (new RectangleF (aPoint, frame.Size), true);
		public void SetFrameTopLeftPoint (PointF aPoint) => SetFrameOrigin (new PointF (aPoint.X, aPoint.Y - frame.Height));

		public void Center ()
		{
			var s = NSScreen.MainScreen.VisibleFrame;
			SetFrameOrigin (new PointF (s.X + (s.Width - frame.Width) / 2, s.Y + (s.Height - frame.Height) * 2 / 3));
		}

		public PointF ConvertBaseToScreen (PointF aPoint) => new PointF (aPoint.X + frame.X, aPoint.Y + frame.Y);
		public PointF ConvertScreenToBase (PointF aPoint) => new PointF (aPoint.X - frame.X, aPoint.Y - frame.Y);
	}

	public partial class NSPanel : NSWindow
	{
		public NSPanel () { }
		public NSPanel (IntPtr handle) : base (handle) { }
		public NSPanel (NSCoder coder) : base (coder) { }
	}

	/// <summary>With a nib name, the window is built on first use of Window: an instance of the
	/// NSWindow subclass registered under the nib's name (else a plain NSWindow).</summary>
	public partial class NSWindowController : NSResponder
	{
		NSWindow window;
		bool loaded;

		public NSWindowController () { }
		public NSWindowController (IntPtr handle) : base (handle) { }
		public NSWindowController (NSCoder coder) : base (coder) { }
		public NSWindowController (string windowNibName) { WindowNibName = windowNibName; }

		string WindowNibName { get; set; }

		public NSWindow Window {
			get {
				if (!loaded && window == null && WindowNibName != null) {
					loaded = true;
					LoadWindow ();
				}
				return window;
			}
			set {
				window = value;
				loaded = true;
				if (value != null)
					value.WindowController = this;
			}
		}

		public virtual void LoadWindow ()
		{
			var w = (NSWindow) Nib.Create (Nib.Find (WindowNibName, GetType (), typeof (NSWindow)));
			Window = w;
			Nib.Load (WindowNibName, this, w);
		}

		public virtual void ShowWindow (NSObject sender) => Window?.MakeKeyAndOrderFront (sender);
	}

	/// <summary>With a nib name, the view is built on first use of View: an instance of the NSView
	/// subclass registered under the nib's name (else a plain NSView).</summary>
	public partial class NSViewController : NSResponder
	{
		NSView view;
		bool loaded;

		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		public NSViewController (NSCoder coder) : base (coder) { }
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; }

		string NibName { get; set; }

		public NSView View {
			get {
				if (!loaded && view == null) {
					loaded = true;
					LoadView ();
				}
				return view;
			}
			set {
				view = value;
				loaded = true;
			}
		}

		public virtual void LoadView ()
		{
			var v = (NSView) Nib.Create (Nib.Find (NibName ?? GetType ().Name, GetType (), typeof (NSView)));
			View = v;
			Nib.Load (NibName ?? GetType ().Name, this, v);
		}
	}

	public partial class NSView : NSResponder
	{
		internal NSWindow window;
		readonly List<NSView> subviews = new List<NSView> ();

		public NSView () { }
		public NSView (IntPtr handle) : base (handle) { }
		public NSView (NSCoder coder) : base (coder) { }

		public virtual RectangleF Frame { get; set; }
		public RectangleF Bounds { get => new RectangleF (PointF.Empty, Frame.Size); set => Frame = new RectangleF (Frame.Location, value.Size); }
		public NSWindow Window => window ?? Superview?.Window;
		NSView Superview { get; set; }
		public NSView [] Subviews => subviews.ToArray ();
		public bool Hidden { get; set; }
		public bool NeedsDisplay { get; set; }
		public string ToolTip { get; set; }
		public NSMenu Menu { get; set; }

		public virtual void DrawRect (RectangleF dirtyRect) { }

		public void AddSubview (NSView aView)
		{
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Superview = this;
		}

		public void AddSubview (NSView aView, NSWindowOrderingMode place, NSView otherView)
		{
			aView.RemoveFromSuperview ();
			int i = otherView == null ? (place == NSWindowOrderingMode.Below ? 0 : subviews.Count)
				: subviews.IndexOf (otherView) + (place == NSWindowOrderingMode.Below ? 0 : 1);
			subviews.Insert (Math.Max (0, i), aView);
			aView.Superview = this;
		}

		public void RemoveFromSuperview ()
		{
			Superview?.subviews.Remove (this);
			Superview = null;
		}

	}

	public partial class NSTextFieldCell : NSObject
	{
		public NSColor TextColor { get; set; } = NSColor.Black;
		public NSColor BackgroundColor { get; set; }
		public bool DrawsBackground { get; set; }
		public string PlaceholderString { get; set; }
	}

	/// <summary>A control keeps its value; PerformClick, as a user's click, raises Activated and sends
	/// the action to the target.</summary>
	public partial class NSControl : NSView
	{
		public NSControl () { }
		public NSControl (IntPtr handle) : base (handle) { }
		public NSControl (NSCoder coder) : base (coder) { }

		public virtual string StringValue { get; set; } = "";
		public bool Enabled { get; set; } = true;
		public NSObject Target { get; set; }
		public Selector Action { get; set; }

		public event EventHandler Activated;

		/// <summary>Does what a click does: nothing while disabled, else raises Activated and sends
		/// the action to the target.</summary>
		public virtual void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			Activated?.Invoke (this, EventArgs.Empty);
			PerformSelector (Target, Action?.Name, this);
		}
	}

	public partial class NSButton : NSControl
	{
		public NSButton () { }
		public NSButton (IntPtr handle) : base (handle) { }
		public NSButton (NSCoder coder) : base (coder) { }

		public string Title { get; set; } = "";
	}

	public partial class NSTextField : NSControl
	{
		public NSColor TextColor { get; set; } = NSColor.Black;

		public event EventHandler Changed;

		/// <summary>What typing into the field does (the stand-in's way in for a user): sets the text
		/// and raises Changed.</summary>
		public void TypeText (string text)
		{
			StringValue = text;
			Changed?.Invoke (this, EventArgs.Empty);
		}
	}

	public partial class NSSecureTextField : NSTextField { }

	public partial class NSPopUpButton : NSButton
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		int IndexOfSelectedItem { get; set; } = -1;
		public NSMenuItem SelectedItem => IndexOfSelectedItem >= 0 && IndexOfSelectedItem < items.Count ? items [IndexOfSelectedItem] : null;

		public void AddItem (string title) => AddItem (new NSMenuItem (title));

		internal void AddItem (NSMenuItem item)
		{
			items.Add (item);
			if (IndexOfSelectedItem < 0) IndexOfSelectedItem = 0;
		}

		public void RemoveAllItems () { items.Clear (); IndexOfSelectedItem = -1; }
		public void SelectItem (int index) => IndexOfSelectedItem = index;

		/// <summary>What a user's choice of an item does (the stand-in's way in): nothing while
		/// disabled, else the item is selected and the action sent.</summary>
		public void ChooseItem (int index)
		{
			if (Enabled)
				SelectItem (index);
			PerformClick (this);
		}
	}

	public partial class NSProgressIndicator : NSView
	{
		public void StartAnimation (NSObject sender) { }
	}

	public partial class NSBox : NSView
	{
		public string Title { get; set; } = "";
	}

	public partial class NSScrollView : NSView
	{
		public bool HasVerticalScroller { get; set; }
		public NSScroller VerticalScroller { get; set; } = new NSScroller ();
		public void FlashScrollers () { }
	}

	/// <summary>FloatValue is the knob position, 0 (top) to 1 (end).</summary>
	public partial class NSScroller : NSControl
	{
		public float FloatValue { get; set; } = 1;
	}

	public partial class NSText : NSView
	{
		public string Value { get; set; } = "";
		public void ScrollRangeToVisible (NSRange range) { }
	}

	public partial class NSTextView : NSText { }

	public partial class NSTableColumn : NSObject
	{
		public NSTableColumn (string identifier) { Identifier = new NSString (identifier); }
		public NSObject Identifier { get; set; }
	}

	public partial class NSTableViewDataSource : NSObject { }

	public partial class NSTableViewDelegate : NSObject
	{
		public virtual void SelectionDidChange (NSNotification notification) { }
		public virtual void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row) { }
	}

	/// <summary>Nothing is drawn; the selection is the rows clicked (ClickRow, the stand-in's way in
	/// for a user) or selected by the program.</summary>
	public partial class NSTableView : NSControl
	{
		readonly SortedSet<int> selected = new SortedSet<int> ();

		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public SizeF IntercellSpacing { get; set; }

		public int SelectedRow => selected.Count == 0 ? -1 : selected.Min;
		public NSIndexSet SelectedRows => new NSIndexSet (selected);

		public void SelectRow (int row, bool byExtendingSelection)
		{
			if (!byExtendingSelection)
				selected.Clear ();
			selected.Add (row);
			Delegate?.SelectionDidChange (new NSNotification ());
		}

		/// <summary>What a user's click on a row does: that row alone is selected (a click past the
		/// data source's rows selects none), then the table's action is sent.</summary>
		public void ClickRow (int row)
		{
			if (row < (int) (PerformSelector (DataSource, "numberOfRowsInTableView:", this) ?? 0))
				SelectRow (row, false);
			else
				DeselectAll (this);
			PerformClick (this);
		}

		public void ReloadData () { }

		public void DeselectAll (NSObject sender)
		{
			selected.Clear ();
			Delegate?.SelectionDidChange (new NSNotification ());
		}
		public void Bind (string binding, NSObject observable, string keyPath, NSDictionary options) { }
	}

	public partial class NSIndexSet : NSObject, IEnumerable<int>
	{
		readonly int [] indexes;
		internal NSIndexSet (IEnumerable<int> indexes) { this.indexes = indexes.OrderBy (i => i).ToArray (); }
		public int Count => indexes.Length;
		public IEnumerator<int> GetEnumerator () => ((IEnumerable<int>) indexes).GetEnumerator ();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public partial class NSToolbar : NSObject
	{
		internal readonly List<NSToolbarItem> items = new List<NSToolbarItem> ();
		public NSToolbarItem [] Items => items.ToArray ();
	}

	public partial class NSToolbarItem : NSObject
	{
		public string Label { get; set; } = "";
		public NSObject Target { get; set; }
		public Selector Action { get; set; }

		/// <summary>What a user's click on the item does (the stand-in's way in): sends the action
		/// to the target.</summary>
		public void PerformClick () => PerformSelector (Target, Action?.Name, this);
	}

	public partial class NSArrayController : NSObject { }
}
