/*
 * Shows blocking message boxes and text prompts in a borderless, transparent window whose content
 * is the skin's modal.html in a WebView. LoadHtml loads the page, and on the first load that
 * finishes with a body it binds a MainWindowBody to the DOM and exposes this window to the page's
 * scripts. ShowMessageBox and ShowMessageBoxGetInput center the window, fill the body and enter
 * RunModalForWindow, which blocks until a close click calls StopModalWithCode. They then read the
 * result from the body. The visible flag makes a call made while a dialog is already running
 * return None at once. A call made before binding throws.
 */
using System;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using MonoMac;
using IxreRia.Utils;
using IxreRia;
using IxreRia.BLManager;
using Localization;

using RenmeRia.Controllers.modal;

using System.IO;
using System.Drawing;

namespace RenmeRia
{
	
	
	// Main ModalDialog for this application.
	// Modal dialog -> stops all interactions to any other part of application
	// while active. ( like open/save dialogs )
	//
	[Register ("ModalDialog")]
	public class ModalDialog : NSWindow
	{
		#region Constructors
		
		// Called when created from unmanaged code
		public ModalDialog (IntPtr handle) : base(handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ModalDialog (NSCoder coder) : base(coder)
		{
			Initialize ();
		}
		
		// Called when created with a content rect, always borderless
		[Export ("initWithContentRect:styleMask:backing:defer:")]
		public ModalDialog (RectangleF rect, NSWindowStyle style, NSBackingStore backing, bool defer) : base(rect, NSWindowStyle.Borderless, backing, defer)
		{
			// The style argument is ignored; the base always receives Borderless.
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
			// A clear, non-opaque background lets the transparent parts of the HTML show the
			// desktop, while the shadow still outlines the visible shape.
			BackgroundColor = NSColor.Clear;
			Level = NSWindowLevel.Normal;
			IsOpaque = false;
			HasShadow = true;
		}
		
		#endregion
		
		/// <summary>
		/// Null until LoadHtml binds the DOM; both Show methods throw while it is null.
		/// </summary>
		private MainWindowBody mainWindow;
		
		/// <summary>
		/// Set once a load has been bound, so repeated FinishedLoad events (frames, reloads) do not
		/// bind twice. LoadHtml clears it so the next page is bound.
		/// </summary>
		private bool _BindDom = false;
		private object _LockObject = new object();
		
		public event EventHandler OnWindowFinishedLoading;
		
	    /// <summary>
	    /// Borderless windows refuse key status by default; returning true lets the dialog take
	    /// keyboard focus for its buttons and input box.
	    /// </summary>
	    public override bool CanBecomeKeyWindow {get { return true; }}
		public override bool CanBecomeMainWindow {get { return true; }}
		
		public override bool AcceptsFirstResponder () {
			return true;
		}
		
		/// <summary>
		/// Stopping the modal session makes RunModalForWindow return, so the blocked Show call
		/// resumes and reads the result. The code 0 is not used for the result. The window is only
		/// ordered out when the bus driver state is true.
		/// </summary>
		private void CloseModalDialog () {
			NSApplication.SharedApplication.BeginInvokeOnMainThread (delegate {
				NSApplication.SharedApplication.StopModalWithCode (0);
                if(BLManager.ComsManager.BusDriverState) {
                    OrderOut(this); // hide immediately no animation for now :( 
				}
			});
		}


        private void HandleMainWindowCloseButtonClicked(object sender, EventArgs e) {
			CloseModalDialog ();
        }
		
        /// <summary>
        /// True between entering and leaving a Show call; it rejects nested dialogs.
        /// </summary>
        private bool visible = false;

        public WPFMessageBoxResult ShowMessageBoxGetInput(string title, string text, string initialValue, out string output) {
            // Assigned before any return so that every path fills the out parameter.
            output = "";
            if (visible) {
                return WPFMessageBoxResult.None;
            }
            if (mainWindow == null)
                throw new Exception(new LString("36d39680-a269-40e0-bb6a-b34bd21112e8", "Cocoa not initialized, dialog called to early (driver not working?)").Translated);
            visible = true;

            WPFMessageBoxButtons buttons = WPFMessageBoxButtons.OkCancel;
            WPFMessageBoxImage image = WPFMessageBoxImage.Exclamation;

            IsVisible = true;
            PreventsApplicationTerminationWhenModal = true;

            RectangleF screenRect = NSScreen.MainScreen.Frame;
            RectangleF windowRect = Frame;
            // Cocoa screen coordinates start at the bottom left, so the top edge is placed at half
            // the spare height plus the window height. For a 1440×900 screen and a 400×200 window
            // this gives (520, 550), so the window spans y 350–550 and is centered.
            SetFrameTopLeftPoint(new PointF((screenRect.Width - windowRect.Width) / 2, windowRect.Height + (screenRect.Height - windowRect.Height) / 2));

            // mainWindow was checked for null above, as in ShowMessageBox.
            mainWindow.PrepareForDisplay(title, text, buttons, image);
            // Must follow PrepareForDisplay, which hides the input box that this call shows again.
            mainWindow.PrepareForInput(initialValue);

            BecomeMainWindow();

            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            // Blocks here, running a nested event loop until CloseModalDialog stops it.
            NSApplication.SharedApplication.RunModalForWindow(this);

            visible = false;
            output = mainWindow.GetStringRez();

            return mainWindow.GetResult();
        }

        /// <summary>
        /// Convenience overload without the checkbox; it drops the ShowNextTime value.
        /// </summary>
        public WPFMessageBoxResult ShowMessageBox(string title, string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image) {
            return ShowMessageBox(title, text, buttons, image, false).Result;
        }

        public WPFMessageBoxComboResult ShowMessageBox(string title, string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image, bool showCheckbox) {
            // These defaults are what a nested call gets back: result None and ShowNextTime false.
            WPFMessageBoxComboResult rez = new WPFMessageBoxComboResult();
            rez.ShowNextTime = false;
            rez.Result = WPFMessageBoxResult.None;

            if (visible) {
                return rez;
            }

            if (mainWindow == null)
                throw new Exception(new LString("36d39680-a269-40e0-bb6a-b34bd21112e8", "Cocoa not initialized, dialog called to early (driver not working?)").Translated);
            visible = true;

            RectangleF screenRect = NSScreen.MainScreen.Frame;
            RectangleF windowRect = this.Frame;
            SetFrameTopLeftPoint(new PointF((screenRect.Width - windowRect.Width) / 2, windowRect.Height + (screenRect.Height - windowRect.Height) / 2));

            this.IsVisible = true;
            this.PreventsApplicationTerminationWhenModal = true;

            mainWindow.PrepareForDisplay(title, text, buttons, image, showCheckbox);

            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            NSApplication.SharedApplication.RunModalForWindow(this);

            visible = false;
            rez.Result = mainWindow.GetResult();
            rez.ShowNextTime = mainWindow.DoShowNextTime();

            return rez;
        }

        public void LoadHtml(WebView mainWebView, string htmlFileName) {
            string htmlPath = SkinsController.GetSkinFilePath(htmlFileName);
            
            _BindDom = false;

            // Runs on every finished load of the web view. If the document or body is not ready
            // yet, the page is requested again and binding waits for a later load. Otherwise,
            // under the lock, it binds the body, hooks its close event, queues a CSS image
            // preloading script, and registers this object with the page's script as
            // "SSEMainWindowController". It then marks the load bound and raises
            // OnWindowFinishedLoading. An exception is swallowed, which leaves _BindDom false and
            // the event not raised.
            mainWebView.FinishedLoad += new EventHandler<WebFrameEventArgs>((o, ev) => {
                BeginInvokeOnMainThread(delegate {
                    lock (_LockObject) {
                        if (_BindDom) {
                            return;
                        }

                        DomDocument document = mainWebView.MainFrameDocument;
                        if (document == null || document.body == null) {
                            mainWebView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath)));
                            return;
                        }
                        using (NSAutoreleasePool pool = new NSAutoreleasePool()) {
                            try {
                                mainWindow = new MainWindowBody(document.body);
                                mainWindow.CloseButtonClicked += HandleMainWindowCloseButtonClicked;
                                string cssPath = Path.Combine(NSBundle.MainBundle.ResourcePath, SkinsController.CurrentSkinCSS);
                                    string d3PathWithProtocol = string.Format("file://{0}", Path.GetDirectoryName(cssPath));
                                                                
                                mainWindow.BindControl(document);
                                
                                BeginInvokeOnMainThread(() => {
                                    //Preload css images
                                    string preloadJS = CSSImagePreloader.GenerateJSCode(cssPath, d3PathWithProtocol);
                                    document.EvaluateWebScript(preloadJS);
                                });

                                //SetupSSE
                                mainWebView.WindowScriptObject.SetValueForKey(this, new NSString("SSEMainWindowController"));

                                _BindDom = true;
                                
                                if (OnWindowFinishedLoading != null)
                                    OnWindowFinishedLoading(this, EventArgs.Empty);
                            }
                            catch (Exception) {
                            }
                            finally {
                            }
                        }
                    }
                });
            });
            
            // The handler is attached before this check, but the page request is only made once
            // the file is known to exist.
            if (!File.Exists(htmlPath)) {
                throw new Exception(new LString("c8dd1089-d618-4007-9fab-b49f84a44587", "Main interface file not found").Translated);
            }
            
            NSApplication.SharedApplication.BeginInvokeOnMainThread(delegate {
                mainWebView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath))); // This needs to be done on gui 
            });
        }

        /// <summary>
        /// A skin change reloads modal.html so it picks up the new skin's file and CSS.
        /// </summary>
        private void HandleSkinChanged(object sender, EventArgs e) {
            LoadHtml(dialogWebView, "modal.html");
        }

        /// <summary>
        /// Hands back no context menu items, turns off the web view's own background to match the
        /// transparent window, and exposes this object to scripts before the first load. It then
        /// subscribes to skin changes and loads the page.
        /// </summary>
        public override void AwakeFromNib() {
            base.AwakeFromNib();

            dialogWebView.UIGetContextMenuItems = (sender, forElements, defaultItems) => null;
            dialogWebView.DrawsBackground = false;
            dialogWebView.WindowScriptObject.SetValueForKey(this, new NSString("SSEMainWindowController"));

            SkinsController.SkinChanged += HandleSkinChanged;
            LoadHtml(dialogWebView, "modal.html");
        }

        [Outlet]
        WebView dialogWebView { get; set; }

        /// <summary>
        /// Disposes the web view outlet and clears it so it cannot be used afterwards.
        /// </summary>
        void ReleaseDesignerOutlets() {
            if (dialogWebView != null) {
                dialogWebView.Dispose();
                dialogWebView = null;
            }
        }
	}
}
