using System;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace isyncu
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}

	/// <summary>
	/// The application delegate: once launched, GC starts the sync engine and shows the windows;
	/// on quit it saves and stops the engine.
	/// </summary>
	[Register ("AppDelegate")]
	public partial class AppDelegate : NSApplicationDelegate
	{
		public enum FldType { home, bundle, desktop, doc }

		public override void FinishedLaunching (NSObject notification)
		{
			GC.SharedInstance ().start ();
		}

		public override void WillTerminate (NSNotification notification)
		{
			GC.SharedInstance ().stop ();
		}

		/// <summary>
		/// The user's home folder, its Desktop and Documents, or the folder holding the program's
		/// resources (license.htm).
		/// </summary>
		public static string osx_default_folder (FldType type)
		{
			string home = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
			switch (type) {
			case FldType.bundle:
				return NSBundle.MainBundle.ResourcePath;
			case FldType.desktop:
				return Path.Combine (home, "Desktop");
			case FldType.doc:
				return Path.Combine (home, "Documents");
			default:
				return home;
			}
		}
	}
}
