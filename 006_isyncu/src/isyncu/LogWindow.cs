using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace isyncu
{
	public partial class LogWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public LogWindow (IntPtr handle) : base (handle)
		{
			// Both constructors share Initialize so XIB and native creation set up the same state.
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public LogWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
	}
}
