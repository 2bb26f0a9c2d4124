/*
 * Lays out and drives one settings panel for adding or editing a sync rule, with add_type choosing
 * which sub-panels appear and where. LoadView places the panels, copies the Folder f into the
 * inputs, hooks change handlers and starts a 0.2 s repeating timer that polls the connection
 * verifier and the mounted removable drives. Save takes one of three routes. Edit types write
 * straight away, cloud rules go through a merge check after a login verification, and all other
 * types run a connection verification first and then the merge check. Every route that completes
 * copies the form into f with assign_folder_paths, creates the local folder, adds f to
 * synclib.Sync unless editing, saves and closes the window.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using synclib;
using FenneRo;
using System.Collections.Generic;

namespace isyncu
{
	[Register ("SettingsManyController")]
	public partial class SettingsManyController : NSViewController
	{
		/// <summary>
		/// Owner window controller; BackAction re-enables its buttons when this panel is removed.
		/// </summary>
		SettingsWindowController parentController;
		/// <summary>
		/// Selects the layout, hints, path rules and save route used throughout this controller.
		/// </summary>
		public AddType add_type = AddType.cloud;
		/// <summary>
		/// Rule being built or edited; values_init creates one if none was supplied, and
		/// assign_folder_paths overwrites its paths from the form.
		/// </summary>
		public Folder f;
		/// <summary>
		/// Set once the user types or browses a remote path, so propagate_path stops overwriting it
		/// (flash drive rules excepted); cleared when the field is emptied.
		/// </summary>
		bool rpath_edited = false;
		/// <summary>
		/// Current connection verifier; replaced on each run and ticked by verify_tick.
		/// </summary>
		CloudConnectVerify verify;
		/// <summary>
		/// Open panel and the text field it fills, kept so browse_complete knows where to write the
		/// chosen path.
		/// </summary>
		NSOpenPanel browse_panel = null;
		NSTextField browse_input = null;
		/// <summary>
		/// 1 for the cloud merge check, 2 for the verified remote merge check;
		/// check_for_merge_step2 reads it after the user answers.
		/// </summary>
		int merge_check_type;
		NSTimer tick_timer;
		/// <summary>
		/// Spinner's last on-screen X, saved when progress_show parks it off-screen; 0 means
		/// nothing has been saved yet.
		/// </summary>
		float store_posn = 0;
		long ntick = 0;
		/// <summary>
		/// Callback for the pending merge question, invoked by queryMergeCb.
		/// </summary>
		query_merge_cb qm_cb;
		/// <summary>
		/// Receives true when the user picked the first alert button, false for "Merge folders".
		/// </summary>
		public delegate void query_merge_cb(bool no_merge);

		// Called when created from unmanaged code
		public SettingsManyController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsManyController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Call to load from the XIB/NIB file
		public SettingsManyController (SettingsWindowController wc, AddType type) : base ("SettingsMany", NSBundle.MainBundle)
		{
			parentController = wc;
			add_type = type;
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}


		//called when ui is loaded
		public override void LoadView ()
		{
			base.LoadView ();

			// The order matters: values_init fills the inputs from f, validate_settings fills the
			// flash drive popup and hooks the change handlers, and propagate_path reads both the
			// local path and the drive selection.
			enable_advanced (false);
			panel_layout();
			values_init();
			validate_settings();
			propagate_path();
			config_hints();
			tick_start(0.2);
		}


		//--- misc procs ---
		
		public void tick_tock()
		{
			// Runs on every timer tick: advances any running verification, then refreshes the
			// flash drive list.
			verify_tick();
			flashdrives_tick();
		}
		
		//new strongly-typed view accessor
		public new SettingsMany View {
			get {
				return (SettingsMany) base.View;
			}
		}


		void config_hints()
		{
			// Cloud rules download existing remote folders, so the hints describe a local target
			// and a login; other types describe a local source and an upload path.
			if (add_type == AddType.cloud) {
				LPathInfoIcon.ToolTip = "Select the local folder to you want to use save the existing cloud files to.";
				SvrInfoIcon.ToolTip = "Login to remote server to locate existing folders stored on the cloud.";
			}
			else {
				LPathInfoIcon.ToolTip = "Local source folder for the sync.\n\n This can be a new or an existing folder.";
				SvrInfoIcon.ToolTip = "Specify the path and folder you to upload files to.";
			}
			RPathInfoIcon.ToolTip = "Local destination path for the sync rule.";
		}


		//--- action procs ---

		[Export ("LPathBrowseAction:")]
		void LPathBrowseAction (NSObject sender)
		{
			browse_folder (LPathInput);
		}
		
		[Export ("LPathInfoIconAction:")]
		void LPathInfoIconAction (NSObject sender)
		{
			info_show (LPathInfoIcon);
		}
		
		[Export ("RPathBrowseAction:")]
		void RPathBrowseAction (NSObject sender)
		{
			browse_folder (RPathInput);
		}

		[Export ("RPathInfoIconAction:")]
		void RPathInfoIconAction (NSObject sender)
		{
			info_show (RPathInfoIcon);
		}
		

		//--- svr procs ---
		
		void setup_svr_login ()
		{
			// Cloud mode hides the remote path row and keeps Save disabled until a login succeeds
			// (the VerifyComplete handler in verify_run enables it).
			SvrRPathLabel.Hidden = true;
			SvrRPathEditButton.Hidden = true;
			SvrRPathNoinput.TextColor = NSColor.DarkGray;
			SvrUrlInputCell.PlaceholderString = "";
			SaveButton.Enabled = false; //must verify first before save
			SaveButton.Enabled = false;
			setup_for_protocol ("webdav");
			validate_for_protocol();
		}
		void setup_svr_remote ()
		{
			// Non-cloud server rules need no Login button and default the remote path to
			// "/isyncu".
			setup_svr_nologin();
			SvrRPathNoinput.StringValue = "/isyncu";
			setup_for_protocol ("webdav");
		}
		void setup_svr_nologin ()
		{
			SvrLoginButton.Hidden = true;
		}
		
		void setup_svr_mobile()
		{
			SvrBox.Title = "Install FTPDav on mobile (eg iPhone, iPad, Android) and connect direct to mobile.\nAlternatively use mobile ISyncU client with FTPDav on a cloud connected server.";
		}

		void setup_for_protocol (string type)
		{
			// Any value other than "webdav" is treated as FTP.
			if (type == "webdav")
				SvrBox.Title = "Login to WebDAV Server";
			else
				SvrBox.Title = "Login to FTP Server";
			// Cloud mode shows an example URL in the read-only remote path label; other modes use
			// it as the URL field's placeholder instead.
			if (add_type == AddType.cloud) {
				if (type == "webdav")
					SvrRPathNoinput.StringValue = "eg http://server.com/webdav";
				else
					SvrRPathNoinput.StringValue = "eg ftp://server.com";
			}
			else {
				if (type == "webdav")
					SvrUrlInputCell.PlaceholderString = "http://server.com/webdav";
				else
					SvrUrlInputCell.PlaceholderString = "ftp://server.com";
			}
		}

		[Export ("SvrRPathEditAction:")]
		void SvrRPathEditAction (NSObject sender)
		{
			// Swaps the read-only remote path label for an editable field, seeded with the label's
			// text; find_destfld reads whichever of the two is visible.
			SvrRPathEditButton.Hidden = true;
			SvrRPathNoinput.Hidden = true;
			SvrRPathInput.Hidden = false;
			SvrRPathInput.StringValue = SvrRPathNoinput.StringValue;
		}

		[Export ("SvrInfoIconAction:")]
		void SvrInfoIconAction (NSObject sender)
		{
			info_show (SvrInfoIcon);
		}
		
		[Export ("SvrProtocolAction:")]
		void SvrProtocolAction (NSObject sender)
		{
			validate_for_protocol();
		}

		//--- action procs ---
		string protocol_type ()
		{
			// Popup item tag 1 means FTP; any other tag falls back to WebDAV.
			if (SvrProtocolPopup.SelectedItem.Tag == 1)
				return "ftp";
			return "webdav";
		}

		[Export ("SvrLoginAction:")]
		void SvrLoginAction (NSObject sender)
		{
			// The button title doubles as state: verify_run's Progress handler renames it "Cancel"
			// and completion restores "Login".
			if (SvrLoginButton.Title == "Login")
				verify_run();
			else
				verify_cancel();
		}


		//--- flashdrive actions ---

		void init_flashdrives ()
		{
			// Rebuilds the popup from the current mounts while keeping the previous selection by
			// title; with no mounts a placeholder item is shown, and flash_drive_sel maps it to
			// "".
			string orig_sel = flash_drive_sel();
			var mounts = find_flashdrives();
			FlashDrivePopup.RemoveAllItems();
			int pos = 0;
			int i = 0;
			foreach (string mount1 in mounts) {
				string mount = mount1;
				// Full mount paths are reduced with clib.fileonly so the titles match what
				// flash_drive_sel returned earlier.
				if (mount.StartsWith("/"))
					mount = FenneRo.clib.fileonly (mount);
				if (mount == orig_sel)
					pos = i;
				FlashDrivePopup.AddItem (mount);
				i++;
			}
			if (i == 0) {
				FlashDrivePopup.AddItem ("Insert Flashdrive");
				pos = i;
			}
			FlashDrivePopup.SelectItem (pos);
		}

		[Export ("FlashDriveAction:")]
		void FlashDriveAction (NSObject sender)
		{
			propagate_path();
		}

		void flashdrives_tick ()
		{
			// Polls drives only for flash drive rules. The remote path is re-derived only when the
			// selection actually changed and the user has not edited it, since propagate_path
			// itself ignores rpath_edited for this type.
			if (add_type != AddType.flashdrive)
				return;
			string orig_sel = flash_drive_sel();
			init_flashdrives();
			if (orig_sel == flash_drive_sel())
				return;
			if (rpath_edited)
				return;
			propagate_path();
		}
		
		string flash_drive_sel ()
		{
			NSMenuItem item = FlashDrivePopup.SelectedItem;
			if (item == null)
				return "";
			if (item.Title == "Insert Flashdrive")
				return "";
			return item.Title;
		}


		//--- svr folders procs ---
		
		void init_rsfolders (string[] folders)
		{
			// Lists the server's folders with any leading "/" stripped and makes sure "isyncu" is
			// present and selected, appending it when the server has none.
			RSPathPopup.RemoveAllItems();
			bool found = false;
			int pos = 0;
			int i = 0;
			foreach (string item1 in folders) {
				string item = item1;
				if (item.StartsWith("/"))
					item = item.Substring(1);
				if (item == "isyncu") {
					found = true;
					pos = i;
				}
				RSPathPopup.AddItem (item);
				i++;
			}
			if (!found) {
				RSPathPopup.AddItem ("isyncu");
				pos = i;
			}
			RSPathPopup.SelectItem (pos);
		}

		void init_lsfolder ()
		{
			LSPathPopup.SelectItem (0);
		}
		
		[Export ("LSPathPopupAction:")]
		void LSPathPopupAction (NSObject sender)
		{
			// Only tag 3 (custom) switches from the preset popup to a free local path, which is
			// seeded from the selected remote folder name under the home folder.
			if (LSPathPopup.SelectedItem.Tag != 3)
				return;
			layout_local_custom();
			validate_lpath_default();
		}


		//--- options actions ---

		void setup_xinfo()
		{
			// The first entry is always listed; the others reflect f's exclude filters and
			// send_only flag, joined with a comma and two spaces.
			List<string> strs = new List<string>();
			strs.Add("BackInTime enabled");
			if (f.exclude != null && f.exclude.Length > 0)
				strs.Add("Filters defined");
			if (f.send_only)
				strs.Add("'Send only' one way sync");
			OptionsXinfo.StringValue = string.Join(",  ", strs.ToArray());
		}

		[Export ("OptionsAdvancedAction:")]
		void OptionsAdvancedAction (NSObject sender)
		{
			// The advanced editor receives this controller; advanced_updated is the public hook
			// that refreshes the options summary.
			SettingsAdvancedController ctl = new SettingsAdvancedController(f);
			NSMutableDictionary settings = ctl.edit(null, parentController, this);
		}
		public void advanced_updated ()
		{
			setup_xinfo();
		}


		void status_bad (string text)
		{
			StatusLabel.TextColor = NSColor.Red;
			StatusLabel.StringValue = text;
		}

		void status_normal (string text)
		{
			StatusLabel.TextColor = NSColor.Black;
			StatusLabel.StringValue = text;
		}


		//--- main actions ---

		[Export ("BackAction:")]
		void BackAction(NSObject sender)
		{
			// Stops the timer before detaching the view so ticks no longer touch this panel's
			// outlets.
			parentController.button_enable(true);
			tick_stop();
			View.RemoveFromSuperview();
		}
		
		[Export ("CancelAction:")]
		void CancelAction(NSObject sender)
		{
			tick_stop();
			View.Window.Close();
		}

		[Export ("SaveAction:")]
		void SaveAction(NSObject sender)
		{
			bool binteg = false;
			bool bremote = false;
			// Edit types skip verification and the merge check. Cloud rules were already verified
			// through Login, so they check only the local folder (type 1). Every other type
			// verifies the connection first (verify_run2).
			if (add_type == AddType.edit_folder || add_type == AddType.edit_remote) {
				assign_folder_paths();
				action_the_save ();
			}
			else if (add_type == AddType.cloud)
				check_for_merge (1, null);
			else
				verify_run2();
		}
		

		//--- init procs ---
		
		void values_init()
		{
			// A new rule starts with empty paths and WebDAV credentials from
			// GuiCommon.guess_credentials. Each input is filled only where the field is non-null,
			// so blank fields keep the XIB defaults.
			if (f == null) {
				f = new Folder ();
				f.rem_path = f.lclpath = "";
				GuiCommon.guess_credentials (f, "webdav");
			}
			if (f.rem_url != null)
				SvrUrlInput.StringValue = f.rem_url;
			if (f.user != null)
				SvrUsernameInput.StringValue = f.user;
			if (f.pass != null)
				SvrPasswordInput.StringValue = f.pass;
			if (f.lclpath != null)
				LPathInput.StringValue = f.lclpath;
			if (f.rem_path != null) {
				SvrRPathInput.StringValue = f.rem_path;
				SvrRPathNoinput.StringValue = f.rem_path;
				RPathInput.StringValue = f.rem_path;
			}
		}
		
		void validate_settings()
		{
			// backintime, flashdrive and network rules need no server setup; the empty branch only
			// keeps them out of the edit case.
			if (add_type == AddType.cloud)
				setup_svr_login();
			else if (add_type == AddType.folder || add_type == AddType.mobile || add_type == AddType.one_way)
				setup_svr_remote();
			else if (add_type == AddType.backintime || add_type == AddType.flashdrive || add_type == AddType.network)
				;
			else if (add_type == AddType.edit_folder || add_type == AddType.edit_remote)
				setup_svr_nologin();
			setup_xinfo();
			if (add_type == AddType.mobile)
				setup_svr_mobile();
			// Typing a local path re-derives the remote path, and typing a remote path updates
			// rpath_edited.
			LPathInput.Changed += 
				delegate (object sender, System.EventArgs e) {
				propagate_path();
			};
			RPathInput.Changed += 
				delegate (object sender, System.EventArgs e) {
				rpath_change();
			};
			if (add_type == AddType.flashdrive)
				init_flashdrives();
		}
		
		void validate_for_protocol()
		{
			string type = protocol_type();
			setup_for_protocol (type);
			validate_url_field (SvrUrlInput, type);
		}

		void validate_for_url ()
		{
			string type = "webdav";
			setup_for_protocol (type);
			validate_url_field (SvrUrlInput, type);
		}

		void validate_url_field (NSTextField field, string type)
		{
			string text = field.StringValue;
			string bare = text.Replace ("://", "");
			if (!text.Contains ("://"))
				text = (type == "ftp" ? "ftp://" : "http://") + text;
			if (type == "webdav") {
				text = text.Replace ("ftp://", "http://");
				text = text.Replace ("ftps://", "https://");
			}
			if (type == "ftp") {
				text = text.Replace ("http://", "ftp://");
				text = text.Replace ("https://", "ftp://");
			}

			string webdav = "/webdav";
			if (type == "ftp" && text.EndsWith (webdav))
				text = text.Substring (0, text.Length - webdav.Length);
			if (type == "webdav" && bare.Contains (".") && !bare.Contains ("/"))
				text += webdav;
			field.StringValue = text;
		}

		void validate_lpath_default ()
		{
			// The default local folder is the home folder joined with clib.fileonly of the
			// selected remote folder.
			string lastpath = FenneRo.clib.fileonly (RSPathPopup.SelectedItem.Title);
			LPathInput.StringValue = Path.Combine (AppDelegate.osx_default_folder(AppDelegate.FldType.home), lastpath);
		}

		bool validate_localpath ()
		{
			if (LPathInput.StringValue == "")
				return false;
			return true;
		}
		
		void propagate_path ()
		{
			// Cloud and edit rules keep their remote path as loaded. Other types rebuild it from
			// clib.fileonly of the local path behind a type prefix: "~/BackInTime/",
			// "/Volumes/<drive>/" (with "none_available" when no drive is selected), or "/". A
			// bare "/" result becomes "".
			if (add_type == AddType.cloud)
				return;

			if (add_type == AddType.edit_folder || add_type == AddType.edit_remote)
				return;
			if (rpath_edited && add_type != AddType.flashdrive)
				return;

			string lastpath = FenneRo.clib.fileonly (LPathInput.StringValue);
			string prefix = "/";
			if (add_type == AddType.backintime)
				prefix = "~/BackInTime/";
			else if (add_type == AddType.flashdrive) {
				string fd = flash_drive_sel();
				if (fd.Length == 0)
					fd = "none_available";
				prefix = "/Volumes/" + fd + "/";
			}
			prefix += lastpath;
			if (prefix == "/")
				prefix = "";
			
			SvrRPathNoinput.StringValue = RPathInput.StringValue = prefix;
		}
		
		void rpath_change ()
		{
			if (RPathInput.StringValue.Length == 0)
				rpath_edited = false;
			else
				rpath_edited = true;
		}

		string find_lclfld ()
		{
			string src = "";
			// Cloud rules using a preset location join the preset folder (chosen by popup tag)
			// with the remote folder name. A visible custom path is taken as typed, and "~/" is
			// expanded against the home folder.
			if (add_type == AddType.cloud && LPathPanel.Hidden) {
				src = Path.Combine(folder_to_path (LSPathPopup.SelectedItem.Tag), FenneRo.clib.fileonly (f.rem_path));
				Console.WriteLine ("0 src=" + src);
			}
			else if (!LPathPanel.Hidden) {
				src = LPathInput.StringValue;
				Console.WriteLine("1 src=" + src);
			}
			if (src.StartsWith ("~/"))
				src = Path.Combine (AppDelegate.osx_default_folder(AppDelegate.FldType.home), src.Substring (2));
			return src;
		}
				
		string find_destfld ()
		{
			string dest = "";
			// The first visible source wins: server folder popup, then server remote path, then
			// the plain remote path field. A leading "/" is always added, so nothing selected
			// gives "/".
			if (!RSPathPanel.Hidden)
				dest = RSPathPopup.SelectedItem.Title;
			else if (!ServerPanel.Hidden) {
				if (SvrRPathInput.Hidden)
					dest = SvrRPathNoinput.StringValue;
				else
					dest = SvrRPathInput.StringValue;
			}
			else if (!RPathPanel.Hidden)
				dest = RPathInput.StringValue;
			if (!dest.StartsWith ("/"))
				dest = "/" + dest;
			return dest;
		}


		//--- panel and layout procs ---
		
		void panel_reset(NSView panel)
		{
			// Hides the panel and moves it to x = 0; panel_position then sets only Y and
			// visibility.
			panel.Hidden = true;
			RectangleF frame = panel.Frame;
			frame.X = 0;
			panel.Frame = frame;
		}
		
		void panel_position(NSView panel, float posn, bool show)
		{
			panel.Hidden = (!show);
			RectangleF frame = panel.Frame;
			RectangleF viewsize = View.Frame;
			// posn is the distance from the view's top edge to the panel's top, because AppKit's
			// origin is bottom-left. A 400-high view and a 50-high panel at posn 25 give Y = 325.
			frame.Y = viewsize.Height - panel.Frame.Height - posn;
			panel.Frame = frame;
		}

		void panel_layout()
		{
			panel_reset (LPathPanel);
			panel_reset (RPathPanel);
			panel_reset (LSPathPanel);
			panel_reset (RSPathPanel);
			panel_reset (ServerPanel);
			panel_reset (FlashdrivePanel);
			panel_reset (OptionsPanel);
			panel_reset (StatusPanel);

			// Each type has its own stack of offsets; some panels are placed but hidden until a
			// later step (layout_cloud_step, layout_normal_step) reveals them.
			if (add_type == AddType.cloud) {
				panel_position (ServerPanel, 25.0f, true);
				panel_position (StatusPanel, 235.0f, true);
				panel_position (RSPathPanel, 220.0f, false);
				panel_position (LSPathPanel, 275.0f, false);
				panel_position (LPathPanel, 270.0f, false);
			}
			else if (add_type == AddType.folder || add_type == AddType.mobile || add_type == AddType.one_way || add_type == AddType.edit_remote) {
				panel_position (LPathPanel, 30, true);
				panel_position (ServerPanel, 85, true);
				panel_position (OptionsPanel, 280, true);
				panel_position (StatusPanel, 268, false);
			}
			else if (add_type == AddType.backintime || add_type == AddType.network || add_type == AddType.edit_folder) {
				panel_position (LPathPanel, 40, true);
				panel_position (RPathPanel, 120, true);
				panel_position (OptionsPanel, 200, true);
				panel_position (StatusPanel, 188, false);
			}
			else if (add_type == AddType.flashdrive) {
				panel_position (LPathPanel, 40, true);
				panel_position (FlashdrivePanel, 105, true);
				panel_position (RPathPanel, 140, true);
				panel_position (OptionsPanel, 200, true);
				panel_position (StatusPanel, 188, false);
			}
			
			if (add_type == AddType.edit_folder || add_type == AddType.edit_remote)
				BackButton.Hidden = true;
		}

		void layout_cloud_step (int step)
		{
			// Step 1 shows only the status line while logging in; step 2 swaps it for the remote
			// and local folder pickers once the login succeeds.
			if (step == 1) {
				RSPathPanel.Hidden = true;
				LSPathPanel.Hidden = true;
				StatusPanel.Hidden = false;
			}
			else {
				RSPathPanel.Hidden = false;
				LSPathPanel.Hidden = false;
				StatusPanel.Hidden = true;
			}
		}
		
		void layout_local_custom ()
		{
			LSPathPanel.Hidden = true;
			LPathPanel.Hidden = false;
		}
		
		void layout_normal_step (int step)
		{
			if (step == 1) {
				OptionsPanel.Hidden = false;
				StatusPanel.Hidden = true;
			}
			else {
				OptionsPanel.Hidden = true;
				StatusPanel.Hidden = false;
			}
		}


		//--- action procs ---

		void browse_folder (NSTextField input)
		{
			// The sheet's completion arrives in browse_complete, which uses the panel and target
			// field stored in these fields.
			browse_input = input;
			NSOpenPanel panel = new NSOpenPanel();
			panel.CanChooseDirectories = true;
			panel.CanChooseFiles = false;
			panel.CanCreateDirectories = true;
			panel.BeginSheet(View.Window, browse_complete);
			browse_panel = panel;
		}

		public void browse_complete (int result)
		{
			// Result 0 means the sheet was cancelled. Otherwise only the first chosen URL is used;
			// a local pick re-derives the remote path, and a remote pick marks it as user-edited.
			if (result == 0)
				return;
			NSUrl[] urls = browse_panel.Urls;
			browse_input.StringValue = urls[0].Path;
			if (browse_input == LPathInput)
				propagate_path();
			else if (browse_input == RPathInput)
				rpath_edited = true;
		}
		
		void info_show (NSButton info_icon)
		{
			NSAlert alert;
			// The tooltip text is reused as the alert message; the sheet ends in info_done, which
			// takes no action.
			alert = new NSAlert() { MessageText = info_icon.ToolTip };
			alert.AddButton("OK");
			alert.BeginSheet(View.Window, this, new Selector ("alertInfo:returnCode:contextInfo:"),
			                 IntPtr.Zero);
		}

		void alert_show (string text)
		{
			NSAlert alert;
			alert = new NSAlert() { MessageText = text };
			alert.AddButton("OK");
			alert.BeginSheet(View.Window, this, new Selector ("alertInfo:returnCode:contextInfo:"),
			                 IntPtr.Zero);
		}

		[Export ("alertInfo:returnCode:contextInfo:")]
		public void info_done (NSAlert alert, int returnCode, NSObject contextInfo)
		{
		}


		//--- verification procs ---

		void verify_run()
		{
			this.validate_for_url();
			status_normal ("");
			// The new verifier starts after the old one is flagged with noevent. The handlers
			// update the status line, and success fills the folder pickers and enables Save.
			layout_cloud_step (1);
			verify_disable();
			progress_show(true);
			verify = new CloudConnectVerify (f);
			verify.VerifyStarted += 
				delegate(object sender, EventArgs e) {
			};
			verify.Progress +=
				delegate(object sender, EventArgs e) {
				status_normal (verify.progress.Length > 0 ? verify.progress + "..." : "");
				SvrLoginButton.Title = "Cancel";
			};
			verify.VerifyComplete +=
				delegate(object sender, EventArgs e) {
				progress_show(false);
				SvrLoginButton.Title = "Login";
				if (verify.error != null) {
					status_bad (verify.error_type + " " + verify.error);
				}
				else {
					layout_cloud_step (2);
					init_rsfolders (verify.proposed_folders);
					init_lsfolder();
					SaveButton.Enabled = true;
				}
			};
			verify.verify_run(
				SvrUrlInput.StringValue,
				SvrUsernameInput.StringValue,
				SvrPasswordInput.StringValue
			);
		}

		void verify_cancel()
		{
			// Only raises the verifier's end_now flag; completion is still reported through
			// VerifyComplete.
			verify.end_now = true;
		}
		
		void verify_disable()
		{
			if (verify == null)
				return;
			verify.noevent = true;
		}
		
		public void verify_tick ()
		{
			if (verify == null)
				return;
			// The verifier's tick_tock is called from here, on the controller's 0.2 s timer.
			verify.tick_tock();
		}

		void progress_show(bool visible)
		{
			if (visible) {
				StatusSpinner.StartAnimation(this);
				// On show, the spinner returns to its saved X (only if one was saved). On hide, it
				// is parked at x = -200 instead of being hidden, with its current X kept in
				// store_posn.
				if (store_posn != 0) {
					RectangleF f = StatusSpinner.Frame;
					StatusSpinner.Frame = new RectangleF (store_posn, f.Top, f.Width, f.Height);
				}
			}
			else {
				store_posn = StatusSpinner.Frame.Left;
				RectangleF f = StatusSpinner.Frame;
				StatusSpinner.Frame = new RectangleF (-200, f.Top, f.Width, f.Height);
			}
		}

		void verify_run2()
		{
			this.validate_for_url();
			status_normal ("");
			layout_normal_step(2);
			if (!validate_localpath()) {
				status_bad ("Local path not valid");
				return;
			}
			assign_folder_paths();
			// The verifier receives f with rem_path "/". On success check_for_merge runs
			// assign_folder_paths again, so the saved rem_path comes from the form.
			f.rem_path = "/";

			SaveButton.Enabled = false;
			verify_disable();
			progress_show(true);
			verify = new CloudConnectVerify (f);
			verify.VerifyStarted += 
				delegate(object sender, EventArgs e) {
			};
			verify.Progress +=
				delegate(object sender, EventArgs e) {
				status_normal (verify.progress.Length > 0 ? verify.progress + "..." : "");
			};
			verify.VerifyComplete +=
				delegate(object sender, EventArgs e) {
				progress_show(false);
				if (verify.error != null) {
					status_bad (verify.error_type + " " + verify.error);
				}
				else {
					status_normal ("Sync settings verification: SUCCESS");
					check_for_merge (2, verify.proposed_folders);
				}
				SaveButton.Enabled = true;
			};
			verify.verify_run(
				SvrUrlInput.StringValue,
				SvrUsernameInput.StringValue,
				SvrPasswordInput.StringValue
			);
		}

		
		//--- merge and save procs ---
		
		void assign_folder_paths()
		{
			f.rem_path = find_destfld();
			f.lclpath = find_lclfld();
			// A rule without a visible server panel stores an empty URL.
			if (ServerPanel.Hidden)
				f.rem_url = "";
			else
				f.rem_url = SvrUrlInput.StringValue;
		}
		
		bool folder_is_clean (string path)
		{
			// A missing folder or an empty one counts as clean, so saving there cannot mix old and
			// new files.
			if (!Directory.Exists (path))
				return true;
			string[] files = Directory.GetFileSystemEntries (path);
			if (files.Count() == 0)
				return true;
			return false;
		}
			
		bool remote_is_clean (string path, string[] paths)
		{
			// An empty proposal list is clean. Otherwise the path, reduced by clib.pathstart when
			// that gives a non-empty result, is dirty only on an exact match with a proposed
			// folder.
			if (paths.Count() == 0)
				return true;
			if (FenneRo.clib.pathstart(path).Length > 0)
				path = FenneRo.clib.pathstart (path);
			foreach (string path1 in paths) {
				if (path == path1)
					return false;
			}
			return true;
		}
		
		void check_for_merge (int type, string[] proposed)
		{
			merge_check_type = type;
			assign_folder_paths();
			// Saves at once if the local folder is clean, or, for type 2, if the remote folder is
			// not among the server's folders; otherwise it asks the user, and
			// check_for_merge_step2 continues.
			if (folder_is_clean (f.lclpath)) {
				action_the_save();
				return;
			}
			if (type == 2 && remote_is_clean (f.rem_path, proposed)) {
				action_the_save();
				return;
			}
			if (type == 1) {
				query_merge ("Folder " + f.lclpath + " exists locally. Give new local folder a unique name?", "Use Unique Name", check_for_merge_step2);
            }
			else {
				query_merge ("Both local and remote folders exist, merge folders or continue editing settings. Return to editing?", "OK", check_for_merge_step2);
			}
		}
		public void check_for_merge_step2 (bool no_merge)
		{
			// First button: type 1 moves to a unique local name, while type 2 returns to editing
			// without saving. "Merge folders" saves with the paths unchanged.
			if (no_merge) {
				if (merge_check_type == 1) {
					f.lclpath = skip_existing(f.lclpath);
				}
				else return;
			}
			action_the_save();
		}
		
		void action_the_save()
		{
			// The local folder is created before saving the rule. Edit types already belong to
			// synclib.Sync, so they are only saved, not added again.
			confirm_exists (f.lclpath);
			if (add_type == AddType.edit_folder || add_type == AddType.edit_remote) {
				//no action
			} else
				synclib.Sync.add (f);
			synclib.Sync.save();
			tick_stop();
			View.Window.Close();
		}

		//--- tick procs ---

		public void tick_start (double period)
		{
			// Repeating timer on the current run loop; tick_stop must run before the view goes
			// away, and every close path here calls it.
			tick_timer = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromSeconds(period), () => {
				ntick++;
				tick_tock();
			});
		}
		public void tick_stop ()
		{
			if (tick_timer == null)
				return;
			tick_timer.Invalidate();
			tick_timer = null;
		}
		public long tick_count ()
		{
			return ntick;
		}


		//--- file procs ---

		string folder_to_path (int type)
		{
			string path = "";
			// Maps a location popup tag to a standard folder: 1 desktop, 2 home, 3 documents, and
			// any other value home.
			switch (type) {
			case 1:
				path = AppDelegate.osx_default_folder(AppDelegate.FldType.desktop);
				break;
			case 2:
				path = AppDelegate.osx_default_folder(AppDelegate.FldType.home);
				break;
			case 3:
				path = AppDelegate.osx_default_folder(AppDelegate.FldType.doc);
				break;
			default:
				path = AppDelegate.osx_default_folder(AppDelegate.FldType.home);
				break;
			}
			return path;
		}

		string skip_existing (string proposed_orig)
		{
			//add numeric into file path until we get a non-existing file path
			string proposed = proposed_orig;
			int count = 2;
			// Appends 2, 3, … until the path does not exist, so "/x/isyncu" becomes "/x/isyncu2"
			// if that is free.
			while (Directory.Exists (proposed)) {
				proposed = proposed_orig + count.ToString();
				count++;
			}
			return proposed;
		}

		void confirm_exists (string name)
		{
			if (Directory.Exists (name))
				return;
			Directory.CreateDirectory (name);
	
		}

		//--- options procs ---
		
		void enable_advanced (bool enabled)
		{
		}

		void config_rempath (bool enabled)
		{
		}
		
		void config_options (bool enabled)
		{
		}
		
		//--- flashdrives misc ---
		
		string[] find_flashdrives ()
		{
			// Returns the system's mounted removable media paths, polled on every tick for flash
			// drive rules.
			return NSWorkspace.SharedWorkspace.MountedRemovableMedia;
		}

		
		//--- dialogs procs	---
		
		void query_merge (string text, string ok_txt, query_merge_cb cb)
		{
			qm_cb = cb;
			NSAlert alert;
			alert = new NSAlert() { MessageText = text };
			// The buttons return the AppKit codes 1000, 1001 and 1002 in the order they are added;
			// queryMergeCb maps them.
			alert.AddButton(ok_txt);
			alert.AddButton("Cancel");
			alert.AddButton("Merge folders");
			alert.BeginSheet(View.Window, this, new Selector ("queryMergeCb:returnCode:contextInfo:"),
			                 IntPtr.Zero);
		}

		[Export ("queryMergeCb:returnCode:contextInfo:")]
		public void queryMergeCb (NSAlert alert, int returnCode, NSObject contextInfo)
		{
			// 1001 (Cancel) leaves the dialog with no callback, 1000 passes no_merge = true, and
			// 1002 ("Merge folders") passes false.
			if (returnCode == 1001) {
				return;
			}
			qm_cb.Invoke (returnCode == 1000);
		}
	}
}
