/*
 * Shows the licence text from license.htm in the app bundle inside a web view that sits in the
 * settings window. Back re-enables the parent's buttons and removes this view. Agree writes a
 * marker file agree.done through clib.work and then calls the parent's show_any. The static agreed
 * and agree read and write that marker, and any exception is swallowed.
 */
using System;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using synclib;
using FenneRo;

namespace isyncu
{
    [Register ("LicenceViewController")]
    public class LicenceViewController : NSViewController
    {
		/// <summary>
		/// Set only by the constructor that takes the window controller; the other constructors
		/// leave it null.
		/// </summary>
		SettingsWindowController parentController;

        #region Constructors
        // Called when created from unmanaged code
        public LicenceViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public LicenceViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        
        // Call to load from the XIB/NIB file
        public LicenceViewController (SettingsWindowController wc) : base ("LicenceView", NSBundle.MainBundle)
        {
			parentController = wc;
            Initialize ();
        }
        
        // Shared initialization code
        void Initialize ()
        {
        }
        #endregion

		public override void LoadView()
		{
			base.LoadView();
			// The file is read on every LoadView; if it is missing, File.ReadAllText throws.
			string filename = Path.Combine(AppDelegate.osx_default_folder(AppDelegate.FldType.bundle), "license.htm");
			LicenseWebView.MainFrame.LoadHtmlString(File.ReadAllText(filename), null);
		}

        //strongly typed view accessor
        public new LicenceView View {
            get {
                return (LicenceView)base.View;
            }
        }
		//
		[Action("BackAction:")]
		void BackAction(NSObject sender) {
			parentController.button_enable(true);
			View.RemoveFromSuperview();
		}
		[Action("AgreeAction:")]
		void AgreeAction(NSObject sender) {
			agree();
			parentController.show_any();
		}
		/// <summary>
		/// Any exception while checking counts as not agreed.
		/// </summary>
		public static bool agreed() {
			try {
				if(File.Exists(clib.work("agree.done"))) {
					return true;
				}
			} catch(Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// Leaves an existing marker alone. A failed write is ignored, so agreed keeps returning
		/// false afterwards.
		/// </summary>
		public static void agree() {
			try {
				if(File.Exists(clib.work("agree.done"))) {
					return;
				}
				File.WriteAllText(clib.work("agree.done"), "done agree\n");
			} catch(Exception)
			{
			}
		}
		#region Outlets
		[Outlet]
		MonoMac.WebKit.WebView LicenseWebView { get; set; }
		#endregion
		void ReleaseDesignerOutlets()
		{
			if (LicenseWebView != null) {
				LicenseWebView.Dispose ();
				LicenseWebView = null;
			}
		}
	}
}
