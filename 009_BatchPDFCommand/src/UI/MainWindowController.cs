/*
 * Drives the main window's licensing and support controls. After the nib loads, AwakeFromNib wires
 * the buttons to Licensing, Sparkle updates, the purchase page and the readme. Activate and
 * deactivate share one pair of message handlers. The activate button is enabled only while the
 * copy is not activated, and, while the key is being typed, only if the text also fits the key
 * format. The deactivate button follows the activation state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BatchPDFCommand.Core;
using BatchPDFCommand.Main.Authorization;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using MonoMac.Sparkle;

namespace BatchPDFCommand.UI
{
	[Register ("MainWindowController")]
    public class MainWindowController : NSWindowController
    {
    	private const string SampleLicense = "XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX";
    	
    	/// <summary>
    	/// 34 characters: seven groups of four plus six dashes.
    	/// </summary>
    	private static readonly int LicenseLength = SampleLicense.Length;
    	
    	/// <summary>
    	/// The pattern is not anchored, so IsValidLicenseFormat pairs it with the length check; a
    	/// 34-character text can only match if the whole text is the key.
    	/// </summary>
    	private static readonly Regex LicenseFormatValidator = 
    		new Regex("[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}");
		#region Constructors

		// Called when created from unmanaged code
		public MainWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public MainWindowController () : base ("MainWindow")
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
		
		//strongly typed window accessor
		public new MainWindow Window {
			get {
				// The cast assumes the nib's window is a MainWindow.
				return (MainWindow)base.Window;
			}
		}

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib();
            
            checkForUpdatesButton.Activated += delegate { CheckForUpdates(); };

			UpdateActivationButtons();

			// Captured before any handler runs, so a success message that follows a red error
			// restores the label's nib colour.
			NSColor originalTextColor = messageLabel.TextColor;
			Action<string> successHandler = delegate(string successMessage) 
			{ 
				messageLabel.StringValue = successMessage;
				messageLabel.TextColor = originalTextColor;
				// Only success refreshes the buttons; an error leaves them as they were.
				UpdateActivationButtons();
			};
			
			Action<string> errorHandler = delegate(string errorMessage) 
				{ 
					messageLabel.StringValue = errorMessage;
					messageLabel.TextColor = NSColor.Red;
				};
            
			activateButton.Activated += delegate
				{ 
					// The key is trimmed here as well, matching the trimmed text that
					// IsValidLicenseFormat checked.
					Licensing.Activate(licenseBox.StringValue.Trim(), successHandler, errorHandler); 
				};

			deactivateButton.Activated += delegate
				{ 
					Licensing.Deactivate(successHandler, errorHandler); 
				};
			
			licenseBox.Changed += delegate { 
				bool validLicense = IsValidLicenseFormat(licenseBox.StringValue);						
				// Checked again on every edit; for example, a lower-case key fails the pattern and
				// keeps the button disabled.
				activateButton.Enabled =  validLicense && !Licensing.IsActivated;				
			};
			
			buyNowButton.Activated += delegate
				{ 
					System.Diagnostics.Process.Start("http://shop.example/BuyNow.aspx?product=bpc");
				};
				
			showHelpButton.Activated += delegate
				{ 
					// Opens Readme.txt from the executing assembly's directory with the handler
					// the system assigns to it.
					System.Diagnostics.Process.Start(
						new System.Diagnostics.ProcessStartInfo {
							FileName = Path.Combine(MiscUtils.GetExecutingAssemblyDirectory(), "Readme.txt")
					});
				};
		}
		
		private void UpdateActivationButtons() {
			bool isActivated = Licensing.IsActivated;				
			// Exactly one of the two buttons is enabled at a time.
			activateButton.Enabled = !isActivated;
			deactivateButton.Enabled = isActivated;
		}
		
		private static bool IsValidLicenseFormat(string text) {
			text = text.Trim();
			if(text.Length != LicenseLength) {
				return false;
			}

			return LicenseFormatValidator.IsMatch(text);
		}
		
		private void CheckForUpdates() {
			var updater = MonoMac.Sparkle.SUUpdater.SharedUpdater;
			// Turns on automatic checks before running an immediate check.
			updater.AutomaticallyChecksForUpdates = true;
			updater.CheckForUpdates();
		}
		
		#region -- IBOutlets for controls --
		[Outlet]
		NSButton activateButton { get; set; }

		[Outlet]
		NSTextField argumentsBox { get; set; }

		[Outlet]
		NSButton buyNowButton { get; set; }

		[Outlet]
		NSButton checkForUpdatesButton { get; set; }

		[Outlet]
		NSButton deactivateButton { get; set; }

		[Outlet]
		NSTextField licenseBox { get; set; }

		[Outlet]
		NSTextField messageLabel { get; set; }

		[Outlet]
		NSButton showHelpButton { get; set; }
		
		#endregion
		
		void ReleaseDesignerOutlets ()
		{
			// Each outlet that is set is disposed and nulled, so a repeated call skips it.
			if (activateButton != null) {
				activateButton.Dispose ();
				activateButton = null;
			}

			if (deactivateButton != null) {
				deactivateButton.Dispose ();
				deactivateButton = null;
			}

			if (argumentsBox != null) {
				argumentsBox.Dispose ();
				argumentsBox = null;
			}

			if (buyNowButton != null) {
				buyNowButton.Dispose ();
				buyNowButton = null;
			}

			if (checkForUpdatesButton != null) {
				checkForUpdatesButton.Dispose ();
				checkForUpdatesButton = null;
			}

			if (messageLabel != null) {
				messageLabel.Dispose ();
				messageLabel = null;
			}

			if (licenseBox != null) {
				licenseBox.Dispose ();
				licenseBox = null;
			}

			if (showHelpButton != null) {
				showHelpButton.Dispose ();
				showHelpButton = null;
			}
		}
	}
}
