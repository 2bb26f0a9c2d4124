using System;
using System.Collections.Generic;
using System.Linq;
using RenmeRia.HtmlControls;
using RenmeRia.Tools;
using MonoMac.WebKit;
using IxreRia;
using IxreRia.BLManager.Entities;
using IxreRia.BLManager;
using Localization;
using BoneSoft.CSS;
using IxreRia.Utils;
using Utilities;

namespace RenmeRia.Controllers.index
{
	/// <summary>
	/// class to handle the ProfilesPanel
	/// </summary>
	public class ProfilesPanel : ListBox, IEventsUser
	{
		/// <summary>
		/// One row of the profile list; keeps the whole profile struct so handlers can look a row
		/// up by profile ID.
		/// </summary>
		public class ProfilesListItem : ListBox.ListItem
		{			
			public ProfilesListItem(DomElement bound, ProfileInfoStruct profileInfo, int index)
				: base(bound, profileInfo.Name, profileInfo, index)
			{
				_ProfileInfo = profileInfo;
			}

			/// <summary>
			/// Profile of this item
			/// </summary>
			public ProfileInfoStruct ProfileItem
			{
				get { return _ProfileInfo; }
			}

			private ProfileInfoStruct _ProfileInfo;

			/// <summary>
			/// Binds the document on the ProfileListItem
			/// </summary>
			/// <param name="document">document to bind</param>
			protected override void Bind(DomDocument document)
			{
				// Builds a div holding a paragraph with the item text; the click listener sits on
				// the div and is registered for the capture phase.
				DomElement emptyDiv = document.CreateElement("div");
	            emptyDiv.SetAttribute("class", "item-container-profile");
	            Bound.AppendChild(emptyDiv);
	
				DomElement emptyListItem = document.CreateElement("p");
	            emptyDiv.AppendChild(emptyListItem);
	
				emptyDiv.AddEventListener("click", _click, true);
	
				DomText textNode = document.CreateTextNode(_string);
	
				// The ID and type attributes go on the paragraph, while the panel sets the ID
				// again on the outer element.
				emptyListItem.SetAttribute(DataIdString, _ProfileInfo.ID.ToString());		
				emptyListItem.SetAttribute(DataTypeString, "ProfilesListItem");
				emptyListItem.AppendChild(textNode);                         
			}	
		}

		/// <summary>
		/// Class that is used when passing ProfilesListItem instances between objects and only references to those are stored
		/// </summary>
		public class ProfilesListItemEventArgs : ListItemEventArgs
		{
			/// <summary>
			/// constructor
			/// </summary>
			/// <param name="item"></param>
			public ProfilesListItemEventArgs(ProfilesListItem item)
				: base(item)
			{
			}

			/// <summary>
			/// returns Item
			/// </summary>
			public new ProfilesListItem Item
			{
				get { return (ProfilesListItem)base.Item; }
			}
		}

		/// <summary>
		/// Set in HandlePostBind; UpdateProfilesList needs it to create elements, so the list must
		/// not be refreshed before binding.
		/// </summary>
		MonoMac.WebKit.DomDocument _Document = null;

		public ProfilesPanel(MonoMac.WebKit.DomElement bound)
			: base(bound)
		{
		}

		/// <summary>
		/// Perform any additional setup after <see cref="M:HtmlControls.CustomPanel.HandlePostBind(System.Windows.Forms.HtmlDocument)"/> loading the control.
		/// </summary>
		protected override void HandlePostBind(MonoMac.WebKit.DomDocument document)
		{
			// Keep the document first, because any of the handlers subscribed below may rebuild
			// the list at once.
			_Document = document;
			EventController.Instance.DeviceListChanged += HandleEventControllerInstanceDeviceListChanged;
			EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
		    EventController.Instance.ProfileNameChanged += HandleEventControllerInstanceProfileNameChanged;  
			EventController.Instance.ProfileListChanged += HandleEventControllerInstanceProfileListChanged;
			ContextMenuController.Instance.OnActivate += HandleContextMenuWrapperInstanceOnActivate;
		    ContextMenuController.Instance.OnRename += HandleContextMenuWrapperInstanceOnRename;
		    ContextMenuController.Instance.OnChangeApp += HandleContextMenuWrapperInstanceOnChangeApp;
		    ContextMenuController.Instance.OnCreateCopy += HandleContextMenuWrapperInstanceOnCreateCopy;
		    ContextMenuController.Instance.OnDelete += HandleContextMenuWrapperInstanceOnDelete;
		}

		/// <summary>
		/// Asks for confirmation first; anything other than Yes leaves the profile in place.
		/// </summary>
		private void HandleContextMenuWrapperInstanceOnDelete(object sender, ContextMenuController.ContextMenuEventArgs e)
		{
			// The context menu passes the profile ID as its object, so a payload of any other type
			// fails this cast.
			Guid profileToDelete = (Guid)e.Object;
			MasterProfile masterProfileToDelete = new MasterProfile(profileToDelete, EventController.Instance.Device.ID);

			string yesNoMessage = string.Format(new LString("{444ed321-ea92-4952-9bba-5968a6c6941e}", "Delete profile '{0}'?").Translated,
				masterProfileToDelete.Name);

			WPFMessageBoxResult result = IxreRia.BLManager.BLManager.ShowResultMessageBoxFromOtherThreadEvent2(yesNoMessage, 
				WPFMessageBoxButtons.YesNo, 
				WPFMessageBoxImage.Question);
			if (result != WPFMessageBoxResult.Yes)
			{
				return;
			}

			EventController.Instance.DeleteProfile(profileToDelete);
		}

        /// <summary>
        /// Copies the profile for the current device and rebuilds the list so the copy shows up in
        /// sorted order.
        /// </summary>
        private void HandleContextMenuWrapperInstanceOnCreateCopy(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            Guid profileToCopy = (Guid)e.Object;

            MasterProfile masterProfileToDelete = new MasterProfile(profileToCopy, EventController.Instance.Device.ID);
            masterProfileToDelete.CreateCopy();

            UpdateProfilesList();
        }

        /// <summary>
        /// Activates the profile when needed, then switches to the properties tab, so that tab
        /// shows the chosen profile.
        /// </summary>
        private void HandleContextMenuWrapperInstanceOnChangeApp(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            Guid profileToChange = (Guid)e.Object;

            if (profileToChange != EventController.Instance.Profile.ID)
            {   // Only activate this profile if it isn't already active
                HandleContextMenuWrapperInstanceOnActivate(sender, e);
            }
            // need it to activate first so that the properties are up to date from the file system for the selected profile.
            EventController.Instance.RaiseChangeTab("properties");
        }

        /// <summary>
        /// A null result from the input dialog means the user cancelled, and nothing changes.
        /// </summary>
        private void HandleContextMenuWrapperInstanceOnRename(object sender, ContextMenuController.ContextMenuEventArgs e)
        {
            Guid profileToRename = (Guid)e.Object;

            // Find returns null when no row carries this ID, and the name lookup below would then
            // throw.
            ProfilesListItem profileListItem = (ProfilesListItem)_items.Find(obj => (
                    (((ProfilesListItem)obj).ProfileItem.ID == profileToRename)));
            string result = GlobalUIController.Instance.ShowMessageGetInput(
                "Change Profile Name", new LString("68fb570a-af42-4771-a328-fc60d7562471", "Profile name:").Translated,
                profileListItem.ProfileItem.Name);
            if (result == null)
            {
                return;
            }

            ProfileInfoStruct profileInfo = profileListItem.ProfileItem;
            // The active profile is only renamed in memory and marked as edited; it is written out
            // later through the save path. Any other profile is saved at once.
            if (profileInfo.ID == EventController.Instance.Profile.ID)
            {
                // if currently selected profile, we only change in the textbox so show is updated, but only so we can access it in Properties
                EventController.Instance.ProfileName = EventController.CheckProfileName(result);
                EventController.Instance.EditedName = true;
                EventController.Instance.SetEnableSaveCancelState(true);	// This will prevent people from selecting another profile or something w/o saving.
            }
            else
            {   // just change the profile now.
                MasterProfile masterProfile = new MasterProfile(profileListItem.ProfileItem.ID,
                    EventController.Instance.Device.ID);
                // A default profile is copied first and the copy is marked Custom, so a later
                // rename does not copy it again.
                if (masterProfile.State == ProfileStateEnum.Default)
                {
                    masterProfile.CreateCopy();  // This will create a copy of the profile and assign it to current device, then open it
                    masterProfile.State = ProfileStateEnum.Custom;  // No longer the default profile, don't want new copies after this.
                }
                masterProfile.Name = EventController.CheckProfileName(result);
                masterProfile.Save();
                UpdateProfilesList();
            }
        }

	    /// <summary>
	    /// Reuses the click path, so activating from the menu and clicking a row select the profile
	    /// the same way.
	    /// </summary>
	    private void HandleContextMenuWrapperInstanceOnActivate(object sender, ContextMenuController.ContextMenuEventArgs e)
		{
			Guid profileToActivate = (Guid)e.Object;

			ProfilesListItem profileListItem = (ProfilesListItem)_items.Find(obj => (
					(((ProfilesListItem)obj).ProfileItem.ID == profileToActivate)));
			OnClickEventHandler(sender, new ListItemEventArgs(profileListItem));
		}

		void HandleEventControllerInstanceProfileListChanged(object sender, EventArgs e)
		{
			UpdateProfilesList();
		}

		void HandleEventControllerInstanceProfileNameChanged(object sender, ProfileChangedEventArgs e)
		{
            UpdateProfilesList();
		}

		/// <summary>
		/// A null profile brings no list change, so the rebuild is skipped.
		/// </summary>
		void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
		{
			if (e.Item == null)
			{
				return;
			}

			UpdateProfilesList();
		}

		/// <summary>
		/// This will populate the list of profiles from the RFS and display the first one (if there are any).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void HandleEventControllerInstanceDeviceListChanged(object sender, EventArgs e)
		{
			// If there are profiles, what should we do?
			// 1st time if defined - open last opened profile
			// Device change was made, show the FIRST profile in the list instead. If list (there should always be at least 1)
			// This logic is for the case of removing or adding keyboards/mice. In other words, new DB's may need to be displayed.
			if (MasterProfile.GetMasterProfilesForConnectedDevices().Count > 0)
			{
				// Picks the profile to show: the last saved choice at startup, otherwise the
				// current one if it still exists. An empty ID falls through to the first entry in
				// the list.
				ProfileInfoStruct profileStructToSelect = new ProfileInfoStruct();

                if (EventController.Instance.Profile == null)
                { // This can be null at startup time during initialization stuff.
                    Guid profileGUID = UserSettings.LastSelectedProfile;
                    // Find returns a default struct with an empty ID when the saved ID is no
                    // longer connected, which sends it to the first-entry fallback below.
                    profileStructToSelect = MasterProfile.GetMasterProfilesForConnectedDevices().Find(profileInfo => (profileInfo.ID == profileGUID));
                }
                else
                {
                    var exists = MasterProfile.GetMasterProfilesForConnectedDevices().Exists(profileInfo => (profileInfo.ID == EventController.Instance.Profile.ID));
                    if (exists)
                    { // The current one still exists, don't change it.
                        profileStructToSelect.ID = EventController.Instance.Profile.ID;
                    }
                    else
                    { // Can't find it, reset so it randomly chooses one on next if condition.
                        profileStructToSelect = new ProfileInfoStruct();
                    }
                }

				// If there is no guid in the last selected profile, then select the first one in the list.
				if (profileStructToSelect.ID == Guid.Empty)
				{
					List<ProfileInfoStruct> list = new List<ProfileInfoStruct>(MasterProfile.GetMasterProfilesForConnectedDevices());
					// The outer check already ensures at least one profile here, so list[0] is
					// always present.
					if (list.Count >= 0)
					{
						profileStructToSelect = list[0];
					}
					else
					{
						return;
					}
				}

				// Setting Profile raises ProfileChanged, which rebuilds the list as well; the
				// explicit rebuild covers the case where that event brings no change.
				EventController.Instance.Profile = new MasterProfile(profileStructToSelect.ID, EventController.Instance.Device.ID);
				UpdateProfilesList();
			}
		}

		/// <summary>
		/// Updates the profile list, dispalys profiles that match the product string. Sorted by name.
		/// </summary>
		protected void UpdateProfilesList()
		{
			// Rebuilds every row from scratch. Order is alphanumeric by name, so "Game2" sorts
			// before "Game10".
			ClearList();

			foreach (ProfileInfoStruct profileStruct in MasterProfile.GetMasterProfilesForConnectedDevices().OrderBy(x => x.Name, new AlphanumComparer()))
			{
                // Copies the loop variable so that struct fields can be read safely inside the
                // item setup.
                ProfileInfoStruct profileStructInstance = profileStruct;

				DomElement emptyListItem = _Document.CreateElement("div");
                ProfilesListItem item;
                // While a name edit is not yet saved, the active row shows the edited name from
                // EventController instead of the stored one.
                if (EventController.Instance.EditedName && EventController.Instance.Profile.ID == profileStructInstance.ID)
                {
                    // When name is edited, the output channel doesn't need to know. Only the profile and properties areas need to know that the name isn't saved yet. 
                    // The output channels will update the name when the files are saved.
                    // We need to update the display name.
                    ProfileInfoStruct tempStruct = new ProfileInfoStruct();
                    tempStruct.DisplayType = profileStructInstance.DisplayType;
                    tempStruct.ID = profileStructInstance.ID;
                    tempStruct.Name = EventController.Instance.Profile.Name;
                    tempStruct.State = profileStructInstance.State;
                    item = new ProfilesListItem(emptyListItem, tempStruct, _items.Count);
                }
                else
                {
                    item = new ProfilesListItem(emptyListItem, profileStructInstance, _items.Count);
                }
					
			    // Each row gets its own generated child name, since every row is of the same type.
			    item.SetTypeAndName("ListItem", MakeUniqueChildName<ListItem>("ListItem"));
                item.Bound.SetAttribute(DataIdString, profileStructInstance.ID.ToString());

                // The active profile gets the selected class; every other row gets the plain item
                // class.
                if (profileStructInstance.ID == EventController.Instance.Profile.ID)
			    {
			        item.Bound.SetAttribute("class", "selected-profile");
			    }
			    else
			    {
                    item.Bound.SetAttribute("class", "item-profile");
			    }

			    // Binding comes before appending and hooking the click, so the row already has its
			    // content when it enters the DOM.
			    item.BindControl(_Document);
				Bound.AppendChild(emptyListItem);

				item.Click += OnClickEventHandler;
				_items.Add(item);
			}
		}

		/// <summary>
		/// event generator called when user clicks on one of the ListBoxItems
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnClickEventHandler(object sender, ListItemEventArgs e)
		{
			// Clears the class of the previously active row before marking the clicked one. Note
			// this sets the class to empty, not to "item-profile".
			ProfilesListItem selectedItem = (ProfilesListItem)_items.Find(listItem => EventController.Instance.Profile.ID == ((ProfilesListItem)listItem).ProfileItem.ID);
			if (selectedItem != null)
			{
				selectedItem.Bound.SetAttribute("class", "");
			}

			ProfilesListItem item = (ProfilesListItem)e.Item;

			item.Bound.SetAttribute("class", "selected-profile");

			// Assigning Profile is what actually activates the profile; the class changes above
			// only update the display.
			EventController.Instance.Profile = new MasterProfile(item.ProfileItem.ID, EventController.Instance.Device.ID);
		}


		/// <summary>
		/// engine is shutting down, I must let go of all events
		/// </summary>
		public void UnregisterEvents()
		{
			// Must mirror every subscription in HandlePostBind, or the singletons keep this panel
			// alive and keep calling it.
			EventController.Instance.DeviceListChanged -= HandleEventControllerInstanceDeviceListChanged;
			EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
		    EventController.Instance.ProfileNameChanged -= HandleEventControllerInstanceProfileNameChanged;
			EventController.Instance.ProfileListChanged -= HandleEventControllerInstanceProfileListChanged;
			ContextMenuController.Instance.OnActivate -= HandleContextMenuWrapperInstanceOnActivate;
            ContextMenuController.Instance.OnRename -= HandleContextMenuWrapperInstanceOnRename;
            ContextMenuController.Instance.OnChangeApp -= HandleContextMenuWrapperInstanceOnChangeApp;
            ContextMenuController.Instance.OnCreateCopy -= HandleContextMenuWrapperInstanceOnCreateCopy;
            ContextMenuController.Instance.OnDelete -= HandleContextMenuWrapperInstanceOnDelete;
		}

		/// <summary>
		/// Bind the UI
		/// </summary>
		protected override void Bind(DomDocument document)
		{
			// The base bind must finish first so the list's elements exist before any handler can
			// rebuild it.
			base.Bind(document);

			// process extra stuff that this class adds.
			HandlePostBind(document);
		}
	}
}
