using System;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using FenneRo;
using synclib;

namespace isyncu
{
	/// <summary>
	/// The controller the windows and the status menu call: starts and stops the sync engine and
	/// opens the folders, rule and log windows.
	/// </summary>
	public class GC
	{
		static GC shared;
		FoldersWindowController folders;
		SettingsWindowController settings;
		StatusDisplay status;

		public static GC SharedInstance ()
		{
			if (shared == null)
				shared = new GC ();
			return shared;
		}

		/// <summary>
		/// As the Windows program: the work, log and temp folders are the user's application data
		/// folder plus isyncu; the folder list is read from sync.dat, then the sync thread starts.
		/// </summary>
		public void start ()
		{
			string s = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), "isyncu");
			Directory.CreateDirectory (s);
			clib.set_work (s);
			clib.set_log (s);
			clib.set_tmp (s);
			clib.init_log_files ();
			Ini.init (clib.work ("config.dat"));
			Sync.load (clib.work ("sync.dat"));
			Sync.start_sync_thread ();
			status = new StatusDisplay (this);
			status.update_icon (Ini.istrue (En.paused));
			show_folders ();
		}

		/// <summary>
		/// Saves the list and settings, then lets the sync threads end.
		/// </summary>
		public void stop ()
		{
			Sync.save ();
			Ini.save ();
			clib.set_exit ();
			Sync.wait (10);
		}

		public static void sync_now ()
		{
			Sync.start_all ();
		}

		public static void show_help ()
		{
			NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("http://product.example/help"));
		}

		public void show_folders ()
		{
			if (folders == null)
				folders = new FoldersWindowController ();
			to_front (folders);
		}

		/// <summary>
		/// The rule window: its buttons lead to the editor for each kind of folder.
		/// </summary>
		public void show_preference ()
		{
			settings = new SettingsWindowController ();
			to_front (settings);
		}

		public void show_addfolder ()
		{
			show_preference ();
		}

		public void edit_folder (Folder f)
		{
			show_preference ();
			settings.edit_folder (f);
		}

		public void toggle_pause ()
		{
			Ini.do_set (En.paused, !Ini.istrue (En.paused));
			Ini.save ();
			status.update_icon (Ini.istrue (En.paused));
		}

		public void show_log (string fname)
		{
			to_front (new LogWindowController (fname));
		}

		public void quit_app ()
		{
			NSApplication.SharedApplication.Terminate (null);
		}

		void to_front (NSWindowController wc)
		{
			NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
			wc.ShowWindow (null);
		}
	}
}
