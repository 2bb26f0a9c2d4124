using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace isyncu
{
	[Register ("FoldersWindow")]
	public class FoldersWindow : NSWindow
	{
		public FoldersWindow (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public FoldersWindow (NSCoder coder) : base (coder) { }
	}

	/// <summary>
	/// A plain view filled with one colour: the background and the button box of the rule window.
	/// </summary>
	[Register ("ColoredView")]
	public class ColoredView : NSView
	{
		public ColoredView (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public ColoredView (NSCoder coder) : base (coder) { }
	}

	/// <summary>
	/// A rule button: a two-line title and a click handler.
	/// </summary>
	[Register ("MWButton")]
	public class MWButton : NSButton
	{
		public MWButton (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public MWButton (NSCoder coder) : base (coder) { }

		public void btn_init (string line1, string line2, EventHandler handler)
		{
			Title = line1 + "\n" + line2;
			Activated += handler;
		}
	}

	/// <summary>
	/// The menu-bar item's own view, highlighted while its menu is open.
	/// </summary>
	public class StatusItemView : NSView
	{
		public bool IsHighlighted { get; set; }
	}
}
