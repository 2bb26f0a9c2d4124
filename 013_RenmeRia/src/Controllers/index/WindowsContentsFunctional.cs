/*
 * Drives the main content panel: tabs, the action list, the macro editor, and the profile save and
 * cancel buttons. The panels share state through EventController.Instance, which holds the current
 * device, profile, action and mapping and the edit flags. Clicking an action selects it and its
 * mapping, copying the action first if it is pristine, then asks for the editor to open. Each
 * editor change saves valid input, turns a pristine action into an editable copy, marks the action
 * and mapping dirty and enables save and cancel. A pending device change picks which tabs are
 * shown. Bind resolves the child controls, and HandlePostBind then sets the starting state and
 * registers handlers that UnregisterEvents later detaches.
 */
using System;
using RenmeRia.HtmlControls;
using System.Timers;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using Localization;
using IxreRia.Utils;
using MonoMac.WebKit;
using MonoMac.Foundation;

namespace RenmeRia.Controllers.index
{
    public class WindowsContentsFunctional : CustomPanel, IEventsUser
    {
        private MainTabControl          mainTabControl;
        private MacroEditorCombined     macroEditorCombined;
        private ActionsContainer        actionsContainer;
        private Label                   labelDevices;
        private DevicesPanel            devices;
        private Label                   labelProfiles;
        private ProfilesPanel           profiles;
        private ButtonWithLabel         newProfile;
        private Button                  cancel;
        private Button                  save;

        public WindowsContentsFunctional(DomElement bound) :
            base(bound)
        {
        }

        #region TabControl
        public void SetNewsButtonVisible(bool newsButtonVisible)
        {
            mainTabControl.SetNewsButtonVisible (newsButtonVisible, true);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Linear scan that returns the first mapping whose action ID matches, or null; the caller
        /// stores that null as the current mapping.
        /// </summary>
        private Mapping GetMappingByActionId (IxreRia.BLManager.Entities.Mappings mappings, Guid actionId)
        {
            foreach (Mapping mapping in mappings) {
                if (mapping.Action.ID == actionId) 
                {
                    return mapping;
                }
            }
            return null;
        }
        /// <summary>
        /// The clone is flagged IsFresh, which later decides its state, whether the reset button is
        /// offered and whether it is added to the profile's actions.
        /// </summary>
        private ProfileAction CopyProfileAction (ProfileAction action)
        {
            ProfileAction copyAction = (ProfileAction)action.Clone ();
            copyAction.IsFresh = true;
            
            return copyAction;
        }
        
        private void OnClick (object sender, ListBox.ListItemEventArgs e)
        {
            MainWindowController.ShowMessageBox ("Clicked a device", e.Item.StringValue);
        }
        #endregion

		#region UI Event Handlers
        private void SetActionsVisible(bool visible)
        {
            // Visibility is toggled by a script function in the page, with the flag passed as the
            // text GetBoolString returns.
            HtmlUtils.CallFunctionJS(bound, "setActionsContainerVisible", GetBoolString(visible));
        }
        private void ActiveTabChanged(object sender, ControlEventHandlerArgs e)
        {
            // The actions list shows only on the "mappings" tab.
            SetActionsVisible (e.Ctl.Name == "mappings");

            // Leaving "mappings" while the editor is open hides it directly, without the Save call
            // that HideMacroEditor makes.
            if (macroEditorCombined.IsVisible && e.Ctl.Name != "mappings")
            {
                macroEditorCombined.IsVisible = false;
                EventController.Instance.RaiseMappingEditorClosed ();
            }
        }
        public void HandleNewProfileClick(object sender, ControlEventHandlerArgs e)
        {
            // The new profile belongs to the current device and is saved before the device list
            // refresh, so the refresh can include it.
            MasterProfile profile = MasterProfile.CreateMasterProfile (EventController.Instance.Device.ID);
            profile.Name = new LString("{ece8813b-323a-40f8-9ae5-853c0c8b4683}", "New Profile").Translated;
            profile.State = ProfileStateEnum.Created;
            
            profile.Save();
            
            // Refresh the profile combo
            EventController.Instance.RaiseDeviceListChanged();
            
            // And, select the new profile
            EventController.Instance.Profile = profile;
        }
        private void HandleNewActionClick (object sender, ControlEventHandlerArgs e)
        {
            ContextMenuController.Instance.RaiseNewAction();
        }
        #endregion

        #region Events registration
        /// <summary>
        /// Every handler attached here must be detached in UnregisterEvents; calling this twice
        /// would attach each handler twice.
        /// </summary>
        public void RegisterEvents()
        {
            actionsContainer.OnActionClick          += HandleActionsOnActionClick;
            EventController.Instance.DeviceWillChange += HandleEventControllerInstanceDeviceWillChange;
            save.Click                              += HandleSaveClick;
            cancel.Click                            += HandleCancelClick;
            EventController.Instance.EnableSaveCancelState += HandleEventControllerInstanceEnableSaveCancelState;
            newProfile.Click                        += HandleNewProfileClick;
            actionsContainer.NewActionClick         += HandleNewActionClick;

            macroEditorCombined.OnChange  += OnMacroEditorChange;
            EventController.Instance.OnOpenMacroEditor += HandleOnOpenMacroEditor;
            EventController.Instance.OnCloseMacroEditor += HandleOnCloseMacroEditor;
        }
        #endregion

        #region ControlBase methods
        protected override void HandlePostBind(DomDocument document)
        {
            // Properties page
            actionsContainer.DisplayAsClear                = true;
            
            // Tab control
            mainTabControl.OnTabPanelActivate             += ActiveTabChanged;
            // Starting tab set; HandleEventControllerInstanceDeviceWillChange replaces it when a
            // device is chosen.
            mainTabControl.ShowTabs(new string[] { 
                                                    "properties", 
                                                    "d3MSettings",
                                                    "d3HSettings",
                                                    "mappings",
                                                    "statistics",
            });

            // Save and cancel stay disabled until an EnableSaveCancelState notification turns them
            // on.
            save.IsEnabled   = false;
            cancel.IsEnabled = false;

            HtmlUtils.CallFunctionJS (bound, "attachMappingsEditorBottomFixToMainTabControlOnResize");
            
            RegisterEvents();
        }
        #endregion
        
		#region [> Macro Editor <]
		private void HandleOnCloseMacroEditor (object sender, EventArgs e)
		{
			HideMacroEditor ();
		}

		/// <summary>
		/// The editor is saved before it is hidden, so closing it keeps pending edits.
		/// </summary>
		public void HideMacroEditor()
		{
            macroEditorCombined.Save ();
            
            macroEditorCombined.IsVisible = false;
            
            EventController.Instance.RaiseMappingEditorClosed();
		}
		
		private void HandleOnOpenMacroEditor (object sender, EventArgs e)
		{
            // When CheckWoWMouseMacro fails, the editor is closed (and saved) instead of being
            // opened.
            if (!GlobalUIController.CheckWoWMouseMacro())
            {
                HideMacroEditor();
                return;
            }

			ShowMappingEditorWithCurrentProfileAction();
		}
		
		/// <summary>
		/// Does nothing without a selected action. Valid editor input is saved, and the name-change
		/// notification is raised on every change. The rest runs only when FirstOnEdit is false: a
		/// new action leaves NewAction once ActionCountAlert returns false, and an existing action
		/// is copied if pristine, then marked dirty together with its mapping.
		/// </summary>
		private void OnMacroEditorChange (object sender, EventArgs e)
		{
			if (EventController.Instance.Action == null) {
				return;
			}

			if (macroEditorCombined.IsValid ()) {
				macroEditorCombined.Save();
			}

            // Change the name
            EventController.Instance.RaiseActionNameChanged ();
                    
            if (!macroEditorCombined.FirstOnEdit)
            {
                if (EventController.Instance.NewAction)
                {
                    // Only when ActionCountAlert returns false does a new action stop being new,
                    // and it becomes Fresh only if it was cloned as fresh.
                    if (!EventController.Instance.ActionCountAlert ())
                    {
                        EventController.Instance.NewAction  = false;
                        
                        if (EventController.Instance.Action.IsFresh)
                        {
                            EventController.Instance.Action.State = ActionStateEnum.Fresh;
                        }
                    }
                }
                else 
                {
                    ProfileAction oldAction = EventController.Instance.Action;

                    // A pristine action is never edited in place: a copy under the same parent
                    // takes its place as the current action.
                    if(oldAction.State == ActionStateEnum.Pristine && !EventController.Instance.ActionCountAlert ())
                    {
                        // Copy the action
                        EventController.Instance.Action = (ProfileAction)oldAction.CreateCopy(oldAction.ParentID);

                        EventController.Instance.Action.IsFresh     = true;
                        // The name is only replaced when GetUniqueActionName returns something
                        // different from the current name.
                        string name = EventController.Instance.Profile.Profile.GetUniqueActionName (EventController.Instance.Action.Name, EventController.Instance.Action.ActionID, 300);
                        if (name != EventController.Instance.Action.Name)
                        {
                            EventController.Instance.Action.Name     = name;
                        }
                        
                        // Reloading points the editor at the copy, so further edits do not touch
                        // the pristine original.
                        macroEditorCombined.Load (EventController.Instance.Action);
                    }
                    EventController.Instance.Action.IsDirty     = true;
                    
                    // The mapping is pointed at the edited action so that saving the profile
                    // writes the new binding.
                    if (EventController.Instance.Mapping != null)
                    {
                        EventController.Instance.EditedMapping   = true;
                        EventController.Instance.Mapping.Action  = EventController.Instance.Action;
                        EventController.Instance.Mapping.IsDirty = true;
                    }
                    
                    EventController.Instance.AddSelectedActionToProfileActionsIfFreshAndNotAddedYet();
                }

                if (EventController.Instance.Mapping != null)
                {
                    macroEditorCombined.EnableDefaultButton(true);
                }

                // Reset is offered only for dirty actions that are not fresh.
                if (EventController.Instance.Action.IsDirty && !EventController.Instance.Action.IsFresh)
                {
                    macroEditorCombined.EnableResetButton(true);
                }

                // Records that actions were edited and asks EventController to enable save and
                // cancel.
                EventController.Instance.EditedActions      = true;
                EventController.Instance.SetEnableSaveCancelState(true);
            }
		}
		#endregion

        #region [> Event Handlers  <]
		private void HandleActionsOnActionClick (object sender, ListBox.ListItemEventArgs e)
		{
		    ActionsPanel.ActionsListItem ali  = (ActionsPanel.ActionsListItem)e.Item;

			// Only the first layer's mappings are searched.
			IxreRia.BLManager.Entities.Mappings mappings   = EventController.Instance.Profile.Profile.Layers[0];
			ProfileAction paCurrent = (ProfileAction)ali.ActionItem;

            // Get the Mapping associated to this ActionID
            EventController.Instance.Mapping = GetMappingByActionId (mappings, paCurrent.ID);

            if (paCurrent.State == ActionStateEnum.Pristine)
			{
				paCurrent = CopyProfileAction(paCurrent);
			}

            EventController.Instance.Action = paCurrent;

			if (EventController.Instance.Mapping != null)
			{
                EventController.Instance.Mapping.Action         = paCurrent;
			}
			
		    // Opening is requested through EventController rather than by showing the editor here.
		    EventController.Instance.RaiseOpenMacroEditor ();
		}
		
		private void ShowMappingEditorWithCurrentProfileAction ()
		{
			macroEditorCombined.Load(EventController.Instance.Action);
			macroEditorCombined.IsVisible = true;
			EventController.Instance.RaiseMappingEditorOpened ();
		}
		
		private void HandleEventControllerInstanceEnableSaveCancelState (object sender, EnableSaveCancelStateArgs e)
		{
			// Save and cancel are always enabled or disabled together.
			save.IsEnabled   = e.Item;
			cancel.IsEnabled = e.Item;
		}
		private void HandleSaveClick(object sender, ControlEventHandlerArgs e)
		{
			EventController.Instance.SaveProfile (true);
		}
		private void HandleCancelClick(object sender, ControlEventHandlerArgs e)
		{
			// Any answer except Yes leaves the edits in place; the prompt ends with the current
			// profile's name.
			if (GlobalUIController.Instance.ShowMessageBox (new LString("0a2bbf57-afe8-40b3-b220-816d5e0ad5c6", new LString("0a2bbf57-afe8-40b3-b220-816d5e0ad5c6", "SteelSeries Engine").Translated).Translated, new LString("aab082fb-130f-414d-9bac-2803f7aa2376", "Reset Changes for Profile '").Translated + EventController.Instance.Profile.Name + "'?", WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question) != WPFMessageBoxResult.Yes) {
				return;
			}
			
			EventController.Instance.CancelEdited();
		}
		/// <summary>
		/// Chooses tabs by the type of the incoming device. For profiled mice, the HID checks run
		/// in order, DeviceIsD3, then DeviceIsWoWGold, then DeviceIsWoWWireless, and the first
		/// match wins. A mouse matching none of them, or any other device type, leaves the current
		/// tabs as they are. Headsets get no mappings tab.
		/// </summary>
		private void HandleEventControllerInstanceDeviceWillChange (object sender, DeviceChangedEventArgs e)
		{
        	Device device = new Device(e.Item.ID);

            if(device.DeviceType == DeviceType.ProfiledMouseDevice)
            {
                if(DriverCommunication.BusDriverWrapper.DeviceIsD3(new DriverCommunication.DeviceHID(device.PhysicalID)))
                    mainTabControl.ShowTabs(new string[] {
                                                        "properties", 
                                                        "d3MSettings",
                                                        "mappings",
                                                        "statistics",
                    });
                else if(DriverCommunication.BusDriverWrapper.DeviceIsWoWGold(new DriverCommunication.DeviceHID(device.PhysicalID)))
                    mainTabControl.ShowTabs(new string[] {
                                                        "properties", 
                                                        "wowGESettings",
                                                        "mappings",
                                                        "statistics",
                    });
                else if(DriverCommunication.BusDriverWrapper.DeviceIsWoWWireless(new DriverCommunication.DeviceHID(device.PhysicalID)))
                    mainTabControl.ShowTabs(new string[] {
                                                        "properties", 
                                                        "wowGEWSettings",
                                                        "mappings",
                                                        "statistics",
                    });
            }
            else if (device.DeviceType == DeviceType.ProfiledHeadsetDevice)
            {
                mainTabControl.ShowTabs(new string[] {
                                                        "properties", 
                                                        "d3HSettings",
                });
            }
            else if (device.DeviceType == DeviceType.ProfiledFreeControllerDevice)
            {
                mainTabControl.ShowTabs(new string[] {
                                                        "properties", 
                                                        "mappings", 
                                                        "freeControllerSettings",
                });
            }
		}
		#endregion


        #region IEventsUser implementation
        /// <summary>
        /// Detaches the handlers attached in RegisterEvents, so none of them fire after teardown.
        /// </summary>
        public void UnregisterEvents()
        {
            actionsContainer.NewActionClick -= HandleNewActionClick;
            actionsContainer.OnActionClick   -= HandleActionsOnActionClick;
            EventController.Instance.DeviceWillChange -= HandleEventControllerInstanceDeviceWillChange;
            save.Click                        -= HandleSaveClick;
            cancel.Click                      -= HandleCancelClick;
            EventController.Instance.EnableSaveCancelState -= HandleEventControllerInstanceEnableSaveCancelState;
            newProfile.Click                  -= HandleNewProfileClick;
            actionsContainer.NewActionClick -= HandleNewActionClick;

            macroEditorCombined.OnChange            -= OnMacroEditorChange;
            EventController.Instance.OnOpenMacroEditor -= HandleOnOpenMacroEditor;
            EventController.Instance.OnCloseMacroEditor -= HandleOnCloseMacroEditor;
        }
        #endregion
        
        #region ControlBase implementation
        protected override void Bind(DomDocument document)
        {
            // The base bind runs before children are resolved, and HandlePostBind runs last
            // because it configures and subscribes to these fields.
            base.Bind (document);

            mainTabControl             = this.AddRequiredField<MainTabControl>(document,     bound, "MainTabControl", "mainTabControl");
            macroEditorCombined        = this.AddRequiredField<MacroEditorCombined>(document,bound, "MacroEditorCombined", "macroEditorCombined");
            actionsContainer           = this.AddRequiredField<ActionsContainer>(document,   bound, "ActionsContainer", "actionsContainer");
            labelDevices               = this.AddRequiredField<Label>(document,              bound, "Label", "labelDevices");
            devices                    = this.AddRequiredField<DevicesPanel>(document,       bound, "DevicesPanel", "devices");
            labelProfiles              = this.AddRequiredField<Label>(document,              bound, "Label", "labelProfiles");
            profiles                   = this.AddRequiredField<ProfilesPanel>(document,      bound, "ProfilesPanel", "profiles");
            newProfile                 = this.AddRequiredField<ButtonWithLabel>(document,    bound, "ButtonWithLabel", "newProfile");
            cancel                     = this.AddRequiredField<Button>(document,             bound, "Button", "cancel");
            save                       = this.AddRequiredField<Button>(document,             bound, "Button", "save");
            
            HandlePostBind(document);
        }
        #endregion
    }
}
