/*
 * Edits one Folder's advanced sync options in a sheet that runs as a modal session over the
 * settings window. LoadWindow fills the controls from the Folder and sets the info icons'
 * tooltips. edit then blocks until cancel or done calls StopModal. done writes the controls back
 * into the same Folder object and notifies the parent SettingsManyController, while cancel leaves
 * the Folder untouched.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using synclib;

namespace isyncu
{
	public partial class SettingsAdvancedController : MonoMac.AppKit.NSWindowController
	{
		SettingsManyController parentController;
		/// <summary>
		/// The Folder is shared with the caller, and save_settings changes it in place, so every
		/// holder of this reference sees the edits.
		/// </summary>
		Folder f;
		
		// app ref
		NSApplication NSApp = NSApplication.SharedApplication;
		
		
		#region Constructors

		// Called when created from unmanaged code
		public SettingsAdvancedController (IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsAdvancedController (NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		// Call to load from the XIB/NIB file
		public SettingsAdvancedController (Folder f) : base ("SettingsAdvanced")
		{
			this.f = f;
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}
		
		#endregion

		#region Properties
		
		//strongly typed window accessor
		public new SettingsAdvanced Window {
			get {
				return (SettingsAdvanced)base.Window;
			}
		}
		
		#endregion
		
		
		
		/// <summary>
		/// config_screen and config_hints must run after base.LoadWindow, because the outlets they
		/// use are connected only once the XIB is loaded; config_screen also reads f, so the Folder
		/// constructor has to be the one used.
		/// </summary>
		public override void LoadWindow ()
		{
			base.LoadWindow ();
			config_screen ();
			config_hints ();
		}
		
		void config_hints()
		{
			// These tooltip strings are also the text that info_show puts in its alert, so editing
			// one changes both.
			IncludeInfoIcon.ToolTip="Inclusion filters are not yet implemented, try the exclusion filters instead.";
			
			ExcludeInfoIcon.ToolTip="Comma separated wildcard list of folder names and file names exclude from the sync.\n\n eg. \"*.big,big_file.txt,secrets.txt,bin\"";
			
			TypeInfoIcon.ToolTip="Sync can be one directional to two way:\n\n - One directional sync is ideal for backup, or upload to a shared file location.\n\n - Two directional sync is useful for Dropbox style keeping of multiple locations or devices in sync.";
			
			BackInTimeInfoIcon.ToolTip="Disabling of BackInTime functionality not yet implemented.";
		}
		
		/// <summary>
		/// RunModalForWindow blocks until cancel or done calls StopModal, and then the sheet is
		/// ended and hidden. The result is always null, so the edited values reach the caller only
		/// through the Folder and advanced_updated.
		/// </summary>
		public NSMutableDictionary edit (NSDictionary startingValues, SettingsWindowController sender, SettingsManyController pc)
		{
			NSWindow sheet= Window;
			
			parentController = pc;
			
			NSApp.BeginSheet (sheet, sender.Window);
			NSApp.RunModalForWindow (sheet);
			NSApp.EndSheet (sheet);
			sheet.OrderOut (this);
			
			return(null);
		}
		

		#region Actions
		partial void cancel (MonoMac.Foundation.NSObject sender)
		{
			NSApp.StopModal ();
			parentController = null;
		}
		
		/// <summary>
		/// The Folder is saved before the parent is notified, so advanced_updated already sees the
		/// new values.
		/// </summary>
		partial void done (MonoMac.Foundation.NSObject sender)
		{
			save_settings ();
			parentController.advanced_updated();
			
			NSApp.StopModal ();
			
			parentController = null;
		}
		#endregion
		
		void config_screen()
		{
			IncludeLabel.TextColor = NSColor.Gray; /// disabled not yet implemented
			IncludeInput.Enabled = false;
			BackInTimeLabel.TextColor = NSColor.Gray; /// disabled not yet implemented
			BackInTimePopup.Enabled = false;
			
			if(f.send_only)
			{
				TypePopup.SelectItem(1);
			}else{
				TypePopup.SelectItem(0);
			}
			
			ExcludeInput.StringValue = f.exclude;
		}
		
		void save_settings()
		{
			// This reads the selected item's Tag, while config_screen selects by index, so
			// send_only becomes true only when the chosen item's tag is 1.
			f.send_only = TypePopup.SelectedItem.Tag == 1;
			f.exclude = ExcludeInput.StringValue;
		}

		partial void IncludeInfoIconAction (MonoMac.Foundation.NSObject sender)
		{
			info_show (IncludeInfoIcon);
		}
		
		partial void ExcludeInfoIconAction (MonoMac.Foundation.NSObject sender)
		{
			info_show (ExcludeInfoIcon);
		}
		
		partial void TypeInfoIconAction (MonoMac.Foundation.NSObject sender)
		{
			info_show (TypeInfoIcon);
		}
		
		partial void BackInTimeInfoIconAction (MonoMac.Foundation.NSObject sender)
		{
			info_show (BackInTimeInfoIcon);
		}
		
		void info_show(NSButton info_icon)
		{
			NSAlert alert= new NSAlert ();
			alert.MessageText = info_icon.ToolTip;
			
			alert.AddButton ("OK");
			// The selector matches the method exported by info_done, which the alert calls when it
			// is dismissed; the context pointer is zero because no extra data is passed.
			alert.BeginSheet(Window, this, new Selector("alertInfo:returnCode:contextInfo:"), IntPtr.Zero);
		}
		
		[Export("alertInfo:returnCode:contextInfo:")]
		public void info_done (NSAlert alert, int returnCode, NSObject contextInfo)
		{
			// no action on info alerts
			return;
		}
	}
}
