using System;
using System.Drawing;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace RenmeRia
{
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		#region Constructors
	    /// <summary>
	    /// Set true at the end of Initialize and cleared by the first SetFrame, so the centering
	    /// logic runs only once.
	    /// </summary>
	    private bool _initialized = false;
		// Called when created from unmanaged code
		public MainWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Always creates a borderless window, whatever style is requested
		[Export ("initWithContentRect:styleMask:backing:defer:")]
		public MainWindow (RectangleF rect, NSWindowStyle style, NSBackingStore backing, bool defer) : base (rect, NSWindowStyle.Borderless, backing, defer)
		{
			Initialize ();
		}
		
		// Shared initialization code
		private void Initialize ()
		{
			// A clear background together with IsOpaque false lets the borderless window show only
			// its drawn content, while HasShadow still gives it a shadow.
			BackgroundColor = NSColor.Clear;
		    Level = NSWindowLevel.Normal;
		    IsOpaque = false;
		    HasShadow = true;

            _initialized = true;
		}

		#endregion
	    #region Custom Methods
	    /// <summary>
	    /// Raised after every SetFrame call, including the first, centering one.
	    /// </summary>
	    public event EventHandler WindowSizeChanged;
	    public void FireSizeChanged()
	    {
	        if (WindowSizeChanged != null)
	        {
	            WindowSizeChanged(this, EventArgs.Empty);
	        }
	    }

        //strictly for centering - don't use otherwise (Mac Weirdness)
	    public override void SetFrame(RectangleF frameRect, bool display)
	    {
	        base.SetFrame(frameRect, display);
	        // The flag is cleared before SetFrameTopLeftPoint so that any nested SetFrame call
	        // does not center again.
	        if (_initialized)
	        {
	            _initialized = false;

	                var screen = NSScreen.MainScreen.VisibleFrame;
	                var frame = Frame;

	                //do menubar adjusted calcs
                    var x = (screen.Width - frame.Width)/2;
                    // y is the top edge: with a screen height of 800 and a frame height of 400, y
                    // = 400 + 200 = 600.
                    var y = (frame.Height + (screen.Height - frame.Height)/2);
                    if(x < 0)
                        x = 0;
                    // A frame taller than the screen, say 1000 against 800, gives y = 900, which
                    // is clamped to 800.
                    if(y > screen.Height)
                        y = (float) screen.Height;

                    SetFrameTopLeftPoint(new PointF((float) x, (float) y));
	        }
	       FireSizeChanged();
	    }

	    /// <summary>
	    /// Forwards to SetFrame, so it also centers on first use and fires WindowSizeChanged.
	    /// </summary>
	    public void SetFrameOriginal(RectangleF frameRect, bool display)
	    {
	        SetFrame(frameRect, display);
	    }
	    #endregion
        #region Custom Properties
        /// <summary>
        /// Borderless windows cannot become key by default, and this override lets the window take
        /// keyboard focus.
        /// </summary>
        public override bool CanBecomeKeyWindow
        {
            get { return true; }
        }
        #endregion

	    private void ReleaseDesignerOutlets()
	    {
	    }
	}
}
