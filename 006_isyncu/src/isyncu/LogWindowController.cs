/*
 * Shows the tail of a text file in a window and refreshes it on a repeating timer. Loading the
 * window sets its title, fills the text once and starts a 0.2-second timer whose ticks re-read the
 * last 25000 bytes. New text replaces the view only while the reader is at the bottom. The close
 * action stops the timer before closing the window.
 */
using System;
using System.Drawing;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using FenneRo;

namespace isyncu
{
	public partial class LogWindowController : NSWindowController
	{
		#region Constructors
		String fname;
		string		update_last="";
		NSTimer     tick_timer;
		long		ntick=0;

		// Called when created from unmanaged code
		public LogWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public LogWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public LogWindowController (String fname) : base ("LogWindow")
		{
			Initialize ();
			this.fname = fname;
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		public override void LoadWindow ()
		{
			base.LoadWindow ();
			this.Window.Title = "Log file: " + fname;
			update_display ();
			tick_start (0.2);
		}
		public void tick_tock()
		{
			update_display();
		}
		public new LogWindow Window {
			get { return (LogWindow)base.Window; }
		}

		void update_display()
		{
			// Reads at most the last 25000 bytes, so a 60000-byte file is read from offset 35000.
			String str = safe_read_tail (fname, 25000);
			if (str.Length == 0)
				return;
			if (str.Equals (update_last))
				return;
			bool at_the_end = true;
			// The view counts as scrolled away only when the text is taller than the scroll view
			// and the scroller is not at its bottom value of 1.
			if (ScrollView.HasVerticalScroller) {
				RectangleF buffer = TextView.Frame;
				if (buffer.Height > ScrollView.Frame.Height)
					if (ScrollView.VerticalScroller.FloatValue != 1)
						at_the_end = false;
			}

			if (at_the_end) {
				TextView.Value = str;
				NSRange range = new NSRange (TextView.Value.Length, 0);
				TextView.ScrollRangeToVisible (range);
			}
			ScrollView.FlashScrollers ();

			// Recorded only when the view was updated, so text held back is shown once the reader
			// is back at the end.
			if (at_the_end)
				update_last = str;
		}
		public static String safe_read(String fname)
		{
			return safe_readx (fname, 0, 0);
		}
		public static String safe_read_tail(String fname, int tail)
		{
			return safe_readx (fname, 0, tail);
		}
		public static String safe_readx(String fname, int head, int tail)
		{
			try {
				// FileShare.ReadWrite lets the file be opened while another process still has it
				// open for writing.
				using (FileStream fs = new FileStream (fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					if (tail > 0) {
						// If the file is no longer than the tail, reading starts at its beginning,
						// and a tail of 0 reads the whole file.
						if (fs.Length > tail)
							fs.Seek (fs.Length - tail, SeekOrigin.Begin);
					}
					StreamReader sr = new StreamReader (fs);
					return sr.ReadToEnd ();
				}
			} catch (Exception ex) {
				// Errors come back as text, so the window shows the exception message instead of
				// throwing.
				clib.imsg ("EXCEPTION: in safe_read [{0}]", fname);
				return "EXCEPTION accessing " + clib.fileonly(fname) + " " + ex;
			}
		}

		/// <summary>
		/// Start the repeating tick_timer with the given period in seconds
		/// </summary>
		public void tick_start (double period)
		{
			// The timer is kept in a field so that tick_stop can invalidate it later.
			tick_timer = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromSeconds (period), () => {
				ntick++;
				tick_tock ();
			});
		}
		public void tick_stop ()
		{
			if (tick_timer == null)
				return;
			tick_timer.Invalidate ();
			tick_timer = null;
		}
		public long tick_count ()
		{
			return ntick;
		}

		partial void CloseAction (NSObject sender)
		{
			// Stops the repeating reads before the window is closed.
			tick_stop ();
			Window.Close ();
		}
	}
}
