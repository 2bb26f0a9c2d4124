/*
 * When launching finishes, creates the main window and shows it centred and not resizable; the app
 * quits when its last window closes.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace BatchPDFCommand.UI
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{	
		MainWindowController mainWindowController;
		
		public AppDelegate ()
		{
		}
		
		public override void  FinishedLaunching (NSObject notification)
		{
			mainWindowController = new MainWindowController ();
			MainWindow mainWindow = mainWindowController.Window;
			mainWindow.Center();
			// Clears only the Resizable bit and keeps the window's other style flags.
			mainWindow.StyleMask = mainWindow.StyleMask & ~ NSWindowStyle.Resizable;		
			mainWindow.MakeKeyAndOrderFront (this);
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}
	}
}
