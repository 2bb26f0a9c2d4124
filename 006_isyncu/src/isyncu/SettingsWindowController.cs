/*
 * Drives the new-rule wizard window, where seven buttons each pick an AddType that is turned into
 * a view controller shown inside the window's content view. show_next0 records the choice and,
 * while the licence is not yet agreed, shows a LicenceViewController first; show_any builds a
 * SettingsManyController for the recorded type. Only one wizard view is shown at a time, tracked
 * in wiz_vc. The buttons box is hidden while a wizard view is present and shown again by
 * reset_wiz. edit_folder enters the same flow for an existing Folder.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using synclib;

namespace isyncu
{
	public partial class SettingsWindowController : MonoMac.AppKit.NSWindowController
	{
		/// <summary>
		/// This holds the wizard controller currently shown, or null when the button panel is
		/// visible.
		/// </summary>
		NSViewController wiz_vc;
		/// <summary>
		/// The choice is kept across the licence step because show_any reads it here rather than
		/// taking a parameter.
		/// </summary>
		AddType remember_type;

		#region Constructors

		// Called when created from unmanaged code
		public SettingsWindowController (IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsWindowController (NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		// Call to load from the XIB/NIB file
		public SettingsWindowController () : base ("SettingsWindow")
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
		
		#endregion

		#region Properties
		
		//strongly typed window accessor
		public new SettingsWindow Window {
			get {
				return (SettingsWindow)base.Window;
			}
		}
		#endregion
		
		/// <summary>
		/// Outlets are connected only after base.LoadWindow, so the three setup calls must follow
		/// it.
		/// </summary>
		public override void LoadWindow ()
		{
			base.LoadWindow ();
			
			buttons_init();
			config_hints ();
			extras_init ();
		}
		
		void config_hints()
		{
			btnCloud.ToolTip="Connect to an existing folder on a WebDAV or FTP server.";

			btnFolder.ToolTip="Sync local folder to a new or existing WebDAV or FTP based.";
			
			btnMobile.ToolTip="Sync direct to your mobile device.";
			
			
			btnShare.ToolTip="One way sync local files to a netowrk location. eg. for backup or for sharing.";
			
			btnNetwork.ToolTip="Keep multiple local drives or network locations \"in sync\"";
			
			
			btnFlashdrive.ToolTip="Sync / backup / share using sneakernet :-)";
			
			btnBackintime.ToolTip="Just keep a local BackInTime copy";
		}
		
		void buttons_init ()
		{
			// Each handler passed to btn_init just returns, so clicks take effect through the
			// partial action methods bound by their Action attributes.
			btnCloud.btn_init("Connect to Existing Cloud Folder", "(WebDAV or FTP)", (o, e) => {
				return;
			});			
			btnFolder.btn_init("Sync Folder", "to Cloud", (o, e) => {
				return;
			});
			
			btnNetwork.btn_init("To Local or", "Network Drive", (o, e) => {
				return;
			});
			btnShare.btn_init("One Way Share", "to Cloud", (o, e) => {
				return;
			});
			
			btnMobile.btn_init("Sync Direct", "to Mobile", (o, e) => {
				return;
			});
			
			btnFlashdrive.btn_init("Flashdrive", "Mobile Copy", (o, e) => {
				return;
			});
			btnBackintime.btn_init("BackInTime", "Local Copy", (o, e) =>  {
				return;
			});
		}
		
		void extras_init ()
		{
			Window.Title = "New ISyncU Rule"; // title for all settings windows
			
			// Removing the background view and adding it back with Below and no relative view puts
			// it beneath every other subview of the content view.
			backgroundColoredView.RemoveFromSuperview ();
			Window.ContentView.AddSubview (backgroundColoredView, NSWindowOrderingMode.Below, null);
		}
		
		#region Actions
		
		partial void cloudFolderAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.cloud);
		}
		
		partial void localFolderAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.folder);
		}
		
		partial void networkDriveAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.network);
		}
		
		partial void oneWayAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.one_way);
		}
		
		partial void mobileAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.mobile);
		}

		partial void flashdriveAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.flashdrive);
		}
		
		partial void backintimeAction (MonoMac.Foundation.NSObject sender)
		{
			show_next0 (AddType.backintime);
		}
		
		void show_next0 (AddType type)
		{
			remember_type = type;
			
			// Even when the licence step comes first, remember_type is already set, so a later
			// show_any call builds the controller for this choice.
			if (!LicenceViewController.agreed ()) {
				show_next (new LicenceViewController (this));
				return;
			}
			
			show_any ();
		}
		
		public void show_any ()
		{
			NSViewController next = null;
			// Every listed type goes to the same SettingsManyController constructor. A value not
			// listed here, such as edit_remote or edit_folder, leaves next null, and nothing is
			// shown.
			switch (remember_type) {
			
			case AddType.cloud:
				next = new SettingsManyController (this, remember_type);
				break;
			case AddType.folder:
				next = new SettingsManyController (this, remember_type);
				break;
				
				case AddType.network:
				next = new SettingsManyController (this, remember_type);
				break;
				
				case AddType.one_way:
				next = new SettingsManyController (this, remember_type);
				break;
				
				case AddType.mobile:
				next = new SettingsManyController (this, remember_type);
				break;
				
				case AddType.flashdrive:
				next = new SettingsManyController (this, remember_type);
				break;
				
				case AddType.backintime:
				next = new SettingsManyController (this, remember_type);
				break;
			}
			
			// return if we did not initialize any controller
			if (next == null) {
				return;
			}
			
			show_next (next);
		}
		
		public void show_next (NSViewController vc)
		{
			// The previous wizard view is detached first, so at most one sits in the content view.
			if (wiz_vc != null) {
				wiz_vc.View.RemoveFromSuperview ();
				wiz_vc = null;
			}
			
			// The new view is sized to the content frame so it covers the whole window, and the
			// buttons box is hidden as well.
			vc.View.Frame = Window.ContentView.Frame;
			Window.ContentView.AddSubview (vc.View);
			
			wiz_vc = vc;
			button_enable (false);
		}
		
		public void button_enable (bool enable)
		{
			ButtonsBox.Hidden = !enable;
		}
		
		public void reset_wiz ()
		{
			// If no wizard view is shown this returns at once, so repeated calls change nothing.
			if (wiz_vc == null) {
				return;
			}
			 
			wiz_vc.View.RemoveFromSuperview();
			wiz_vc = null;
			button_enable (true);
		}
		
		public void edit_folder (Folder f)
		{
			SettingsManyController next= null;
			// A Folder with a non-empty rem_url opens as edit_remote, and one with an empty
			// rem_url opens as edit_folder. next.f is then replaced by the passed Folder so that
			// the controller edits that object.
			next = new SettingsManyController(this, f.rem_url.Length > 0 ? AddType.edit_remote : AddType.edit_folder);
			// reset local from passed in
			next.f = f;
			
			show_next(next);
		}
		#endregion
	}
}
