/*
 * Drives a settings panel that collects an FTP or WebDAV server URL and login, checks them with a
 * CloudConnectVerify run, and then turns the chosen remote folder and local parent folder into a
 * Folder that is added to Sync and saved. LoadView fills the fields from a Folder seeded by
 * guessed credentials, normalises the URL and starts a 0.2 second repeating timer whose ticks
 * drive the current verify object. The Login button starts a run, and the run's events update the
 * status label, button title and folder list. Save builds the local path, may ask about an
 * existing folder through a sheet, then writes the entry and closes the window; both Back and Save
 * stop the timer.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using synclib;
using FenneRo;

namespace isyncu
{
	[Register ("SettingsOrigController")]
	public class SettingsOrigController : NSViewController {

		#region Constructors

		// Called when created from unmanaged code
		public SettingsOrigController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsOrigController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// args come from parent
		public SettingsOrigController (SettingsWindowController wc) : base ("SettingsOrig", NSBundle.MainBundle)
		{
			// Only this constructor sets parentController, and backAction uses it to re-enable the
			// parent's buttons.
			parentController = wc;
			Initialize ();
		}


		SettingsWindowController parentController;

		// shared initialization code
		void Initialize ()
		{
		}
		
		#endregion
		
		/// <summary>
		/// f is created on the first LoadView and handed to each verify run. save_dest carries the
		/// local destination from action_the_save to the asynchronous alert callback. verify holds
		/// the latest run and is replaced on each Login.
		/// </summary>
		Folder f;
		string save_dest;
		CloudConnectVerify verify;
		
		public override void LoadView()
		{
			// The order matters: fields are filled before the URL is normalised,
			// progress_show(false) records the indicator's home position before moving it away,
			// and Save stays disabled until a run succeeds.
			base.LoadView();
			
			// see if we have a default protocol for first entry
			values_init ();
			validate_fields ();
			progress_show (false);
			tick_start (0.2);
			SaveButton.Enabled = false;
		}
		
		// timer events for verify processing
		public void tick_tock()
		{
			// Until the first Login, verify is null and verify_tick returns without doing
			// anything.
			verify_tick();
		}
		
		public new SettingsOrig View
		{
			get {
				return (SettingsOrig) base.View;
			}
		}

		[Action ("backAction:")]
		void backAction(NSObject sender)
		{
			// Stopping the timer ends the repeating callbacks into this controller before its view
			// is detached.
			parentController.button_enable (true);
			tick_stop ();
			View.RemoveFromSuperview ();
		}

		[Action ("VerifyAction:")]
		void VerifyAction(NSObject sender)
		{
			// The same button starts or cancels a run. Progress events set its title to "Cancel"
			// and VerifyComplete sets it back to "Login".
			if (LoginButton.Title == "Login")
				verify_run();
			else
				verify_cancel();
		}

		[Action ("SaveAction:")]
		void SaveAction(NSObject sender)
		{
			action_the_save ();
		}

		void action_the_save()
		{
			// The remote path comes from the selected item's title. The local destination is the
			// parent folder chosen by the tag of the selected LocalFolderDropdown item, joined
			// with the file-only part of the remote path.
			f.rem_path = ServerFolderDropdown.SelectedItem.Title;
			string fo = FenneRo.clib.fileonly (f.rem_path);
			save_dest = Path.Combine (folder_to_path (LocalFolderDropdown.SelectedItem.Tag), fo);
			if (!Directory.Exists (save_dest))
			{
				save_action_step2 ();
				return;
			}
			// The sheet returns at once, and the user's choice arrives later in alertDidEnd, which
			// is why save_dest is a field.
			NSAlert alert;
			alert = new NSAlert () { MessageText = "Folder " + save_dest + " exists locally. Give new local folder a unique name?" };
			alert.AddButton ("Use Unique Name");
			alert.AddButton ("Cancel");
			alert.AddButton ("Merge folders");
			alert.BeginSheet (View.Window, this, new Selector ("alertDidEnd:returnCode:contextInfo:"), IntPtr.Zero);
		}

		[Export ("alertDidEnd:returnCode:contextInfo:")]
        public void alertDidEnd(NSAlert alert, int returnCode, NSObject contextInfo)
        {
			// NSAlert numbers its buttons in the order they were added: 1000 is "Use Unique Name",
			// 1001 is "Cancel" and 1002 is "Merge folders". Merge falls through and keeps the
			// existing path.
			if (returnCode == 1001) // cancel
				return;
			if (returnCode == 1000) // new name
				save_dest = skip_existing (save_dest);
			save_action_step2 ();
			
		}

		void save_action_step2()
		{
			// The directory already exists in the merge case, so it is created only when missing.
			// The entry is then added to Sync and persisted, and the timer is stopped before the
			// window closes.
			confirm_exists(save_dest);
            f.lclpath = save_dest;
            Sync.add(f);
            Sync.save();
			tick_stop ();
			View.Window.Close();
		}

		// verification service
		void verify_run()
		{
			// The URL is normalised before it is read. Any earlier run is marked noevent so its
			// events are ignored, and the handlers are attached before verify_run so that no event
			// is missed.
			validate_fields ();
			StatusLabel.StringValue = "";
			FoldersView.Hidden = true;
			verify_disable();
			progress_show (true);
			verify = new CloudConnectVerify (f);
			
			verify.VerifyStarted += delegate {
			};
			verify.Progress += delegate {
				StatusLabel.TextColor = NSColor.Black;
				// Non-empty progress text gets "..." appended, and empty progress clears the
				// label.
				StatusLabel.StringValue = verify.progress.Length > 0? verify.progress + "...": "";
				LoginButton.Title = "Cancel";
			};
			verify.VerifyComplete += delegate
			{
				progress_show (false);
				LoginButton.Title = "Login";
				// On an error, the error type and message are shown in red. On success, the folder
				// view is shown, Save is enabled and the proposed folders fill the dropdown.
				if (verify.error != null)
				{
					StatusLabel.TextColor = NSColor.Red;
					StatusLabel.StringValue = verify.error_type+" "+verify.error;
				}
				else
				{
					FoldersView.Hidden = false;
					SaveButton.Enabled = true;
					populate_folders (verify.proposed_folders);
				}
			};
			
			// gather inputs and start verify routine
			verify.verify_run (ServerUrlInput.StringValue, UsernameInput.StringValue, PasswordInput.StringValue);
		}

		// show the progress indicator, else hide it
		void progress_show (bool visible)
		{
			// The indicator is hidden by moving it to x = -200 rather than by setting Hidden.
			// store_posn keeps its original left edge, and 0 means that no position has been
			// recorded yet.
			if (visible)
			{
				// show it
				ProgressIndicator.StartAnimation(this);
				// if we know the home place, use it
				if (store_posn != 0)
				{
					RectangleF rect = ProgressIndicator.Frame;
					ProgressIndicator.Frame = new RectangleF (store_posn, rect.Top, rect.Width, rect.Height);
				}
			}
			else
			{
				// store original position, move far far away
				store_posn = ProgressIndicator.Frame.Left;
				RectangleF rect = ProgressIndicator.Frame;
				ProgressIndicator.Frame = new RectangleF (-200, rect.Top, rect.Width, rect.Height);
			}
		}

		// cancel it
		void verify_cancel()
		{
			// This is reachable only while the button reads "Cancel", which a Progress event of
			// the current run sets, so verify is set here.
			verify.end_now = true;
		}
		// for when window is going down hard before the verify has completed
		void verify_disable()
		{
			if (verify == null)
			    return;
			verify.noevent = true;
		}
		public void verify_tick()
		{
			if (verify == null)
			    return;
			verify.tick_tock ();
		}

		// timer stuff
		NSTimer tick_timer;
		long ntick = 0;
		public void tick_start (double period)
		{
			// Each firing increments ntick, which tick_count reports, and forwards to tick_tock.
			tick_timer = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromSeconds (period), delegate {
				ntick += 1;
				tick_tock ();
			});
		}
		public void tick_stop()
		{
			// The timer is cleared after Invalidate, so a second call returns early.
			if (tick_timer == null)
				return;
			tick_timer.Invalidate ();
			tick_timer = null;
		}
		public long tick_count()
		{
			return ntick;
		}
		
		// set dropdown entries
		void populate_folders (string[] folders)
		{
			// Each entry loses one leading slash, and an entry equal to "isyncu" is selected. For
			// example, {"/docs","/isyncu"} gives the items docs and isyncu with index 1 selected.
			// {"/a"} gives a, with isyncu appended and selected at index 1. An empty list gives
			// only isyncu at index 0.
			ServerFolderDropdown.RemoveAllItems ();
			bool found_isyncu = false;
			// also choose isyncu if present
			int choose_this_one = 0;
			int i = 0;
			foreach (string f in folders)
			{
				// chop leading / if present
				string f2 = f;
				if (f2.StartsWith ("/"))
					f2 = f2.Substring (1);
				if (f2 == "isyncu")
				{
					found_isyncu = true;
					choose_this_one = i;
				}
				ServerFolderDropdown.AddItem (f2);
				i += 1;
			}
			// add isyncu if not present
			if (!found_isyncu)
			{
				ServerFolderDropdown.AddItem ("isyncu");
				choose_this_one = i;
			}
			ServerFolderDropdown.SelectItem (choose_this_one);
		}

		// set login fields
		[Action ("ProtocolTypeAction:")]
		void ProtocolTypeAction (NSObject sender) 
		{
			configure_for (protocol_type ());
		}
		string protocol_type()
		{
			// Tag 1 means ftp, and any other tag means webdav.
			return ProtocolTypeDropdown.SelectedItem.Tag == 1? "ftp": "webdav";
		}
		void configure_for (string type)
		{
			if (type == "webdav")
			{
				LoginBox.Title = "Login to WebDAV Server";
				SampleLabel.StringValue = "eg http://server.com/webdav";
			}
			else
			{
				LoginBox.Title = "Login to FTP Server";
				SampleLabel.StringValue = "eg ftp://server.com";
			}
			validate_fields ();
		}

		void validate_fields()
		{
			string t = protocol_type ();
			string s = ServerUrlInput.StringValue;
			// add prefix if not present
			if (!s.Contains ("://"))
				s = (t == "ftp"? "ftp://": "http://") + s;
			// translate for different servers
			if (t == "webdav")
			{
				// replace ftp with http
				s = s.Replace ("ftp://", "http://");
				s = s.Replace ("ftps://", "https://");
			}
			if (t == "ftp")
			{
				// replace http with ftp
				s = s.Replace ("http://", "ftp://");
				s = s.Replace ("https://", "ftp://");
			}
			// strip /webdav if present
			string wd = "/webdav";
			if (t == "ftp" && s.EndsWith (wd))
				s = s.Substring (0, s.Length - wd.Length);
			// put it back
			ServerUrlInput.StringValue = s;
		}

		// set initial select focus
		bool focus_set = false;
		void initial_focus()
		{
			// The guard means the focus is set only once per controller.
			if (focus_set)
				return;
			ServerUrlInput.BecomeFirstResponder ();
			focus_set = true;
		}
		
		string folder_to_path (int type)
		{
			// Tag 1 maps to Desktop, 2 to home and 3 to Documents. Any other tag falls back to
			// home.
			string p = "";
			switch (type)
			{
			case 1:
				p = AppDelegate.osx_default_folder (AppDelegate.FldType.desktop);
				break;
			case 2:
				p = AppDelegate.osx_default_folder (AppDelegate.FldType.home);
				break;
			case 3:
				p = AppDelegate.osx_default_folder (AppDelegate.FldType.doc);
				break;
			default:
				p = AppDelegate.osx_default_folder (AppDelegate.FldType.home);
				break;
			}
			return p;
		}
		
		/// <summary>
		/// The number is appended with no separator. If "/x/isyncu" exists, "/x/isyncu2",
		/// "/x/isyncu3" and so on are tried until one does not exist. A path that does not exist is
		/// returned unchanged.
		/// </summary>
		string skip_existing (string proposed_orig)
		{
			// check if proposed path exists, making a new one if so
			string proposed = proposed_orig;
			int skip_to = 2;
			while (Directory.Exists (proposed))
			{
				proposed = proposed_orig+skip_to.ToString();
				skip_to += 1;
			}
			return proposed;
		}

		// create the folder if it is not there yet
		void confirm_exists (string name)
		{
			if (Directory.Exists (name))
				return;
			Directory.CreateDirectory (name);
		}
		
		// set default values
		void values_init()
		{
			// f is built only once, with empty local and remote paths and credentials guessed for
			// webdav. Only the values that are non-null overwrite the input fields.
			if (f == null)
			{
				f = new Folder();
				// bogus url for automatic selector
				f.rem_path = f.lclpath = "";
				GuiCommon.guess_credentials (f, "webdav");
			}
			if (f.rem_url != null)
				ServerUrlInput.StringValue = f.rem_url;
			if (f.user != null)
				UsernameInput.StringValue = f.user;
			if (f.pass != null)
				PasswordInput.StringValue = f.pass;
		}
		
		#region Form fields
		
		[Outlet]
		NSPopUpButton ProtocolTypeDropdown {get;set;}
		[Outlet]
		NSTextField ServerUrlInput { get; set; }
		[Outlet]
		NSTextField UsernameInput { get; set; }
		[Outlet]
		NSSecureTextField PasswordInput { get; set; }
		[Outlet]
		NSPopUpButton ServerFolderDropdown { get; set; }
		[Outlet]
		NSPopUpButton LocalFolderDropdown { get; set; }
		[Outlet]
		NSButton SaveButton { get; set; }
		
		[Outlet]
		NSTextField SampleLabel { get; set; }
		[Outlet]
		NSTextField StatusLabel { get; set; }
		[Outlet]
		NSProgressIndicator ProgressIndicator { get; set; }
		[Outlet]
		NSButton LoginButton { get; set; }
		
		[Outlet]
		NSView FoldersView { get; set; }
		
		// position when showing progress control - remember home place
		private float store_posn = 0;
		[Outlet]
		NSBox LoginBox { get; set; }
		
		#endregion Form fields
		
		void ReleaseDesignerOutlets ()
		{
			// Each outlet is disposed only if it is set and is then nulled, so a repeated call
			// does nothing.
			if (ProtocolTypeDropdown != null) {
				ProtocolTypeDropdown.Dispose ();
				ProtocolTypeDropdown = null;
			}
			if (ServerUrlInput != null) {
				ServerUrlInput.Dispose ();
				ServerUrlInput = null;
			}
			if (UsernameInput != null) {
				UsernameInput.Dispose ();
				UsernameInput = null;
			}
			if (PasswordInput != null) {
				PasswordInput.Dispose ();
				PasswordInput = null;
			}
			if (ServerFolderDropdown != null) {
				ServerFolderDropdown.Dispose ();
				ServerFolderDropdown = null;
			}
			if (LocalFolderDropdown != null) {
				LocalFolderDropdown.Dispose ();
				LocalFolderDropdown = null;
			}
			if (SaveButton != null) {
				SaveButton.Dispose ();
				SaveButton = null;
			}
			if (SampleLabel != null) {
			    SampleLabel.Dispose ();
				SampleLabel = null;
			}
			if (StatusLabel != null) {
				StatusLabel.Dispose ();
				StatusLabel = null;
			}
			if (ProgressIndicator != null) {
				ProgressIndicator.Dispose ();
				ProgressIndicator = null;
			}
			if (LoginButton != null) {
				LoginButton.Dispose ();
				LoginButton = null;
			}
			if (FoldersView != null) {
				FoldersView.Dispose ();
				FoldersView = null;
			}
			if (LoginBox != null) {
				LoginBox.Dispose ();
				LoginBox = null;
			}
		}
	}
}
