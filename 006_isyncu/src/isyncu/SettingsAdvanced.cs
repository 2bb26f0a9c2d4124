using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace isyncu
{
	public partial class SettingsAdvanced : NSPanel
	{
		#region Constructors

		// Called when created from unmanaged code
		public SettingsAdvanced (IntPtr handle) : base(handle)
		{
			// The panel needs no setup of its own. All of its setup is done by
			// SettingsAdvancedController.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsAdvanced (NSCoder coder) : base(coder)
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
