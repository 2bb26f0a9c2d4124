/*
 * Main does the pre-launch work before it hands control to the Cocoa run loop. It hooks unhandled
 * exceptions, runs an external updater to completion, loads the skin and pauses for one second.
 * AppDelegate builds the status-bar item and the localization in AwakeFromNib. In
 * FinishedLaunching it creates the main window controller and subscribes to BLManager and
 * controller events. Handlers that touch the UI are queued with BeginInvokeOnMainThread. The core
 * is initialized once, after all windows report loaded, and the tray icon's border colour and menu
 * follow the reported TrayIconStatus. DomEventRedirect adapts WebKit DOM listeners to plain
 * EventHandler delegates.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TextReader = System.IO.TextReader;
using TextWriter = System.IO.TextWriter;
using IxreRia.BLManager;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using WPFMessageBoxResult = IxreRia.WPFMessageBoxResult;
using WPFMessageBoxButtons = IxreRia.Utils.WPFMessageBoxButtons;
using WPFMessageBoxImage = IxreRia.Utils.WPFMessageBoxImage;

namespace RenmeRia
{
	public class MainClass
	{
		/// <summary>
		/// Stays false unless Main finds a debugger attached at startup.
		/// </summary>
		public static bool HtmlButtonEnabled = false;

		public static void Main (string[] args)
		{
			if(System.Diagnostics.Debugger.IsAttached)
			{
				HtmlButtonEnabled = true;
			}

			// The handler is hooked before every later startup step, so an exception escaping
			// UpdateSkinFromDB or the run loop still reaches it.
			AppDomain.CurrentDomain.UnhandledException += HandleAppDomainUnhandledException;

			// Blocks until the updater process exits; any failure is logged and startup continues.
			TryUpdateFirmware();

			SkinsController.UpdateSkinFromDB ();

			System.Threading.Thread.Sleep(1000);

			// Init must precede any other AppKit use. Main then runs the Cocoa application event
			// loop on this thread.
			NSApplication.Init ();
			NSApplication.Main(args);
		}

		/// <summary>
		/// Any exception from UpdateFirmware, such as Process.Start failing, is logged in full with
		/// ToString and swallowed.
		/// </summary>
		private static void TryUpdateFirmware()
		{
			try
			{
				UpdateFirmware();
			}
			catch(Exception e)
			{
				Utilities.LogWriter.LogSystem(String.Format("Error updating firmware: {0}", e));
			}
		}

		private const string SSEFixPath = "/Applications/RenmeRia/SteelSeriesFirmwareUpdate.app/Contents/Resources/ssfwupdater";
		private const string FirmwareUpdatedCheck = "firmware_check.empty";

		/// <summary>
		/// WaitForExit has no timeout, so startup waits as long as the helper runs; its exit code
		/// is ignored.
		/// </summary>
		static void UpdateFirmware()
		{
			var firmwareProcess = Process.Start(SSEFixPath);
			firmwareProcess.WaitForExit();
		}

		/// <summary>
		/// ex is null when the thrown object is not an Exception, and both message helpers then
		/// fall back to generic text. The log always gets the detailed message. The user sees the
		/// detailed message only when RegSysLogEnabled is true, otherwise the generic one.
		/// Termination happens after the modal alert is dismissed.
		/// </summary>
		static void HandleAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;

			string message = GetUnhandledExceptionLogMessage(ex);
			Utilities.LogWriter.LogSystem(message);

			string alertMessage = GetUnhandledExceptionAlertMessage(ex);
			if(Utilities.LogWriter.RegSysLogEnabled())
			{
				alertMessage = message;
			}
			ShowErrorAlert(alertMessage);
			NSApplication.SharedApplication.Terminate (NSApplication.SharedApplication);
		}

		private static string GetUnhandledExceptionLogMessage(Exception ex)
		{
			// The exception is inserted through its ToString into {0} of the translated format.
			return ex != null ? String.Format(new Localization.LString("3f7ef3ef-c47d-4bbf-bc4d-2b2bf7bea701", "Unhandled exception has occurred {0}").Translated, ex) : new Localization.LString("ec07052c-2e08-4c54-93d1-5c3b0cd19af5", "Unknown exception has occurred").Translated;
		}

		private static string GetUnhandledExceptionAlertMessage(Exception ex)
		{
			return ex != null ? new Localization.LString("d0617ac2-04ff-478e-a536-f714f61856d7", "Unhandled exception has occurred, please restart the application").Translated : new Localization.LString("4a723f1a-5319-40c1-b4a9-4c668d145481", "Unknown exception has occurred, please restart the application").Translated;
		}

		private static void ShowErrorAlert(string message)
		{
			// An alert with a single OK button; RunModal blocks the calling thread until it is
			// pressed.
			NSAlert alert = new NSAlert();
			alert.AddButton("OK");
			alert.MessageText = new Localization.LString("69f48a2b-e407-4c5f-bf68-dd6a75f11ace", "SteelSeries Engine").Translated;
			alert.InformativeText = message;
			alert.RunModal();
		}
	}

	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		private const string SSEFixApp = "/Applications/RenmeRia/SteelSeriesFirmwareUpdate.app";
		private MainWindowController mainWindowController;

		private ApplicationActivationDetector activationDetector;

		public AppDelegate () {
			// Subscribing in the constructor puts this handler in place before FinishedLaunching
			// runs.
			SkinsController.BeforeSkinChanged += new EventHandler(HandleBeforeSkinChanged);
		}

		private bool runOnce = false;
		private NSStatusItem statusItem;
		private NSImage statusImage;
		/// <summary>
		/// Caches one drawn tray image per status, filled lazily by PrepareIconImage.
		/// </summary>
		private Dictionary<TrayIconStatus, NSImage> statusToImage = new Dictionary<TrayIconStatus, NSImage>();

		/// <summary>
		/// Disabling swaps in a new empty menu rather than disabling items, and enabling restores
		/// the nib's extraMenu. statusItem must already exist, so this needs AwakeFromNib to have
		/// run.
		/// </summary>
		public void SetMenuItemsEnabled(bool to)
		{
			if(to)
			{
				statusItem.Menu = extraMenu;
			}
			else
			{
				statusItem.Menu = new NSMenu();
			}
		}

		/// <summary>
		/// Shows the black icon and an empty menu while the skin changes. Removing before adding
		/// keeps exactly one AfterSkinChanged subscription however often this fires, because
		/// removing an absent handler does nothing.
		/// </summary>
		public void HandleBeforeSkinChanged(object sender, EventArgs e)
		{
			SetStatusImageForStatusOnMainThread(TrayIconStatus.OldEngineIsRunning);
			SetMenuItemsEnabled(false);

			SkinsController.AfterSkinChanged -= HandleAfterSkinChanged;
			SkinsController.AfterSkinChanged += HandleAfterSkinChanged;
		}

		public void HandleAfterSkinChanged(object sender, EventArgs e)
		{
			FireReloadDeviceList();
			BLManager.UpdateNotificationIcon();
		}

		public void WindowFinishedLoading(object sender, EventArgs e)
		{
		}

		public void ModalWindowFinishedLoading(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// FireAfterSkinChanged runs on every call. The rest runs only on the first call, guarded
		/// by runOnce.
		/// </summary>
		public void AllWindowsFinishedLoading(object sender, EventArgs e)
		{
			SkinsController.FireAfterSkinChanged ();

			if (runOnce) {
				return;
			}
			runOnce = true;

			// Pumps the main run loop for two seconds so pending events are processed. Core
			// start-up is then queued to run later on the main thread.
			NSRunLoop.Main.RunUntil (NSDate.Now.AddSeconds(2));
			NSApplication.SharedApplication.BeginInvokeOnMainThread (() => {
				try
				{
					// If InitCore throws DriverNotInitializedException, it is swallowed and the
					// remaining steps in this block are skipped. Other exception types propagate.
					BLManager.InitCore(true);

					SkinsController.UpdateSkinFromDeviceList();
					BLManager.UpdateNotificationIcon();
					CheckIfDevicesConnected();
					MemoryLeakTester.Start();
				}
				catch(BLManager.DriverNotInitializedException)
				{
				}
			});
		}

		/// <summary>
		/// DeclareTypes clears the general pasteboard and claims the string type. This must precede
		/// SetStringForType, which places Command there before the action is passed to ComsManager.
		/// </summary>
		public static void HandleExecuteClipboardAction(IxreRia.Actions.ClipboardAction clipboardAction)
		{
			string[] types = new string[] { NSPasteboard.NSStringType };
			NSPasteboard.GeneralPasteboard.DeclareTypes(types, null);
			NSPasteboard.GeneralPasteboard.SetStringForType(clipboardAction.Command, NSPasteboard.NSStringType);
			BLManager.ComsManager.ExecuteClipboardAction(clipboardAction);
		}

		/// <summary>
		/// Event subscriptions are added on each call. The activation detector is created and wired
		/// only while the field is null.
		/// </summary>
		public override void FinishedLaunching (NSObject notification)
		{
			mainWindowController = new MainWindowController ();
			mainWindowController.Window.MakeKeyWindow ();

			BLManager.OnSkinRequest += FireSkinChangeRequest;
			BLManager.OnReloadDeviceListEvent += FireReloadDeviceList;
			BLManager.OnTrayNotificationChanged += FireTrayIconChange;
			BLManager.OnExternalActionExecute += FireExecuteExternalAction;
			BLManager.OnShutdownNeeded += FireShutdownApp;
			BLManager.OnShowResultMessageBoxFromOtherThreadEvent += FireShowMessageBox1;
			BLManager.OnShowResultMessageBoxFromOtherThreadEvent2 += FireShowMessageBox2;
			BLManager.OnShowResultMessageBoxFromOtherThreadEvent3 += FireShowMessageBox3;
			BLManager.OnShowResultMessageBoxFromOtherThreadEvent4 += FireShowMessageBox4;

			BLManager.OnClipboardActionExecute += HandleExecuteClipboardAction;

			mainWindowController.OnWindowFinishedLoading += WindowFinishedLoading;
			mainWindowController.OnModalWindowFinishedLoading += ModalWindowFinishedLoading;
			mainWindowController.OnAllWindowsFinishedLoading += AllWindowsFinishedLoading;

			if(activationDetector == null)
			{
				activationDetector = new ApplicationActivationDetector();
				activationDetector.OnActivateApplicationProfileRequest += MainWindowController.ApplicationSelectedWithProfile;
			}
		}

		/// <summary>
		/// Returning false keeps the app running in the status bar after its last window closes.
		/// </summary>
		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return false;
		}

		protected void FireSkinChangeRequest(SkinRequestEnum skin)
		{
			BeginInvokeOnMainThread(() => {
				Utilities.SystemOutput.WriteLine("FireSkinChangeRequest");
			});
		}

		/// <summary>
		/// Queued on the main thread because CheckIfDevicesConnected calls into the window
		/// controller.
		/// </summary>
		protected void FireReloadDeviceList()
		{
			BeginInvokeOnMainThread(() => {
				Utilities.SystemOutput.WriteLine("FireReloadDeviceList");
				CheckIfDevicesConnected();
				Utilities.SystemOutput.WriteLine("End FireReloadDeviceList");
			});
		}

		protected void FireTrayIconChange(string message, TrayIconStatus status)
		{
			// NoChange returns early, so neither the icon nor the menu changes.
			if(status == TrayIconStatus.NoChange)
			{
				return;
			}

			SetStatusImageForStatusOnMainThread(status);
		}

		/// <summary>
		/// OldEngineIsRunning empties the menu, and every other status restores it. For example,
		/// EngineIdle gives a green border with the full menu.
		/// </summary>
		private void SetStatusImageForStatusOnMainThread(TrayIconStatus status)
		{
			this.BeginInvokeOnMainThread (() => {
				Utilities.SystemOutput.WriteLine("Changing tray icon image for status: " + status);
				SetStatusImageForStatus(status);
				if(status != TrayIconStatus.NoChange)
				{
					SetMenuItemsEnabled(status == TrayIconStatus.OldEngineIsRunning ? false : true);
				}
			});
		}

		/// <summary>
		/// Requires statusItem, which AwakeFromNib creates.
		/// </summary>
		private void SetStatusImageForStatus(TrayIconStatus status)
		{
			statusImage = PrepareIconImage(status);
			statusItem.Image = statusImage;
		}

		private bool IsValid(string command)
		{
			// Only the exact empty string is rejected; whitespace-only commands pass.
			return command != "";
		}

		private string EscapePath(string fullTemp)
		{
			// Puts a backslash before each space, for example "/tmp/a b" becomes "/tmp/a\ b", so
			// the path is one argument to chmod and sh.
			return fullTemp.Replace(" ", "\\ ");
		}

		/// <summary>
		/// Writes a shebang line plus the command to a temp file and marks it executable
		/// synchronously. It then runs the file with /bin/sh on a new thread, so the caller returns
		/// without waiting.
		/// </summary>
		private void MakeScriptAndRun(string command)
		{
			var tempPath = Path.GetTempPath();
			var tempFileName = Path.GetTempFileName();
			// GetTempFileName returns an absolute path, so Combine yields that path unchanged.
			var fullTemp = Path.Combine(tempPath, tempFileName);
			using(StreamWriter tempWriter = new StreamWriter(File.OpenWrite(fullTemp)))
			{
				tempWriter.WriteLine("#!/bin/sh");
				tempWriter.WriteLine(command);
				tempWriter.Flush();
			}
			var chmodProcess = Process.Start("chmod", "0755 " + EscapePath(fullTemp));
			chmodProcess.WaitForExit();

			{
				var thread = Utilities.ThreadFactory.CreateThread(delegate {
					var scriptProcess = Process.Start("/bin/sh", EscapePath(fullTemp));
					// After at most 20000 ms the file is deleted whether or not the script has
					// finished, and a failed delete is ignored.
					scriptProcess.WaitForExit(20000);
					try
					{
						File.Delete(fullTemp);
					}
					catch
					{
					}
				});
				thread.Start();
			}
		}

		/// <summary>
		/// Tries four launch methods in order, each reached when the previous throws. First comes
		/// `open` with the command as argument, where a non-zero exit is turned into a throw. Then
		/// the command is started directly, then run through /bin/sh, then as a temp script. The sh
		/// step counts a non-zero exit as failure only if sh exits within 20 s. If all four fail,
		/// the command is logged. The first steps block the calling thread.
		/// </summary>
		private void FireExecuteExternalAction(string command)
		{
			if(!IsValid(command))
			{
				return;
			}
			try
			{
				var openProcess = Process.Start("open", command);
				openProcess.WaitForExit();
				if(openProcess.ExitCode != 0)
				{
					throw new InvalidOperationException(String.Format("open exited with code {0}", openProcess.ExitCode));
				}
			}
			catch
			{
				try
				{
					Process.Start(command);
				}
				catch
				{
					try
					{
						var shProcess = Process.Start("/bin/sh", command);
						if(shProcess.WaitForExit(20000) && shProcess.ExitCode != 0)
						{
							throw new InvalidOperationException(String.Format("sh exited with code {0}", shProcess.ExitCode));
						}
					}
					catch
					{
						try
						{
							MakeScriptAndRun(command);
						}
						catch
						{
							Utilities.LogWriter.LogSystem(String.Format("Failed to run:{0}", command));
						}
					}
				}
			}
		}

		/// <summary>
		/// False when ComsManager is null, otherwise the bus driver state it reports.
		/// </summary>
		private static bool DriverIsConnected()
		{
			if(BLManager.ComsManager == null)
			{
				return false;
			}
			return BLManager.ComsManager.BusDriverState;
		}

		private static void FireShutdownApp()
		{
			// The confirmation is asked only while the driver is connected, and any answer but Yes
			// cancels. With no driver, the app quits without asking.
			if(DriverIsConnected() && FireShowMessageBox2(new Localization.LString("53c25c16-557a-4bec-af18-38a4d2c2022e", "If you quit the SteelSeries Engine the extended functionality like profiles and macros (with the exception of on-board profiles for certain devices) will stop working. Are you sure you want to proceed?").Translated, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Warning) != WPFMessageBoxResult.Yes)
			{
				return;
			}

			// Termination is queued on the main thread.
			NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
				NSApplication.SharedApplication.Terminate (NSApplication.SharedApplication);
			});
		}

		private static WPFMessageBoxResult FireShowMessageBox1(String message)
		{
			// Fixed to Yes/No/Cancel buttons with a question icon.
			return FireShowMessageBox2(message, WPFMessageBoxButtons.YesNoCancel, WPFMessageBoxImage.Question);
		}

		private static WPFMessageBoxResult FireShowMessageBox2(String message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
		{
			// The title is translated twice: the inner translation becomes the default text of an
			// outer LString with the same key.
			return GlobalUIController.Instance.ShowMessageBox(new Localization.LString("0a2bbf57-afe8-40b3-b220-816d5e0ad5c6", new Localization.LString("0a2bbf57-afe8-40b3-b220-816d5e0ad5c6", "SteelSeries Engine").Translated).Translated, message, buttons, image);
		}

		private static WPFMessageBoxResult FireShowMessageBox3(String message, Int32 button, Int32 image)
		{
			// The integers are cast to the enums unchecked, so values outside the defined members
			// are passed through.
			return FireShowMessageBox2(message, (WPFMessageBoxButtons)button, (WPFMessageBoxImage)image);
		}

		private static IxreRia.WPFMessageBoxComboResult FireShowMessageBox4(String message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image, bool showCheckbox)
		{
			return GlobalUIController.Instance.ShowMessageBox(new Localization.LString("0a2bbf57-afe8-40b3-b220-816d5e0ad5c6", new Localization.LString("0a2bbf57-afe8-40b3-b220-816d5e0ad5c6", "SteelSeries Engine").Translated).Translated, message, buttons, image, showCheckbox);
		}

		#region Events
		/// <summary>
		/// With one or more connected devices the controller is told a compatible device is
		/// connected, otherwise that none is. The skin is then refreshed outside the autorelease
		/// pool. Needs mainWindowController from FinishedLaunching.
		/// </summary>
		public void CheckIfDevicesConnected()
		{
			using(var NSPool = new NSAutoreleasePool())
			{

				if(BLManager.ConnectedDevices.Count > 0)
				{
					Utilities.SystemOutput.WriteLine("Calling CompatibleDeviceConnected");
					mainWindowController.CompatibleDeviceConnected();
				}
				else
				{
					Utilities.SystemOutput.WriteLine("Calling NoDeviceConnected");
					mainWindowController.NoDeviceConnected();
				}
			}
			SkinsController.UpdateSkinFromDeviceList();
		}
		#endregion

		/// <summary>
		/// Maps each NSObject to its ToString, keeping the order of the input.
		/// </summary>
		static string[] Convert(NSObject[] languages)
		{
			var res = new List<string>();
			foreach(var l in languages)
			{
				res.Add(l.ToString());
			}
			return res.ToArray();
		}

		static void cb()
		{
			Utilities.SystemOutput.WriteLine("FireSkinChangeRequest");
		}

		/// <summary>
		/// The status item's width comes from the icon width, and it starts with the black icon and
		/// an empty menu. A saved language wins; otherwise the AppleLanguages preference list is
		/// used. The locale SetCurrentLocale settles on is written back to the settings, and its
		/// translations are loaded. LanguageChanged is hooked before that load.
		/// </summary>
		public override void AwakeFromNib()
		{
			statusImage = PrepareIconImage(TrayIconStatus.OldEngineIsRunning);
			statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(statusImage.Size.Width);
			statusItem.Image = statusImage;
			statusItem.HighlightMode = true;
			statusItem.Menu = extraMenu;

			this.SetMenuItemsEnabled(false);

			Localization.Translator.LanguageChanged += HandleLanguageChanged;
			var currentLocale = IxreRia.Utils.UserSettings.Language;
			if (String.IsNullOrEmpty (currentLocale)) {
				var languages = NSUserDefaults.StandardUserDefaults.ArrayForKey ("AppleLanguages");

				Localization.LanguageFilesUtils.SetCurrentLocale (Convert (languages));
			} else {
				Localization.LanguageFilesUtils.SetCurrentLocale (new [] {currentLocale});
			}
			IxreRia.Utils.UserSettings.Language = Localization.LanguageFilesUtils.GetCurrentLocale ();
			Localization.Translator.SetTranslations (Localization.LanguageFilesUtils.LoadLanguage (IxreRia.Utils.UserSettings.Language));
		}

		/// <summary>
		/// Retitles the six status-menu items with their translated text; each outlet must be
		/// connected.
		/// </summary>
		void HandleLanguageChanged(object sender, EventArgs e)
		{
			open.AttributedTitle = new NSAttributedString (new Localization.LString("80c389e9-d8fd-4c6f-a09e-4fb4ebd0b655", "Open SteelSeries Engine").Translated);
			about.AttributedTitle = new NSAttributedString (new Localization.LString("5c9ae892-fd7f-4fba-8ebb-e25921bdd258", "About").Translated);
			quit.AttributedTitle = new NSAttributedString (new Localization.LString("b09c29f9-00ac-4e63-b157-fc8f9700ebd2", "Exit").Translated);
			settings.AttributedTitle = new NSAttributedString (new Localization.LString ("3397e55d-bdec-4370-94f1-12a5b0170bb9", "Settings").Translated);
			fwupdate.AttributedTitle = new NSAttributedString (new Localization.LString ("6c6ca60e-f9f3-43b7-a145-5f027691cd37", "Launch SteelSeries Firmware Update Tool").Translated);
			appupdate.AttributedTitle = new NSAttributedString (new Localization.LString ("3ffdb42c-1e40-486d-91e9-f3fce0e848b0", "Check for updates").Translated);
		}

		/// <summary>
		/// NoChange returns the current image, and a cached status returns its stored image.
		/// Otherwise it loads "tray icon.png" from the bundle's Images folder and strokes two
		/// rounded rectangles with radius 3 in the status colour. For a 16x16 icon these are
		/// (0,0,16,16) and (1,1,14,14). The result is cached per status.
		/// </summary>
		private NSImage PrepareIconImage(TrayIconStatus status)
		{
			if(status == TrayIconStatus.NoChange)
			{
				return statusImage;
			}

			if(statusToImage.ContainsKey(status))
			{
				return statusToImage[status];
			}

			var image = new NSImage(NSBundle.MainBundle.PathForResource("tray icon", "png", "Images", ""));
			image.LockFocus();

			var strokeColor = GetTrayIconColorByStatus(status);

			strokeColor.Set();

			var path = new NSBezierPath();
			path.AppendPathWithRoundedRect(new RectangleF(PointF.Empty, image.Size), 3, 3);
			path.AppendPathWithRoundedRect(new RectangleF(new PointF(1,1), new SizeF(image.Size.Width-2, image.Size.Height-2)), 3, 3);
			path.Stroke();

			image.UnlockFocus();

			statusToImage[status] = image;
			return image;
		}

		NSColor GetTrayIconColorByStatus(TrayIconStatus status)
		{
			switch(status)
			{
			case TrayIconStatus.EngineIdle:
				return NSColor.Green;
			case TrayIconStatus.DriverDoesNotWork:
				return NSColor.Red;
			case TrayIconStatus.UsingWPF:
				return NSColor.Yellow;
			case TrayIconStatus.OldEngineIsRunning:
				return NSColor.Black;
			default:
				// Unlisted statuses fall back to the DriverDoesNotWork colour, red.
				return GetTrayIconColorByStatus(TrayIconStatus.DriverDoesNotWork);
			}
		}

		#region Actions
		/// <summary>
		/// Menu actions; the selector strings must match the actions wired in the nib.
		/// </summary>
		[Action ("restoreWindow:")]
		void restoreWindow(NSObject sender)
		{
			mainWindowController.RestoreWindow();
		}

		[Action ("terminateApplication:")]
		void terminateApplication(NSObject sender)
		{
			// Quitting is routed through BLManager rather than terminating here.
			BLManager.FireShutdown();
		}

		[Action ("aboutBox:")]
		void aboutBox(NSObject sender)
		{
			mainWindowController.ShowAboutBox();
		}

		[Action ("appUpdate:")]
		void appUpdate(NSObject sender)
		{
			UpdateController.Instance.ForceVersionCheck (true);
		}

		[Action ("settingsDialog:")]
		void settingsDialog(NSObject sender)
		{
			mainWindowController.ShowSettingsDialog();
		}

		[Action ("fwUpdate:")]
		void fwUpdate(NSObject sender)
		{
			// Opens the updater bundle with `open`; a failure to start is silently ignored.
			try
			{
				Process.Start("open", SSEFixApp);
			}
			catch
			{
			}
		}
		#endregion

		#region Outlets
		[Outlet] NSMenu extraMenu { get; set; }
		[Outlet] NSMenuItem open { get; set; }
		[Outlet] NSMenuItem settings { get; set; }
		[Outlet] NSMenuItem about { get; set; }
		[Outlet] NSMenuItem quit { get; set; }
		[Outlet] NSMenuItem fwupdate { get; set; }
		[Outlet] NSMenuItem appupdate { get; set; }

		/// <summary>
		/// Disposes each connected outlet and clears its reference; null outlets are skipped.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (extraMenu != null) {
				extraMenu.Dispose ();
				extraMenu = null;
			}
			if (open != null) {
				open.Dispose ();
				open = null;
			}
			if (settings != null) {
				settings.Dispose ();
				settings = null;
			}
			if (about != null) {
				about.Dispose ();
				about = null;
			}
			if (quit != null) {
				quit.Dispose ();
				quit = null;
			}
			if (fwupdate != null) {
				fwupdate.Dispose ();
				fwupdate = null;
			}
			if (appupdate != null) {
				appupdate.Dispose ();
				appupdate = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Forwards each WebKit DOM event to the wrapped EventHandler with a null sender and the event
	/// in DomEventHandlerArgs. A null handler makes events no-ops.
	/// </summary>
	public class DomEventRedirect : DomEventListener
	{
		EventHandler eventHandler;

		public DomEventRedirect (EventHandler eventHandler)
		{
			this.eventHandler = eventHandler;
		}

		public override void HandleEvent (DomEvent domEvent)
		{
			if (eventHandler != null) {
				eventHandler (null, new DomEventHandlerArgs (domEvent));
			}
		}
	}

	/// <summary>
	/// Carries one DomEvent, exposed read-only through Ev.
	/// </summary>
	public class DomEventHandlerArgs : EventArgs
	{
		DomEvent ev;
		public DomEventHandlerArgs (DomEvent ev)
		{
			this.ev = ev;
		}
		public DomEvent Ev {
			get { return ev; }
		}
	}

	/// <summary>
	/// A nib-registered NSView whose Initialize and DrawRect are empty, so it draws nothing itself.
	/// </summary>
	[Register ("MainWindowView")]
	public class MainWindowView : NSView
	{
		public MainWindowView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public MainWindowView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void DrawRect (RectangleF dirtyRect)
		{
		}
	}
}
