/*
 * Runs the main application window, whose interface is an HTML page from the current skin shown in
 * a WebKit WebView, and ties it to the modal, advanced-editor and settings windows. AwakeFromNib
 * wires the outlet windows and the skin, drag-drop and update events, then calls LoadHtml, which
 * polls until the skin page is the live document and hands it to BindDOM. Four loading flags are
 * set by the main bind and by each secondary window's finished-loading event; when all four are
 * set, the page's beforeShowEvent() runs and OnAllWindowsFinishedLoading fires. A skin change
 * clears the flags, unregisters cached controls and reloads the page. Exported methods are
 * reachable from page JavaScript through the key SSEMainWindowController, and login-item state is
 * read and changed by running osascript.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using MonoMac.ObjCRuntime;
using System.Drawing;
using RenmeRia.HtmlControls;
using IxreRia.BLManager.Entities;
using IxreRia.Utils;
using IxreRia.BLManager;
using System.Collections.Generic;
using Localization;
using RenmeRia.Controllers.index;

namespace RenmeRia
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name so the XIB can create it
	/// and connect its outlets.
	/// </summary>
	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		/// <summary>
		/// Each -e is one AppleScript line passed to osascript; the script prints 1 when a login
		/// item named RenmeRia exists and 0 otherwise, and CheckLoginItemExistsApplescript reads
		/// that output.
		/// </summary>
		private const string checkLoginItemAppleScript = "-e 'tell application \"System Events\"' -e 'get the name of every login item' -e 'if login item \"RenmeRia\" exists then' -e 'return 1' -e 'else' -e 'return 0' -e 'end if' -e 'end tell'";
		/// <summary>
		/// Adds a visible login item pointing at the fixed application path under /Applications.
		/// </summary>
		private const string addLoginItemAppleScript = "-e 'tell application \"System Events\" to make login item at end with properties {path:\"/Applications/RenmeRia/RenmeRia.app\", hidden:false}'";
		/// <summary>
		/// Deletes the login item by the same name the check script looks for.
		/// </summary>
		private const string deleteLoginItemAppleScript = "-e 'tell application \"System Events\" to delete login item \"RenmeRia\"'";

		/// <summary>
		/// Wrapper around the page body; it stays null until BindDOM succeeds, which is why
		/// OnMainWindowSizeChanges checks it before use.
		/// </summary>
		private MainWindowBody mainWindow;
		/// <summary>
		/// One flag per window; CheckIfAllFinishedLoading acts only once all four are true, and
		/// ResetAllFinishedLoading clears them before a skin reload.
		/// </summary>
		private bool mainFinishedLoading = false;
		private bool modalFinishedLoading = false;
		private bool settingsFinishedLoading = false;
		private bool advancedFinishedLoading = false;

		#region Public events
		/// <summary>
		/// Raised after the main page has been bound, following the all-loaded check.
		/// </summary>
		public event EventHandler OnWindowFinishedLoading;
		public event EventHandler OnModalWindowFinishedLoading;
		/// <summary>
		/// Raised at most once per time the last flag is set, right after the page's
		/// beforeShowEvent() has run.
		/// </summary>
		public event EventHandler OnAllWindowsFinishedLoading;
		#endregion

		#region Private helpers
		/// <summary>
		/// Starts osascript and returns at once without waiting or reading output, so the
		/// login-item change can finish after this method returns.
		/// </summary>
		private void RunAppleScript(string script)
		{
			Process.Start("osascript", String.Format("{0}", script));
		}

		/// <summary>
		/// Runs the check script synchronously; UseShellExecute must be false for standard output
		/// to be redirected. Output is read to the end before WaitForExit, so a full pipe cannot
		/// stall the child before it exits.
		/// </summary>
		private static string RunAppleScriptGetStdout()
		{
			ProcessStartInfo pInfo = new ProcessStartInfo("osascript", checkLoginItemAppleScript);
			pInfo.UseShellExecute = false;
			pInfo.RedirectStandardOutput = true;

			Process p = Process.Start(pInfo);
			string result = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return result;
		}

		/// <summary>
		/// Treats any output containing "1" as present, so "1\n" gives true and "0\n" gives false.
		/// </summary>
		private bool CheckLoginItemExistsApplescript()
		{
			string res = RunAppleScriptGetStdout();
			if (res.Contains("1"))
				return true;
			else
				return false;
		}
		#endregion

		#region public methods
		/// <summary>
		/// Picks the skin to preselect in three steps: the built-in default name, replaced by the
		/// stored last skin when there is one, then replaced by the first available skin when the
		/// choice is not in the list. For example, a stored "X" with available ["A","B"] becomes
		/// "A"; an empty list leaves the choice unchanged. Only a Save result applies anything;
		/// every other result leaves settings untouched.
		/// </summary>
		public void ShowSettingsDialog()
		{
			string skin = "Diablo III Skin";
			bool loginStatus = false;
			string currentLanguage = IxreRia.Utils.UserSettings.Language;
			List<string> possibleSkins = SkinsController.GetAvailableSkinsDB();
			string currentSkin = IxreRia.Utils.UserSettings.LastSelectedSkin;
			if (currentSkin != null)
				skin = currentSkin;
			if (!possibleSkins.Contains(skin) && (possibleSkins.Count > 0))
				skin = possibleSkins[0];
			// The current login-item state comes from the system, not from stored settings, so the
			// checkbox matches reality even if it was changed outside the app.
			loginStatus = CheckLoginItemExistsApplescript();
			bool oldLoginStatus = loginStatus;
			// The dialog may rewrite all three ref values; oldLoginStatus keeps the value from
			// before the dialog so the login item is only touched when the user changed it.
			switch (settingsWindow.ShowSettingsGetRez(ref skin, ref currentLanguage,ref loginStatus))
			{
				case IxreRia.WPFMessageBoxResult.Save:
					if (oldLoginStatus != loginStatus)
					{
						if (loginStatus)
						{
							RunAppleScript(addLoginItemAppleScript);
						}
						else
						{
							RunAppleScript(deleteLoginItemAppleScript);
						}
					}
					// The language must be stored first because LoadLanguage reads it back from
					// UserSettings on the next line.
					IxreRia.Utils.UserSettings.Language = currentLanguage;
					Localization.Translator.SetTranslations(Localization.LanguageFilesUtils.LoadLanguage(IxreRia.Utils.UserSettings.Language));
					IxreRia.Utils.UserSettings.LastSelectedSkin = skin;
					// The skin is applied before it is saved to the database.
					SkinsController.SetSkinByName(skin,true);
					SkinsController.SaveCurrentSkinToDB();
				break;
			}
	}

		/// <summary>
		/// Returns early when the same profile is already selected, so reselecting it does not
		/// rebuild it; otherwise builds a MasterProfile for the id and the current device, which
		/// requires Device to be set.
		/// </summary>
		public static void ApplicationSelectedWithProfile(Guid profileID)
		{
			if ((EventController.Instance.Profile != null) && (EventController.Instance.Profile.ID == profileID))
				return;
			MasterProfile newProfile = new MasterProfile(profileID, EventController.Instance.Device.ID);
			EventController.Instance.Profile = newProfile;
		}

		/// <summary>
		/// mainWindow is only assigned in BindDOM, so this needs the page to be bound first.
		/// </summary>
		public void SetContentsVisible(bool visible)
		{
			mainWindow.SetContentsVisible(visible);
		}

		public void NoDeviceConnected()
		{
			SetContentsVisible(visible: false);
		}

		public void CompatibleDeviceConnected()
		{
			// The device list is refreshed before the contents are made visible.
			EventController.Instance.RaiseDeviceListChanged();
			SetContentsVisible(true);
		}
		#endregion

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
		private void Initialize ()
		{
		}
		#endregion

		/// <summary>
		/// DOM listener that logs each event it receives through NSLogWrapper.
		/// </summary>
		private class JSErrorExceptionHandler : DomEventListener
		{
			public JSErrorExceptionHandler()
			{

			}
			public override void HandleEvent(DomEvent domEvent)
			{
				NSLogWrapper.Log(domEvent);
			}
		}
		/// <summary>
		/// Does nothing unless MainClass.HtmlButtonEnabled; otherwise switches to the main thread
		/// and sets the display style of the element with id dumpHtmlButton. Any exception is
		/// swallowed, so a page without that element leaves the button hidden with no error.
		/// </summary>
		public void ShowHTMLButton()
		{
			if (MainClass.HtmlButtonEnabled)
			{
				BeginInvokeOnMainThread(() =>
				{
					try
					{
						HtmlUtils.SetStringAttributeValueJSByID(mainWebView.MainFrameDocument.DocumentElement, "dumpHtmlButton", "style.display", "inline-block");
					}
					catch(Exception)
					{

					}
				});
			}
		}
		
		/// <summary>
		/// The flag is set and the all-loaded check runs before OnWindowFinishedLoading is raised,
		/// so when the main page finishes last, beforeShowEvent() and OnAllWindowsFinishedLoading
		/// come before this event.
		/// </summary>
		public void SetMainWindowFinishedLoading()
		{
			mainFinishedLoading = true;
			CheckIfAllFinishedLoading();
			if (OnWindowFinishedLoading != null)
				OnWindowFinishedLoading(this, EventArgs.Empty);

		}

		/// <summary>
		/// Runs inside an autorelease pool so native objects created while wrapping the DOM are
		/// released when the bind ends. The title-bar handlers are attached before BindControl, and
		/// the main-loaded flag is set only after binding succeeds.
		/// </summary>
		private void BindDOM(DomDocument document)
		{
			using (var pool = new NSAutoreleasePool())
			{
				try
				{
					mainWindow = new MainWindowBody(document.body);
					mainWindow.MaximizeButtonClicked += HandleMainWindowMaximizeButtonClicked;
					mainWindow.CloseButtonClicked += HandleMainWindowCloseButtonClicked;
					mainWindow.MinimizeButtonClicked += HandleMainWindowMinimizeButtonClicked;
					mainWindow.BindControl(document);
					ShowHTMLButton();
					SetMainWindowFinishedLoading();
					SkinsController.BeforeSkinChanged += HandleSkinsControllerBeforeSkinChanged;
				}
				catch (Exception e)
				{
					// Any exception during binding shows the exception text in an alert; if it
					// happens before SetMainWindowFinishedLoading, the main flag stays false and
					// the all-loaded events never fire for this load.
					ShowMessageBox(new LString("ed637259-43b1-4975-a4c2-3f3fae710339", "Crash During Browser Bind").Translated, e.ToString());
				}
				finally
				{
				}
			}
		}


		public void ResetAllFinishedLoading()
		{
			mainFinishedLoading = false;
			modalFinishedLoading = false;
			settingsFinishedLoading = false;
			advancedFinishedLoading = false;
		}

		/// <summary>
		/// Calls the beforeShowEvent() function that the skin page must define; only
		/// CheckIfAllFinishedLoading calls this.
		/// </summary>
		public void FireBrowserBeforeShow()
		{
			mainWebView.WindowScriptObject.EvaluateWebScript("beforeShowEvent()");
		}
		
		/// <summary>
		/// Returns at the first unset flag: with main and modal done but settings not, nothing
		/// happens. If a handler sets its flag again while all four are true, the events fire
		/// again.
		/// </summary>
		public void CheckIfAllFinishedLoading()
		{
			if (!mainFinishedLoading) return;
			if (!modalFinishedLoading) return;
			if (!settingsFinishedLoading) return;
			if (!advancedFinishedLoading) return;
			FireBrowserBeforeShow();
			if (OnAllWindowsFinishedLoading != null)
				OnAllWindowsFinishedLoading(this, EventArgs.Empty);
		}

		/// <summary>
		/// Static alert with a single OK button; RunModal blocks until it is dismissed.
		/// </summary>
		public static void ShowMessageBox(string title, string message)
		{
			NSAlert alert = new NSAlert();
			alert.AddButton("OK");
			alert.MessageText = title;
			alert.InformativeText = message;
			alert.RunModal();
		}

		/// <summary>
		/// Reacts to drag-state changes: the body cursor is "move" while dragging and "default"
		/// otherwise, and each button gets its own cursor from GetCursorText. Button writes are
		/// queued on the calling thread, then the body style and the commit of the queued writes
		/// run together on the main thread.
		/// </summary>
		private void HandleStateChange (object sender, EventArgs ea)
		{
			bool dragging = EventController.Instance.DragDrop.DragState == DragDropController.DragDropState.Dragging;
			KeyValuePair<string, string> body_cursor = new KeyValuePair<string, string>("style.cursor", "default");
			if (dragging)
				body_cursor = new KeyValuePair<string, string>("style.cursor", "move");
			List<HtmlControls.Button> buttons = mainWindow.GetChildControlsList<HtmlControls.Button>("Button", true);
			HtmlUtils.BeginSetStringAttributeValueJSByID();
			foreach (var oneButton in buttons)
			{
				HtmlUtils.AddSetStringAttributeValueJSByID(oneButton.Id, "style.cursor", oneButton.GetCursorText(dragging));
			}

			mainWebView.BeginInvokeOnMainThread(() =>
			{
				using (var pool = new NSAutoreleasePool())
				{
					HtmlUtils.SetStringAttributeValueJS(mainWebView.MainFrameDocument.DocumentElement, "body", body_cursor.Key, body_cursor.Value);
					HtmlUtils.CommitStringAttributeValueJSByID(mainWebView.MainFrameDocument.DocumentElement);
				}
			});

			Utilities.SystemOutput.WriteLine("Cursor:{0}", dragging);
		}

		/// <summary>
		/// The target mapping always becomes dirty; the action is only flagged dirty when it is not
		/// Fresh.
		/// </summary>
		private void CopyActionTo(IxreRia.BLManager.Entities.Action mouseDownAction, Mapping mouseUpMapping)
		{
			mouseUpMapping.Action = mouseDownAction;
			if (mouseDownAction.State != ActionStateEnum.Fresh)
				mouseDownAction.IsDirty = true;
			mouseUpMapping.IsDirty = true;
		}

		/// <summary>
		/// With no drop target nothing happens. Dropping onto an empty slot copies the dragged
		/// action there, and dropping onto an occupied slot swaps the two actions. Afterwards the
		/// edit is recorded, save/cancel is enabled and the macro editor is opened on the target.
		/// </summary>
		private void HandleDragDrop (object sender, DragDropController.DropEventArgs e)
		{
			if (e.MouseUpMapping == null) return;
			if (e.MouseDownMapping == null)
			{
				CopyActionTo(e.MouseDownAction, e.MouseUpMapping);
			}
			else
			{
				CopyActionTo(e.MouseDownAction, e.MouseUpMapping);
				CopyActionTo(e.MouseUpAction, e.MouseDownMapping);
			}
			EventController.Instance.EditedActions = true;
			EventController.Instance.SetEnableSaveCancelState(true);
			var mapping = e.MouseUpMapping;
			EventController.Instance.Mapping = null;
			//force reselect mapping to reload macroeditor
			var profileAction = (ProfileAction)mapping.Action;
			EventController.Instance.Mapping = mapping;

			// A Fresh action is replaced by a clone with a new ID before being handed to the
			// editor, so the editor works on a copy; the action-list event still receives the
			// action stored in the mapping.
			if (profileAction.State == ActionStateEnum.Fresh)
			{
				var newAction = profileAction.Clone() as ProfileAction;
				newAction.IsFresh = true;
				newAction.State = ActionStateEnum.Fresh;
				newAction.ID = Guid.NewGuid();
				profileAction = newAction;
			}
			EventController.Instance.Action = profileAction;
			EventController.Instance.RaiseActionListChanged(mapping.Action);
			EventController.Instance.RaiseOpenMacroEditor();
		}
		
		public void HandleModalWindowFinishedLoading(object sender, EventArgs e)
		{
			modalFinishedLoading = true;
			CheckIfAllFinishedLoading();
			if (OnModalWindowFinishedLoading != null)
				OnModalWindowFinishedLoading(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sends the window height to the page's set_all_center_panel_height function and raises
		/// the size-changed event with that height. The news button shows only when the width is
		/// above 1146: 1146 hides it and 1147 shows it. Before the page is bound, only the log line
		/// runs.
		/// </summary>
		void OnMainWindowSizeChanges (object sender, EventArgs e)
		{
			float currentHeight;
			currentHeight = (float)this.Window.Frame.Height;
			float currentWidth = (float)this.Window.Frame.Width;
			if (mainWindow != null)
			{
				string setCurrentHeightCmd = String.Format("set_all_center_panel_height({0})",currentHeight);
				mainWebView.MainFrameDocument.EvaluateWebScript(setCurrentHeightCmd);
				var newsButtonVisible = (currentWidth > 1146f);
				BeginInvokeOnMainThread(() => {
					mainWindow.SetNewsButtonVisible(newsButtonVisible);
				});
				EventController.Instance.RaiseOnWindowControllerSizeChanged(new ControllerSizeChangedEventArgs(currentHeight));
			}
			Utilities.SystemOutput.WriteLine("WinHeight:{0}",currentHeight);
		}
		
		public void HandleAdvancedEditorWindowFinishedLoading(object sender, EventArgs e)
		{
			advancedFinishedLoading = true;
			CheckIfAllFinishedLoading();
		}
		
		public void HandleSettingsWindowFinishedLoading(object sender, EventArgs e)
		{
			settingsFinishedLoading = true;
			CheckIfAllFinishedLoading();
		}

		/// <summary>
		/// Kept so a later LoadHtml can detach the previous FinishedLoad handler before attaching a
		/// new one; _LockObject serializes readiness checks, and _BindDom makes the bind happen
		/// once per load.
		/// </summary>
		private EventHandler<WebFrameEventArgs> checkPostLoad;
		private object _LockObject = new object();
		private bool _BindDom = false;

		/// <summary>
		/// Navigates to about:blank first to drop the current document, then builds a readiness
		/// check, attaches it to FinishedLoad and queues the real load of the skin's index.html on
		/// the main thread. A check fired by FinishedLoad, or re-queued by a previous check, binds
		/// the page once it is really current.
		/// </summary>
		public void LoadHtml()
		{
			mainWebView.MainFrame.LoadRequest(NSUrlRequest.FromUrl(NSUrl.FromString("about:blank")));

			
			// Captured by the closure, so the count of failed checks starts at zero for each
			// LoadHtml call.
			int nrNotReady = 0;
			var htmlPath = SkinsController.GetSkinFilePath("index.html");
			var uri = new Uri(htmlPath);
			var pathUri= new NSUrl(htmlPath);
			
			if (checkPostLoad != null)
				mainWebView.FinishedLoad -= checkPostLoad;

			_BindDom = false;
			NSAction invokePostLoadCheck = null;
			// Declared as null first so the lambda can refer to itself when it re-queues.
			invokePostLoadCheck = () =>
			{
				lock (_LockObject)
				{
					if (_BindDom)
						return;

					var document = mainWebView.MainFrameDocument;

					// Not ready when there is no document, no body, or the document still belongs
					// to another URL such as about:blank, judged by comparing BaseURI to the file
					// URI's AbsoluteUri.
					if (document == null || document.body == null || document.BaseURI != uri.AbsoluteUri)
					{
						nrNotReady++;
						Utilities.SystemOutput.WriteLine("Not ready: {0}", nrNotReady);
						// Failed checks 1 to 999 re-queue; check 1000 reissues the load instead,
						// and the next check then comes from FinishedLoad.
						if (nrNotReady % 1000 == 0) //if taking too long, try calling it once again :(
						{
							mainWebView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath)));			
						}
						else
						{
							// Re-queuing on the main thread turns the check into a polling loop
							// that yields to the run loop between tries.
							NSApplication.SharedApplication.BeginInvokeOnMainThread(invokePostLoadCheck);
						}
					}
					else
					{
						var cssPath = Path.Combine(NSBundle.MainBundle.ResourcePath, SkinsController.CurrentSkinCSS);
						string baseUrl = String.Format("file://{0}", Path.GetDirectoryName(cssPath));
						string js = CSSImagePreloader.GenerateJSCode(cssPath, baseUrl);
						Utilities.SystemOutput.WriteLine("Bind");
						// Set before BindDOM, so a FinishedLoad arriving during the bind returns
						// early; it stays set even if the bind fails.
						_BindDom = true;
						BindDOM(document);
						document.EvaluateWebScript(js);
						// Registers this object again on the script object of the newly loaded
						// page so its exported methods stay reachable.
						mainWebView.WindowScriptObject.SetValueForKey(this, new NSString("SSEMainWindowController"));
					}
				} //lock
			};
			checkPostLoad = (sender, e) =>
			{
				invokePostLoadCheck();
			};

			mainWebView.FinishedLoad += checkPostLoad;


			// The file check comes after the handler is attached, so the handler stays attached
			// when this throws.
			if (!File.Exists(htmlPath))
			{
				throw new Exception(new LString("c8dd1089-d618-4007-9fab-b49f84a44587", "Main interface file not found").Translated);
			}

			NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
			{
				Utilities.SystemOutput.WriteLine("Start application load");
				mainWebView.MainFrame.LoadRequest(new NSUrlRequest(pathUri));
			});
		}

		/// <summary>
		/// Saves the profile, hides a visible window and remembers to show it again, clears the
		/// loading flags, and unregisters cached controls so the reloaded page can register fresh
		/// ones.
		/// </summary>
		public void HandleBeforeSkinChanged(object sender, EventArgs e)
		{
			EventController.Instance.SaveProfile(false);
			if (Window.IsVisible == true)
			{
				Window.IsVisible = false;
				reshowWindow = true;
			}
			
			ResetAllFinishedLoading();

			ClearAndUregisterControls();
		}

		/// <summary>
		/// Controls that implement IEventsUser drop their event subscriptions before the whole
		/// cache is cleared.
		/// </summary>
		public static void ClearAndUregisterControls()
		{
			foreach (HtmlControls.Control control in ControlCache.Instance.GetControls())
			{
				var controlWithEventRegistered = control as IEventsUser;
				if (controlWithEventRegistered != null)
					controlWithEventRegistered.UnregisterEvents();
			}
			ControlCache.Instance.ClearControls();
		}

		private bool reshowWindow = false;

		/// <summary>
		/// Shows the window again only when HandleBeforeSkinChanged was the one that hid it.
		/// </summary>
		public void HandleAfterSkinChanged(object sender, EventArgs e)
		{
			EventController.Instance.RaiseAllChanged();
			if (reshowWindow)
			{
				Window.IsVisible = true;
				reshowWindow = false;
			}
		}

		/// <summary>
		/// True until the first RestoreWindow or any update-check result, so at most one forced
		/// version check comes from RestoreWindow.
		/// </summary>
		private bool _FirstRestoreWindow = true;

		/// <summary>
		/// Outlets are connected by the time this runs, so all wiring happens here. The window
		/// starts hidden, and LoadHtml runs last so the loading handlers are in place before any
		/// load event can arrive.
		/// </summary>
		public override void AwakeFromNib ()
		{
			GlobalUIController.Instance.SetWindows(Window, modalWindow,advancedEditWindow,settingsWindow);
            Window.WindowSizeChanged += OnMainWindowSizeChanges;
			SkinsController.BeforeSkinChanged += HandleBeforeSkinChanged;
			SkinsController.AfterSkinChanged += HandleAfterSkinChanged;
			Window.IsVisible = false;
			modalWindow.OnWindowFinishedLoading += HandleModalWindowFinishedLoading;
			advancedEditWindow.OnWindowFinishedLoading += HandleAdvancedEditorWindowFinishedLoading;
			settingsWindow.OnWindowFinishedLoading += HandleSettingsWindowFinishedLoading;
			EventController.Instance.DragDrop.DragStateChange += HandleStateChange;
			EventController.Instance.DragDrop.DropEvent += HandleDragDrop;
			UpdateController.Instance.OnUpdateAvailable += HandleUpdateControllerInstanceOnUpdateAvailable;
			UpdateController.Instance.OnNoUpdateAvailable += HandleUpdateControllerInstanceOnNoUpdateAvailable;
			this.OnWindowFinishedLoading += HandleOnWindowFinishedLoading;
			// Builds the context menu from the node under the pointer; a text node is replaced by
			// its parent element. The data-type attribute is looked for on that element and then
			// on its parent only, and data-id must also be present, or no menu is built.
			mainWebView.UIGetContextMenuItems = (sender, forElements, defaultItems) =>
			{
				NSObject WebElementDOMNode = forElements.ValueForKey(new NSString("WebElementDOMNode"));
				DomElement de = WebElementDOMNode as DomElement;
				DomText dt = WebElementDOMNode as DomText;

				if (dt != null)
				{
					de = dt.ParentElement;
				}
				DomAttr type = de.GetAttributeNode("data-type");

				if (type == null)
				{
					de = de.ParentElement;
					if (de == null) return null;
					type = de.GetAttributeNode("data-type");
					if (type == null)
						return null;
				}
				DomAttr guid = de.GetAttributeNode("data-id");
				if (guid == null)
					return null;
				// The Guid constructor throws FormatException when data-id is not in Guid format.
				var id = new Guid(guid.Value);

				//we right clicked on the <li> element but need to treat this as if right click came from A element
				if (type.Value == "ListItem")
				{
					// A right-click on a list item is redirected to its single anchor when exactly
					// one anchor exists and carries a data-id.
					var childs = de.GetElementsByTagName("a");
					if (childs.Count == 1)
					{
						if (childs[0] is DomElement)
						{
							DomElement e = childs[0] as DomElement;
							if (e.GetAttributeNode("data-id") != null)
							{
								type = e.GetAttributeNode("data-type");
								id = new Guid(e.GetAttributeNode("data-id").Value);
							}
						}
					}
				}
				// Only profile and action list items get a menu; every other type returns null.
				switch (type.Value)
				{
				case "ProfilesListItem":
					return ContextMenuController.CreateProfileMenu(id);
				case "ActionsListItem":
					return ContextMenuController.CreateActionMenu(id);
				}
				return null;
			};
			// Lets the window behind the web view show through transparent areas of the page.
			mainWebView.DrawsBackground = false;
			// A finished skin change reloads the page from the new skin.
			SkinsController.SkinChanged += HandleSkinChanged;
			mainWebView.WindowScriptObject.SetValueForKey(this, new NSString("SSEMainWindowController"));
			LoadHtml();
		}

		/// <summary>
		/// Both update results clear _FirstRestoreWindow, and the message goes through the modal
		/// HTML dialog, not an NSAlert.
		/// </summary>
		private void HandleUpdateControllerInstanceOnNoUpdateAvailable(object sender, EventArgs e)
		{
			_FirstRestoreWindow = false;
			//create message box
			ShowMessageBox(new LString("0e25b10b-f36b-4bd6-b6ca-cf270700e109", "Engine").Translated, 
			               "You are running the latest version", 
			               IxreRia.Utils.WPFMessageBoxButtons.Close, 
			               IxreRia.Utils.WPFMessageBoxImage.None);
		}

		/// <summary>
		/// The update is opened in the browser only when the user answers Ok.
		/// </summary>
		private void HandleUpdateControllerInstanceOnUpdateAvailable(object sender, EventArgs e)
		{
			_FirstRestoreWindow = false;
			//create message box
			// Display a messsage box asking the user to proceed with the update.
			if (ShowMessageBox(new LString("0e25b10b-f36b-4bd6-b6ca-cf270700e109", "Engine").Translated, 
			                   "There's new version of SSEngine. Do You want to download it?", 
			                   IxreRia.Utils.WPFMessageBoxButtons.OkCancel, 
			                   IxreRia.Utils.WPFMessageBoxImage.None) == IxreRia.WPFMessageBoxResult.Ok)
			{
				UpdateController.Instance.OpenUpdateInBrowser();
			}
		}

		/// <summary>
		/// Brings the window to the front and activates the application even if another app is
		/// active; the first call also forces a version check.
		/// </summary>
		public void RestoreWindow()
		{
			//show main window
			Window.MakeKeyAndOrderFront(this);
			NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
			//For the first time we restore window
			//we forcre update check
			//Because we conly launch this only once
			if(_FirstRestoreWindow)
			{
				UpdateController.Instance.ForceVersionCheck(false);
				_FirstRestoreWindow = false;
			}
		}

		private void HandleSkinChanged (object sender, EventArgs e)
		{
			LoadHtml();
		}

		/// <summary>
		/// Part of WebKit's scripting bridge: returning false for every selector exposes all
		/// exported methods to page JavaScript.
		/// </summary>
		[Export("isSelectorExcludedFromWebScript:")]
		static public bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			return false;
		}
		
		/// <summary>
		/// Shows only the error text under a translated title.
		/// </summary>
		[Export("reportJSError:url:line:")]
		public void ReportJSError(NSString error, NSString url, NSString line)
		{
			var alert = new NSAlert();
			alert.MessageText = new LString("1c7d9380-bd1b-441b-9159-58064142fb90", "Exception from JavaScript").Translated;
			var err = (string)error;
			var jsLine = (string)line;
			int lineNr = -1;
			Int32.TryParse(jsLine, out lineNr);
			
			var msg = String.Format("{0}", err);

			alert.InformativeText = msg;
			alert.RunModal();
		}
		
		public void ShowAlert(string msg)
		{
			NSAlert alert = new NSAlert();
			alert.MessageText = "Debug SSE";
			alert.InformativeText = msg;
			alert.RunModal();
		}
		
		/// <summary>
		/// Exported so the page's dump button can call it; writes the current document as index_tmp
		/// and opens it in a browser.
		/// </summary>
		[Export("dumpHtmlTmpMain:")]
		public void DumpHtmlAndShow()
		{
			HtmlUtils.DumpHtmlToFileAndOpenBrowser(mainWebView, "index_tmp");
		}
		
		[Export("logMessage:")]
		public void LogMessage(NSString message)
		{
			var msg = (string)message;
			Utilities.SystemOutput.WriteLine("{0}", msg);
		}
		
		[Export("showMessage:")]
		public void ShowMessage(NSString message)
		{
			var alert = new NSAlert();
			alert.MessageText = new LString("35d00271-0681-4ec1-998d-6a1f5e6e4a2e", "Message from JavaScript").Translated;
			alert.InformativeText = (string)message;
			alert.RunModal();
		}
		
		/// <summary>
		/// Exceptions from the settings store are logged and not passed back to JavaScript.
		/// </summary>
		[Export("setValue:value:")]
		public void SetValueJS(NSString key, NSString val)
		{
			try
			{
				UserSettings.SetStringValueExt((string)key, (string)val);
			}
			catch (Exception e)
			{
            	Utilities.SystemOutput.WriteLine("Error in setValue from javascript {0}",e.ToString());
			}
		}
		
		/// <summary>
		/// On any exception the error is logged and JavaScript receives null.
		/// </summary>
		[Export("getValue:")]
		public NSString GetValueJS(NSString key)
		{
			try
			{
				var val = UserSettings.GetStringValueExt((string)key);
				var value = new NSString(val);
				return value;
			}
			catch (Exception e)
			{
            	Utilities.SystemOutput.WriteLine("Error in getValue from javascript {0}",e.ToString());
            }
			return null;
		}

		/// <summary>
		/// After each main-page bind, reuses the skin-offset routine so _FrameMove matches the
		/// current skin.
		/// </summary>
		private void HandleOnWindowFinishedLoading (object sender, EventArgs e)
		{
			HandleSkinsControllerBeforeSkinChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// Extra height added to the visible screen frame when maximizing: 56 for the default skin
		/// name and 0 for any other. With a visible height of 800 the maximized height is 856 for
		/// that skin. The window is then moved to its own current origin.
		/// </summary>
		private float _FrameMove = 0;
		private void HandleSkinsControllerBeforeSkinChanged (object sender, EventArgs e)
		{
			switch (SkinsController.CurrentSkin)
			{
			case "Diablo III Skin":
				_FrameMove = 56;
				break;
			default:
				_FrameMove = 0;
				break;
			}
			//lets move the window
			GlobalUIController.Instance.Main.MoveWindow(Window.Frame.Location);
		}

		/// <summary>
		/// The frame from before maximizing, restored on the next click; _IsMaxed flips on every
		/// click.
		/// </summary>
		private RectangleF _OldWindowFrame;
		private bool _IsMaxed = false;

		private void HandleMainWindowMaximizeButtonClicked (object sender, EventArgs e)
		{
			if (_IsMaxed)
			{
				Window.SetFrame(_OldWindowFrame, true, true);
			}
			else
			{
				_OldWindowFrame = Window.Frame;
				var visibleFrame = NSScreen.MainScreen.VisibleFrame;
				RectangleF newFrame = new RectangleF(visibleFrame.Location, new SizeF(visibleFrame.Width, visibleFrame.Height + _FrameMove));
				Window.SetFrame(newFrame, true, true);
			}
			_IsMaxed = !_IsMaxed;
		}

		/// <summary>
		/// Hides the window and the application rather than quitting.
		/// </summary>
		private void HandleMainWindowCloseButtonClicked (object sender, EventArgs e)
		{
			Window.IsVisible = false;
			NSApplication.SharedApplication.Hide(this); 
		}

		private void HandleMainWindowMinimizeButtonClicked (object sender, EventArgs e)
		{
			// The sender must be an NSObject for this cast.
			Window.Miniaturize((NSObject)sender);
		}
		
		/// <summary>
		/// Builds the about text from the assembly version, then appends one line for each device
		/// whose firmware version is positive, or non-blank for the string version. A
		/// Control+Shift+Option click adds extra text, and the result is shown in the modal dialog
		/// with an Ok button.
		/// </summary>
		public void ShowAboutBox()
		{
			var title = new LString("{0e25b10b-f36b-4bd6-b6ca-cf270700e109}", "Engine").Translated;
			var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			var text = SafeFormat(new LString("{4c4050cc-6876-488b-af67-e2ce6018e246}", "SteelSeries Engine version: {0}").Translated, version);
			//Now check live version
			int shiftFirmware = BLManager.ComsManager.GetShiftVersion();
			int senseiFirmware = BLManager.ComsManager.GetSenseiVersion();
			int d3Firmware = BLManager.ComsManager.GetD3MVersion();
			int kanaFirmware = BLManager.ComsManager.GetKanaVersion();
			int kinzuV2Firmware = BLManager.ComsManager.GetKinzuV2Version();
			int d3HeadsetFirmware = BLManager.ComsManager.GetD3HeadsetVersion();
			int goldFirmware = BLManager.ComsManager.GetWoWGoldVersion();
			int wowwirelessBaseFirmware = BLManager.ComsManager.GetWoWWirelessDeviceVersion();
			int wowwirelessUnitFirmware = BLManager.ComsManager.GetWoWWirelessBaseVersion();
			string mobileWirelessFirmware = BLManager.ComsManager.GetFreeDeviceVersion();

			if (shiftFirmware > 0)
			{
				// The inner SafeFormat prefixes a newline to the translated template and the outer
				// one fills {0}: a template "X version: {0}" with 17 gives "\nX version: 17".
				text += SafeFormat(SafeFormat("\n{0}", new LString("{ac2ba9f2-6375-4c31-95b2-79f049c21e15}", "Shift firmware version: {0}").Translated), shiftFirmware);
			}
			if (senseiFirmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", new LString("{9a1159d7-b1f7-44a0-9acb-27d3912f7ba0}", "Sensei firmware version: {0}").Translated), senseiFirmware);
			}
			if (d3Firmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", new LString("{ebbc4d01-7159-462a-9671-37c704d05e04}", "Diablo III Mouse firmware version: {0}").Translated), d3Firmware);
			}
			if (d3HeadsetFirmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", new LString("{fc695bb3-a7ec-4ee2-a1fa-a4873c377a48}", "Diablo III Headset firmware version: {0}").Translated), d3HeadsetFirmware);
			}
			if (kanaFirmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", new LString("{647c8d1a-1fb5-4a0f-81ca-09c1cd2a495e}", "Kana Mouse firmware version: {0}").Translated), kanaFirmware);
			}
			if (kinzuV2Firmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", new LString("{1202e721-a113-4307-a7fc-49cf012c618e}", "KinzuV2 Mouse firmware version: {0}").Translated), kinzuV2Firmware);
			}
			if (goldFirmware > 0)
			{
				// This template has no placeholder, so "{0}" is appended after the inner format
				// and the outer call fills it.
				text += SafeFormat(SafeFormat("\n{0}", new LString("{df43f8b8-c1e2-4ae3-b91c-6601c326383a}", "World of Warcraft® Gaming Mouse: Gold Edition firmware version: ").Translated) + "{0}", goldFirmware);
			}
			if (wowwirelessUnitFirmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", "World of Warcraft® Wireless MMO Mouse firmware version: {0}"), wowwirelessUnitFirmware);
			}
			if (wowwirelessBaseFirmware > 0)
			{
				text += SafeFormat(SafeFormat("\n{0}", "World of Warcraft® Wireless MMO Base Station firmware version: {0}"), wowwirelessBaseFirmware);
			}
			if (!string.IsNullOrWhiteSpace(mobileWirelessFirmware))
			{
				text += SafeFormat(SafeFormat("\n{0}", new LString("{69e6e043-3f76-4e28-bc8b-e001b10cc001}", "FREE Mobile Wireless Controller firmware version: {0}").Translated), mobileWirelessFirmware);
			}
			// The modifier flags come from the event being handled when the about box is
			// requested.
			bool controlDown = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask));
			bool shiftDown = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask));
			bool altDown = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags.HasFlag(NSEventModifierMask.AlternateKeyMask));

			if (controlDown && shiftDown && altDown)
			{
				// Appends, after three blank lines, the text decoded from the embedded Base64
				// block read as UTF-16.
				text = text + "\n\n\n" + Encoding.Unicode.GetString(Convert.FromBase64String("RGV2ZWxvcGVycyBwYWdlDQoNCkFsYmVydG8gQ2VuZGFuIChLaW5wb29uKSAtIERlc2lnbmVyDQpJb25pdGEgTWF0ZXNvaXUgKEtpbnBvb24pIC0gRGVzaWduZW9yDQpBZHJpYW4gTXVyZ3UgKE5zdWdhKSAtIE1pY3JvY29udHJvbGxlciBkZXZlbG9wZXINClNvbmdoYWkgTGkgKE5zdWdhLCBzaXRlIFNoYW5nIEhhaWxpKSAtIE1pY3JvY29udHJvbGxlciBkZXZlbG9wZXINClRoaWVycnkgUHVzdGF2b2l0aW5lIChJbmdlbmllcmllKSAtIERldmVsb3BlcglpbmdlbmllcmllLXB1c3RhdkBvdXRsb29rLmNvbQ0KQWxleCBDaGFwbGluIC0gRGV2ZWxvcGVyDQpPbGVnIFBsZXNrb3YgLSBEZXZlbG9wZXINCkFuZHJleSBDaHVtaXNvdiAtIERldmVsb3Blcg0KVmFsZXJ5IFBsYXZuZXYgLSBEZXZlbG9wZXINCkludGVybmFsIENvbG9yIChUb29sYm94LiBEcml2ZXIgQ29kZS4pIC0gRGV2ZWxvcGVyDQpDcmlzdGkgTG9yYW50IC0gRGV2ZWxvcGVyDQpEb2luYSBQYW9hIC0gRGV2ZWxvcGVyDQpFdWdlbiBUcmlzaWxhIC0gRGV2ZWxvcGVyDQpJb3NpZiBWZXJlc2gvQW5kIFN5bWJpYiAtIERldmVsb3Blcg0KRGllcmRyZSBPJ1NoZWEgLSBEZXZlbG9wZXINCk1hcnkgTWNHaWxsIC0gRGV2ZWxvcGVyDQpTYW5wYXRoZWVydGh5IE1hbGxpa2FybHVuIC0gRGV2ZWxvcGVyDQpLZW5uZXRoIFdhbGtlciAtIERldmVsb3Blcg0KT2xlZyBNYXNsb252c2t5IC0gRGV2ZWxvcGVyDQpQaGlsIEVpc2VuIC0gRGV2ZWxvcGVyDQpKb2huIEV1YmFuayAtIERldmVsb3Blcg0KRGFycnJlbiBLaWVmZmVyIC0gRGV2ZWxvcGVyDQpUaG9tYXMgRmFuZ21hbm4gLSBEZXZlbG9wZXINCk1hcmtvIFNpbWljaCAtIERldmVsb3Blcg0KWmVwbyBTZWdhc3ByYXZvIC0gRGV2ZWxvcGVyDQpNYXJpbyBEZWxnYWRvIC0gRGV2ZWxvcGVyDQpNYXJpYSBJbmV6IEdvbnphbGV6IC0gRGV2ZWxvcGVyDQpEYW5pZWwgQWxtZWlkYSAtIERldmVsb3Blcg0KSGFueW9uZyBXYW5nIC0gRGV2ZWxvcGVyDQpCcmV0dCBHcm9zc21hbiAtIERldmVsb3Blcg0KVGlhbiBIYW5nIC0gRGV2ZWxvcGVyDQpYaW55aW5nIExpdSAtIERldmVsb3Blcg0KWWVsZWkgTGluIC0gRGV2ZWxvcGVyDQpaaGFvaHVhIExpdSAtIERldmVsb3Blcg0KWXUgSG8gLSBEZXZlbG9wZXINClJvYmVydCBDdXBwcyAtIERldmVsb3Blcg0KQWxlc3NhbmRybyBTY2Fydm9sYSAtIERldmVsb3Blcg0KU2ltb25lIFZlbnR1cmEgLSBEZXZlbG9wZXINClBhb2xhIElmZmxhbmRpIC0gRGV2ZWxvcGVyDQpBbHNvIHRlc3RlZCBieToNClZhc3lsIFBvcG92eWNoIC0gTWFjIFRlc3RlcglwaG95QG1tLnNqYy51YQ0KQWxlY2UgJ0hlc3RhUGF0cnVscm8nIENvbG5hZ2hpOyAtIE1haW4gVGVzdGVyDQpTdHJlYW0gS293bHo7IC0gTWFpbiBUZXN0ZXINCkRyYWNvbkRldm9uIFhldmV0ODsgLSBNYWluIFRlc3Rlcg0KALQ="));
			}
			ShowMessageBox(title, text, IxreRia.Utils.WPFMessageBoxButtons.Ok, IxreRia.Utils.WPFMessageBoxImage.None);
		}
		
		/// <summary>
		/// Returns the empty string when formatting throws, for example a format containing {1}
		/// with one argument, so a bad translated template drops its line from the about text
		/// instead of failing.
		/// </summary>
		private string SafeFormat(string format,object parameters)
		{
			string ex = String.Empty;
			try
			{
				ex = String.Format(format, parameters);
			}
			catch {}
			return ex;
		}

		/// <summary>
		/// Instance overload that routes through the modal HTML dialog and returns the button
		/// chosen; the static two-argument overload uses an NSAlert.
		/// </summary>
		public IxreRia.WPFMessageBoxResult ShowMessageBox(string title, string text, IxreRia.Utils.WPFMessageBoxButtons buttons, IxreRia.Utils.WPFMessageBoxImage image)
		{
			return modalWindow.ShowMessageBox(title, text, buttons, image);
		}

		/// <summary>
		/// Hides the base property and casts to MainWindow, which requires the nib's window to be
		/// of that type.
		/// </summary>
		new public MainWindow Window
		{
			get { return (MainWindow)base.Window; }
		}

		/// <summary>
		/// Outlets are connected during nib loading and are null before AwakeFromNib.
		/// </summary>
		[Outlet]
		private WebView mainWebView { get; set; }

		[Outlet]
		private ModalDialog modalWindow { get; set; }

		[Outlet]
		private AdvancedEditor advancedEditWindow { get; set; }

		[Outlet]
		private SettingsDialog settingsWindow { get; set; }

		/// <summary>
		/// Disposes each connected outlet and sets it to null.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (mainWebView != null)
			{
				mainWebView.Dispose();
				mainWebView = null;
			}
			if (modalWindow != null)
			{
				modalWindow.Dispose();
				modalWindow = null;
			}
			if (advancedEditWindow != null)
			{
				advancedEditWindow.Dispose();
				advancedEditWindow = null;
			}
			if (settingsWindow != null)
			{
				settingsWindow.Dispose();
				settingsWindow = null;
			}
		}
	}
}
