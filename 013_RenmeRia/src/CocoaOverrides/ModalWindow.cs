/*
 * A borderless, transparent window that is registered with the Objective-C runtime. Each of its
 * three constructors calls Initialize. So a window built from a native handle, a nib coder or a
 * content rect always gets a clear background, a shadow, level 0, and permission to become key.
 */
using System;
using System.Net.Sockets;
using System.Drawing;
using System.IO;
using TextReader = System.IO.TextReader;
using TextWriter = System.IO.TextWriter;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace RenmeRia.CocoaOverrides
{
	[Register ("ModalWindow")]
	public class ModalWindow : NSWindow
	{
		public ModalWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ModalWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// The requested style is ignored, and Borderless is always passed to the base.
		/// </summary>
		[Export ("initWithContentRect:styleMask:backing:defer:")]
		public ModalWindow (RectangleF rect, NSWindowStyle style, NSBackingStore backing, bool defer) : 
			base (rect, NSWindowStyle.Borderless, backing, defer)
		{
			Initialize ();
		}

		void Initialize () 
		{
			BackgroundColor = NSColor.Clear;
			Level = 0;
			IsOpaque = false;
			HasShadow = true;
		}

		/// <summary>
		/// AppKit normally refuses key status to borderless windows, so returning true lets this
		/// window take keyboard input.
		/// </summary>
		public override bool CanBecomeKeyWindow {
			get {
				return true;
			}
		}
		[Outlet]
		NSTextField title { get; set; }


		void ReleaseDesignerOutlets ()
		{
			if (title != null) {
				title.Dispose ();
				title = null;
			}
		}
	}
}
