using System;
using System.Collections.Generic;
using System.Linq;

using IxreRia.BLManager.Entities;
using static RenmeRia.Controllers.index.FreeTabs;
using IxreRia.Actions;
using Action = IxreRia.BLManager.Entities.Action;

namespace RenmeRia
{
    /// <summary>
    /// This class is used to controll all events in the window
    /// Its a singleton, refrencing to its instance is done in the index.xaml.cs  (Me)
    /// </summary>
    public sealed class EventController
    {

        private DeviceInfoStruct _Device;
        private MasterProfile _Profile;
        private ProfileAction _Action;
        private Mapping _Mapping;
        private DragDropController dragDrop;

        public event EventHandler<DeviceChangedEventArgs> DeviceWillChange;
        public event EventHandler<DeviceChangedEventArgs> DeviceChanged;
        public event EventHandler<ProfileChangedEventArgs> ProfileWillChange;
        public event EventHandler<ProfileChangedEventArgs> ProfileChanged;
        public event EventHandler DeviceListChanged;
        public event EventHandler<EnableSaveCancelStateArgs> EnableSaveCancelState;
        public event EventHandler<ProfileChangedEventArgs> ProfileNameChanged;
        public event EventHandler<ChangeTabsEventArgs> ChangeTabs;
        public event EventHandler ProfileListChanged;
        public event EventHandler<ActionChangedEventArgs> ActionNameChanged;
        public event EventHandler<ActionChangedEventArgs> ActionListChanged;
        public event EventHandler OnSaveMacros;
        public event EventHandler OnSaveProperties;
        public event EventHandler OnOpenMacroEditor;
        public event EventHandler OnCloseMacroEditor;
        public event EventHandler OnMappingEditorOpened;
        public event EventHandler OnMappingEditorClosed;
        public event EventHandler<ControllerSizeChangedEventArgs> OnWindowControllerSizeChanged;
        public event EventHandler<ActionChangedEventArgs> OnActionDelete;
        public event EventHandler InGameModeChanged;
        public event EventHandler<ComboBoxIndexChangedEventArgs> OnLJoystickIndexChanged;
        public event EventHandler<ComboBoxIndexChangedEventArgs> OnRJoystickIndexChanged;
        public event EventHandler<FreeTabsEventArgs> OnFREETabChanged;
        public event EventHandler<FREESettingsPresetEventArgs> OnFREESettingsPresetChanged;
        // Mapping Hotspot restyle events
        public event EventHandler<HotSpotMappingEventArgs> OnHightlightedHotspot;
        public event EventHandler<HotSpotMappingEventArgs> OnMarkedHotspot;
        /// <summary>
        /// Indicates whether changes to the profile has been made.
        /// </summary>
        public bool EditedSettings = false ;
        /// <summary>
        /// Indicates whether the edited flag of any profile property has been set.
        /// </summary>
        public bool EditedProperties = false;
        /// <summary>
        /// Indicates whether the edited flag of any profile action has been set.
        /// </summary>
        public bool EditedActions = false;
        /// <summary>
        /// Indicates whether the name of the profile has been edited.
        /// </summary>
        public bool EditedName = false;
        /// <summary>
        /// Indicates whether the mapping of the hardware has been edited.
        /// </summary>
        public bool EditedMapping = false;
        /// <summary>
        /// Indicates whether a new action is being created
        /// </summary>
        public bool NewAction = false;

        /// <summary>
        /// Property that tells you whether any property of the profile has been edited.
        /// </summary>
        public bool Edited
        {
            get
            {
                if (EditedSettings) { return true; }
                if (EditedProperties) { return true; }
                if (EditedActions) { return true; }
                if (EditedName) { return true; }
                if (EditedMapping) { return true; }
                if (NewAction) { return true; }
                return false;
            }
        }

        public bool IsInGameMode
        {
            get
            {
                // This returns false when no profile or inner profile is loaded, so callers can
                // query it before any selection.
                if (Profile == null) { return false; }
                if (Profile.Profile == null) { return false; }
                return Profile.Profile.IsInGameMode;
            }
        }

        private static readonly EventController _Instance = new EventController();
        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static EventController Instance
        {
            get { return _Instance; }
        }
        public DragDropController DragDrop
        {
            get
            {
                return dragDrop;
            }
        }

        public DeviceInfoStruct Device
        {
            get
            {
                return _Device;
            }
            set
            {
                // Only if we're actualy changing a different device -> else do nothing
                if (value.ID == _Device.ID)
                    return ;

                DeviceInfoStruct newDevice = value;

                // Save the profile, if need be: this might also save the settings
                SaveProfile(false);

                // Only now we raise the event, like if its changed, the newly assigned settings will be used.
                RaiseDeviceWillChange(newDevice);

                _Device = value;
                IxreRia.Utils.UserSettings.LastSelectedDevice = value.ID;

                if (_Profile != null)
                {
                    // But we must change the profile => for changing the settings to be refleted
                    _Profile = new MasterProfile(_Profile.ID, _Device.ID);
                    SelectCurrentProfile();
                }
               
                RaiseDeviceChanged(_Device);
                // The lists showing the profile's mappings and actions follow the new profile
                if (_Profile != null)
                    RaiseProfileChanged(_Profile);
            }
        }

        public MasterProfile Profile
        {
            get
            {
                return _Profile;
            }
            set
            {
                // This is reference equality, so a fresh MasterProfile with the same ID still runs
                // the full switch. CancelEdited and SelectProfile depend on this to reload.
                if (value == _Profile) { return; }

                MasterProfile newProfile = value;
                // The selection is cleared before saving, so nothing keeps pointing into the
                // profile that is about to be replaced.
                Mapping = null;
                Action = null;
                // Save profile; will save all 3: itself, its settings & its actions if required
                SaveProfile(false);

                // RaiseProfileWillChange: the settings still have the "old" value: the settings loaded at the double click 
                // of the profile saved in globalsetting.xml (or the settings assigned within the same session when some where changed) => will be used after we close the UC
                RaiseProfileWillChange(newProfile);
                _Profile = value;
                // value must not be null here, because its ID is read for the stored last
                // selection.
                IxreRia.Utils.UserSettings.LastSelectedProfile = value.ID;

                // Load profile
                SelectCurrentProfile();

                // RaiseProfileChanged: new settings are "globally" available
                RaiseProfileChanged(_Profile); 
            }
        }

        public object ProfileSettings
        {
            get;
            set;
        }

        public List<string> AppList
        {
            get;
            set;
        }

        public string ProfileName
        {
            get
            {
                return _Profile.Name;
            }
            set
            {
                _Profile.Name = value;
                EditedName = true;
                RaiseProfileNameChanged(_Profile);
            }
        }

        public ProfileAction Action
        {
            get
            {
                return _Action;
            }
            set
            {
                _Action = value;
            }
        }

        public Mapping Mapping
        {
            get
            {
                return _Mapping;
            }
            set
            {
                _Mapping = value;
            }
        }

        private EventController()
        {
            dragDrop = new DragDropController();
        }

        /// <summary>
        /// This method will raise the DeviceWillChange Event.
        /// </summary>
        /// <param name="newDevice">Information about the device to be assigned: used to send to the event handler</param>
        private void RaiseDeviceWillChange(DeviceInfoStruct newDevice)
        {
            if (DeviceWillChange != null)
            {
                DeviceWillChange(_Instance, new DeviceChangedEventArgs(newDevice));
            }
        }

        /// <summary>
        /// This method will raise the DeviceChanged Event. 
        /// </summary>
        /// <param name="device">Information about the device to be assigned: used to send to the event handler</param>
        private void RaiseDeviceChanged(DeviceInfoStruct device)
        {
            if (DeviceChanged != null)
            {
                DeviceChanged(_Instance, new DeviceChangedEventArgs(device));
            }
            // Every device change, and every profile change below, also tells views to close the
            // mapping editor.
            RaiseMappingEditorClosed();
        }

        /// <summary>
        /// This method will raise the ProfileWillChange Event.
        /// </summary>
        /// <param name="newProfile">Information about the profile to be assigned: used to send to the event handler</param>
        public void RaiseProfileWillChange(MasterProfile newProfile)
        {
            if (ProfileWillChange != null)
            {
                ProfileWillChange(this, new ProfileChangedEventArgs(newProfile));
            }
        }

        /// <summary>
        /// This method will raise the ProfileChanged Event
        /// </summary>
        /// <param name="profile">Information about the profile to be assigned: used to send to the event handler</param>
        public void RaiseProfileChanged(MasterProfile profile)
        {
            if (ProfileChanged != null)
            {
                ProfileChanged(this, new ProfileChangedEventArgs(profile));
            }
            RaiseMappingEditorClosed();
        }

        /// <summary>
        /// This method will raise the DeviceListChanged Event
        /// </summary>
        public void RaiseDeviceListChanged()
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, EventArgs.Empty);
            }
        }

        public void SetEnableSaveCancelState(bool enable)
        {
            if (EnableSaveCancelState != null)
            {
                EnableSaveCancelState(this, new EnableSaveCancelStateArgs(enable));
            }
        }

        /// <summary>
        /// This method will raise the ProfileNameChanged Event
        /// </summary>
        /// <param name="profile">Information about the profile</param>
        public void RaiseProfileNameChanged(MasterProfile profile)
        {
            if (ProfileNameChanged != null)
            {
                ProfileNameChanged(this, new ProfileChangedEventArgs(profile));
            }
        }

        /// <summary>
        /// This method will raise the ProfileListChanged Event
        /// </summary>
        public void RaiseProfileListChanged()
        {
            if (ProfileListChanged != null)
            {
                ProfileListChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This method will raise the ChangeTabs Event
        /// </summary>
        public void RaiseChangeTab(string tabName)
        {
            if (ChangeTabs != null)
            {
                ChangeTabs(this, new ChangeTabsEventArgs(tabName));
            }
        }

        /// <summary>
        /// This method will raise the ActionNameChanged Event
        /// </summary>
        public void RaiseActionNameChanged()
        {
            if (ActionNameChanged != null)
            {
                ActionNameChanged(this, new ActionChangedEventArgs(Action));
            }
        }

        /// <summary>
        /// This method will raise the ActionListChanged Event
        /// </summary>
        public void RaiseActionListChanged()
        {
            if (ActionListChanged != null)
            {
                ActionListChanged(this, ActionChangedEventArgs.Empty);
            }
        }

        /// <summary>
        /// This method will raise the ActionListChanged Event
        /// </summary>
        public void RaiseActionListChanged(Action action)
        {
            if (ActionListChanged != null)
            {
                ActionListChanged(this, new ActionChangedEventArgs((ProfileAction)action));
            }
        }

        /// <summary>
        /// This method will raise the OnActionDelete Event.
        /// Used to alert the window that the current action has changed.
        /// </summary>
        /// <param name="action">Information about the action</param>
        public void RaiseDeleteAction(Action action)
        {
            if (OnActionDelete != null)
            {
                OnActionDelete(this, new ActionChangedEventArgs((ProfileAction)action));
                SetEnableSaveCancelState(true);
            }
        }

        /// <summary>
        /// This method will raise the InGameModeChanged Event
        /// </summary>
        public void RaiseInGameModeChanged()
        {
            if (InGameModeChanged != null)
            {
                InGameModeChanged(this, EventArgs.Empty);
            }
        }

        public void RaiseLJoystickIndexChanged(int index)
        {
            if (OnLJoystickIndexChanged != null)
            {
                OnLJoystickIndexChanged(this, new ComboBoxIndexChangedEventArgs(index));
            }
        }

        public void RaiseRJoystickIndexChanged(int index)
        {
            if (OnRJoystickIndexChanged != null)
            {
                OnRJoystickIndexChanged(this, new ComboBoxIndexChangedEventArgs(index));
            }
        }

        public void RaiseFREESettingsPresetChanged(IxreRia.Devices.FREESettings settings)
        {
            if (OnFREESettingsPresetChanged != null)
            {
                OnFREESettingsPresetChanged(this, new FREESettingsPresetEventArgs(settings));
            }
        }

        public void RaiseFREETabChanged(FreeTabsEventArgs e)
        {
            if (OnFREETabChanged != null)
            {
                OnFREETabChanged(this, e);
            }
        }

        public void RaiseAllChanged()
        {
            RaiseDeviceListChanged();
            RaiseProfileListChanged();
            RaiseActionListChanged();
            // This re-raises the device will-change and changed events with the current device,
            // without running the Device setter. That means there is no save and no profile
            // reload.
            RaiseDeviceWillChange(Device);
            RaiseDeviceChanged(Device);
            RaiseProfileChanged(Profile);
        }

        public void RaiseOnWindowControllerSizeChanged(ControllerSizeChangedEventArgs e)
        {
            if (OnWindowControllerSizeChanged != null)
            {
                OnWindowControllerSizeChanged(this, e);
            }
        }

        /// <summary>
        /// This method will raise the OnMappingEditorOpened Event
        /// </summary>
        public void RaiseMappingEditorOpened()
        {
            if (OnMappingEditorOpened != null)
            {
                OnMappingEditorOpened(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// This method will raise the OnMappingEditorClosed Event
        /// </summary>
        public void RaiseMappingEditorClosed()
        {
            if (OnMappingEditorClosed != null)
            {
                OnMappingEditorClosed(this, EventArgs.Empty);
            }
        }

        #region Hotspot Restyle Events
        /// <summary>
        /// This method will raise the OnMarkedHotspot Event
        /// </summary>
        public void RaiseMarkedHotspot(Guid mappingID)
        {
            if (OnMarkedHotspot != null)
            {
                OnMarkedHotspot(this, new HotSpotMappingEventArgs(mappingID));
            }


        }
        public void RaiseHighlightedHotspot(Guid mappingID)
        {
            if (OnHightlightedHotspot != null)
            {
                OnHightlightedHotspot(this, new HotSpotMappingEventArgs(mappingID));
            }
        }
        #endregion

        /// <summary>
        /// This method will raise the OnSaveMacros Event
        /// </summary>
        private void RaiseSaveMacros()
        {
            if (OnSaveMacros != null)
            {
                OnSaveMacros(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This method will raise the OnOpenMacroEditor Event
        /// </summary>
        public void RaiseOpenMacroEditor()
        {
            // The macro editor is not opened while the current profile is in in-game mode.
            if (Instance.IsInGameMode) { return; }
            if (OnOpenMacroEditor != null)
            {
                OnOpenMacroEditor(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This method will raise the OnCloseMacroEditor Event
        /// </summary>
        public void RaiseCloseMacroEditor()
        {
            if (OnCloseMacroEditor != null)
            {
                OnCloseMacroEditor(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This method will raise the OnSavePropoerties Event
        /// </summary>
        private void RaiseSaveProperties()
        {
            if (OnSaveProperties != null)
            {
                OnSaveProperties(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the various "hasBeenEditedFlags" to false and disables the save and cancel buttons.
        /// </summary>
        private void ResetEditedFlags()
        {
            EditedActions = false;
            EditedProperties = false;
            EditedSettings = false;
            EditedName = false;
            EditedMapping = false;
            NewAction = false;
            SetEnableSaveCancelState(false);
        }

        /// <summary>
        /// Cancel editor actions endpoint
        /// </summary>
        public void CancelEdited()
        {
            ResetEditedFlags();
            Action = null;
            Mapping = null;
            // This goes through the Profile setter with a freshly loaded instance. Because the
            // flags were reset first, SaveProfile does nothing and nothing is prompted.
            Instance.Profile = new MasterProfile(_Profile.ID, _Device.ID);
            RaiseDeviceListChanged();
        }

        private string GetProfileName()
        {
            // This is a fallback for the save prompt text when there is no profile or it has no
            // name.
            if (Profile == null) { return "Unnamed"; }
            if (Profile.Name == null) { return "Unnamed"; }
            return Profile.Name;
        }
        /// <summary>
        /// Method used to save an edited profile
        /// </summary>
        internal void SaveProfile(bool skipConfirmation)
        {
            // nothing to save
            if (!EditedSettings && !EditedProperties && !EditedActions && !EditedName && !NewAction && !EditedMapping) { return; }
            // control fresh actions
            List<Action> actionsToAdd = Profile.Profile.Actions.FindAll(action => { return action.IsFresh; });

            //Check if the left mouse button is mapped -> no, whine about it
            if (Profile.Profile.Device.DeviceType == IxreRia.BLManager.Entities.DeviceType.Mouse && 
                !Profile.IsLeftClickPresentInMapping && 
                IxreRia.BLManager.BLManager.ShowResultMessageBoxFromOtherThreadEvent2(new Localization.LString("ef35b1a1-fa59-4838-b4b9-35732d477708", "The Left Mouse button is not mapped in this profile. Are you sure you want to save it?").Translated, IxreRia.Utils.WPFMessageBoxButtons.YesNo, IxreRia.Utils.WPFMessageBoxImage.Warning) != IxreRia.WPFMessageBoxResult.Yes)
            {
                return;
            }

            // if changes exists and "save" is checked
            if (!skipConfirmation && IxreRia.BLManager.BLManager.ShowResultMessageBoxFromOtherThreadEvent2(string.Format("{0}{1}'?", new Localization.LString("3abcc63c-df7a-48fc-ba01-e0aa1d119146", "Save Changes to Profile '").Translated, GetProfileName()), IxreRia.Utils.WPFMessageBoxButtons.YesNo, IxreRia.Utils.WPFMessageBoxImage.Question) != IxreRia.WPFMessageBoxResult.Yes)
            {
                // Declining the save prompt throws away the pending-change flags, so the next
                // device or profile switch will not ask again. The edited objects themselves are
                // not reverted here.
                ResetEditedFlags();
                return;
            }

            // Settings changed: change the basic property inside our _Profile object;
            if (EditedSettings)
            {
                _Profile.Profile.Settings = ProfileSettings;
            }

            // get profile to save and ID for future check
            MasterProfile profileToSave = _Profile;
            Guid tempID = profileToSave.ID;

            // save as copy when needed: originals readonly profiles which will be copies with the edited actions.
            if (profileToSave.State == ProfileStateEnum.Original)
            {
                // A profile in the Original state is turned into a copy before changes are
                // applied. This can give it a new ID, which the check after Save() relies on.
                profileToSave.CreateCopy();
            }
            // raise event for save actions when needed
            if (EditedActions)
            {
                RaiseSaveMacros();
            }

            //check missing press-release actions
            FillMissingReleaseKeys();

            // check profile name
            profileToSave.Name = CheckProfileName(profileToSave.Name);
            // Check actions names
            CheckActionNames();


            // apply properties
            if (EditedProperties)
            {
                // set Apps list to activate profile for
                profileToSave.ActivationApps = AppList;
            }

            //Add new actions to profile
            AddActionsToProfileActionsIfFreshAndNotAddedYet(actionsToAdd);

            // save changes
            if (profileToSave.Save())
            {
                // reset global flags
                ResetEditedFlags();
                // Refresh profile if required
                if (profileToSave != null)
                {
                    // An ID different from tempID means the save went into a copy, so the copy
                    // becomes the current profile. If the ID is the same, the stored profile is
                    // reloaded in place.
                    if (profileToSave.ID != tempID)
                    {
                        // now settings are right, yet we don't overwrite the settings: they are special and overwriting them would make some funcy "havoc" in the profile ring structure
                        // as we would be dealing with 2 Profiles with the same name, inside the same XML... => this would lead to great confusion 
                        _Profile = profileToSave;
                    }
                    else
                    {
                        profileToSave.Profile.ReloadProfile();
                    }

                    RaiseDeviceListChanged();
                }
            }
        }

        ///<summary>
        /// Method which fills missing actions in mapping lists.
        /// </summary>
        private void FillMissingReleaseKeys()
        {
            // This only runs when actions were edited. It must come before Save() so that the
            // added releases are written along with the actions.
            if (!EditedActions || Profile == null) { return; }
            List<Action> actions = Profile.Profile.GetCustomActions();
            foreach (Action action in actions)
            {
                if (action.ActionLists.GetEditorIndex() == 3)
                {
                    // For this editor kind the check runs over press and release together, so
                    // pairs split across the two lists still cancel. Added releases go into the
                    // release list if it has entries, and into the press list otherwise.
                    ActionList fullList = new ActionList(action.ActionLists.press);
                    fullList.AddRange(action.ActionLists.release);
                    FillReleaseKeys(fullList, action.ActionLists.release.Count > 0 ? action.ActionLists.release : action.ActionLists.press);
                }
                else if (action.ActionLists.GetEditorIndex() == 4)
                {
                    // This editor kind stores its text macro as a ClipboardAction in the first
                    // press slot. Its start and end key lists are each balanced on their own. If
                    // press is empty, indexing [0] throws.
                    ClipboardAction clipAction = action.ActionLists.press[0] as ClipboardAction;
                    if (clipAction != null)
                    {
                        FillTextMacroMissingKeys(clipAction.StartKey);
                        FillTextMacroMissingKeys(clipAction.EndKey);
                    }
                }
            }
        }

        private void FillTextMacroMissingKeys(ActionList list)
        {
            FillReleaseKeys(list, list);
        }

        private void FillReleaseKeys(ActionList listToTake, ActionList listToPut)
        {
            List<KeyboardAction> pressKeyboardActions = new List<KeyboardAction>(from x in listToTake where x is KeyboardAction && ((KeyboardAction)x).PressKey select (KeyboardAction)x);
            List<KeyboardAction> releaseKeyboardActions = new List<KeyboardAction>(from x in listToTake where x is KeyboardAction && !((KeyboardAction)x).PressKey select (KeyboardAction)x);

            // cancel similar pairs
            for (int i = 0; i < pressKeyboardActions.Count; i++)
            {
                for (int j = 0; j < releaseKeyboardActions.Count; j++)
                {
                    // Each press is cancelled by at most one release that has the same HidId and
                    // HidPage. After a match the press index is stepped back, because RemoveAt
                    // shifts the next press into slot i. Example: presses [A,B] and releases [A]
                    // leave presses [B] and no releases.
                    if (IsCounterAction(pressKeyboardActions[i], releaseKeyboardActions[j]))
                    {
                        pressKeyboardActions.RemoveAt(i);
                        releaseKeyboardActions.RemoveAt(j);
                        i--;
                        break;
                    }
                }
            }

            // add new action
            foreach (KeyboardAction pressKeyboardAction in pressKeyboardActions)
            {
                // Every press with no matching release gets a cloned release appended to
                // listToPut. The appended release keeps the press's HID code and only has PressKey
                // flipped to false.
                KeyboardAction newReleaseAction = (KeyboardAction)pressKeyboardAction.Clone();
                newReleaseAction.PressKey = false;
                listToPut.Add(newReleaseAction);
            }

            // remove the extra released actions
            foreach (KeyboardAction releaseKeyboardAction in releaseKeyboardActions)
            {
                // Releases that matched no press are taken out of listToPut. When listToTake is a
                // combined copy, a release that lives in a different list is not found here.
                listToPut.Remove(releaseKeyboardAction);
            }
        }

        private bool IsCounterAction(KeyboardAction action, ActionAbstract counterAction)
        {
            bool result = false;
            KeyboardAction kba = counterAction as KeyboardAction;
            if (kba != null && kba.HidId == action.HidId && kba.HidPage == action.HidPage && kba.PressKey != action.PressKey)
            {
                result = true;
            }
            return result;
        }

        private void CheckActionNames()
        {
            if (!EditedActions || Profile == null) { return; }

            List<Action> actions = Profile.Profile.GetCustomActions();
            foreach (Action action in actions)
            {
                // get unique name with fixed previousID to allow editing of the same action several times before save
                string newName = Profile.Profile.GetUniqueActionName(CheckActionName(action.Name), action.ID, 300);
                if (newName != action.Name)
                {
                    action.Name = newName;
                    // set dirty to save it on same profile if not saving in copy
                    action.IsDirty = true;
                }
            }
        }

        public string CheckActionName(string actionName)
        {
            // A null, empty or whitespace-only action name is replaced with the fixed "No name"
            // text.
            if (!string.IsNullOrWhiteSpace(actionName))
            {
                return actionName;
            }
            else
            {
                return "No name";
            }
        }

        public void SelectProfile(MasterProfile profile)
        {
            // Reload the profile from data of the device. This is important
            // => otherwise it wont load the correct settings or profile actions!
            // Common sense would dictate if you have already a profile ring 
            // of the same profile in the correct device context, era just use it
            // => hm, we stopped this improvement de..
            // note: there are 2 reasons for this: the settings are stored in the _Profiles_(all the profiles ever loaded) list in the 
            // invidual deviceinfo structures => this means if we wanted to be very fancy, we would have to work on
            // optimizing the settings loading=> (trying to fetch the settings where we at)
            // Reason 2.: we would have to listen for changes(file saves) which we didnt see around here in the codes.
            //          (=>one and the same profile would mean 2 completely different entities loading the same settings file..)
            Profile = new MasterProfile(profile.ID, _Device.ID);
        }

        internal void SelectCurrentProfile()
        {
            if (_Profile != null)
            {
                Profile.Profile.ReloadProfile();
                IxreRia.BLManager.BLManager.UserProfile = Profile;
                Profile.SetActive();
            }
        }

        public void DeleteProfile(Guid id)
        {
            // Before deleting, this records whether the profile being deleted is the selected one,
            // because only that case needs a new selection.
            bool selectFirst = (id == Profile.ID);

            // Delete the profile
            MasterProfile.Delete(id);
            if (selectFirst)
            {
                ResetEditedFlags();
                // This falls back to the first profile among connected devices. It throws if that
                // list is empty. The flags are reset first so that deleting does not trigger a
                // save prompt for the removed profile.
                Profile = new MasterProfile(MasterProfile.GetMasterProfilesForConnectedDevices()[0].ID, _Device.ID);
            }
            else
            {
                RaiseProfileListChanged();
            }
        }

        /// <summary>
        /// Ensures that the profile name is not empty. 
        /// </summary>
        public static string CheckProfileName(string profileName)
        {
            // remove unused spaces
            string newName = profileName.Trim();
            // set default name if is empty
            if (newName == string.Empty)
            {
                newName = new Localization.LString("{a18d3394-5ffb-4c3c-93b2-82be9d5e9eb8}", "No name").Translated;
            }

            return newName;
        }

        public bool ActionCountAlert()
        {
            bool exceeded = false;

            if (Profile != null)
            {
                // count only live actions
                int count = 0;
                foreach (ProfileAction action in Instance.Profile.Profile.Actions)
                {
                    // Only actions in the Original state that are not deleted count toward the
                    // limit. Fresh actions that have not been added yet are not counted.
                    if (action.State == ActionStateEnum.Original && !action.IsDeleted)
                    {
                        count++;
                    }
                }

                // The alert fires once 300 or more are reached, so the 300th action already counts
                // as exceeded.
                if (count >= 300)
                {
                    exceeded = true;
                }
            }

            return exceeded;
        }

        public void AddSelectedActionToProfileActionsIfFreshAndNotAddedYet()
        {
            AddActionToProfileActionsIfFreshAndNotAddedYet(Instance.Action);
        }

        public void AddActionsToProfileActionsIfFreshAndNotAddedYet(List<Action> actionsToAdd)
        {
            foreach (Action actionToAdd in actionsToAdd)
            {
                AddActionToProfileActionsIfFreshAndNotAddedYet(actionToAdd);
            }
        }

        public void AddActionToProfileActionsIfFreshAndNotAddedYet(Action actionToAdd)
        {
            // Only fresh actions are added, and they are matched by ID, so calling this more than
            // once never adds duplicates. A null actionToAdd throws here.
            if (actionToAdd.IsFresh)
            {
                bool alreadyAdded = Instance.Profile.Profile.Actions.Exists(action => {return action.ID == actionToAdd.ID;});
                if (!alreadyAdded)
                {
                    Instance.Profile.Profile.Actions.Add(actionToAdd);
                    Instance.RaiseActionListChanged();
                }
            }
        }
    }
}
