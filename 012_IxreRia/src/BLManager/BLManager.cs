/*
 * Acts as the static business layer between the UI, the driver communications object and the
 * user's SQLite database. InitCore runs the startup sequence: connect to the driver, prepare the
 * user database, load categories, hotkeys, the device catalog and plugins, activate a master
 * profile, and optionally subscribe to driver events. Device connect and disconnect events go
 * through ComsManager_OnDeviceStateChange. On connect it activates a profile, copies device macros
 * into the Hotkeys tables and picks notification text and skin. On connect or disconnect it then
 * refreshes the tray icon and asks the UI to save and reload. State is shared through static
 * fields (device catalog cache, HotKeys, UserProfile, DriverProfile, profile name tables), and
 * results reach the UI only through static events, each raised only when it has subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreRia.BLManager.Entities;
using IxreRia.CommunicationsManager;
using System.IO;
using System.Windows.Forms;
using Utilities;
using System.Reflection;
using System.Data.SQLite;
using IxreRia.DBUtils;
using Localization;
using IxreRia.DBManager;
using IxreRia.Actions;
using System.Data.Common;
using DriverCommunication;
using IxreRia.MivoVex;
using System.Drawing;
using ISSPlugin;
using IxreRia.Utils;
using IxreRia.FirmwareFlasher;
using IxreRia.CoverFlasher;

namespace IxreRia.BLManager
{
    /// <summary>
    /// Holds only static members, so the single ComsManager, the device cache and the loaded
    /// hotkeys are shared by every caller in the process.
    /// </summary>
    public class BLManager
    {
        #region Private Fields

        public const int maxTextLenght = 100;
        /// <summary>
        /// Created by the field initializer before the static constructor body runs, so the
        /// subscriptions made there and in InitCore always find it. All device enumeration, macro
        /// reads and writes and action execution in this class go through it.
        /// </summary>
        public static CommunicationsManager.CommunicationsManager ComsManager = new CommunicationsManager.CommunicationsManager();

        /// <summary>
        /// Written only by checkForUnknownDevices and read right after by UpdateNotificationIcon,
        /// which calls it first so the flag is current.
        /// </summary>
        static bool _unknownDeviceConnected = false;
        /// <summary>
        /// Keyed by device PhysicalID. LoadPlugins replaces the whole dictionary with a new one, so
        /// references to the old dictionary keep the previous plugins.
        /// </summary>
        public static Dictionary<String, ISSPlugin.ISSPlugin> Plugins = new Dictionary<string, ISSPlugin.ISSPlugin>();

        /// <summary>
        /// Filled lazily by AvailableDevices and refreshed by InitCore. It is otherwise never
        /// reloaded, so catalog rows added later are not seen until the next InitCore.
        /// </summary>
        static List<DeviceInfoStruct> _availableDevices;

        public static MasterProfile PreviousProfile;

        public static ProfileCategories ProfileCategories;
        public static ActionCategories ActionCategories;
        /// <summary>
        /// loadHotKeys assigns a new list on every reload, so code holding the old list reference
        /// sees stale hotkeys.
        /// </summary>
        public static List<HotKey> HotKeys = new List<HotKey>();

        /// <summary>
        /// Makes the template-to-user database merge in PrepareDatabaseForUser run at most once per
        /// process, however often the method is called.
        /// </summary>
        static bool isDBUpdated = false;

        /// <summary>
        /// When false, a newly connected device triggers automatic profile activation in
        /// ComsManager_OnDeviceStateChange. When true, profile choice is left to the GUI.
        /// </summary>
        public static bool IsGUIVisible;

        public static bool VREnabled;
        /// <summary>
        /// Public backing field of IsSSEActive. Writing it directly changes the value without
        /// raising OnApplicationActiveChange.
        /// </summary>
        public static bool isSSEActive;
        public static bool TestModeEnabled;
        public static bool AutoCheckUpdates = true;

        /// <summary>
        /// Maps hotkey positions 0..7 to HID codes 144..151, one to one. For example position 3
        /// gives 147. It must stay the exact inverse of HIDToPosition, because the recorded-action
        /// handler converts a HID to a position and back again.
        /// </summary>
        public static Dictionary<int, int> PositionToHID = new Dictionary<int, int> {
            { 0, 144 }, { 1, 145 }, { 2, 146 }, { 3, 147 }, { 4, 148 }, { 5, 149 }, { 6, 150 }, { 7, 151 }
        };

        /// <summary>
        /// Used by ComsManager_OnUserRecordedAction. A recorded HID outside 144..151 is not a key
        /// here, so the indexer throws KeyNotFoundException inside that handler.
        /// </summary>
        public static Dictionary<int, int> HIDToPosition = new Dictionary<int, int> {
            { 144, 0 }, { 145, 1 }, { 146, 2 }, { 147, 3 }, { 148, 4 }, { 149, 5 }, { 150, 6 }, { 151, 7 }
        };
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once before any static member of the class is used. It routes the message-box
        /// events of both flashers and the execution engine into
        /// ShowResultMessageBoxFromOtherThreadEvent, which forwards to the UI handler or answers
        /// Ok. Device, bus driver, recording, exit and battery handlers are attached later, in
        /// InitCore, and only for client use.
        /// </summary>
        static BLManager()
        {
            FirmwareFlasher.FlasherUtils.ShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThreadEvent;
            CoverFlasher.RomFlasherUtils.ShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThreadEvent;
            CommunicationsManager.ExecutionEngineManagedWrapper.ShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThreadEvent;
            // External execute and clipboard requests are forwarded from the start, unlike the
            // handlers attached in InitCore.
            ComsManager.OnExternalExecuteRequest += ComsManager_OnExternalExecuteRequest;
            ComsManager.OnClipboardActionRequested += ComsManager_OnClipboardActionRequested;
        }

        /// <summary>
        /// Every event below is raised after a null check, so with no subscribers the matching
        /// notification is silently dropped.
        /// </summary>
        public static event OnShowNotificationWindowHandler OnShowNotificationWindow;
        public static event OnTrayNotificationChangedHandler OnTrayNotificationChanged;
        public static event OnRebootNeededHandler OnRebootNeeded;
        public static event OnShutdownNeededHandler OnShutdownNeeded;
        public static event OnExternalActionExecuteHandler OnExternalActionExecute;
        public static event OnClipboardActionExecuteHandler OnClipboardActionExecute;
        public static event SkinRequestHandler OnSkinRequest;

        /// <summary>
        /// Raised only by the IsSSEActive setter, with a null sender and EventArgs.Empty.
        /// </summary>
        public static event EventHandler OnApplicationActiveChange;

        /// <summary>
        /// Raised when ComsManager reports an external exit request; that forwarding is attached
        /// only when InitCore runs with clientUse true.
        /// </summary>
        public static event OnExternalExitRequestHandler ExternalExitRequest;

        public static event OnWoWWirelessBatteryStateChangedHandler WoWWirelessBatteryStateChanged;

        /// <summary>
        /// OnOfferToSaveEvent, OnReloadDeviceListEvent and OnReloadProfileCategoriesPanelEvent are
        /// raised together, in that order, by TrySaveAndReload.
        /// </summary>
        public static event OfferToSaveEventHandler OnOfferToSaveEvent;
        public static event ReloadDeviceListEventHandler OnReloadDeviceListEvent;
        public static event ReloadProfileCategoriesPanelEventHandler OnReloadProfileCategoriesPanelEvent;
        public static event ReloadMappingsEventHandler OnReloadMappingsEvent;
        public static event SelectActionEventHandler OnSelectActionEvent;
        public static event SelectHotSpotEventHandler OnSelectHotSpotEvent;

        /// <summary>
        /// These events return the user's answer. The ShowResultMessageBoxFromOtherThreadEvent
        /// wrappers below raise them or return a default when none is attached, while InitDriver
        /// raises the first one directly and ignores its result.
        /// </summary>
        public static event ShowResultMessageBoxFromOtherThreadEventHandler OnShowResultMessageBoxFromOtherThreadEvent;
        public static event ShowResultMessageBoxFromOtherThreadEventHandler2 OnShowResultMessageBoxFromOtherThreadEvent2;
        public static event ShowResultMessageBoxFromOtherThreadEventHandler3 OnShowResultMessageBoxFromOtherThreadEvent3;
        public static event ShowResultMessageBoxFromOtherThreadEventHandler4 OnShowResultMessageBoxFromOtherThreadEvent4;

        #endregion

        #region Public Properties

        /// <summary>
        /// Every SQL statement and transaction in this class goes through this shared
        /// DBManager.Instance, so a transaction begun in ReadDeviceMacros is held on that single
        /// instance.
        /// </summary>
        public static IxreRia.DBManager.DBManager DBM
        {
            get
            {
                return IxreRia.DBManager.DBManager.Instance;
            }
        }

        /// <summary>
        /// The setter raises OnApplicationActiveChange only on a real change. Setting false to true
        /// raises it once, while setting true again raises nothing.
        /// </summary>
        public static bool IsSSEActive
        {
            get
            {
                return isSSEActive;
            }
            set
            {
                // The comparison has to happen before the assignment, otherwise the old value is
                // lost and changed would always be false.
                bool changed = isSSEActive != value;
                isSSEActive = value;
                if (changed && OnApplicationActiveChange != null)
                {
                    OnApplicationActiveChange(null, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Public Methods

       
        /// <summary>
        /// Ensures the per-user database exists before anything reads it. The template SS.db beside
        /// the executing assembly is copied when the user file is missing. Otherwise the template
        /// is merged into the existing file once per process through UpdateUserDatabase. Returns
        /// false only when creating the copy fails, and InitCore then exits the process.
        /// </summary>
        public static bool PrepareDatabaseForUser()
        {
            bool isDebug = false;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                isDebug = true;
            }

            // With a debugger attached the local database path from getLocalDatabaseFile is used,
            // so debug runs do not touch the normal user database file.
            string userDBFile = isDebug == false ? DBUtils.DBManager.getDatabaseFile() : DBUtils.DBManager.getLocalDatabaseFile();
            Assembly execAsm = Assembly.GetExecutingAssembly();

            // The template path is built from the executing assembly's folder, not the working
            // directory, so it holds wherever the process is started from.
            string dataBaseFile = Path.GetDirectoryName(execAsm.Location);
            dataBaseFile = Path.Combine(dataBaseFile, "SS.db");

            FileInfo fi = new FileInfo(userDBFile);
            if (!fi.Exists)
            {
                try
                {
                    // Directory.Create does nothing if the folder already exists. File.Copy does
                    // not overwrite, which is fine here because the target was just checked to be
                    // missing.
                    fi.Directory.Create();
                    File.Copy(dataBaseFile, fi.FullName);
                    // A freshly copied file skips UpdateUserDatabase and leaves isDBUpdated false.
                    // A second call in the same process would then find the file and run the
                    // merge.
                    return true;
                }
                catch (Exception ex)
                {
                    LogWriter.LogSystem(ex.ToString());

                    // Shown with a WinForms MessageBox directly on the calling thread, unlike
                    // InitDriver, which reports through the
                    // OnShowResultMessageBoxFromOtherThreadEvent handler.
                    MessageBox.Show(
                        new LString("{8dcca07b-e5ec-4343-b2fa-9e47ff28e8f1}", "Database file cannot be created. Application will shutdown now.").Translated,
                        new LString("{813d1a5c-b251-4411-900b-ec938e4a7d0c}", "Database creation failed").Translated,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                if (isDBUpdated == false)
                {
                    // The template path is passed first and the user file second.
                    IxreRia.DBUtils.DBUtils.UpdateUserDatabase(dataBaseFile, fi.FullName);
                    isDBUpdated = true;
                }
                return true;
            }
        }

        /// <summary>
        /// Public way to request shutdown; InitDriver uses it on a failed connect.
        /// </summary>
        public static void FireShutdown()
        {
            if (OnShutdownNeeded != null)
            {
                OnShutdownNeeded();
            }
        }

        /// <summary>
        /// Intializes the driver
        /// </summary>
        public static void InitDriver()
        {
            // InitDriver is the first step of InitCore, and any failure leaves it through a
            // DriverNotInitializedException that InitCore does not catch. When ConnectToBusDriver
            // returns false, the exception thrown below is caught by this method's own catch. The
            // user then gets both the "not available" and the "connection error" messages,
            // shutdown handlers run twice, and a new DriverNotInitializedException leaves the
            // method.
            try
            {
                if (!ComsManager.ConnectToBusDriver())
                {
                    if (OnShowResultMessageBoxFromOtherThreadEvent != null)
                    {
                        OnShowResultMessageBoxFromOtherThreadEvent(
                            new LString("{488957cd-1c4c-460d-8e00-a88a23d92b4a}", "Driver not available. Application will exit now").Translated);
                    }

                    FireShutdown();

                    throw new DriverNotInitializedException();
                }

                return;
            }
            catch (Exception ex)
            {
                // Reached both when ConnectToBusDriver throws and when the failure branch above
                // throws. The full exception text is logged and also appended to the user message.
                LogWriter.LogSystem(ex.ToString());

                if (OnShowResultMessageBoxFromOtherThreadEvent != null)
                {
                    OnShowResultMessageBoxFromOtherThreadEvent(
                        new LString("{342e45a3-caab-433f-8b02-ceca00cd6449}", "Driver connection error:").Translated + ex.ToString());
                }

                if (OnShutdownNeeded != null)
                {
                    OnShutdownNeeded();
                }
                throw new DriverNotInitializedException();
            }
            finally
            {

            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Forwards clipboard action requests from ComsManager unchanged; this subscription is made
        /// in the static constructor.
        /// </summary>
        private static void ComsManager_OnClipboardActionRequested(ClipboardAction clipboardAction)
        {
            if (OnClipboardActionExecute != null)
                OnClipboardActionExecute(clipboardAction);
        }

        /// <summary>
        /// Attached in InitCore only when clientUse is true, so external exit requests are ignored
        /// otherwise.
        /// </summary>
        static void ComsManager_ExternalExitRequest()
        {
            if (ExternalExitRequest != null)
            {
                ExternalExitRequest();
            }
        }

        static void ComsManager_OnExternalExecuteRequest(string command)
        {
            if (OnExternalActionExecute != null)
            {
                OnExternalActionExecute(command);
            }
        }

        /// <summary>
        /// Target of the flasher and execution-engine events hooked in the static constructor.
        /// Returns WPFMessageBoxResult.Ok when no UI handler is attached, so callers always get an
        /// answer.
        /// </summary>
        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEvent(string message)
        {
            if (OnShowResultMessageBoxFromOtherThreadEvent != null)
            {
                return OnShowResultMessageBoxFromOtherThreadEvent(message);
            }
            else
                return WPFMessageBoxResult.Ok;
        }

        /// <summary>
        /// Same pattern as above with buttons and image passed through. It also defaults to Ok when
        /// unhandled, even if the buttons offer no Ok choice.
        /// </summary>
        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEvent2(string message, IxreRia.Utils.WPFMessageBoxButtons buttons, IxreRia.Utils.WPFMessageBoxImage image)
        {
            if (OnShowResultMessageBoxFromOtherThreadEvent2 != null)
            {
                return OnShowResultMessageBoxFromOtherThreadEvent2(message, buttons, image);
            }
            else
                return WPFMessageBoxResult.Ok;
        }

        /// <summary>
        /// Defaults to Ok with ShowNextTime false when unhandled, so callers that honour the
        /// checkbox will ask again next time.
        /// </summary>
        public static WPFMessageBoxComboResult ShowResultMessageBoxFromOtherThreadEvent4(string message, IxreRia.Utils.WPFMessageBoxButtons buttons, IxreRia.Utils.WPFMessageBoxImage image, bool showCheckbox)
        {
            if (OnShowResultMessageBoxFromOtherThreadEvent4 != null)
            {
                return OnShowResultMessageBoxFromOtherThreadEvent4(message, buttons, image, showCheckbox);
            }
            else
                return new WPFMessageBoxComboResult() { Result = WPFMessageBoxResult.Ok, ShowNextTime = false };
        }

        /// <summary>
        /// Handles a device connect or disconnect from ComsManager (attached in InitCore for client
        /// use). Any exception is logged and swallowed, which also skips the tray update and the
        /// save/reload at the end.
        /// </summary>
        private static void ComsManager_OnDeviceStateChange(object sender, OnDeviceStateChangeEventArgs e)
        {
            bool isHeadset = false;
            try
            {
                if (e.NewState == ConnectedDevice.State.Connected)
                {
                    // Firmware and cover ROM checks run before the device is looked up, on every
                    // connect.
                    if (ComsManager.CheckHasOutdatedDevices())
                    {
                        FlasherUtils.CheckFirmware();
                    }

                    if (RomFlasherUtils.HasOutdatedDevices())
                    {
                        RomFlasherUtils.CheckFirmware();
                    }

                    // Default struct: ID stays Guid.Empty and PhysicalID stays null when the
                    // connecting device is not in the catalog. Every check below relies on that to
                    // detect an unknown device.
                    DeviceInfoStruct connectedDevice = new DeviceInfoStruct();
                    foreach (DeviceInfoStruct device in AvailableDevices)
                    {
                        string deviceID = device.PhysicalID;
                        // Compared case-insensitively through lowercasing; e.RelatedDevice must be
                        // non-null or this throws and the whole handler is abandoned.
                        if (deviceID.ToLowerInvariant() == e.RelatedDevice.ToLowerInvariant())
                        {
                            connectedDevice = device;
                            // Profile choice order when the GUI is hidden: the current
                            // DriverProfile, otherwise the master profile matching
                            // UserSettings.LastSelectedProfile, otherwise the first master profile
                            // returned. With none available nothing is activated.
                            if (!IsGUIVisible)
                            {
                                // first If the driver profile was set (SetDriverProfile) then continue that profile
                                if (DriverProfile != null)
                                {
                                    DriverProfile.SetActive();
                                }
                                else
                                {
                                    // if no driver profile was set we try to find the previous used profile
                                    // in the list of available master profiles and activate that one
                                    List<ProfileInfoStruct> availableMasterProfiles = MasterProfile.GetMasterProfilesForConnectedDevices();
                                    Guid preferedProfileGuid = UserSettings.LastSelectedProfile;

                                    bool foundProfile = false;
                                    foreach (ProfileInfoStruct profile in availableMasterProfiles)
                                    {
                                        if (profile.ID == preferedProfileGuid)
                                        {
                                            // Built with the catalog ID of the device that just
                                            // connected, not the last selected device used by
                                            // InitCore.
                                            MasterProfile mp = new MasterProfile(preferedProfileGuid, device.ID);
                                            mp.SetActive();
                                            foundProfile = true;
                                            break;
                                        }
                                    }

                                    // Leaves the device loop, which has the same effect as the
                                    // break at the end of the match; the first-profile fallback is
                                    // skipped.
                                    if (foundProfile) break;

                                    // If the previous profile was not found we select the first one in the list.
                                    if (availableMasterProfiles.Count > 0)
                                    {
                                        ProfileInfoStruct profile = availableMasterProfiles[0];
                                        MasterProfile mp = new MasterProfile(profile.ID, device.ID);
                                        mp.SetActive();
                                    }
                                }
                            }
                            // Only the first catalog entry with a matching PhysicalID is used.
                            break;
                        }
                    }



                    string deviceFriendlyName = string.Empty;

                    // An empty ID means the device was not found in the catalog, and only the
                    // generic "unknown device" text is shown.
                    if (connectedDevice.ID == Guid.Empty)
	                {
                        deviceFriendlyName = new LString("{a2f5211b-034c-4b52-983f-ec003d443950}", "Unknown device connected.").Translated;
	                }
                    else
	                {
                        deviceFriendlyName = connectedDevice.Name + " " + new LString("22122bd2-4152-49f4-a29d-e670e9dceaf7", "connected.").Translated;
	                }

                    if (OnShowNotificationWindow != null)
                    {
                        OnShowNotificationWindow(
                            new LString("{c288f1d8-2e6e-4507-a23b-09bb47353a57}", "Device connected").Translated, 
                            deviceFriendlyName);
                    }

                    // Devices whose ID starts with VID_1038&PID_1100 carry macros. They are copied
                    // into the Hotkeys tables and HotKeys is reloaded so the in-memory list
                    // matches the database. The ID check also guarantees PhysicalID is non-null
                    // before StartsWith.
                    if (connectedDevice.ID != Guid.Empty && connectedDevice.PhysicalID.StartsWith("VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ReadDeviceMacros(new DriverCommunication.DeviceHID(connectedDevice.PhysicalID).MakeHardwareSID());
                        ReloadHotkeys();
                    }

                    if (connectedDevice.ID != Guid.Empty)
                    {
                        // The stored profile name tables are refreshed from the device by prefix
                        // match; LoadSenseiProfileNames does the same by exact match.
                        if (connectedDevice.PhysicalID.StartsWith("VID_1038&PID_1361", StringComparison.InvariantCultureIgnoreCase))
                        {
                            SenseiProfileNames = ComsManager.X2GetProfileNames();
                        }
                        else if (connectedDevice.PhysicalID.StartsWith("VID_1038&PID_136B", StringComparison.InvariantCultureIgnoreCase))
                        {
                            MLGProfileNames = ComsManager.MLGGetProfileNames();
                        }
                    }

                    if (connectedDevice.PhysicalID != null)
                    {
                        if (connectedDevice.PhysicalID.Equals("VID_1038&PID_1362", StringComparison.InvariantCultureIgnoreCase)
                            || connectedDevice.PhysicalID.Equals("VID_1038&PID_8888", StringComparison.InvariantCultureIgnoreCase))
                        {
                            isHeadset = true;
                        }
                    }

                    // The skin is chosen from the numeric Pid parsed from the physical ID, using
                    // the same Pid pairs as GetHighestPriorityConnectedDevice for DiabloIII and
                    // WoW. Any other Pid sends no skin request.
                    if (OnSkinRequest != null && connectedDevice.PhysicalID != null)
                    {
                        DriverCommunication.DeviceHID hid = new DriverCommunication.DeviceHID(connectedDevice.PhysicalID);

                        if (hid.Pid == 4962 || hid.Pid == 34952)
                        {
                            OnSkinRequest(SkinRequestEnum.D3);
                        }
                        else if (hid.Pid == 4881 || hid.Pid == 4914)
                        {
                            OnSkinRequest(SkinRequestEnum.WoW);
                        }
                        else if (hid.Pid == 5138)
                        {
                            OnSkinRequest(SkinRequestEnum.SSE);
                        }
                    }
                }
                else if (e.NewState == ConnectedDevice.State.Disconnected)
                {
                    // On disconnect, if a base that uses a cover but has none attached is still
                    // present, one ActionChangeLayer built from BIT2 through BIT7 is sent to the
                    // first enumerated device. dcID stays null only if enumeration returns
                    // nothing, which IsBaseConnected returning true rules out unless the device
                    // list changes in between.
                    if (IsBaseConnected())
                    {
                        ActionList actions = new ActionList();
                        actions.Add(new ActionChangeLayer(0, 0, BITS.BIT2 | BITS.BIT3 | BITS.BIT4 | BITS.BIT5 | BITS.BIT6 | BITS.BIT7));

                        DeviceCoverID dcID = null;
                        foreach (string device in ComsManager.EnumerateDevices())
                        {
                            dcID = new DeviceCoverID(device);
                            break;
                        }

                        ComsManager.ExecuteActionList(actions, dcID);
                    }

                    // ConnectedDevices is read once here; when nothing catalogued remains, both
                    // active profile references are cleared so the next connect starts fresh.
                    List<DeviceInfoStruct> outst = ConnectedDevices;
                    if (outst.Count <= 0)
                    {
                        DriverProfile = null;
                        UserProfile = null;
                    }
                }

                // Runs after both branches and for any other state value. The tray icon is
                // recomputed from the live device list, then the UI is offered a save and told to
                // reload.
                UpdateNotificationIcon();
                TrySaveAndReload();
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the greatest ConnectedDevicePriorityEnum value among connected Headset, Mouse
        /// and Keyboard devices whose Pid belongs to the family. Each &lt;= test only ever raises
        /// the value, so the order of devices does not matter. A family other than DiabloIII or WoW
        /// yields an empty Pid list and always returns None, as do device types outside those
        /// three.
        /// </summary>
        public static ConnectedDevicePriorityEnum GetHighestPriorityConnectedDevice(DeviceFamilyEnum family)
        {
            ConnectedDevicePriorityEnum highestPriorityDevice = ConnectedDevicePriorityEnum.None;
            List<int> pids = new List<int>();
            switch (family)
            {
                case DeviceFamilyEnum.DiabloIII:
                    pids.Add(4962);
                    pids.Add(34952);
                    break;

                case DeviceFamilyEnum.WoW:
                    pids.Add(4881);
                    pids.Add(4914);
                    break;

            }

            foreach (DeviceInfoStruct device in ConnectedDevices)
            {
                DeviceHID id = new DeviceHID(device.PhysicalID);

                if (pids.Contains(id.Pid))
                {
                    if (device.DeviceType == DeviceType.Headset)
                    {
                        if (highestPriorityDevice <= ConnectedDevicePriorityEnum.Headset)
                        {
                            highestPriorityDevice = ConnectedDevicePriorityEnum.Headset;
                        }
                    }
                    else if (device.DeviceType == DeviceType.Mouse)
                    {
                        if (highestPriorityDevice <= ConnectedDevicePriorityEnum.Mouse)
                        {
                            highestPriorityDevice = ConnectedDevicePriorityEnum.Mouse;
                        }
                    }
                    else if (device.DeviceType == DeviceType.Keyboard)
                    {
                        if (highestPriorityDevice <= ConnectedDevicePriorityEnum.Keyboard)
                        {
                            highestPriorityDevice = ConnectedDevicePriorityEnum.Keyboard;
                        }
                    }
                }
            }

            return highestPriorityDevice;
        }

        /// <summary>
        /// Copies macros stored on the device into the database. Each device function key is
        /// matched to the HotKey with the same Position and Layer, and only the first match is
        /// considered. Nothing is written when the key's GUID equals the stored MacroGUID. The
        /// in-memory HotKeys list is not refreshed here, so callers run ReloadHotkeys afterwards.
        /// </summary>
        public static void ReadDeviceMacros(string devId)
        {
            var functionKeys = ComsManager.EnumerateDeviceFunctionKeys(devId);

            // A null result from the device means nothing is read and the database stays
            // unchanged.
            if (functionKeys == null)
            {
                return;
            }

            foreach (var item in functionKeys)
            {
                foreach (HotKey hotKey in HotKeys)
                {
                    if (item.Value.KeyNr == hotKey.Position && item.Value.LayerNr == hotKey.Layer)
                    {
                        // Comparing GUIDs keeps unchanged macros from being rewritten on every
                        // connect. A hotkey loaded with a NULL ActionGUID has Guid.Empty, so any
                        // real device GUID counts as changed.
                        if (item.Key != hotKey.MacroGUID)
                        {
                            // One transaction per changed hotkey. A failure rolls back only that
                            // hotkey and the loop goes on with the next function key.
                            DBM.BeginTransaction();
                            try
                            {
                                SQLiteParameter[] parameters = new SQLiteParameter[0];
                                string sqlString = string.Empty;

                                Guid actionID = Guid.Empty;

                                // The macro body is fetched from the device inside the
                                // transaction, so a failed fetch also rolls back.
                                ActionListCollection actions = ComsManager.GetMacroByFunctionKeyID(item.Value);

                                if (hotKey.Action == null)
                                {
                                    // create a new hotkey action to store the macro
                                    ProfileAction hotKeyAction = new ProfileAction();
                                    // Names are one-based. For example Position 2 on Layer 0 gives
                                    // "Hotkey 3[1]".
                                    string hotKeyName = "Hotkey " + (hotKey.Position + 1).ToString() + "[" + (hotKey.Layer + 1).ToString() + "]";

                                    parameters = new SQLiteParameter[]{new SQLiteParameter("@aid", hotKeyAction.ID),
                                                                   new SQLiteParameter("@name", hotKeyName),
                                                                   new SQLiteParameter("@actions", ActionListCollection.Serialize(actions)),
                                                                   new SQLiteParameter("@toolTip", hotKeyAction.ToolTip),
                                                                   new SQLiteParameter("@backColor", SSUtil.ColorToInt(hotKeyAction.BackgroundColor)),
                                                                   new SQLiteParameter("@foreColor", SSUtil.ColorToInt(hotKeyAction.ForeColor)),
                                                                   new SQLiteParameter("@fontFamily", hotKeyAction.FontFamily.Name),
                                                                   new SQLiteParameter("@fontSize", hotKeyAction.FontSize),
                                                                   new SQLiteParameter("@fontWeight", hotKeyAction.FontWeight.ToString()),
                                                                   new SQLiteParameter("@fontStyle", hotKeyAction.FontStyle.ToString()),
                                                                   new SQLiteParameter("@icon", hotKeyAction.Icon == null ? null : (Guid?)hotKeyAction.Icon.ID)};

                                    sqlString = @"
                                insert into
                                    HotKeyActions
                                    (id, Name, Actions, ToolTip, BackColor, ForeColor, 
                                    FontFamily, FontSize, FontWeight, FontStyle, Icon)
                                values
                                    (@aid, @name, @actions, @toolTip, @backColor, @foreColor,
                                    @fontFamily, @fontSize, @fontWeight, @fontStyle, @icon)";

                                    // The Hotkeys row below is pointed at the ID carried by the
                                    // new ProfileAction, which is the ID just inserted.
                                    actionID = hotKeyAction.ID;
                                }
                                else
                                {
                                    // An existing action keeps its name, tooltip and styling; only
                                    // the serialized Actions blob is replaced.
                                    parameters = new SQLiteParameter[]{new SQLiteParameter("@aid", hotKey.Action.ID),
                                                                   new SQLiteParameter("@actions", ActionListCollection.Serialize(actions))};

                                    sqlString = @"
                                update
                                    HotKeyActions
                                set
                                    Actions = @actions
                                where
                                    id = @aid";

                                    actionID = hotKey.Action.ID;
                                }

                                DBM.ExecuteNonQuery(sqlString, parameters);

                                // update the hotkeys table
                                sqlString = @"
                                update
                                    Hotkeys
                                set
                                    ActionID = @actionID,
                                    ActionGUID = @macroID
                                where
                                    id = @id";

                                // Storing the device's GUID as ActionGUID lets the next read see a
                                // match and skip this hotkey.
                                parameters = new SQLiteParameter[]{new SQLiteParameter("@actionID", actionID),
                                                               new SQLiteParameter("@macroID", item.Key),
                                                               new SQLiteParameter("@id", hotKey.ID)};

                                DBM.ExecuteNonQuery(sqlString, parameters);

                                DBM.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                LogWriter.LogSystem(ex.ToString());
                                DBM.RollbackTransaction();

                            }
                        }

                        // Stops after the first HotKey with the same position and layer, whether
                        // or not anything was written.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Re-entrancy flag for TrySaveAndReload. A call made while OnOfferToSaveEvent handlers are
        /// still running returns without doing anything, including the reload events. The flag is
        /// cleared before the reload events, so those are not guarded.
        /// </summary>
        private static bool isSaving = false;

        private static void TrySaveAndReload()
        {
            if (!isSaving)
            {
                isSaving = true;
                if (OnOfferToSaveEvent != null)
                {
                    OnOfferToSaveEvent();
                }
                isSaving = false;

                if (OnReloadDeviceListEvent != null)
                {
                    OnReloadDeviceListEvent();
                }

                if (OnReloadProfileCategoriesPanelEvent != null)
                {
                    OnReloadProfileCategoriesPanelEvent();
                }
                
            }
        }

        /// <summary>
        /// Unknown devices take priority over every other state. Otherwise the icon shows "No
        /// devices" when ConnectedDevices is empty and Ok, with a null text, when at least one
        /// catalogued device is connected.
        /// </summary>
        public static void UpdateNotificationIcon()
        {
            checkForUnknownDevices();

            if (_unknownDeviceConnected)
            {
                if (OnTrayNotificationChanged != null)
                {
                    OnTrayNotificationChanged(
                        new LString("{19db2380-068c-47b8-8b02-a74eaba71f25}", "Unknown devices detected").Translated, 
                        TrayIconStatus.UnknownDevices);
                }
            }
            else
            {
                List<DeviceInfoStruct> connectedDevices = ConnectedDevices;
                if (connectedDevices.Count <= 0)
                {
                    if (OnTrayNotificationChanged != null)
                    {
                        OnTrayNotificationChanged(
                            new LString("{a0c34f3c-baa5-4b4b-ba6d-ca4b68b033cd}", "No devices detected").Translated,
                            TrayIconStatus.NoDevices);
                    }
                }
                else
                {
                    if (OnTrayNotificationChanged != null)
                    {
                        OnTrayNotificationChanged(null, TrayIconStatus.Ok);
                    }
                }
            }
        }

        /// <summary>
        /// Passes TrayIconStatus.NoChange together with the text, the same way InitCore reports the
        /// active profile name.
        /// </summary>
        public static void UpdateNotificationToolTip(string toolTip)
        {
            if (OnTrayNotificationChanged != null)
            {
                OnTrayNotificationChanged(toolTip, TrayIconStatus.NoChange);
            }
        }

        /// <summary>
        /// Loads the device catalog from the database on first read and then returns the same list
        /// instance; only InitCore replaces it.
        /// </summary>
        public static List<DeviceInfoStruct> AvailableDevices
        {
            get
            {
                if (_availableDevices == null)
                {
                    _availableDevices = getAvailableDevices();
                }
                return _availableDevices;
            }
        }

        /// <summary>
        /// Any enumerated device other than VID_1038&amp;PID_9999 with no catalog entry sets the
        /// flag and ends the scan early. Matching ignores case and surrounding whitespace. An empty
        /// enumeration leaves the flag false.
        /// </summary>
        private static void checkForUnknownDevices()
        {
            foreach (var device in ComsManager.EnumerateDevices())
            {
                if (device.Equals("VID_1038&PID_9999", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                bool isKnownDevice = false;
                foreach (DeviceInfoStruct availableDevice in AvailableDevices)
                {
                    if (availableDevice.PhysicalID.Trim().ToLowerInvariant() == device.Trim().ToLowerInvariant())
                    {
                        isKnownDevice = true;
                    }
                }

                if (!isKnownDevice)
                {
                    _unknownDeviceConnected = true;
                    return;
                }
            }
            _unknownDeviceConnected = false;
        }

        /// <summary>
        /// Rebuilt from a fresh enumeration on every read, so loops that read it per row, such as
        /// GetProfiles2, enumerate devices again each time. The result is empty when ComsManager
        /// reports no connection.
        /// </summary>
        public static List<DeviceInfoStruct> ConnectedDevices
        {
            get
            {
                        SortedList<string, DeviceInfoStruct> res = new SortedList<string, DeviceInfoStruct>();

                        if (!ComsManager.CheckIsConnected())
                        {
                            return new List<DeviceInfoStruct>();
                        }

                        foreach (var deviceID in ComsManager.EnumerateDevices())
                        {
                            // Trimming and lowercasing both sides lets driver IDs and catalog IDs
                            // match despite differences in case or whitespace.
                            var dev = deviceID.Trim().ToLowerInvariant();
                            foreach (DeviceInfoStruct availableDevice in AvailableDevices)
                            {
                                var avDev = availableDevice.PhysicalID.Trim().ToLowerInvariant();
                                if (dev == avDev)
                                {
                                    // if the key isn't already added
                                    if (!res.Keys.Contains(dev))
                                    {
                                        res.Add(dev, availableDevice);
                                        break;
                                    }
                                }
                            }
                        }

                        // SortedList orders entries by lowercased ID, so index 0, which InitCore
                        // uses as its default device, is the alphabetically first connected ID
                        // rather than the first enumerated.
                        return res.Values.ToList<DeviceInfoStruct>();
            }
        }

        /// <summary>
        /// Returns full Profile objects of one category, ordered by Name, and drops rows for which
        /// processProfileReader returns null. loadProfileData runs in a second pass after the
        /// reader is closed, not while rows are being read.
        /// </summary>
        public static List<Profile> GetProfiles(Guid categoryId)
        {
            List<Profile> returnedProfiles = new List<Profile>();
            SQLiteParameter[] parameters = new SQLiteParameter[]{new SQLiteParameter("@categoryId", categoryId)};

            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    * 
                from 
                    Profiles p
                where
                    p.CategoryID = @categoryId
                order by Name", parameters) as DbDataReader;

            while (rdr.Read())
            {
                Profile p = Profile.processProfileReader(rdr);

                if (p == null)
                {
                    continue;
                }

                returnedProfiles.Add(p);
            }
            rdr.Close();


            foreach (Profile p in returnedProfiles)
            {
               p.loadProfileData();
            }
            return returnedProfiles;
        }

        /// <summary>
        /// Lightweight variant of GetProfiles. The join drops profiles whose device row is missing,
        /// and a profile is kept only if its device PhysID matches a currently connected device,
        /// ignoring case.
        /// </summary>
        public static List<ProfileInfoStruct> GetProfiles2(Guid categoryId)
        {
            List<ProfileInfoStruct> returnedProfiles = new List<ProfileInfoStruct>();
            SQLiteParameter[] parameters = new SQLiteParameter[]{new SQLiteParameter("@categoryId", categoryId)};

            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    p.id, p.Name, State, d.PhysID
                from 
                    Profiles p
                inner join Devices d on p.DeviceID = d.ID
                where
                    p.CategoryID = @categoryId
                order by p.Name", parameters) as DbDataReader;

            while (rdr.Read())
            {
                ProfileInfoStruct p = new ProfileInfoStruct();
                p.ID = (Guid)rdr["id"];
                p.Name = (string)rdr["Name"];
                // Enum.Parse on the numeric text accepts any integer, so a State value outside the
                // enum's named members still parses as that number.
                p.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)rdr["State"]).ToString());

                string physId = (string)rdr["PhysID"];
                foreach (DeviceInfoStruct device in ConnectedDevices)
                {
                    if (device.PhysicalID.Equals(physId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnedProfiles.Add(p);
                        break;
                    }
                }

            }
            rdr.Close();
            return returnedProfiles;
        }

        /// <summary>
        /// Same filtering as GetProfiles2, selected by device ID instead of category. A device that
        /// is not connected therefore yields an empty list even if it has profiles.
        /// </summary>
        public static List<ProfileInfoStruct> GetProfilesByDeviceID(Guid deviceID)
        {
            List<ProfileInfoStruct> returnedProfiles = new List<ProfileInfoStruct>();
            SQLiteParameter[] parameters = new SQLiteParameter[]{new SQLiteParameter("@deviceID", deviceID)};

            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    p.id, p.Name, State, d.PhysID
                from 
                    Profiles p
                inner join Devices d on p.DeviceID = d.ID
                where
                    p.DeviceID = @deviceID
                order by p.Name", parameters) as DbDataReader;

            while (rdr.Read())
            {
                ProfileInfoStruct p = new ProfileInfoStruct();
                p.ID = (Guid)rdr["id"];
                p.Name = (string)rdr["Name"];
                p.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)rdr["State"]).ToString());

                string physId = (string)rdr["PhysID"];
                foreach (DeviceInfoStruct device in ConnectedDevices)
                {
                    if (device.PhysicalID.Equals(physId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnedProfiles.Add(p);
                        break;
                    }
                }

            }
            rdr.Close();
            return returnedProfiles;
        }

        /// <summary>
        /// Returns profiles whose CategoryID matches no ProfileCategories row. Under SQL NOT IN
        /// rules a NULL CategoryID compares as unknown, so such profiles are not returned.
        /// </summary>
        public static List<Profile> GetProfilesWithoutCategories()
        {
            List<Profile> returnedProfiles = new List<Profile>();

            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    * 
                from 
                    Profiles p
                where
                    p.CategoryID not in (select id from ProfileCategories)
                order by Name") as DbDataReader;

            while (rdr.Read())
            {
                Profile p = Profile.processProfileReader(rdr);

                if (p == null)
                {
                    continue;
                }

                returnedProfiles.Add(p);
            }
            rdr.Close();


            foreach (Profile p in returnedProfiles)
            {
                p.loadProfileData();
            }
            return returnedProfiles;
        }

        /// <summary>
        /// Header-only variant of GetProfilesWithoutCategories, filtered like GetProfiles2 to
        /// profiles whose device is currently connected.
        /// </summary>
        public static List<ProfileInfoStruct> GetProfilesWithoutCategories2()
        {
            List<ProfileInfoStruct> returnedProfiles = new List<ProfileInfoStruct>();

            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    p.id, p.Name, p.State, d.PhysID
                from 
                    Profiles p
                inner join 
                    Devices d on p.DeviceID = d.ID
                where
                    p.CategoryID not in (select id from ProfileCategories)
                order by p.Name") as DbDataReader;

            while (rdr.Read())
            {
                ProfileInfoStruct p = new ProfileInfoStruct();
                p.ID = (Guid)rdr["id"];
                p.Name = (string)rdr["Name"];
                p.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)rdr["State"]).ToString());

                string physId = (string)rdr["PhysID"];
                foreach (DeviceInfoStruct device in ConnectedDevices)
                {
                    if (device.PhysicalID.Equals(physId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnedProfiles.Add(p);
                        break;
                    }
                }

            }
            rdr.Close();
            return returnedProfiles;
        }

        /// <summary>
        /// Startup order matters. The driver must connect, since InitDriver throws otherwise, and
        /// the database must exist before categories, hotkeys, the device catalog and plugins load.
        /// Device macros are imported before the hotkey reload so the reload sees them. Event
        /// handlers are attached only after the initial profile is active, and only when clientUse
        /// is true.
        /// </summary>
        public static void InitCore(bool clientUse)
        {
            InitDriver();
            if (!PrepareDatabaseForUser())
            {
                // A database that cannot be created ends the process with exit code 0 after the
                // error box in PrepareDatabaseForUser.
                Environment.Exit(0);
                return;
            }

            ProfileCategories = new ProfileCategories();
            ActionCategories = new ActionCategories();
            loadHotKeys();

            // Assigned directly, so a catalog loaded earlier through the lazy getter is replaced
            // with a fresh read.
            _availableDevices = getAvailableDevices();

            LoadPlugins();

            // Every ConnectedDevices access in this block enumerates devices again.
            if (ConnectedDevices.Count > 0)
            {
                foreach (DeviceInfoStruct device in ConnectedDevices)
                {
                    if (device.PhysicalID.StartsWith("VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ReadDeviceMacros(new DeviceCoverID(device.PhysicalID).MakeHardwareSID());
                    }
                }

                // Defaults to the first device in sorted ID order, replaced by
                // UserSettings.LastSelectedDevice when that device is connected.
                Guid selectedDevice = ConnectedDevices[0].ID;

                foreach (DeviceInfoStruct device in ConnectedDevices)
                {
                    if (device.ID == UserSettings.LastSelectedDevice)
                    {
                        selectedDevice = device.ID;
                        break;
                    }
                }
                // The profile comes from the master profiles for all connected devices, not only
                // the selected device. It defaults to the first one and is replaced by
                // UserSettings.LastSelectedProfile when present.
                Guid selectedProfile = Guid.Empty;
                List<ProfileInfoStruct> masterProfiles = MasterProfile.GetMasterProfilesForConnectedDevices();
                if (masterProfiles.Count > 0)
                {
                    ProfileInfoStruct profileInfo = masterProfiles[0];
                    selectedProfile = profileInfo.ID;

                    foreach (ProfileInfoStruct tmpp in masterProfiles)
                    {
                        if (tmpp.ID == UserSettings.LastSelectedProfile)
                        {
                            selectedProfile = tmpp.ID;
                            break;
                        }
                    }


                    MasterProfile sProfile = new MasterProfile(selectedProfile, selectedDevice);
                    sProfile.SetActive();

                    if (OnTrayNotificationChanged != null)
                    {
                        OnTrayNotificationChanged(sProfile.Name, TrayIconStatus.NoChange);
                    }
                    sProfile = null;
                    // Drops the local reference, forces a full collection, waits for pending
                    // finalizers and collects again before startup continues.
                    GC.Collect(GC.MaxGeneration); GC.WaitForPendingFinalizers(); GC.Collect(GC.MaxGeneration);

                }
            }


            // Picks up the Hotkeys rows written by ReadDeviceMacros above; the earlier loadHotKeys
            // call ran before those writes.
            ReloadHotkeys();

            if (clientUse)
            {
                // Device events raised before this point are not handled by this class; with
                // clientUse false they are never handled here.
                ComsManager.OnDeviceStateChange += ComsManager_OnDeviceStateChange;
                ComsManager.OnBusDriverStateChanged += ComsManager_OnBusDriverStateChanged;
                ComsManager.OnUserRecordedAction += ComsManager_OnUserRecordedAction;
                ComsManager.ExternalExitRequest += ComsManager_ExternalExitRequest;
                ComsManager.WoWWirelessBatteryStateChanged += ComsManager_WoWWirelessBatteryStateChanged;
            }

            // Same firmware and cover ROM checks as on each device connect, run once at the end of
            // startup.
            if (ComsManager.CheckHasOutdatedDevices())
            {
                FlasherUtils.CheckFirmware();
            }

            if (RomFlasherUtils.HasOutdatedDevices())
            {
                RomFlasherUtils.CheckFirmware();
            }
        }

        static void ComsManager_WoWWirelessBatteryStateChanged()
        {
            if (WoWWirelessBatteryStateChanged != null)
            {
                WoWWirelessBatteryStateChanged();
            }
        }

        /// <summary>
        /// True when the D3 mouse reports a version above zero. It is also true when the D3 headset
        /// does, unless IsSiberiaFrostConnected is set, which suppresses the headset case.
        /// </summary>
        public static bool IsD3Connected
        {
            get
            {
                return
                    (ComsManager.GetD3MVersion() > 0) ||
                    ((ComsManager.GetD3HeadsetVersion() > 0) && (!ComsManager.IsSiberiaFrostConnected));
            }
        }

        /// <summary>
        /// Any of the three WoW version queries returning a positive value counts as connected.
        /// </summary>
        public static bool IsWoWConnected
        {
            get
            {
                return 
                    (ComsManager.GetWoWGoldVersion() > 0) ||
                    (ComsManager.GetWoWWirelessBaseVersion() > 0) ||
                    (ComsManager.GetWoWWirelessDeviceVersion() > 0);
            }
        }

        /// <summary>
        /// Asks the shared bus driver instance directly instead of ComsManager.
        /// </summary>
        public static bool IsFreeConnected
        {
            get
            {
                return DriverCommunication.BusDriverWrapper.BusDriverInstance.IsConnected(DriverCommunication.BusDriverWrapper.zFREEPID);
            }
        }


        /// <summary>
        /// Stores a user-recorded macro and shows where it landed. The recorded HID becomes a
        /// position and a fresh GUID, the macro is written to the device, read back into the
        /// database and hotkeys are reloaded. If a user profile is active, its hotkey layers are
        /// rebuilt, mappings reloaded and the mappings bound to that key selected in the UI.
        /// </summary>
        static void ComsManager_OnUserRecordedAction(object sender, CommunicationsManager.CommunicationsManager.UserRecordedActionEventArgs e)
        {

            Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> actions = new Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection>();

            // For example HID 146 on layer 1 gives position 2. ReadDeviceMacros writes only when
            // the GUID it reads differs from the stored MacroGUID, and a new GUID is created for
            // every recording.
            SSShiftFunctionKeyIDWithGuid key = new SSShiftFunctionKeyIDWithGuid(HIDToPosition[(int)e.Hid], (int)e.Layer, Guid.NewGuid());

            // The same hardware SID is used for the write and the read-back, so both address the
            // device that recorded the action.
            string physicalID = e.CoverID.DeviceID.MakeHardwareSID();
            actions.Add(key, e.Actions);

            ComsManager.WriteDeviceMacros(actions, physicalID);

            ReadDeviceMacros(physicalID);
            ReloadHotkeys();

            if (UserProfile != null)
            {
                UserProfile.Profile.PrepareHotkeyLayers();

                if (OnReloadMappingsEvent != null)
                {
                    OnReloadMappingsEvent(false);
                }

                // HotKeyLayers is indexed by layer number, so the recorded layer must exist in the
                // rebuilt layers.
                foreach (Mapping mapping in UserProfile.Profile.HotKeyLayers[key.LayerNr])
                {
                    // Converts the position back to its HID to find mappings bound to the recorded
                    // key, then selects them in the UI. Hotkeys of a device without hotkey hotspots
                    // have no HID.
                    if (mapping.HID != null && mapping.HID.Contains(PositionToHID[key.KeyNr]))
                    {
                        if (OnSelectActionEvent != null)
                        {
                            OnSelectActionEvent(mapping.Action, false);
                        }

                        if (OnSelectHotSpotEvent != null)
                        {
                            OnSelectHotSpotEvent(mapping);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the transition to connected refreshes the tray icon and reloads; losing the driver
        /// is ignored here.
        /// </summary>
        static void ComsManager_OnBusDriverStateChanged(object sender, DriverCommunication.BusDriverWrapper.BusDriverStateEventArgs e)
        {
            if (e.NewDriverState == true)
            {
                UpdateNotificationIcon();
                TrySaveAndReload();
            }
        }



        /// <summary>
        /// Clears the driver-side mapping through ComsManager; nothing in this class is reset.
        /// </summary>
        public static void CleanupCore()
        {
            ComsManager.ClearMapping();
        }

        /// <summary>
        /// Builds one plugin per catalog device whose PluginDLL is set and exists beside the
        /// executing assembly. Blank, missing or unloadable DLLs are skipped. Each driver ID gets
        /// one driver instance per call, shared by every plugin that reports that ID. A null driver
        /// ID leaves DriverInstance unset.
        /// </summary>
        private static void LoadPlugins()
        {
            PluginEngine pluginEngine = new PluginEngine();
            string execPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            Plugins = new Dictionary<string,ISSPlugin.ISSPlugin>();
            Dictionary<string, object> drivers = new Dictionary<string,object>();
            foreach (DeviceInfoStruct device in AvailableDevices)
            {
                if ((device.PluginDLL == null) || (device.PluginDLL.Trim() == string.Empty))
                {
                    continue;
                }

                FileInfo f = new FileInfo(Path.Combine(execPath, device.PluginDLL));

                if (!f.Exists)
                {
                    continue;
                }

                ISSPlugin.ISSPlugin plugin = pluginEngine.LoadPlugin(f.FullName);

                if (plugin == null)
                {
                    continue;
                }

                string driverId = plugin.GetDriverID();

                if (driverId != null)
                {
                    // This fixed driver ID is given the shared BusDriverInstance instead of a new
                    // instance.
                    if (driverId == "00013440-10A3-11DF-9845-429656D89593")
                    {
                        plugin.DriverInstance = DriverCommunication.BusDriverWrapper.BusDriverInstance;
                    }
                    else if (drivers.Keys.Contains(driverId))
                    {
                        plugin.DriverInstance = drivers[driverId];
                    }
                    else
                    {
                        string msg = string.Empty;
                        // The message from InitializeDriverInstance is ignored. Whatever
                        // DriverInstance ends up as is cached and handed to later plugins with the
                        // same ID.
                        plugin.InitializeDriverInstance(driverId, out msg);
                        drivers.Add(driverId, plugin.DriverInstance);
                    }
                }

                plugin.DeviceID = device.PhysicalID;

                // Dictionary.Add throws on a duplicate key, so two catalog entries with the same
                // PhysicalID would stop plugin loading with an exception out of InitCore.
                Plugins.Add(device.PhysicalID, plugin);
            }
        }

        /// <summary>
        /// Only names of profiles on the same device are compared, exactly and case-sensitively. An
        /// unused baseName is returned as is, even if it is longer than maxLength.
        /// </summary>
        public static string GetUniqueProfileName(string baseName, Guid deviceID, int maxLength)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[1];
            parameters[0] = new SQLiteParameter("@DeviceID", deviceID);

            // SQLite accepts == as an equality operator, so this is an ordinary filter by device.
            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    distinct Name
                from 
                    Profiles p
                where 
                    DeviceID == @DeviceID
                order by Name",parameters) as DbDataReader;

            List<string> nameList = new List<string>();
            while (rdr.Read())
            {
                nameList.Add((string)rdr["Name"]);
            }
            rdr.Close();

            // if the name doesn't already exist, we return it as unique
            if (!nameList.Contains(baseName))
            {
                return baseName;
            }

            // we find a unique name
            return BLManager.GetUniqueProfileName(baseName, maxLength, nameList, 1);
        }

        /// <summary>
        /// Tries "base (i)" from startIndex upward until a name is free. If the result exceeds
        /// maxLength, baseName loses as many characters as the suffix adds and the search resumes
        /// at the same i. Example, taken names "Gaming" and "Gaming (1)": with maxLength 10 the
        /// result is "Gaming (2)". With maxLength 8, "Gaming (2)" has 10 characters, the base is
        /// cut by 4 to "Ga", and "Ga (2)" is returned.
        /// </summary>
        internal static string GetUniqueProfileName(string baseName, int maxLength, List<string> lst, int startIndex)
        {
            String str = String.Empty;
            for (int i = startIndex; i < int.MaxValue; i++)
            {
                str = baseName + " (" + i.ToString() + ")";
                if (!lst.Contains(str))
                {
                    // Passing the found number into the recursive call keeps the shortened name on
                    // the same number instead of starting again at 1.
                    startIndex = i;
                    break;
                }
            }
            if (str.Length > maxLength)
            {
                str = baseName.Substring(0, baseName.Length - (str.Length - baseName.Length)).Trim();
                str = BLManager.GetUniqueProfileName(str, maxLength, lst, startIndex);
            }
            return str;
        }

        /// <summary>
        /// Same rules as GetUniqueProfileName, but names are compared across all master profiles
        /// regardless of device.
        /// </summary>
        public static string GetUniqueMasterProfileName(string baseName, int maxLength)
        {
            DbDataReader rdr = DBM.ExecuteReader(@"
                select 
                    distinct Name
                from 
                    MasterProfiles
                order by Name") as DbDataReader;

            List<string> nameList = new List<string>();
            while (rdr.Read())
            {
                nameList.Add((string)rdr["Name"]);
            }
            rdr.Close();

            // if the name doesn't already exist, we return it as unique
            if (!nameList.Contains(baseName))
            {
                return baseName;
            }

            // we find a unique name
            return BLManager.GetUniqueMasterProfileName(baseName, maxLength, nameList, 1);
        }

        /// <summary>
        /// Same algorithm as the internal GetUniqueProfileName overload; the two copies must change
        /// together to keep naming consistent.
        /// </summary>
        private static string GetUniqueMasterProfileName(string baseName, int maxLength, List<string> lst, int startIndex)
        {
            String str = String.Empty;
            for (int i = startIndex; i < int.MaxValue; i++)
            {
                str = baseName + " (" + i.ToString() + ")";
                if (!lst.Contains(str))
                {
                    startIndex = i;
                    break;
                }
            }
            if (str.Length > maxLength)
            {
                str = baseName.Substring(0, baseName.Length - (str.Length - baseName.Length)).Trim();
                str = BLManager.GetUniqueMasterProfileName(str, maxLength, lst, startIndex);
            }
            return str;
        }

        /// <summary>
        /// True when any enumerated device uses a cover but reports none attached. The Shift and
        /// Zboard variants below add a V2 or V1 device test to the same condition.
        /// </summary>
        public static bool IsBaseConnected()
        {
            foreach (var deviceString in ComsManager.EnumerateDevices())
            {
                var deviceCoverID = new DeviceCoverID(deviceString);
                if (deviceCoverID.NoCover && deviceCoverID.UsesCover)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsShiftBaseConnected()
        {
            foreach (var deviceString in ComsManager.EnumerateDevices())
            {
                var deviceCoverID = new DeviceCoverID(deviceString);
                if (deviceCoverID.NoCover && DriverCommunication.BusDriverWrapper.DeviceIsZboardV2(deviceCoverID.DeviceID) && deviceCoverID.UsesCover)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsZboardBaseConnected()
        {
            foreach (var deviceString in ComsManager.EnumerateDevices())
            {
                var deviceCoverID = new DeviceCoverID(deviceString);
                if (deviceCoverID.NoCover && DriverCommunication.BusDriverWrapper.DeviceIsZboardV1(deviceCoverID.DeviceID) && deviceCoverID.UsesCover)
                {
                    return true;
                }
            }
            return false;
        }

        public static void Reboot()
        {
            if (OnRebootNeeded != null)
            {
                OnRebootNeeded();
            }
        }

        /// <summary>
        /// Forwards to ComsManager; all seven counters come back through the out parameters.
        /// </summary>
        public static void GetD3MouseLifetimeClicks(out uint leftClicks, out uint rightClicks, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            ComsManager.D3GetClickCount(out leftClicks, out rightClicks, out button3, out button4, out button5, out button6, out button7);
        }

        /// <summary>
        /// Refreshes the stored profile names from connected devices. PhysicalID is matched
        /// exactly, ignoring case, whereas the connect handler matches the same IDs by prefix.
        /// </summary>
        public static void LoadSenseiProfileNames()
        {
            List<DeviceInfoStruct> connectedDevices = ConnectedDevices;

            foreach (DeviceInfoStruct device in connectedDevices)
            {
                if (String.Equals(device.PhysicalID, "VID_1038&PID_1361", StringComparison.InvariantCultureIgnoreCase))
                {
                    SenseiProfileNames = ComsManager.X2GetProfileNames();
                }
                else if (String.Equals(device.PhysicalID, "VID_1038&PID_136B", StringComparison.InvariantCultureIgnoreCase))
                {
                    MLGProfileNames = ComsManager.MLGGetProfileNames();
                }
            }
        }

        /// <summary>
        /// Default names for slots 1 to 5 until the device is read. Each read replaces the whole
        /// dictionary with the one returned by ComsManager.
        /// </summary>
        public static Dictionary<int, string> SenseiProfileNames = new Dictionary<int, string> { 
            { 1, "Profile 1" }, { 2, "Profile 2" }, { 3, "Profile 3" }, { 4, "Profile 4" }, { 5, "Profile 5" } 
        };

        public static Dictionary<int, string> MLGProfileNames = new Dictionary<int, string> { 
            { 1, "Profile 1" }, { 2, "Profile 2" }, { 3, "Profile 3" }, { 4, "Profile 4" }, { 5, "Profile 5" } 
        };

        private static List<DeviceInfoStruct> getAvailableDevices()
        {
            return Device.loadDevicesFromDB();
        }

        /// <summary>
        /// UserProfile drives the mapping refresh after a recording. Both properties are cleared
        /// when the last catalogued device disconnects, and DriverProfile is reactivated first on a
        /// hidden-GUI connect.
        /// </summary>
        public static MasterProfile UserProfile { get; set; }
        public static MasterProfile DriverProfile { get; set; }

        public static void ReloadHotkeys()
        {
            loadHotKeys();
        }

        /// <summary>
        /// The left outer join keeps hotkeys that have no action row; those load with Action null,
        /// which ReadDeviceMacros treats as needing an insert. HotKeys is replaced by an empty list
        /// before the rows are read.
        /// </summary>
        private static void loadHotKeys()
        {
            string sqlString = @"
                select
                    h.ID, h.Layer, h.Position, h.ActionGUID,
                    ha.ID ActionID, Name, Actions, ToolTip, 
                    BackColor, ForeColor, FontFamily, 
                    FontSize, FontWeight, FontStyle, Icon
                from
                    Hotkeys h
                left outer join 
                    HotKeyActions ha on h.ActionID = ha.id";

            DbDataReader rdr = DBM.ExecuteReader(sqlString) as DbDataReader;

            HotKeys = new List<HotKey>();

            while (rdr.Read())
            {
                HotKey hk = processHotKeyReader(rdr);
            
                HotKeys.Add(hk);
            }
            rdr.Close();
        }

        private static HotKey processHotKeyReader(DbDataReader rdr)
        {
            HotKey hk = new HotKey();
            processHotKeyReader(rdr, hk);
            return hk;
        }

        /// <summary>
        /// Fills a HotKey from one joined row. A NULL ActionGUID becomes Guid.Empty, and Action is
        /// created only when the join found an action row. Nullable style columns keep the
        /// ProfileAction defaults when NULL.
        /// </summary>
        private static void processHotKeyReader(DbDataReader rdr, HotKey hk)
        {
            hk.ID = (Guid)rdr["id"];
            hk.Layer = (Int32)rdr["Layer"];
            // Position is stored as 0 to 7, the key range of PositionToHID.
            hk.Position = (Int32)rdr["Position"];   //0->7
            hk.MacroGUID = (rdr["ActionGUID"] == DBNull.Value) ? Guid.Empty : (Guid)rdr["ActionGUID"];

            object field = rdr["ActionID"];
            if (field != DBNull.Value)
            {
                hk.Action = new ProfileAction();
                
                // ActionID is the alias given to ha.ID in the query, so it is set only when the
                // joined action row exists.
                hk.Action.ID = (Guid)rdr["ActionID"];
                // Every action loaded here is marked as a user action.
                hk.Action.State = ActionStateEnum.User;
                hk.Action.Name = (string)rdr["Name"];
                // Actions is cast without a NULL check, so a joined action row is required to have
                // a non-NULL Actions value.
                hk.Action.ActionLists = ActionListCollection.Deserialize((byte[])rdr["Actions"]);
                hk.Action.ToolTip = rdr["ToolTip"] as string;

                field = rdr["BackColor"];

                if (field != DBNull.Value)
                {
                    hk.Action.BackgroundColor = SSUtil.IntToColor((int)field);
                }

                field = rdr["ForeColor"];

                if (field != DBNull.Value)
                {
                    hk.Action.ForeColor = SSUtil.IntToColor((int)field);
                }

                field = rdr["FontFamily"];

                if (field != DBNull.Value)
                {
                    hk.Action.FontFamily = new System.Drawing.FontFamily((string)field);
                }

                field = rdr["FontSize"];

                if (field != DBNull.Value)
                {
                    // Unboxing with (double) requires the provider to return the value as a
                    // double; any other numeric type throws InvalidCastException.
                    hk.Action.FontSize = (double)field;
                }

                field = rdr["FontWeight"];

                if (field != DBNull.Value)
                {
                    // Enum.Parse throws on text that is not a FontWeightEnum member, and the
                    // exception leaves loadHotKeys.
                    hk.Action.FontWeight = (FontWeightEnum)Enum.Parse(typeof(FontWeightEnum), (string)field);
                }

                field = rdr["FontStyle"];

                if (field != DBNull.Value)
                {
                    string fontStyle = (string)field;

                    // Only "Regular" and "Bold" are recognised; any other stored text leaves the
                    // action's default FontStyle.
                    switch (fontStyle)
                    {
                        case "Regular":
                            hk.Action.FontStyle = System.Drawing.FontStyle.Regular;
                            break;
                        case "Bold":
                            hk.Action.FontStyle = System.Drawing.FontStyle.Bold;
                            break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the DeviceID of the profile, or Guid.Empty when no profile has that id.
        /// </summary>
        public static Guid GetDeviceByProfileID(Guid id)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[]{new SQLiteParameter("@id", id)};
            string sqlString = @"
                select
                    DeviceID
                from
                    Profiles
                where 
                   id  = @id";

            DbDataReader rdr = DBM.ExecuteReader(sqlString, parameters) as DbDataReader;
            Guid deviceID = Guid.Empty;
            if (rdr.Read())
            {
                deviceID = (Guid)rdr["DeviceID"];
            }
            rdr.Close();

            return deviceID;
        }

        #region private classes
        /// <summary>
        /// Thrown by InitDriver whenever the driver connection fails or throws; it carries no
        /// message of its own.
        /// </summary>
        public class DriverNotInitializedException : Exception
        {
            public DriverNotInitializedException()
            {
            }
        }
        #endregion
    }
}
