using MonoMac.Foundation;

namespace isyncu
{
	[Register ("SettingsWindowController")]
	partial class SettingsWindowController
	{
		[Outlet]
		ColoredView ButtonsBox { get; set; }

		[Outlet]
		ColoredView backgroundColoredView { get; set; }

		[Outlet]
		MWButton btnCloud { get; set; }

		[Outlet]
		MWButton btnFolder { get; set; }

		[Outlet]
		MWButton btnNetwork { get; set; }

		[Outlet]
		MWButton btnShare { get; set; }

		[Outlet]
		MWButton btnMobile { get; set; }

		[Outlet]
		MWButton btnFlashdrive { get; set; }

		[Outlet]
		MWButton btnBackintime { get; set; }

		[Action ("cloudFolderAction:")]
		partial void cloudFolderAction (MonoMac.Foundation.NSObject sender);

		[Action ("localFolderAction:")]
		partial void localFolderAction (MonoMac.Foundation.NSObject sender);

		[Action ("networkDriveAction:")]
		partial void networkDriveAction (MonoMac.Foundation.NSObject sender);

		[Action ("oneWayAction:")]
		partial void oneWayAction (MonoMac.Foundation.NSObject sender);

		[Action ("mobileAction:")]
		partial void mobileAction (MonoMac.Foundation.NSObject sender);

		[Action ("flashdriveAction:")]
		partial void flashdriveAction (MonoMac.Foundation.NSObject sender);

		[Action ("backintimeAction:")]
		partial void backintimeAction (MonoMac.Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (ButtonsBox != null) {
				ButtonsBox.Dispose ();
				ButtonsBox = null;
			}

			if (backgroundColoredView != null) {
				backgroundColoredView.Dispose ();
				backgroundColoredView = null;
			}

			if (btnCloud != null) {
				btnCloud.Dispose ();
				btnCloud = null;
			}

			if (btnFolder != null) {
				btnFolder.Dispose ();
				btnFolder = null;
			}

			if (btnNetwork != null) {
				btnNetwork.Dispose ();
				btnNetwork = null;
			}

			if (btnShare != null) {
				btnShare.Dispose ();
				btnShare = null;
			}

			if (btnMobile != null) {
				btnMobile.Dispose ();
				btnMobile = null;
			}

			if (btnFlashdrive != null) {
				btnFlashdrive.Dispose ();
				btnFlashdrive = null;
			}

			if (btnBackintime != null) {
				btnBackintime.Dispose ();
				btnBackintime = null;
			}
		}
	}

	[Register ("SettingsWindow")]
	partial class SettingsWindow
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
