/*
 * Hosts the advanced macro editor as a borderless, transparent window whose whole interface is an
 * HTML page in a WebView. AwakeFromNib and skin changes call LoadHtml, whose FinishedLoad handler
 * builds a MainWindowBody over the page body, binds its controls and exposes this window to page
 * script. Show depends on that binding having happened first. It loads an ActionListCollection
 * into the body and runs the window modally until the close button stops the modal loop. It
 * returns the saved collection only when the dialog result is OK.
 */
using System;
using System.Drawing;
using System.IO;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using RenmeRia.Controllers.advanced;
using WindowCornerResize = RenmeRia.Controllers.modal.WindowCornerResize;
using IxreRia.Actions;
using IxreRia;
namespace RenmeRia
{
	[Register ("AdvancedEditor")]
	public class AdvancedEditor : NSWindow
	{
        /// <summary>
        /// Created by the FinishedLoad handler in LoadHtml; Show dereferences it, so the page must
        /// be bound first.
        /// </summary>
        MainWindowBody mainWindow;
		bool visible = false;
		/// <summary>
		/// Cleared by LoadHtml and set after a successful bind, so only the first complete load of
		/// a page builds the controls.
		/// </summary>
		bool _BindDom = false;
        Object _LockObject = new object();


		public event EventHandler OnWindowFinishedLoading;

		#region Constructors

		// Called when created from unmanaged code
		public AdvancedEditor (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithContentRect:styleMask:backing:defer:")]
		public AdvancedEditor (RectangleF rect, NSWindowStyle style, NSBackingStore backing, bool defer)  : base (rect, NSWindowStyle.Borderless, backing, defer)
		{
			Initialize ();
		}

		void Initialize ()
		{
			// The window draws nothing itself, so only the HTML content and the shadow are
			// visible.
			BackgroundColor = NSColor.Clear;
			Level = NSWindowLevel.Normal;
			IsOpaque = false;
			HasShadow = true;
		}
		#endregion

		/// <summary>
		/// AppKit refuses key status to borderless windows by default; returning true lets this one
		/// take keyboard input.
		/// </summary>
		public override bool CanBecomeKeyWindow {
			get {
				return true;
			}
		}

		public override bool CanBecomeMainWindow {
			get {
				return true;
			}
		}
		#region Methods

		#region Process HTML

		public override bool AcceptsFirstResponder ()
		{
			return true;
		}

		public string GetAllHTML()
		{
			// Assumes the main frame already holds a loaded document with an html element.
			var activeWebView = this.editorWebView;

			var document = activeWebView.MainFrameDocument;

            var htmlNodes = document.GetElementsByTagName("html");
            var htmlElement = htmlNodes[0] as DomHtmlElement;

            string htmlCode = htmlElement.OuterHTML;

			return htmlCode;
		}

		/// <summary>
		/// Tries fn.ext first, then appends a counter from 0: if advanced_tmp.html and
		/// advanced_tmp0.html exist, the result is advanced_tmp1.html.
		/// </summary>
		public String MakeUnique(String path, String fn, String ext)
		{
			String fileName = String.Format("{0}.{1}",fn,ext);
			var uniquePath = Path.Combine(path, fileName);
			int cnt = 0;
			while(File.Exists(uniquePath))
			{
				fileName = String.Format("{0}{2}.{1}", fn, ext,cnt);
				uniquePath = Path.Combine(path, fileName);
				cnt++;
			}
			return uniquePath;
		}

		public void DumpHTMLAndShow()
		{
			String html = this.GetAllHTML();

			var activeSkin = SkinsController.GetSkinFilePath("");
			String fileName = MakeUnique(activeSkin,"advanced_tmp", "html");
			try
			{
				File.WriteAllText(fileName, html);
				// The macOS open command shows the file with its default handler; embedded quotes
				// are escaped, and any write or launch failure is swallowed.
				System.Diagnostics.Process.Start("open", "\"" + fileName.Replace("\"", "\\\"") + "\"");
			}
			catch
			{

			}
		}

		#endregion

		public ActionListCollection Show(ActionListCollection list)
		{
			// A call made while the modal loop runs returns null at once.
			if (visible == true) return null;
			visible = true;
            var frame = NSScreen.MainScreen.Frame;
            var currFrame = this.Frame;
            GlobalUIController.Instance.Advanced.SetWindowSize(WindowCornerResize.MinSize);

            IsVisible = true;
            PreventsApplicationTerminationWhenModal = true;
            // Cocoa's origin is bottom-left, so the top edge is window height plus half the spare
            // height: a 1440x900 screen and an 800x600 frame give x = 320, y = 750. This uses the
            // frame size read before SetWindowSize.
            SetFrameTopLeftPoint(new PointF((frame.Width - currFrame.Width) / 2.0f, (currFrame.Height + ((frame.Height - currFrame.Height) / 2.0f))));

            BecomeMainWindow();
			mainWindow.Load(list);

			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            // Blocks until CloseModalDialog calls StopModalWithCode; the result is read only after
            // the loop ends.
            NSApplication.SharedApplication.RunModalForWindow(this);

			visible = false;
			var result = mainWindow.GetResult();
            return (result == IxreRia.WPFMessageBoxResult.OK) ?  mainWindow.Save() : null;
		}

		public void installClickHandlers()
		{

		}

        void CloseModalDialog()
        {
            NSApplication.SharedApplication.StopModalWithCode(0); //we have to stop the modal event.. if we have started it
            this.OrderOut(this);
        }

        void HandleMainWindowCloseButtonClicked(object sender, EventArgs e)
        {
            CloseModalDialog();
        }

		public void LoadHtml(WebView mainWebView,string htmlFileName)
		{
			var htmlPath = SkinsController.GetSkinFilePath(htmlFileName);
			_BindDom = false;

			// Each call attaches another handler; the lock and _BindDom let only one of them bind
			// the page.
			mainWebView.FinishedLoad += delegate(object sender,WebFrameEventArgs h) { 
                this.BeginInvokeOnMainThread(delegate
                    {
                        lock (_LockObject)
                        {
                            if (_BindDom == true) return;

                            var document = mainWebView.MainFrameDocument;
                            // A load without a body re-requests the skin page and waits for the
                            // next FinishedLoad.
                            if ((document == null) || (document.body == null))
                            {
                                mainWebView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath)));
                                return;
                            }

                            using (var pool = new NSAutoreleasePool())
                            {
                                try
                                {
                                    mainWindow = new MainWindowBody(document.body);
                                    mainWindow.CloseButtonClicked += HandleMainWindowCloseButtonClicked;
                                    
                                    String cssPath = System.IO.Path.Combine(NSBundle.MainBundle.ResourcePath, SkinsController.CurrentSkinCSS);
                                    string d3PathWithProtocol = String.Format("file://{0}", Path.GetDirectoryName(cssPath));
                                    this.mainWindow.BindControl(document);

                                    {
                                        this.BeginInvokeOnMainThread(delegate()
                                        {
                                            string csstr = CSSImagePreloader.GenerateJSCode(cssPath, d3PathWithProtocol);
                                            document.EvaluateWebScript(csstr);
                                        });
                                    }

                                    // Exposes this window to page JavaScript as
                                    // SSEMainWindowController.
                                    mainWebView.WindowScriptObject.SetValueForKey(this, new NSString("SSEMainWindowController"));


                                    // If any step above throws, the exception is swallowed, the
                                    // flag stays false and OnWindowFinishedLoading is not raised.
                                    _BindDom = true;

                                    if (OnWindowFinishedLoading != null)
                                        OnWindowFinishedLoading(this, EventArgs.Empty);
                                }
                                catch (Exception)
                                {

                                }
                                finally
                                {
                                }
                            }
                        }
                });
			};

			if (File.Exists(htmlPath) == false)
			{
				throw new Exception("Main interface file not found".Translate());
			}

			this.BeginInvokeOnMainThread(delegate
			{
				mainWebView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath)));
			});
		}


		#endregion

        private void HandleSkinChanged(object sender, EventArgs e)
        {
            LoadHtml(this.editorWebView, "advanced.html");
        }

        #region Properties

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            this.editorWebView.UIGetContextMenuItems = (sender, forElements, defaultItems) =>
            {
                return null; //no menu!
            };

            this.editorWebView.DrawsBackground = false;
            this.editorWebView.WindowScriptObject.SetValueForKey(this, new NSString("SSEMainWindowController"));

            // Subscribing here means a later skin switch reloads advanced.html from the new skin.
            SkinsController.SkinChanged += HandleSkinChanged;
            LoadHtml(this.editorWebView, "advanced.html");
        }

        [Outlet]
        WebView editorWebView { get; 
			set; }

		void ReleaseDesignerOutlets ()
		{
            if (this.editorWebView != null)
            {
                this.editorWebView.Dispose(); 
                this.editorWebView = null;
            }
		}

		#endregion
	}
}
