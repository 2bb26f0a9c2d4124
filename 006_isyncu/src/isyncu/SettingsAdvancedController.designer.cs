using MonoMac.Foundation;

namespace isyncu
{
	[Register ("SettingsAdvancedController")]
	partial class SettingsAdvancedController
	{
		[Outlet]
		MonoMac.AppKit.NSTextField IncludeLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField IncludeInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton IncludeInfoIcon { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField ExcludeLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField ExcludeInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton ExcludeInfoIcon { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField TypeLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSPopUpButton TypePopup { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton TypeInfoIcon { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField BackInTimeLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSPopUpButton BackInTimePopup { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton BackInTimeInfoIcon { get; set; }

		[Action ("cancel:")]
		partial void cancel (MonoMac.Foundation.NSObject sender);

		[Action ("done:")]
		partial void done (MonoMac.Foundation.NSObject sender);

		[Action ("IncludeInfoIconAction:")]
		partial void IncludeInfoIconAction (MonoMac.Foundation.NSObject sender);

		[Action ("ExcludeInfoIconAction:")]
		partial void ExcludeInfoIconAction (MonoMac.Foundation.NSObject sender);

		[Action ("TypeInfoIconAction:")]
		partial void TypeInfoIconAction (MonoMac.Foundation.NSObject sender);

		[Action ("BackInTimeInfoIconAction:")]
		partial void BackInTimeInfoIconAction (MonoMac.Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (IncludeLabel != null) {
				IncludeLabel.Dispose ();
				IncludeLabel = null;
			}

			if (IncludeInput != null) {
				IncludeInput.Dispose ();
				IncludeInput = null;
			}

			if (IncludeInfoIcon != null) {
				IncludeInfoIcon.Dispose ();
				IncludeInfoIcon = null;
			}

			if (ExcludeLabel != null) {
				ExcludeLabel.Dispose ();
				ExcludeLabel = null;
			}

			if (ExcludeInput != null) {
				ExcludeInput.Dispose ();
				ExcludeInput = null;
			}

			if (ExcludeInfoIcon != null) {
				ExcludeInfoIcon.Dispose ();
				ExcludeInfoIcon = null;
			}

			if (TypeLabel != null) {
				TypeLabel.Dispose ();
				TypeLabel = null;
			}

			if (TypePopup != null) {
				TypePopup.Dispose ();
				TypePopup = null;
			}

			if (TypeInfoIcon != null) {
				TypeInfoIcon.Dispose ();
				TypeInfoIcon = null;
			}

			if (BackInTimeLabel != null) {
				BackInTimeLabel.Dispose ();
				BackInTimeLabel = null;
			}

			if (BackInTimePopup != null) {
				BackInTimePopup.Dispose ();
				BackInTimePopup = null;
			}

			if (BackInTimeInfoIcon != null) {
				BackInTimeInfoIcon.Dispose ();
				BackInTimeInfoIcon = null;
			}
		}
	}

	[Register ("SettingsAdvanced")]
	partial class SettingsAdvanced
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
