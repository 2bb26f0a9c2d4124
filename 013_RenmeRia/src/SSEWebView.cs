using System;
using MonoMac.Foundation;
using System.Web;
using MonoMac.WebKit;
using MonoMac.ObjCRuntime;

namespace RenmeRia
{
	/// <summary>
	/// The Register name lets a XIB file create this WebView subclass through the Objective-C
	/// runtime.
	/// </summary>
	[Register("SSEWebView")]
	public class SSEWebView : WebView
	{

		#region Constructors
		// Called when created from unmanaged code
		public SSEWebView (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SSEWebView (NSCoder coder) : base (coder)
		{
		}
		#endregion
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
