using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace isyncu
{
	public partial class SettingsOrig : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public SettingsOrig (IntPtr handle) : base (handle)
		{
			// Both constructors share Initialize so setup runs however the view is created.
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsOrig (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// shared initialization code
		void Initialize ()
		{
		}

		#endregion
	}
}
