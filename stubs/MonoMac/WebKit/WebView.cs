// Stand-in for MonoMac.WebKit's web view (WebKit bindings): WebView, WebFrame and WebScriptObject.
// A frame loads a local HTML file into a DOM tree (parsed with AngleSharp) later, on the
// main-thread queue, and then raises FinishedLoad. Nothing is drawn and no JavaScript runs:
// EvaluateWebScript applies the few script shapes the callers send to the DOM (see Script.cs). A
// contextmenu event on a page node pops up the menu the UI delegate gives for it.
using System;
using System.IO;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac.WebKit
{
	public delegate NSMenuItem [] WebViewGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem [] defaultMenuItems);

	public partial class WebFrameEventArgs : EventArgs { }

	public partial class WebView : NSView
	{
		public WebView (IntPtr handle) : base (handle) { Init (); }
		public WebView (NSCoder coder) : base (coder) { Init (); }

		void Init ()
		{
			MainFrame = new WebFrame (this);
			WindowScriptObject = new WebScriptObject { ScriptView = this };
		}

		public WebFrame MainFrame { get; private set; }
		public DomDocument MainFrameDocument => MainFrame.DomDocument;
		public WebScriptObject WindowScriptObject { get; private set; }
		public bool DrawsBackground { get; set; } = true;
		public WebViewGetContextMenuItems UIGetContextMenuItems { get; set; }

		public event EventHandler<WebFrameEventArgs> FinishedLoad;

		internal void OnFinishedLoad () => FinishedLoad?.Invoke (this, new WebFrameEventArgs ());

		/// <summary>As WebKit after a right-click: asks UIGetContextMenuItems for the items for the
		/// node (under WebElementDOMNode; no default items here) and pops up those it returns.</summary>
		internal void ShowContextMenu (DomNode node)
		{
			var items = UIGetContextMenuItems?.Invoke (this, NSDictionary.FromObjectsAndKeys (new object [] { node }, new object [] { "WebElementDOMNode" }), new NSMenuItem [0]);
			if (items == null || items.Length == 0)
				return;
			var menu = new NSMenu ();
			foreach (var item in items)
				menu.AddItem (item);
			NSMenu.PopUpContextMenu (menu, NSApplication.SharedApplication.CurrentEvent, this);
		}
	}

	public partial class WebFrame : NSObject
	{
		readonly WebView view;

		internal WebFrame (WebView view) { this.view = view; }

		public DomDocument DomDocument { get; private set; }

		/// <summary>Queues the load: on the main-thread queue the file (a path or file: URL; anything
		/// else gives an empty page) is parsed into the frame's document, then FinishedLoad is raised.</summary>
		public void LoadRequest (NSUrlRequest request)
		{
			var url = request?.Url?.AbsoluteString ?? "about:blank";
			BeginInvokeOnMainThread (() => {
				string path = null;
				if (url.StartsWith ("file:", StringComparison.OrdinalIgnoreCase))
					path = new Uri (url).LocalPath;
				else if (Path.IsPathRooted (url))
					path = url;
				string html = path != null ? File.ReadAllText (path) : "<html><head></head><body></body></html>";
				DomDocument = DomDocument.Parse (html, path != null ? new Uri (path).AbsoluteUri : url, view);
				view.OnFinishedLoad ();
			});
		}
	}

	/// <summary>A script context: the window of a web view, or any DOM object (which evaluates in its
	/// document's window). Values set for a key are kept, as bridged objects are.</summary>
	public partial class WebScriptObject : NSObject
	{
		internal WebView ScriptView;

		internal virtual DomDocument ScriptDocument => ScriptView?.MainFrameDocument;

		public NSObject EvaluateWebScript (string script) => Script.Evaluate (ScriptDocument, script);
	}
}
