#pragma warning disable 1591

namespace isyncu
{
	[MonoMac.Foundation.Register ("LogWindowController")]
	partial class LogWindowController
	{
		[MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSButton CloseButton { get; set; }

		[MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSScrollView ScrollView { get; set; }

		[MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTextView TextView { get; set; }

		[MonoMac.Foundation.Action ("CloseAction:")]
		partial void CloseAction (MonoMac.Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (TextView != null) {
				TextView.Dispose ();
				TextView = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}

			if (CloseButton != null) {
				CloseButton.Dispose ();
				CloseButton = null;
			}
		}
	}
}
#pragma warning restore 1591
