using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace BatchPDFCommand.UI
{
	/// <summary>
	/// Registered under this name so the XIB can instantiate this class for its window.
	/// </summary>
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainWindow (IntPtr handle) : base (handle)
		{
			// Both constructors route through Initialize so setup stays the same however the
			// window is created.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		

		// Shared initialization code
		void Initialize ()
		{
		
		}
		
		#endregion
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
