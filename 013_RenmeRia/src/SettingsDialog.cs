using System;
using System.Drawing;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using IxreRia;
using Localization;
using RenmeRia.Controllers.settings;

namespace RenmeRia
{
	// Settings dialog: skin, language and start at login, shown modally over settings.html.
	[Register ("SettingsDialog")]
	public class SettingsDialog : NSWindow
	{
		public SettingsDialog (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SettingsDialog (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
			BackgroundColor = NSColor.Clear;
			Level = NSWindowLevel.Normal;
			IsOpaque = false;
			HasShadow = true;
		}

		private MainWindowBody mainWindow;
		private bool _BindDom = false;
		private object _LockObject = new object();
		private bool visible = false;

		public event EventHandler OnWindowFinishedLoading;

		public override bool CanBecomeKeyWindow {get { return true; }}
		public override bool CanBecomeMainWindow {get { return true; }}

		private void HandleMainWindowCloseButtonClicked(object sender, EventArgs e) {
			NSApplication.SharedApplication.BeginInvokeOnMainThread (delegate {
				NSApplication.SharedApplication.StopModalWithCode (0);
				OrderOut(this);
			});
		}

		/// <summary>
		/// Shows the dialog with the given values and returns Save when the user confirmed them
		/// (the dialog's OK), with the chosen values in the ref arguments; else they stay as given.
		/// </summary>
		public WPFMessageBoxResult ShowSettingsGetRez(ref string skin, ref string language, ref bool login) {
			if (visible || mainWindow == null)
				return WPFMessageBoxResult.None;
			visible = true;

			RectangleF screenRect = NSScreen.MainScreen.Frame;
			RectangleF windowRect = Frame;
			SetFrameTopLeftPoint(new PointF((screenRect.Width - windowRect.Width) / 2, windowRect.Height + (screenRect.Height - windowRect.Height) / 2));

			mainWindow.PrepareForDisplay(new LString("3397e55d-bdec-4370-94f1-12a5b0170bb9", "Settings").Translated, skin, language, login);

			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			NSApplication.SharedApplication.RunModalForWindow(this);
			visible = false;

			if (mainWindow.GetResult() != WPFMessageBoxResult.OK)
				return mainWindow.GetResult();
			mainWindow.GetRezVals(out skin, out language, out login);
			return WPFMessageBoxResult.Save;
		}

		public void LoadHtml(WebView webView, string htmlFileName) {
			string htmlPath = SkinsController.GetSkinFilePath(htmlFileName);
			_BindDom = false;
			webView.FinishedLoad += new EventHandler<WebFrameEventArgs>((o, ev) => {
				BeginInvokeOnMainThread(delegate {
					lock (_LockObject) {
						if (_BindDom)
							return;
						DomDocument document = webView.MainFrameDocument;
						if (document == null || document.body == null) {
							webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath)));
							return;
						}
						mainWindow = new MainWindowBody(document.body);
						mainWindow.CloseButtonClicked += HandleMainWindowCloseButtonClicked;
						mainWindow.BindControl(document);
						_BindDom = true;
						if (OnWindowFinishedLoading != null)
							OnWindowFinishedLoading(this, EventArgs.Empty);
					}
				});
			});
			if (!File.Exists(htmlPath))
				throw new Exception(new LString("c8dd1089-d618-4007-9fab-b49f84a44587", "Main interface file not found").Translated);
			NSApplication.SharedApplication.BeginInvokeOnMainThread(delegate {
				webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(htmlPath)));
			});
		}

		private void HandleSkinChanged(object sender, EventArgs e) {
			LoadHtml(settingsWebView, "settings.html");
		}

		public override void AwakeFromNib() {
			base.AwakeFromNib();
			settingsWebView.UIGetContextMenuItems = (sender, forElements, defaultItems) => null;
			settingsWebView.DrawsBackground = false;
			SkinsController.SkinChanged += HandleSkinChanged;
			LoadHtml(settingsWebView, "settings.html");
		}

		[Outlet]
		WebView settingsWebView { get; set; }
	}
}
