using MonoMac.Foundation;

namespace isyncu
{
	partial class SettingsManyController
	{
		[Outlet]
		MonoMac.AppKit.NSView FlashdrivePanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField FlashDriveLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSPopUpButton FlashDrivePopup { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton CancelButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField LPathInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField LPathLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton LPathBrowseButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton LPathInfoIcon { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField RPathInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField RPathLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton RPathBrowseButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton RPathInfoIcon { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextFieldCell SvrUrlInputCell { get; set; }

		[Outlet]
		MonoMac.AppKit.NSBox SvrBox { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrUsernameInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrUsernameLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrPasswordLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSPopUpButton SvrProtocolPopup { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrUrlInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSSecureTextField SvrPasswordInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrRPathLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrRPathNoinput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton SvrRPathEditButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField SvrRPathInput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton SvrInfoIcon { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton SvrLoginButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField RSPathLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSPopUpButton RSPathPopup { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField LSPathLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSPopUpButton LSPathPopup { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton OptionsButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField OptionsXinfo { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField OptionsLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField StatusLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSProgressIndicator StatusSpinner { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton BackButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton SaveButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView LPathPanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView RPathPanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView ServerPanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView RSPathPanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView LSPathPanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView OptionsPanel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSView StatusPanel { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (FlashdrivePanel != null) {
				FlashdrivePanel.Dispose ();
				FlashdrivePanel = null;
			}

			if (FlashDriveLabel != null) {
				FlashDriveLabel.Dispose ();
				FlashDriveLabel = null;
			}

			if (FlashDrivePopup != null) {
				FlashDrivePopup.Dispose ();
				FlashDrivePopup = null;
			}

			if (CancelButton != null) {
				CancelButton.Dispose ();
				CancelButton = null;
			}

			if (LPathInput != null) {
				LPathInput.Dispose ();
				LPathInput = null;
			}

			if (LPathLabel != null) {
				LPathLabel.Dispose ();
				LPathLabel = null;
			}

			if (LPathBrowseButton != null) {
				LPathBrowseButton.Dispose ();
				LPathBrowseButton = null;
			}

			if (LPathInfoIcon != null) {
				LPathInfoIcon.Dispose ();
				LPathInfoIcon = null;
			}

			if (RPathInput != null) {
				RPathInput.Dispose ();
				RPathInput = null;
			}

			if (RPathLabel != null) {
				RPathLabel.Dispose ();
				RPathLabel = null;
			}

			if (RPathBrowseButton != null) {
				RPathBrowseButton.Dispose ();
				RPathBrowseButton = null;
			}

			if (RPathInfoIcon != null) {
				RPathInfoIcon.Dispose ();
				RPathInfoIcon = null;
			}

			if (SvrUrlInputCell != null) {
				SvrUrlInputCell.Dispose ();
				SvrUrlInputCell = null;
			}

			if (SvrBox != null) {
				SvrBox.Dispose ();
				SvrBox = null;
			}

			if (SvrUsernameInput != null) {
				SvrUsernameInput.Dispose ();
				SvrUsernameInput = null;
			}

			if (SvrUsernameLabel != null) {
				SvrUsernameLabel.Dispose ();
				SvrUsernameLabel = null;
			}

			if (SvrPasswordLabel != null) {
				SvrPasswordLabel.Dispose ();
				SvrPasswordLabel = null;
			}

			if (SvrProtocolPopup != null) {
				SvrProtocolPopup.Dispose ();
				SvrProtocolPopup = null;
			}

			if (SvrUrlInput != null) {
				SvrUrlInput.Dispose ();
				SvrUrlInput = null;
			}

			if (SvrPasswordInput != null) {
				SvrPasswordInput.Dispose ();
				SvrPasswordInput = null;
			}

			if (SvrRPathLabel != null) {
				SvrRPathLabel.Dispose ();
				SvrRPathLabel = null;
			}

			if (SvrRPathNoinput != null) {
				SvrRPathNoinput.Dispose ();
				SvrRPathNoinput = null;
			}

			if (SvrRPathEditButton != null) {
				SvrRPathEditButton.Dispose ();
				SvrRPathEditButton = null;
			}

			if (SvrRPathInput != null) {
				SvrRPathInput.Dispose ();
				SvrRPathInput = null;
			}

			if (SvrInfoIcon != null) {
				SvrInfoIcon.Dispose ();
				SvrInfoIcon = null;
			}

			if (SvrLoginButton != null) {
				SvrLoginButton.Dispose ();
				SvrLoginButton = null;
			}

			if (RSPathLabel != null) {
				RSPathLabel.Dispose ();
				RSPathLabel = null;
			}

			if (RSPathPopup != null) {
				RSPathPopup.Dispose ();
				RSPathPopup = null;
			}

			if (LSPathLabel != null) {
				LSPathLabel.Dispose ();
				LSPathLabel = null;
			}

			if (LSPathPopup != null) {
				LSPathPopup.Dispose ();
				LSPathPopup = null;
			}

			if (OptionsButton != null) {
				OptionsButton.Dispose ();
				OptionsButton = null;
			}

			if (OptionsXinfo != null) {
				OptionsXinfo.Dispose ();
				OptionsXinfo = null;
			}

			if (OptionsLabel != null) {
				OptionsLabel.Dispose ();
				OptionsLabel = null;
			}

			if (StatusLabel != null) {
				StatusLabel.Dispose ();
				StatusLabel = null;
			}

			if (StatusSpinner != null) {
				StatusSpinner.Dispose ();
				StatusSpinner = null;
			}

			if (BackButton != null) {
				BackButton.Dispose ();
				BackButton = null;
			}

			if (SaveButton != null) {
				SaveButton.Dispose ();
				SaveButton = null;
			}

			if (LPathPanel != null) {
				LPathPanel.Dispose ();
				LPathPanel = null;
			}

			if (RPathPanel != null) {
				RPathPanel.Dispose ();
				RPathPanel = null;
			}

			if (ServerPanel != null) {
				ServerPanel.Dispose ();
				ServerPanel = null;
			}

			if (RSPathPanel != null) {
				RSPathPanel.Dispose ();
				RSPathPanel = null;
			}

			if (LSPathPanel != null) {
				LSPathPanel.Dispose ();
				LSPathPanel = null;
			}

			if (OptionsPanel != null) {
				OptionsPanel.Dispose ();
				OptionsPanel = null;
			}

			if (StatusPanel != null) {
				StatusPanel.Dispose ();
				StatusPanel = null;
			}
		}
	}
}
