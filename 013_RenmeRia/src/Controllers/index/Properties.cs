using System;
using System.Linq;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using IxreRia.BLManager.Entities;
using IxreRia.Utils;
using IxreRia;
using System.IO;
using System.Threading;
using System.Drawing;

namespace RenmeRia.Controllers.index
{
	/// <summary>
	/// class to handle the Properties page
	/// </summary>
	public class Properties : CustomPanel, IEventsUser, IxreRia.IEditor<MasterProfile>
	{
		/// <summary>
		/// The open panel and hidden host window are kept as fields so the completion callbacks can
		/// read the selected URLs and close the host.
		/// </summary>
		NSOpenPanel _Panel;
		ChooseFolderInvisible _Wnd;
		ApplicationList.ApplicationListItem _CurrentListItem;
		MasterProfile _Profile;

		RenmeRia.HtmlControls.Label label2;
		RenmeRia.HtmlControls.TextBox profileName;
		RenmeRia.HtmlControls.Label groupName;
		RenmeRia.HtmlControls.Label profileOptionsDescription;
		ApplicationList applicationList;
		ButtonWithLabel addApplication;
		RenmeRia.HtmlControls.Label label3;
		RenmeRia.HtmlControls.Button addFolder;

		#region Constructor and binding

		/// <summary>
		/// 
		/// </summary>
		public Properties(DomElement bound)
			: base(bound)
		{
		}

		/// <summary>
		/// For when someone changes a value that changes enable/cancel state.
		/// </summary>
		public event EventHandler OnChange;

		/// <summary>
		/// Binds the controls of the page
		/// </summary>
		protected override void Bind(DomDocument document)
		{
			base.Bind(document);

			label2 = this.AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "label2");
			profileName = this.AddRequiredField<RenmeRia.HtmlControls.TextBox>(document, bound, "TextBox", "profileName");
			groupName = this.AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "groupName");
			profileOptionsDescription = this.AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "profileOptionsDescription");
			applicationList = this.AddRequiredField<ApplicationList>(document, bound, "ApplicationList", "applicationList");
			addApplication = this.AddRequiredField<ButtonWithLabel>(document, bound, "ButtonWithLabel", "addApplication");
			label3 = this.AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "label3");
			addFolder = this.AddRequiredField<RenmeRia.HtmlControls.Button>(document, bound, "Button", "addFolder");

			HandlePostBind(document);
		}

		/// <summary>
		/// Perform any additional setup after <see cref="M:HtmlControls.CustomPanel.HandlePostBind(System.Windows.Forms.HtmlDocument)"/> loading the control.
		/// </summary>
		protected override void HandlePostBind(DomDocument document)
		{
			EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
            EventController.Instance.OnSaveProperties += HandleEventControllerInstanceOnSaveProperties;
		    
            profileName.OnInput += HandleProfileNameOnInput;
            addApplication.Click += HandleAddApplicationClick;

			addFolder.Click += HandleAddFolderClick;
		    applicationList.OnBrowseClicked += HandleApplicationListOnBrowseClicked;
			
		}

		void HandleEventControllerInstanceOnSaveProperties(object sender, EventArgs e)
		{
            Save();
		}

		/// <summary>
		/// The host window is closed and its modal session ended before the result is handled,
		/// whatever the user chose.
		/// </summary>
		void Handle_FolderChosen(int result)
		{
			// UI work should all be done on main thread if it can be.
			if (_Wnd != null)
			{
				_Wnd.CloseThisWindow();
				_Wnd = null;
			}

			if (_Panel != null && result != (int)NSPanelButtonType.Cancel)
			{
				// A blank trailing row, left from Add or from an empty list, is removed before the
				// folder contents are added.
				ApplicationList.ApplicationListItem item = applicationList.GetLastListItem();
				if (item.StringValue == string.Empty)
				{
					applicationList.DeleteListItem(item);
				}

				NSUrl[] urls = _Panel.Urls;
				if (urls.Length > 0)
				{
					foreach (NSUrl url in urls)
					{
						PopulateItemsFrom(url.Path);
					}
				}
			}
		}

		/// <summary>
		/// Make a dictionary with the given list of items
		/// </summary>
		private Dictionary<string, string> MakeDict(List<string> currApps)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			foreach (string key in currApps)
			{
				dict[key] = "";
			}
			return dict;
		}

		/// <summary>
		/// Populate the items from the folder
		/// </summary>
		private void PopulateItemsFrom(string pathToApps)
		{
			// The UI list is read here on the main thread, the folder is scanned on a worker
			// thread, and changes are passed back to the main thread.
			List<string> currApps = applicationList.GetApplicationList();
			Thread thread = Utilities.ThreadFactory.CreateThread(() =>
			{
				var appsDict = MakeDict(currApps);
				var changed = false;
				try
				{
					List<string> foundApps = DirectorySearch.ListItems(pathToApps);
					foreach (var app in foundApps)
					{
						if (appsDict.ContainsKey(app))
						{
							continue; // Already have this c&p in the list
						}
							
						// add to the profile list
						changed = true;
						appsDict[app] = "";
					}
				}
				finally
				{
					// Runs in finally, so apps found before a failed scan are still applied. The
					// list is only replaced and marked as edited when something new was found.
					if (changed)
					{
						NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
						{
							// Work queued onto the main thread from a worker thread needs its own
							// autorelease pool for Cocoa objects.
							using (var p = new MonoMac.Foundation.NSAutoreleasePool())
							{
								SetActivationList(new List<string>(appsDict.Keys));
								EventController.Instance.EditedProperties = true;
								EventController.Instance.SetEnableSaveCancelState(true);
							}
						});
					}
				}
			});
			thread.Start();
		}

		void Handle_ApplicationChosen(int result)
		{
			if (_Wnd != null)
			{
				_Wnd.CloseThisWindow();
				_Wnd = null;
			}

			if (_Panel != null && result != (int)NSPanelButtonType.Cancel)
			{
				NSUrl[] urls = _Panel.Urls;
				if (urls.Length > 0)
				{
					// Only the last path component is kept, so "/Applications/Foo.app" becomes
					// "Foo.app".
					string tempString = urls[0].Path;
					if (tempString.Contains("/"))
					{
						tempString = tempString.Substring(tempString.LastIndexOf("/") + 1);
					}
					// Puts the chosen name into the row whose Browse button was clicked, then
					// reloads the rows from the controller's AppList.
					applicationList.ChangeListItem(_CurrentListItem.Index, tempString);
					SetActivationList(EventController.Instance.AppList);
				}
			}
		}



		private void HandleApplicationListOnBrowseClicked(object sender, EventArgs e)
		{
			_CurrentListItem = (ApplicationList.ApplicationListItem)sender;

			_Panel = new NSOpenPanel();
			NSSavePanelComplete completed = Handle_ApplicationChosen;
			_Panel.CanChooseDirectories = false;
			_Panel.CanChooseFiles = true;
			_Panel.AllowsMultipleSelection = false;

			PointF panelOrigin = GlobalUIController.Instance.Main.GetWindowPosition();
			SizeF panelSize = GlobalUIController.Instance.Main.GetWindowSize();
			// Places the tiny host window at the main window origin plus half its width and its
			// height minus 200; for an 800x600 window at (100,100) that is (500,500).
			panelSize = new SizeF(panelSize.Width / 2, panelSize.Height - 200);

			panelOrigin = PointF.Add(panelOrigin, panelSize);

			// A 1x1 borderless window hosts the open panel as a sheet, so the panel can be shown
			// while the app is modal.
			_Wnd = new ChooseFolderInvisible(new RectangleF(panelOrigin, new SizeF(1.0f, 1.0f)), NSWindowStyle.Borderless, NSBackingStore.Nonretained, false);
			//set modal so nothing else can be clicked and messed up. Need to do this in a window due to Cocoa mumbo jumbo.
			_Panel.BeginSheet(_Wnd, completed);

			// Modal doesn't work right, it doesn't get highlighted into front or focus'ed.
			NSApplication.SharedApplication.RunModalForWindow(_Wnd);
		}

		void HandleAddFolderClick(object sender, ControlEventHandlerArgs e)
		{
			_Panel = new NSOpenPanel();
			NSSavePanelComplete completed = Handle_FolderChosen;
			_Panel.CanChooseDirectories = true;
			_Panel.CanChooseFiles = false;
			_Panel.AllowsMultipleSelection = false;

			PointF panelOrigin = GlobalUIController.Instance.Main.GetWindowPosition();
			SizeF panelSize = GlobalUIController.Instance.Main.GetWindowSize();
			panelSize = new SizeF(panelSize.Width / 2, panelSize.Height - 200);

			panelOrigin = PointF.Add(panelOrigin, panelSize);

			_Wnd = new ChooseFolderInvisible(new RectangleF(panelOrigin, new SizeF(1.0f, 1.0f)), NSWindowStyle.Borderless, NSBackingStore.Nonretained, false);
			//set modal so nothing else can be clicked and messed up. Need to do this in a window due to Cocoa mumbo jumbo.
			_Panel.BeginSheet(_Wnd, completed);
			// Blocks until CloseThisWindow calls StopModal from the completion handler.
			NSApplication.SharedApplication.RunModalForWindow(_Wnd);
		}

		/// <summary>
		/// Adds a blank row for the user to fill in and marks the properties as edited.
		/// </summary>
		void HandleAddApplicationClick(object sender, ControlEventHandlerArgs e)
		{
			applicationList.AddApplicationListItem(string.Empty);
			EventController.Instance.EditedProperties = true;
			EventController.Instance.SetEnableSaveCancelState(true);
		}

		void HandleProfileNameOnInput(object sender, ControlEventHandlerArgs e)
		{
			TextBox sendersTextbox = (TextBox) e.Ctl;
			// This will allow somebody looking at the profile tab to update their names without actually saving it, and then
			// preventing them from switching to another profile and causing a 'state change' dialog. This can only be called when
			// there is a method to cancel changes.
			EventController.Instance.ProfileName = sendersTextbox.StringValue.Trim();
			EventController.Instance.EditedName = true;
			EventController.Instance.SetEnableSaveCancelState(true);	// This will prevent people from selecting another profile or something w/o saving.
		}
		#endregion

		void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
		{
			if (e.Item == null)
			{
				return;
			}
			
			Load(e.Item);
		}

		/// <summary>
		/// True only while Load fills the controls.
		/// </summary>
		bool _IsChanging = false;	// There was a problem with updating the label, needed to have it do it on it's own start.

		#region IEditor<MasterProfile>

		/// <summary>
		/// Loads data into the profiles controller
		/// </summary>
		/// <param name="item">MasterProfile object</param>
		public void Load(MasterProfile item)
		{
			// Clears both edited flags, so loading a profile discards any pending unsaved state in
			// the controller.
			_IsChanging = true;
			EventController.Instance.EditedProperties = false;
			EventController.Instance.EditedName = false;
			_Profile = item;

			if (_Profile != null)
			{

				SetActivationList(_Profile.ActivationApps);

				profileName.StringValue = _Profile.Name;
			}
			_IsChanging = false;
		}

		/// <summary>
		/// Method to Create the MasterProfile data
		/// </summary>
		/// <returns>MasterProfile instance</returns>
		public MasterProfile Create()
		{
			// Does not create profiles; it always returns null.
			return null;
		}

		/// <summary>
		/// Method to save MasterProfile
		/// </summary>
		/// <returns>MasterProfile instance</returns>
		public MasterProfile Save()
		{
			if (_Profile != null)
			{
				// Only the activation apps are written to the profile here; the name goes through
				// EventController.
				_Profile.ActivationApps = GetActivationList();
			}

			return _Profile;
		}

		/// <summary>
		/// Method to validate that the data is valid
		/// </summary>
		/// <returns>true if valid</returns>
		public bool IsValid()
		{
			return true;
		}

		#endregion

		#region Set and Get Activation List

		/// <summary>
		/// Return the list of application apss currently entered in the UI
		/// </summary>
		/// <returns>List of strings</returns>
		public List<string> GetActivationList()
		{
			return applicationList.GetApplicationList();
		}

		/// <summary>
		/// Sets the list of applications that will activate this profile.
		/// </summary>
		public void SetActivationList(List<string> activationApps)
		{
			// Blank and whitespace-only entries are skipped. An empty input list leaves one blank
			// row so there is always a field to type in.
			applicationList.ClearList();
			foreach (string app in activationApps)
			{
				if (app.Trim() != String.Empty)
				{
					applicationList.AddApplicationListItem(app.Trim());
				}
			}

			if (activationApps.Count == 0)
			{
				applicationList.AddApplicationListItem(string.Empty);
			}
		}
		#endregion

		/// <summary>
		/// Unregisters the event handlers of this panel; called when the app is closing.
		/// </summary>
		public void UnregisterEvents()
		{
			EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
            EventController.Instance.OnSaveProperties -= HandleEventControllerInstanceOnSaveProperties;
		}
		// End of Properties item class
	}

	/// <summary>
	/// Invisible modal host window for the open panels; it must be able to become key and work
	/// while modal, or the sheet cannot get focus.
	/// </summary>
	public class ChooseFolderInvisible : NSWindow
	{
		public ChooseFolderInvisible(IntPtr handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ChooseFolderInvisible(NSCoder coder)
			: base(coder)
		{
			Initialize();
		}

		[Export("initWithContentRect:styleMask:backing:defer:")]
		public ChooseFolderInvisible(RectangleF rect, NSWindowStyle style, NSBackingStore backing, bool defer)
			: base(rect, style, backing, defer)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override bool PreventsApplicationTerminationWhenModal { get { return true; } }

		public override bool CanBecomeKeyWindow { get { return true; } }

		public override bool WorksWhenModal()
		{
			return true;
		}

		public void CloseThisWindow()
		{
			// Ends the modal session started by RunModalForWindow before hiding the window.
			NSApplication.SharedApplication.StopModal();
			this.OrderOut(this);
		}
	}
}
