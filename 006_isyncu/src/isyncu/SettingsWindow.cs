using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace isyncu
{
	public partial class SettingsWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public SettingsWindow (IntPtr handle) : base(handle)
		{
			// The window needs no setup of its own. All of its setup is done by
			// SettingsWindowController.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsWindow (NSCoder coder) : base(coder)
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
