/*
 * Wraps the shared bus driver singleton for device input and output. It tracks connected devices
 * by driver handle, translates raw key events, compiles action lists into driver sequences, and
 * writes key mappings, hotkey macros and mouse profiles to devices. TryConnect must succeed first,
 * because most driver work goes through CheckIfInitialized, and EnumerateDevices returns an empty
 * list while the wrapper is faulted. Driver events drive a macro recorder: external actions from
 * hotkeys move it between None, RecordPressed, LayerChosen and Recording, measure-key events feed
 * recordedActions, and each state change is raised together with the recorded list. Shared state
 * includes the device and cover caches and the maps of driver action-list handles, which
 * ClearAllDeviceEntry resets together with the driver's lists. It also includes the recording
 * target fields that the LED helpers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DriverCommunication;
using ISSPlugin;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using IxreRia.MivoVex;
using Localization;
using Utilities;
using IxreRia.CommunicationsManager.HotspotActions;
using IxreRia.Actions;
using System.Threading;
using System.Timers;
using static DriverCommunication.ActionMemmory;
using X2MappingAbstract = DriverCommunication.BusDriverWrapper.X2MappingAbstract;
using X2KeyButtonMapping = DriverCommunication.BusDriverWrapper.X2KeyButtonMapping;
using X2MacroButtonMapping = DriverCommunication.BusDriverWrapper.X2MacroButtonMapping;
using X2Macro = DriverCommunication.BusDriverWrapper.X2Macro;
using X2MacroEvent = DriverCommunication.BusDriverWrapper.X2MacroEvent;


namespace IxreRia.CommunicationsManager
{
    public class ExecutionEngineManagedWrapper
    {
        public delegate void OnExternalExitRequestHandler();
        /// <summary>
        /// Static, so one handler set is shared by all instances. X2FeedMappings and
        /// MLGFeedMappings raise it with a translated message when the mapping list is empty, and
        /// the feed still goes ahead afterwards.
        /// </summary>
        public static event ShowResultMessageBoxFromOtherThreadEventHandler ShowResultMessageBoxFromOtherThreadEvent = null;
        public event EventHandler<BusDriverWrapper.BusDriverStateEventArgs> OnBusDriverStateChanged = null;
        public event EventHandler<StatisticsEventArgs> OnStatisticsEvent = null;
        public event RecordKeyWithNameEventHandler OnRecordKey = null;
        public event EventHandler<RecordStateEventArgs> OnRecordStateChangeAction = null;
        public event OnExternalExitRequestHandler ExternalExitRequest = null;
        public event EventHandler<OnDeviceStateChangeEventArgs> OnDeviceStateChange = null;
        public event EventHandler<global::CommunicationsManager.OnActionArgs> OnExternalAction = null;

        /// <summary>
        /// Reads the driver singleton on every access, so every instance of this class talks to,
        /// and subscribes handlers on, the same driver object.
        /// </summary>
        private BusDriverWrapper busDriver { get { return BusDriverWrapper.BusDriverInstance; } }

        /// <summary>
        /// Cache of devices keyed by driver handle. TryConnect replaces it with an empty map and
        /// refills it from EnumerateDevices, and UpdateDeviceList adds and removes entries on
        /// connect events. FindDeviceByHandleExaustive falls back to a full enumeration when a
        /// handle is missing here.
        /// </summary>
        private Dictionary<uint, ConnectedDevice> connectedDevices = new Dictionary<uint, ConnectedDevice>();
        /// <summary>
        /// Cover converters keyed by device SID. FeedZBoardROMs replaces the whole map, and
        /// FeedROMMapping and TranslateZBoardHID treat a SID that is not present as having no
        /// converter.
        /// </summary>
        private Dictionary<string, SSBoardHIDConverter> converters = new Dictionary<string, SSBoardHIDConverter>();

        /// <summary>
        /// Recomputed by every EnumerateDevices call, which clears it first and sets it when a
        /// ZboardV2 device does not report itself up to date.
        /// </summary>
        public bool HasOutdatedDevices { get { return this.hasOutdatedDevices; } }
        private bool hasOutdatedDevices = false;


        /// <summary>
        /// The record hotkey code. It is registered in zboardV2MMToHIDValues as ignored, so it
        /// never enters a recording, and in hotkeysToFunction as the RecordKeyAction.
        /// </summary>
        private const uint recordKey = 155;
        /// <summary>
        /// Keyset ID that OnZBoardKeyset and FireDeviceCoverChange treat as the cover being
        /// disconnected. TranslateUsageID also compares translated codes with it, and because
        /// ignoreKeyCode is 0 as well, ignored keys come back as 0.
        /// </summary>
        private const uint zBoardEmptyCoverID = 0;
        private const uint ignoreKeyCode = 0;
        /// <summary>
        /// Key-code tables read by TranslateZboardIDS. A keyboard-page code found here is moved to
        /// page 0xC with the mapped value, and codes mapped to ignoreKeyCode end as 0, which
        /// recording skips.
        /// </summary>
        private readonly Dictionary<uint, uint> zboardMMToHIDValues = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, uint> zboardV2MMToHIDValues = new Dictionary<uint, uint>();
        /// <summary>
        /// Last keyset ID reported per driver handle by OnZBoardKeyset or FireDeviceCoverChange.
        /// GetDevicePID adds it to the device's ID, so a device's SID changes with the installed
        /// cover.
        /// </summary>
        private readonly Dictionary<uint, uint> zBoardCovers = new Dictionary<uint, uint>();

        private const string reserved = "Reserved";
        /// <summary>
        /// MapLayerSwitchExternalAction writes each hotkey on alternator layers 0 to 15, so the
        /// hotkey raises its external action whichever layer the driver is on.
        /// </summary>
        private const int maxAlternatorLayersInDriver = 16;

        /// <summary>
        /// Layer-change actions seen while writing mappings, keyed by device-with-cover ID.
        /// RestoreLedsForDeviceLayer replays their LED settings after recording ends or the hotkey
        /// layer changes.
        /// </summary>
        private Dictionary<IxreRia.MivoVex.DeviceCoverID, List<Actions.ActionChangeLayer>> ledsByLayer = new Dictionary<DeviceCoverID, List<ActionChangeLayer>>();
        /// <summary>
        /// Base mappings as last passed to FeedBaseDeviceMappings, keyed by cover ID. TranslateKey
        /// reads them to turn a raw key into the key it is mapped to.
        /// </summary>
        private Dictionary<IxreRia.MivoVex.DeviceCoverID, List<Mapping>> baseMappings = new Dictionary<DeviceCoverID, List<Mapping>>();
        /// <summary>
        /// Hotkey mappings per cover ID as written by WriteLayerSwithingMappings. It uses Add, so a
        /// second write for the same cover throws until ClearAllDeviceEntry replaces this map.
        /// </summary>
        private Dictionary<IxreRia.MivoVex.DeviceCoverID, List<Mapping>> hotspotMappings = new Dictionary<DeviceCoverID, List<Mapping>>();
        /// <summary>
        /// Maps each hotkey code to its hotkey behaviour. The constructor fills it with twelve
        /// entries: eight PressHotKeyAction codes, three layer switches and the record key.
        /// </summary>
        private readonly Dictionary<uint, HotKeyActionAbstract> hotkeysToFunction = new Dictionary<uint, HotKeyActionAbstract>();
        private RecordState currentRecordState = RecordState.None;
        /// <summary>
        /// Keys and delays of the current recording. A new list is created each time recording
        /// starts from None, and that same list object is handed to every RecordStateEventArgs
        /// raised during the session.
        /// </summary>
        private List<FunctionKeyAction> recordedActions = new List<FunctionKeyAction>();
        /// <summary>
        /// Time of the previous recorded key, used to insert a Delay before each later key. It is
        /// read only when recordedActions already has entries, so the MaxValue start value is never
        /// subtracted.
        /// </summary>
        private DateTime lastActionTime = DateTime.MaxValue;

        /// <summary>
        /// States of the macro recorder. BusDriverWrapper_OnExternalAction moves straight from
        /// RecordPressed to LayerChosen, and a PressHotKeyAction in LayerChosen starts Recording.
        /// The record key or an unexpected key returns the recorder to None.
        /// </summary>
        public enum RecordState
        {
            None,
            RecordPressed,
            LayerChosen,
            Recording,
        }

        /// <summary>
        /// Target of the recording, copied into every RecordStateEventArgs. It holds the hotkey
        /// layer when recording began, the hotkey HID chosen in LayerChosen, and the device whose
        /// hotkey raised the last external action; the LED helpers use that device to find where to
        /// write.
        /// </summary>
        private uint recordingToLayer = 0;
        private uint recordingToKey = 0;
        private DeviceCoverID recordingToDevice = null;
        /// <summary>
        /// External action ID to hotkey behaviour and device, filled by RememberHotspotMapping.
        /// BusDriverWrapper_OnExternalAction handles the IDs found here and forwards all other IDs
        /// through OnExternalAction.
        /// </summary>
        private Dictionary<uint, HotkeyActionForDevice> layerSwitchExternalActions = new Dictionary<uint, HotkeyActionForDevice>();
        /// <summary>
        /// Driver action-list handles for hotkey macros, keyed by layer, external action ID and
        /// key. RunHotspotAction looks them up by layer and event code, and MapKey looks them up by
        /// key and layer.
        /// </summary>
        private Dictionary<ExternalActionLayerID, uint> hotkeyActionSequences = new Dictionary<ExternalActionLayerID, uint>();
        /// <summary>
        /// Hotkey layer last set by a HotKeySwithLayerAction. It selects both the macro that
        /// RunHotspotAction runs and the LED that GetRecordLedNr returns.
        /// </summary>
        private uint currentDeviceHotkeyLayer = 0;
        /// <summary>
        /// Measure mode is on in the driver when either flag is on: the external flag, asked for
        /// through SetStatisticsMode, or the internal flag, held while a record state is active.
        /// statisticsCurrentOn holds the value last sent, so the driver is called only on a change.
        /// </summary>
        private bool statisticsExternalOn = false;
        private bool statisticsInternalOn = false;
        private bool statisticsCurrentOn = false;

        /// <summary>
        /// Maps each hotkey layer to the LED that blinks while recording on it. Layers outside 0 to
        /// 2 use LED 7.
        /// </summary>
        private readonly Dictionary<uint, uint> recordingLedByLayer = new Dictionary<uint, uint>();

        /// <summary>
        /// Blinks the recording LED every 500 ms while in the Recording state. As a
        /// System.Timers.Timer it raises Elapsed on a thread-pool thread, so the LED state field is
        /// also written from that thread.
        /// </summary>
        private readonly System.Timers.Timer recordingLedBlinkTimer;
        private bool recordingCurrentLedState = false;

        /// <summary>
        /// Looks up the LED for the current hotkey layer. For example, layer 1 gives LED 5, and an
        /// unlisted layer 4 gives the default 7.
        /// </summary>
        public uint GetRecordLedNr()
        {
            return recordingLedByLayer.ContainsKey(currentDeviceHotkeyLayer)
                       ? recordingLedByLayer[currentDeviceHotkeyLayer]
                       : 7;
        }

        private uint GetDeviceHotKeyLayer()
        {
            return currentDeviceHotkeyLayer;
        }

        private void SetDeviceHotKeyLayer(uint layer)
        {
            currentDeviceHotkeyLayer = layer;
        }

        public bool BusDriverState
        {
            get
            {
                return busDriver.BusDriverState;
            }
        }

        /// <summary>
        /// Subscribes to the driver events this class always needs, then fills the fixed key
        /// tables, the hotkey behaviours, the blink timer and the LED table. The connect, wireless
        /// and keyset events are subscribed later, by TryConnect.
        /// </summary>
        public ExecutionEngineManagedWrapper()
        {            
            busDriver.OnMesureKey += new MesureKeyEventHandler(BusDriverWrapper_OnMesureKey);
            busDriver.OnExternalAction += new BusDriverWrapper.ActionEventEventHandler(BusDriverWrapper_OnExternalAction);
            busDriver.OnRecordKey += new BusDriverWrapper.RecordKeyEventHandler(BusDriverWrapper_OnRecordKey);
            busDriver.OnBusDriverStateChanged += new EventHandler<BusDriverWrapper.BusDriverStateEventArgs>(busDriver_OnBusDriverStateChanged);
            busDriver.OnNonIDDeviceStateChange += new BusDriverWrapper.NonIDDeviceStateChange(busDriver_OnNonIDDeviceStateChange);
            busDriver.ExternalExitRequest += new BusDriverWrapper.OnExternalExitRequestHandler(busDriver_ExternalExitRequest);
            // ZboardV1 codes moved to page 0xC by TranslateZboardIDS. For example, keyboard-page
            // code 120 is reported as page 0xC, code 234.
            zboardMMToHIDValues.Add(120, 234);
            zboardMMToHIDValues.Add(121, 233);
            zboardMMToHIDValues.Add(122, 226);
            zboardMMToHIDValues.Add(123, 182);
            zboardMMToHIDValues.Add(126, 181);
            zboardMMToHIDValues.Add(124, 183);
            zboardMMToHIDValues.Add(125, 205);

            zboardMMToHIDValues.Add(111, 404);
            zboardMMToHIDValues.Add(113, 402);
            zboardMMToHIDValues.Add(114, 389);
            zboardMMToHIDValues.Add(116, 409);
            zboardMMToHIDValues.Add(129, 394);
            zboardMMToHIDValues.Add(131, 406);
            zboardMMToHIDValues.Add(110, 387);
            zboardMMToHIDValues.Add(130, 545);

            // These two V1 codes map to ignoreKeyCode, so TranslateUsageID returns 0 for them and
            // a recording skips them.
            zboardMMToHIDValues.Add(133, ExecutionEngineManagedWrapper.ignoreKeyCode);
            zboardMMToHIDValues.Add(132, ExecutionEngineManagedWrapper.ignoreKeyCode);

            // Every ZboardV2 hotkey code is ignored here, so pressing a hotkey while recording
            // adds nothing to the macro.
            zboardV2MMToHIDValues.Add(152, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(153, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(154, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(recordKey, ignoreKeyCode);

            zboardV2MMToHIDValues.Add(144, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(145, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(146, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(147, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(148, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(149, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(150, ignoreKeyCode);
            zboardV2MMToHIDValues.Add(151, ignoreKeyCode);

            // Codes 144 to 151 either run the macro stored for that key on the current hotkey
            // layer, or choose the key to record into while in LayerChosen.
            hotkeysToFunction.Add(144, new PressHotKeyAction(144));
            hotkeysToFunction.Add(145, new PressHotKeyAction(145));
            hotkeysToFunction.Add(146, new PressHotKeyAction(146));
            hotkeysToFunction.Add(147, new PressHotKeyAction(147));

            hotkeysToFunction.Add(148, new PressHotKeyAction(148));
            hotkeysToFunction.Add(149, new PressHotKeyAction(149));
            hotkeysToFunction.Add(150, new PressHotKeyAction(150));
            hotkeysToFunction.Add(151, new PressHotKeyAction(151));

            // Codes 152 to 154 switch the hotkey layer to 0, 1 and 2.
            hotkeysToFunction.Add(152, new HotKeySwithLayerAction(0));
            hotkeysToFunction.Add(153, new HotKeySwithLayerAction(1));
            hotkeysToFunction.Add(154, new HotKeySwithLayerAction(2));

            hotkeysToFunction.Add(recordKey, new RecordKeyAction());

            // Enabled only by StartRecordingTimer. Each Elapsed event flips
            // recordingCurrentLedState.
            recordingLedBlinkTimer = new System.Timers.Timer();
            recordingLedBlinkTimer.Elapsed += recordingLedBlinkTimer_Elapsed;
            recordingLedBlinkTimer.Interval = 500;

            recordingLedByLayer = new Dictionary<uint, uint>();
            recordingLedByLayer.Add(0, 7);
            recordingLedByLayer.Add(1, 5);
            recordingLedByLayer.Add(2, 3);
            
        }
        public class StatisticsEventArgs : EventArgs
        {
            private readonly StatisticsEvent data;

            public StatisticsEventArgs(StatisticsEvent data)
            {
                this.data = data;
            }

            public StatisticsEvent Data
            {
                get { return data; }
            }

        }

        /// <summary>
        /// Snapshot of a record state transition raised by SetNewRecordingState. Recorded is the
        /// live list being recorded, stored without copying, so keys added later also show through
        /// earlier event args.
        /// </summary>
        public class RecordStateEventArgs : EventArgs
        {
            private readonly RecordState oldState;
            private readonly RecordState newState;
            private readonly List<FunctionKeyAction> recorded;
            private readonly uint recordingToLayer;
            private readonly uint recordingToKey;
            private readonly DeviceCoverID deviceCoverID;

            public RecordStateEventArgs(RecordState oldState, RecordState newState, List<FunctionKeyAction> recorded, uint recordingToLayer, uint recordingToKey, DeviceCoverID deviceCoverID)
            {
                this.oldState = oldState;
                this.newState = newState;
                this.recorded = recorded;
                this.deviceCoverID = deviceCoverID;
                this.recordingToKey = recordingToKey;
                this.recordingToLayer = recordingToLayer;
            }

            public RecordState OldState
            {
                get { return oldState; }
            }
            public RecordState NewState
            {
                get { return newState; }
            }

            public List<FunctionKeyAction> Recorded
            {
                get { return recorded; }
            }

            public uint RecordingToLayer
            {
                get { return recordingToLayer; }
            }

            public uint RecordingToKey
            {
                get { return recordingToKey; }
            }

            public DeviceCoverID DeviceCoverID
            {
                get { return deviceCoverID; }
            }
        }

        /// <summary>
        /// Thrown by CheckIfInitialized while the wrapper is faulted. EnumerateDevices and
        /// EnumerateDevicePIDs catch this type and turn it into an empty result.
        /// </summary>
        public class ExecutionEngineException : Exception
        {
            public ExecutionEngineException(string message)
                : base(message)
            {
            }
        }

        private void busDriver_ExternalExitRequest()
        {
            if (ExternalExitRequest != null)
                ExternalExitRequest();
        }

        /// <summary>
        /// FireDeviceStateChangeEvent takes the new state before the old one, so the converted
        /// flags are passed in that order.
        /// </summary>
        private void busDriver_OnNonIDDeviceStateChange(string sid, bool oldState, bool newState)
        {
            FireDeviceStateChangeEvent(sid, ConvertState(newState), ConvertState(oldState));
        }

        private ConnectedDevice.State ConvertState(bool newState)
        {
            if (newState)
                return ConnectedDevice.State.Connected;

            return ConnectedDevice.State.Disconnected;
        }

        /// <summary>
        /// Removes the handler the constructor added. A newly made delegate for the same instance
        /// method compares equal to the subscribed one, so that is the one removed.
        /// </summary>
        public void UnregisterRecordKeyEvents()
        {
            busDriver.OnRecordKey -= new BusDriverWrapper.RecordKeyEventHandler(BusDriverWrapper_OnRecordKey);
        }
             /// <summary>
             /// When the driver reports itself available and TryConnect has cleared the fault,
             /// enumerating devices refreshes hasOutdatedDevices before listeners hear of the
             /// change.
             /// </summary>
             void busDriver_OnBusDriverStateChanged(object sender, BusDriverWrapper.BusDriverStateEventArgs e)
        {
            if (e.NewDriverState && !IsFaulted)
                this.EnumerateDevices();

            if (OnBusDriverStateChanged != null)
                OnBusDriverStateChanged(sender, e);
        }
        #region Keynames stuff

        /// <summary>
        /// Per-device key-name tables, keyed by the device GUID from BLManager.AvailableDevices.
        /// They are filled lazily by CacheKeyNames or all at once by CacheAllDeviceKeys.
        /// </summary>
        private Dictionary<Guid, SortedDictionary<Device.PageAndHIDs, string>> cachedKeyNames = new Dictionary<Guid, SortedDictionary<Device.PageAndHIDs, string>>();

        /// <summary>
        /// Replaces the cache rather than clearing it, so the next lookup for each device fetches
        /// its names again.
        /// </summary>
        public void ClearCachedKeyNames()
        {
            cachedKeyNames = new Dictionary<Guid, SortedDictionary<Device.PageAndHIDs, string>>();
        }

        /// <summary>
        /// Names a key. A handle with no SID, or a SID not in BLManager.AvailableDevices, gets the
        /// hardcoded HID name, or Reserved if that lookup throws. Otherwise the device's own table
        /// is searched, and Reserved is returned when nothing matches.
        /// </summary>
        private string GetKeyName(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
            string sid = GetDeviceSID(ID);
            if (sid == null)
                try
                {
                    return HardcodedHIDNames.GetName(new KeyIdentified(UsagePage, UsageID));
                }
                catch (Exception e)
                {
                    LogWriter.LogSystem(e.ToString());
                    return reserved;
                }

            SortedDictionary<Device.PageAndHIDs, string> deviceKeyNames = null;

            var device = FindDevice(sid);

            if (device == null)
                try
                {
                    return HardcodedHIDNames.GetName(new KeyIdentified(UsagePage, UsageID));
                }
                catch (Exception e)
                {
                    LogWriter.LogSystem(e.ToString());
                    return reserved;
                }

            var deviceGUID = device.Value.ID;
            // Always called with null here, so CacheKeyNames takes the cached table if there is
            // one and otherwise fetches and stores one.
            deviceKeyNames = CacheKeyNames(deviceKeyNames, deviceGUID);
            if (deviceKeyNames == null)
                return reserved;

            // Linear scan of the table's keys. The first entry whose page matches and whose HID
            // list contains the code wins.
            foreach (Device.PageAndHIDs pair in deviceKeyNames.Keys)
            {
                if (pair.Page == (int)UsagePage)
                    foreach (int hid in pair.Hids)
                        if (hid == (int)UsageID)
                            return deviceKeyNames[pair];
            }

            return reserved;
        }

        /// <summary>
        /// Returns the cached names for a device, fetching and storing them when there is no entry
        /// or the stored entry is null. The deviceKeyNames argument is only the starting value, so
        /// passing null means use the cache or fetch.
        /// </summary>
        private SortedDictionary<Device.PageAndHIDs, string> CacheKeyNames(SortedDictionary<Device.PageAndHIDs, string> deviceKeyNames, Guid deviceGUID)
        {
            if (cachedKeyNames.ContainsKey(deviceGUID))
                deviceKeyNames = cachedKeyNames[deviceGUID];

            if (deviceKeyNames == null)
            {
                deviceKeyNames = Device.GetDeviceKeyNames(deviceGUID);
                cachedKeyNames[deviceGUID] = deviceKeyNames;
            }

            return deviceKeyNames;
        }

        /// <summary>
        /// Linear search of BLManager.AvailableDevices by physical ID. Returns null, not a default
        /// struct, when nothing matches.
        /// </summary>
        static DeviceInfoStruct? FindDevice(string sid)
        {
            foreach (DeviceInfoStruct dev in BLManager.BLManager.AvailableDevices)
                if (dev.PhysicalID == sid)
                    return dev;

            return null;
        }

        /// <summary>
        /// Prefetches key names for every available device, so that later GetKeyName calls are
        /// served from the cache.
        /// </summary>
        public void CacheAllDeviceKeys()
        {
            foreach (DeviceInfoStruct device in BLManager.BLManager.AvailableDevices)
            {
                var deviceGUID = device.ID;
                CacheKeyNames(null, deviceGUID);
            }
        }

        #endregion

        /// <summary>
        /// Forwards a record-key event with the translated page and code, while the name is looked
        /// up with the code as the device sent it. Returns early when nobody listens, so no
        /// translation or name lookup runs.
        /// </summary>
        private void BusDriverWrapper_OnRecordKey(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
            if (OnRecordKey == null)
                return;

            uint beforeId;
            // TranslateUsageID may change UsagePage in place. The changed page goes to both the
            // listener and the name lookup, while beforeId keeps the raw code.
            UsageID = TranslateUsageID(ID, ref UsagePage, UsageID, out beforeId);

            string name = GetKeyName(ID, UsagePage, beforeId, IsPress);
            DebugOutput.Print("KeyEvent Name:{0} Page:{1} BeforeID:{2} AfterID:{3} Press:{4}", name, UsagePage, beforeId, UsageID, IsPress);
            OnRecordKey(ID, UsagePage, UsageID, IsPress, name);
        }

        /// <summary>
        /// Translates ZboardV1 and ZboardV2 keys in two stages. TranslateZboardIDS applies the
        /// fixed table, and only when it did not, TranslateKey applies the device's base mapping. A
        /// result of 0 means the key is ignored or mapped to something other than one plain key.
        /// Other devices get UsageID back unchanged, and beforeId always holds the incoming code.
        /// </summary>
        uint TranslateUsageID(uint ID, ref uint UsagePage, uint UsageID, out uint beforeId)
        {
            beforeId = UsageID;

            if (DeviceIsZboardV1(ID))
            {
                // False means the table already replaced the code, so the base mapping is not
                // consulted. For example, V1 code 120 becomes page 0xC, code 234, and TranslateKey
                // is skipped.
                if (TranslateZboardIDS(zboardMMToHIDValues, ID, ref UsagePage, ref UsageID))
                    UsageID = TranslateKey(ID, ref UsagePage, UsageID);

                SystemOutput.WriteLine("Check key {0} == {1}", UsageID, zBoardEmptyCoverID);
                if (UsageID == zBoardEmptyCoverID)
                {
                    SystemOutput.WriteLine("Yes key {0} == {1}", UsageID, zBoardEmptyCoverID);
                    return 0;
                }
            }
            else if (DeviceIsZboardV2(ID))
            {
                if (TranslateZboardIDS(zboardV2MMToHIDValues, ID, ref UsagePage, ref UsageID))
                    UsageID = TranslateKey(ID, ref UsagePage, UsageID);

                if (UsageID == zBoardEmptyCoverID)
                    return 0;
            }

            return UsageID;
        }

        /// <summary>
        /// Returns true when the key still needs TranslateKey, that is, when it is not on the
        /// keyboard page or the table has no entry for it. On a hit it rewrites the page to 0xC and
        /// the code to the table value, which may be 0, and returns false.
        /// </summary>
        private bool TranslateZboardIDS(Dictionary<uint, uint> zboardMMToHIDValues, uint ID, ref uint UsagePage, ref uint UsageID)
        {
            if (UsagePage != HardcodedHIDNames.KeyboardPage)
                return true;

            if (zboardMMToHIDValues.ContainsKey(UsageID))
            {
                UsagePage = 0xc;
                UsageID = zboardMMToHIDValues[UsageID];

                return false;
            }

            return true;
        }

        /// <summary>
        /// A handle unknown both to the cache and to a fresh enumeration counts as not a ZboardV1.
        /// </summary>
        bool DeviceIsZboardV1(uint ID)
        {
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
            if (dev == null)
                return false;
            var dh = new DeviceHID(dev.HardwareID);
            if (BusDriverWrapper.DeviceIsZboardV1(dh))
                return true;


            return false;
        }

        /// <summary>
        /// Resolves the handle the same way as DeviceIsZboardV1, so it may enumerate all devices
        /// when the handle is not cached.
        /// </summary>
        public bool DeviceIsZboardV2(uint ID)
        {
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
            if (dev == null)
                return false;
            var dh = new DeviceHID(dev.HardwareID);
            if (BusDriverWrapper.DeviceIsZboardV2(dh))
                return true;

            return false;
        }

        /// <summary>
        /// Handles external action codes raised by the driver. Codes registered by
        /// RememberHotspotMapping drive the recorder, run hotkey macros and switch layers, and each
        /// of them first makes its device the recording target device. Any other code is passed on
        /// through OnExternalAction.
        /// </summary>
        private void BusDriverWrapper_OnExternalAction(uint EventCode)
        {
            DebugOutput.Print("HS:External action");
            DebugOutput.Print("HS:Record state {0}", currentRecordState.ToString());

            if (layerSwitchExternalActions.ContainsKey(EventCode))
            {
                var action = layerSwitchExternalActions[EventCode].Action;
                var id = layerSwitchExternalActions[EventCode].Id;
                recordingToDevice = id;
                if (action is RecordKeyAction)
                {
                    DebugOutput.Print("HS:RecordKeyAction");
                    // The record key from None starts a new recording on the current hotkey layer.
                    // RecordPressed is passed straight through to LayerChosen, so listeners see
                    // both transitions. From any other state the record key cancels back to None.
                    if (currentRecordState == RecordState.None)
                    {
                        recordedActions = new List<FunctionKeyAction>();
                        recordingToLayer = currentDeviceHotkeyLayer;

                        SetNewRecordingState(RecordState.RecordPressed);
                        SetNewRecordingState(RecordState.LayerChosen);
                    }
                    else
                        SetNewRecordingState(RecordState.None);
                 
                }
                else
                    if (action is PressHotKeyAction)
                    {
                        DebugOutput.Print("HS:PressHotKeyAction");
                        var ph = action as PressHotKeyAction;

                        // Outside recording, a hotkey runs its stored macro. In LayerChosen it
                        // picks the key to record into and starts Recording. In RecordPressed or
                        // Recording it ends the session with None, whose event carries the
                        // recorded list.
                        if (currentRecordState == RecordState.None)
                        {
                            RunHotspotAction(ph, EventCode);
                        }
                        else
                            if (currentRecordState == RecordState.LayerChosen)
                            {
                                recordingToDevice = id;
                                recordingToKey = (uint)ph.Hid;
                                SetNewRecordingState(RecordState.Recording);
                            }
                            else
                            {
                                SetNewRecordingState(RecordState.None);
                                return;
                            }
                    }
                    else
                        if (action is HotKeySwithLayerAction)
                        {
                            DebugOutput.Print("HS:HotKeySwithLayerAction");

                            var sw = action as HotKeySwithLayerAction;

                            // The old layer's LEDs are restored before the layer fields change,
                            // and the record LED is lit for the new layer afterwards when a record
                            // state is active, because GetRecordLedNr depends on the hotkey layer.
                            // For example, switching from layer 0 to 1 in LayerChosen turns LED 7
                            // off and LED 5 on.
                            var layerChanged = recordingToLayer != sw.Layer;
                            if (layerChanged)
                            {
                                RestoreLedState();
                            }

                            recordingToLayer = sw.Layer;
                            SetDeviceHotKeyLayer(sw.Layer);

                            if (layerChanged)
                            {
                                if (currentRecordState != RecordState.None)
                                {
                                    SetLedState(GetRecordLedNr(), true);
                                }
                            }

                        }
                        else
                            throw new Exception("Invalid action type");
            }
            else
            {
                // Codes not registered as hotkeys are forwarded with a null second argument and an
                // empty string.
                if (OnExternalAction != null)
                    OnExternalAction(this, new global::CommunicationsManager.OnActionArgs((int)EventCode, null, string.Empty));
            }
        }

        /// <summary>
        /// Moves the recorder to a new state, then raises OnRecordStateChangeAction with the old
        /// and new state before storing the new one. Entering Recording only starts the blink
        /// timer, so measure mode stays on from LayerChosen while keys are recorded. Every other
        /// target clears the internal statistics flag first.
        /// </summary>
        private void SetNewRecordingState(RecordState recordState)
        {
            if (recordState == RecordState.Recording)
            {
                StartRecordingTimer();
            }
            else
            {
                SetStatisticsModeInternal(false);

                // Leaving Recording stops the timer and restores the LEDs. Moving to RecordPressed
                // or LayerChosen from a non-recording state turns the internal flag back on.
                // Moving to None from those states restores the LEDs. With external statistics
                // off, going from RecordPressed to LayerChosen therefore sends measure mode off
                // and then on to each device.
                if (currentRecordState == RecordState.Recording)
                {
                    StopRecordingTimer();
                    if (recordState == RecordState.None)
                    {
                        RestoreLedState();
                    }
                }
                else
                    if (recordState != RecordState.None)
                    {
                        if (!statisticsInternalOn)
                        {
                            SetStatisticsModeInternal(true);
                        }
                    }
                    else
                    {
                        RestoreLedState();
                    }

                // RecordPressed lights the record LED steadily; blinking starts only once
                // Recording is entered.
                if (recordState == RecordState.RecordPressed)
                {
                    SetLedState(GetRecordLedNr(), true);
                }

            }

            // All recording target fields are read here. They must be set before the call, as
            // BusDriverWrapper_OnExternalAction does with recordingToKey before entering
            // Recording.
            FireRecordStateChangeAction(new RecordStateEventArgs(currentRecordState, recordState, recordedActions, recordingToLayer, recordingToKey, recordingToDevice));
            currentRecordState = recordState;
        }

        /// <summary>
        /// Stops the blinking, then turns the record LED off and reapplies the layer LEDs of the
        /// recording device.
        /// </summary>
        private void StopRecordingTimer()
        {
            recordingLedBlinkTimer.Enabled = false;
            RestoreLedState();
        }

        /// <summary>
        /// Turns off the record LED of the current hotkey layer. Then, for each connected device
        /// whose device ID matches the recording device, it reapplies the LEDs stored for the layer
        /// the driver reports as current. Needs recordingToDevice to be set, which
        /// BusDriverWrapper_OnExternalAction does before any state change it starts.
        /// </summary>
        private void RestoreLedState()
        {
            SetLedState(GetRecordLedNr(), false);
            DoActionForSid(dev =>
            {
                uint layer = busDriver.GetCurrentLayer(dev.Handle);
                RestoreLedsForDeviceLayer(dev, layer);

            }, recordingToDevice.MakeHardwareSID());
        }

        /// <summary>
        /// Matches stored layer changes by device ID alone, so entries stored under any cover of
        /// that device apply. Each change to this layer with ChangeLeds set is sent in turn, so
        /// when several match, the driver ends up with the last one's LEDs.
        /// </summary>
        private void RestoreLedsForDeviceLayer(ConnectedDevice dev, uint layer)
        {
            foreach (var key in ledsByLayer.Keys)
            {
                if (key.DeviceID.Equals(dev.MakeIDWithCoverFromSID().DeviceID))
                    foreach (var action in ledsByLayer[key])
                    {
                        if ((action.LayerTo == layer) && (action.ChangeLeds))
                        {
                            busDriver.SetLayerAndLed(dev.Handle, layer, action.LedsOn, action.LedsOff);
                        }
                    }
            }
        }

        private void StartRecordingTimer()
        {
            recordingLedBlinkTimer.Enabled = true;
        }

        private bool GetLedState(int recordingLedNr)
        {
            bool state = false;

            DoActionForSid(dev =>
            {
                state = busDriver.GetLedState(dev.Handle, recordingLedNr);
            }, recordingToDevice.MakeHardwareSID());

            return state;
        }

        /// <summary>
        /// Each tick inverts the last LED state written by SetLedState, so the LED blinks at the
        /// timer interval.
        /// </summary>
        void recordingLedBlinkTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SetLedState(GetRecordLedNr(), !recordingCurrentLedState);
        }

        /// <summary>
        /// Writes the LED on every connected device that matches the recording device's SID,
        /// ignoring the cover. It then stores the value as the blink state, even when no device
        /// matched.
        /// </summary>
        private void SetLedState(uint recordingLedNr, bool newState)
        {
            DoActionForSid(dev =>
           {
               busDriver.SetLedState(dev.Handle, recordingLedNr, newState);
           }, recordingToDevice.MakeHardwareSID());

            recordingCurrentLedState = newState;
        }

        /// <summary>
        /// Runs the driver sequence that AssignHotkeyAction or MapKey stored for this event code on
        /// the current hotkey layer. When no sequence is stored for that layer, the key does
        /// nothing.
        /// </summary>
        private void RunHotspotAction(PressHotKeyAction ph, uint EventCode)
        {
            uint layer = currentDeviceHotkeyLayer;

            uint? action = FindAction(hotkeyActionSequences, layer, EventCode);

            if (action.HasValue)
                busDriver.ActionListExecute(action.Value);
        }

        /// <summary>
        /// Searches linearly because the key type is matched on two of its three fields. The first
        /// match in dictionary order wins.
        /// </summary>
        private uint? FindAction(Dictionary<ExternalActionLayerID, uint> hotkeyActionSequences, uint layer, uint EventCode)
        {
            foreach (var id in hotkeyActionSequences.Keys)
            {
                if ((id.LayerID == layer) && (id.ExternalActionID == EventCode))
                    return hotkeyActionSequences[id];
            }

            return null;
        }

        private void FireRecordStateChangeAction(RecordStateEventArgs args)
        {
            if (OnRecordStateChangeAction != null)
                OnRecordStateChangeAction(this, args);
        }
        /// <summary>
        /// Handles measure events. In Recording, each key that translates to a non-zero code is
        /// appended as a Key holding the incoming code, preceded by a Delay with the time since the
        /// previous key. In RecordPressed or LayerChosen, a non-hotkey keyboard key, or any key on
        /// another page, cancels the recorder. Statistics events are raised only while external
        /// statistics are on.
        /// </summary>
        private void BusDriverWrapper_OnMesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            // Saved because TranslateUsageID changes UsagePage in place, and statistics must
            // report the key as the device sent it.
            uint originalUsageID = UsageID;
            uint originalUsagePage = UsagePage;

            if (currentRecordState == RecordState.Recording)
            {
                uint beforeId;
                uint translatedId = TranslateUsageID(ID, ref UsagePage, UsageID, out beforeId);
                if (translatedId > 0)
                {
                    DateTime now = DateTime.Now;
                    if (recordedActions.Count > 0)
                    {
                        var diff = now.Subtract(lastActionTime);
                        // For example, keys 120 ms apart add Delay(120), and Cap limits gaps above
                        // 32767 ms to that value.
                        recordedActions.Add(new Delay(Cap(diff.TotalMilliseconds)));
                    }
                    lastActionTime = now;
                    recordedActions.Add(new Key(IsPress, (ushort)UsageID));
                }
            }
            else
            {
               if (currentRecordState != RecordState.None)
                {
                    if (UsagePage == HardcodedHIDNames.KeyboardPage)
                    {
                        if (!hotkeysToFunction.ContainsKey(UsageID))
                            SetNewRecordingState(RecordState.None);
                    }
                    else
                        SetNewRecordingState(RecordState.None);
                }
            }
            
            if (!statisticsExternalOn) return;
            

            if (OnStatisticsEvent != null)
            {                
                // Null when the handle cannot be resolved to a device, in which case no event is
                // raised.
                var statisticsItem = MakeStatisticsEventItem(ID, originalUsagePage, originalUsageID, IsPress, ClickTime);
                if (statisticsItem != null)
                    OnStatisticsEvent(this, new StatisticsEventArgs(statisticsItem));
            }
        }

        /// <summary>
        /// Builds a statistics entry named from the hardcoded HID table. It is tagged with the
        /// device's SID, which includes the current cover when one is recorded for the handle.
        /// </summary>
        private StatisticsEvent MakeStatisticsEventItem(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            var keyName = HardcodedHIDNames.GetName(new KeyIdentified(UsagePage, UsageID));
            ConnectedDevice hwDev = FindDeviceByHandleExaustive(ID);
            if (hwDev == null)
                return null;
            DeviceCoverID pid = new DeviceCoverID(hwDev.HardwareID);
            if (zBoardCovers.ContainsKey(hwDev.Handle))
            {
                pid = new DeviceCoverID(new DeviceHID(hwDev.HardwareID), (int)zBoardCovers[hwDev.Handle]); 
            }


            return new StatisticsEvent(keyName, (int)ClickTime, pid.MakeHardwareSID(), (int)UsageID, (int)UsagePage, IsPress);
        }

        /// <summary>
        /// Clamps to short.MaxValue even though the result is unsigned, and the cast drops the
        /// fraction. For example, 40000.0 gives 32767 and 250.7 gives 250.
        /// </summary>
        ushort Cap(double value)
        {
            return value > short.MaxValue ? (ushort)short.MaxValue : (ushort)value;
        }


        /// <summary>
        /// Looks the key up in the base mappings of the device's current cover. A mapping whose
        /// action is one plain key yields that key's page and code. Any other mapping yields 0,
        /// which callers treat as ignored, and no mapping leaves the key unchanged.
        /// </summary>
        private uint TranslateKey(uint ID, ref uint UsagePage, uint UsageID)
        {
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);

            Mapping mapping = FindMappingInBase(dev, UsagePage, UsageID);
            if (mapping != null)
            {
                var action = this.ExtractKeyboardAction(mapping.Action.ActionLists);
                if (action != null)
                {
                    UsagePage = action.HidPage;
                    return action.HidId;
                }
                else
                    UsageID = 0;
            }

            return UsageID;
        }

        /// <summary>
        /// Accepts only collections whose press and release lists each hold exactly one action.
        /// Returns the press action if it is a KeyboardAction; the release action is not examined.
        /// </summary>
        IxreRia.Actions.KeyboardAction ExtractKeyboardAction( IxreRia.Actions.ActionListCollection actionList)
        {
            if (actionList == null)
                return null;

            if (actionList.press == null)
                return null;

            if (actionList.release == null)
                return null;

            if (actionList.press.Count != 1)
                return null;

            if (actionList.release.Count != 1)
                return null;

            foreach (var action in actionList.press)
            {
                if (action is IxreRia.Actions.KeyboardAction)
                    return action as IxreRia.Actions.KeyboardAction;
            }
            return null;
        }

        /// <summary>
        /// Base mappings are keyed by cover ID, so a board with a different cover installed uses a
        /// different list. The first mapping whose page matches and whose HID list holds the code
        /// is returned.
        /// </summary>
        private Mapping FindMappingInBase(ConnectedDevice dev, uint UsagePage, uint UsageID)
        {

            var coverID = GetDevicePID(dev);
            if (!baseMappings.ContainsKey(coverID))
                return null;

            foreach (var mapping in baseMappings[coverID])
            {
                if (mapping.Page == (int)UsagePage)
                    foreach (var hid in mapping.HID)
                        if (hid == (int)UsageID)
                            return mapping;
            }

            return null;
        }
        /// <summary>
        /// Translates through the converter for SID p. A missing converter, or a converter result
        /// of 0, leaves the code unchanged.
        /// </summary>
        private uint TranslateZBoardHID(string p, uint UsageID)
        {
            if (!converters.ContainsKey(p))
                return UsageID;


            uint usage = converters[p].TranslateSSBoardToCover((byte)UsageID);
            if (usage == 0)
                return UsageID;

            return usage;
        }


        public bool IsFaulted { get { return isFaulted; }  }
        /// <summary>
        /// Starts true, so CheckIfInitialized throws until TryConnect has initialized the driver. A
        /// connect attempt that throws sets it again.
        /// </summary>
        private bool isFaulted = true;
        public bool TryConnectEatExeption()
        {
            try
            {
                // The driver raises its connect events from the moment it is open and they are
                // handled under the driver layer's lock, so holding it here keeps them waiting
                // until TryConnect has marked the driver healthy and listed the devices.
                bool connected = false;
                new MutexLock("ExecutionEngineConnectMutexLock").ExecuteCodeUsingLock(() => connected = TryConnect());
                return connected;
            }
            catch (Exception v)
            {
                LogWriter.LogSystem(v.ToString());
                isFaulted = true;
                return false;
            }
        }

        /// <summary>
        /// Connection failures come back as false and are logged rather than thrown.
        /// </summary>
        public bool ConnectToDriver()
        {
            return TryConnectEatExeption();
        }

        /// <summary>
        /// A connected handle that is not yet known is added with the hardware ID read from the
        /// driver. Any other state removes the handle. Repeating either call for the same handle
        /// has no further effect.
        /// </summary>
        private void UpdateDeviceList(ConnectedDevice.State newState, uint id)
        {
            if (newState == ConnectedDevice.State.Connected)
            {
                if (!connectedDevices.ContainsKey(id))
                {
                    var pid = busDriver.GetHardwareID(id);
                    connectedDevices.Add(id, new ConnectedDevice(id, pid));
                }
            }
            else
                if (connectedDevices.ContainsKey(id))
                    connectedDevices.Remove(id);
        }

        /// <summary>
        /// Public handler subscribed by TryConnect. The wireless device ID is treated as a driver
        /// handle.
        /// </summary>
        public void busDriver_WirelessDeviceStateChange(object sender, BusDriverWrapper.WirelessDeviceStateChangeArgs e)
        {
            this.UpdateDeviceState((int)e.DeviceID, e.NewState == BusDriverWrapper.WirelessDeviceState.Connected);

        }

        private void UpdateDeviceStateCatchEx(BusDriverWrapper.WirelessDeviceStateChangeArgs e)
        {
            this.UpdateDeviceState((int)e.DeviceID, e.NewState == BusDriverWrapper.WirelessDeviceState.Connected);
        }

        private bool TryConnect()
        {
            // The handlers are removed first, so repeated attempts keep one subscription each.
            connectedDevices = new Dictionary<uint, ConnectedDevice>();

            busDriver.OnConnect -= new ConnectEventHandler(busDriver_Connect);
            busDriver.WirelessDeviceStateChange -= new EventHandler<BusDriverWrapper.WirelessDeviceStateChangeArgs>(busDriver_WirelessDeviceStateChange);
            busDriver.OnZBoardKeyset -= new BusDriverWrapper.ZBoardKeysetEventHandler(BusDriverWrapper_OnZBoardKeyset);
            busDriver.OnConnect += new ConnectEventHandler(busDriver_Connect);
            busDriver.WirelessDeviceStateChange += new EventHandler<BusDriverWrapper.WirelessDeviceStateChangeArgs>(busDriver_WirelessDeviceStateChange);
            busDriver.OnZBoardKeyset += new BusDriverWrapper.ZBoardKeysetEventHandler(BusDriverWrapper_OnZBoardKeyset);

            // The driver must be initialized before isFaulted is cleared, and the flag must be
            // cleared before UpdateConnectedDeviceList, because EnumerateDevices returns an empty
            // list while faulted. A failed initialization returns false and leaves the flag
            // unchanged.
            if (BusDriverWrapper.InitializeBusDriver() != true)
                return false;

            isFaulted = false;

            UpdateConnectedDeviceList();

            // Turns ZBord mode on only after the device list has been filled.
            busDriver.SetZBordMode(true);
            return true;
        }

        /// <summary>
        /// Adds every enumerated device to the cache. Devices already present are kept, and devices
        /// missing from the enumeration are not removed.
        /// </summary>
        private void UpdateConnectedDeviceList()
        {
            foreach (var dev in EnumerateDevices())
            {
                UpdateDeviceList(ConnectedDevice.State.Connected, dev.Handle);
            }
        }

        /// <summary>
        /// Handles a cover report. An unknown handle first refreshes the device cache, then the
        /// cover is recorded so the SID reflects it. Unless UpdateDeviceState is processing this
        /// handle, the cover is announced under the new SID: the empty cover as disconnected and
        /// any other cover as connected.
        /// </summary>
        private void BusDriverWrapper_OnZBoardKeyset(uint ID, uint KeysetID, bool IsCoverInstalled)
        {
            if (!connectedDevices.ContainsKey(ID))
                UpdateConnectedDeviceList();

            this.SetNewCover(ID, KeysetID);

            if (updatingDeviceState != ID)
            {
                var dev = FindDeviceByHandleExaustive(ID);
                if (dev == null)
                    return;

                string sid = MakeFullSID(dev);
                if (KeysetID == zBoardEmptyCoverID)
                    this.FireDeviceStateChangeEvent(sid, ConnectedDevice.State.Disconnected, ConnectedDevice.State.Connected);
                else
                    this.FireDeviceStateChangeEvent(sid, ConnectedDevice.State.Connected, ConnectedDevice.State.Disconnected);
            }
        }

        private void SetNewCover(uint ID, uint KeysetID)
        {
            zBoardCovers[ID] = KeysetID;
        }

        private void busDriver_Connect(int ID, bool IsConnect, int DeviceNr)
        {
            UpdateDeviceState(ID, IsConnect);
        }

        /// <summary>
        /// Handle that UpdateDeviceState is processing, or -1. OnZBoardKeyset reads it so that a
        /// cover report arriving during a connect does not raise a second state event.
        /// </summary>
        int updatingDeviceState = -1;
        /// <summary>
        /// Applies a connect or disconnect from the driver, updates the cache, re-sends driver
        /// modes and raises a state event. On a connect, oldState holds Connected, which is the
        /// value UpdateDeviceList needs to add the handle. Because FireDeviceStateChangeEvent takes
        /// the new state first, the device is then reported as going from Disconnected to
        /// Connected.
        /// </summary>
        private void UpdateDeviceState(int ID, bool IsConnect)
        {
            updatingDeviceState = ID;
            ConnectedDevice.State oldState = ConnectedDevice.State.Disconnected;
            ConnectedDevice.State newState = ConnectedDevice.State.Connected;

            if (IsConnect)
            {
                oldState = ConnectedDevice.State.Connected;
                newState = ConnectedDevice.State.Disconnected;
            }

            // Looking the device up before UpdateDeviceList runs means a disconnecting handle is
            // still found in the cache. After a connect, the second lookup can find the newly
            // added entry.
            ConnectedDevice dev = FindDeviceByHandleExaustive((uint)ID);

            UpdateDeviceList(oldState, (uint)ID);

            if( dev == null )
                dev = FindDeviceByHandleExaustive((uint)ID);

            if (dev == null)
            {
                // A handle that cannot be resolved is reported with an empty SID.
                FireDeviceStateChangeEvent(string.Empty, oldState, newState);
                return;
            }

            // Devices that use covers get the driver's current ZBord mode sent again, and a
            // connect re-sends the current record mode, so an attached device gets the modes
            // already in force.
            if (DeviceIsUsingCovers(dev))
            {
                busDriver.SetZBordMode(busDriver.CurrentZboardMode);
            }

                if(dev == null)
                throw new Exception((new LString("{9856d485-ec9f-4f09-b44d-482391f59835}", "Device not found")).Translated);
            
            if (oldState == ConnectedDevice.State.Connected)
            {
                busDriver.SetRecordMode(busDriver.CurrentRecordMode);
            }
            FireDeviceStateChangeEvent(MakeFullSID(dev), oldState, newState);
            updatingDeviceState = -1;
        }

        /// <summary>
        /// Takes the new state before the old one, while the event arguments are built with the old
        /// state before the new one.
        /// </summary>
        void FireDeviceStateChangeEvent(string sid, ConnectedDevice.State newState, ConnectedDevice.State oldState)
        {
            if (OnDeviceStateChange != null)
                OnDeviceStateChange(this, new OnDeviceStateChangeEventArgs(sid, oldState, newState) );
        }


        /// <summary>
        /// Returns the hardware SID of the handle's device, including its current cover when one is
        /// recorded, or null for an unknown handle.
        /// </summary>
        public string GetDeviceSID(uint ID)
        {
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
            if (dev == null)
                return null;

            DeviceCoverID pid = GetDevicePID(dev);
            return pid.MakeHardwareSID();
        }


        /// <summary>
        /// For example, a board whose handle has keyset 3 recorded gets a DeviceCoverID built from
        /// its hardware ID plus cover 3; without a recorded keyset, only the hardware ID is used. A
        /// null device throws a translated error.
        /// </summary>
        DeviceCoverID GetDevicePID(ConnectedDevice dev)
        {
            if (dev == null)
                throw new Exception((new LString("{7ac21896-302b-4506-8e35-764816529f29}", "Device is null")).Translated);

            if (zBoardCovers.ContainsKey(dev.Handle))
                return new DeviceCoverID(new DeviceHID(dev.HardwareID), (int)zBoardCovers[dev.Handle]);
            else
                return new DeviceCoverID(dev.HardwareID);
        }

        /// <summary>
        /// Tries the handle cache first and enumerates all devices from the driver only on a miss.
        /// The enumeration does not add the found device to the cache.
        /// </summary>
        private ConnectedDevice FindDeviceByHandleExaustive(uint ID)
        {
            ConnectedDevice dev = FindDeviceHardwareByDriverHandleInCache(ID);
            if (dev == null)
                dev = FindDeviceHardwareByDriverHandle(ID);

            return dev;
        }
        private ConnectedDevice FindDeviceHardwareByDriverHandleInCache(uint ID)
        {
            if (this.connectedDevices.ContainsKey(ID))
                return this.connectedDevices[ID];

            return null;
        }
        private ConnectedDevice FindDeviceHardwareByDriverHandle(uint ID)
        {
            foreach (ConnectedDevice cd in this.EnumerateDevices())
            {
                if (cd.Handle == ID)
                    return cd;
            }
            return null;
        }

        /// <summary>
        /// Asks the driver using the device ID without its cover.
        /// </summary>
        bool DeviceIsUsingCovers(ConnectedDevice dev)
        {
            DeviceCoverID pid = GetDevicePID(dev);
            return BusDriverWrapper.DeviceIsUsingCovers(pid.DeviceID);
        }

        /// <summary>
        /// Uses the last connected device whose ID, ignoring the cover, matches the SID. Returns
        /// null when there is none or when it is not a ZboardV2.
        /// </summary>
        public Dictionary<Guid, SSShiftDeviceFunctionKeyID> EnumerateDeviceFunctionKeys(string sid)
        {
            var device = GetLastDeviceBySIDZboardV2(sid);
            if (device == null)
                return null;

            if (DeviceIsZboardV2(device.Handle) == false)
                return null;

           return busDriver.EnumerateFunctionKeys(device.Handle);
        }

        /// <summary>
        /// Only handles in the device cache are read. Other handles, and non-ZboardV2 devices, give
        /// null.
        /// </summary>
        public SSShiftFunctionKey GetFunctionKeysByID(SSShiftDeviceFunctionKeyID id)
        {
            if (!connectedDevices.ContainsKey(id.DeviceHandle))
                return null;

            if (DeviceIsZboardV2(id.DeviceHandle) == false)
                return null;

           return busDriver.ReadFunctionKey(id);
        }

        /// <summary>
        /// DoActionForSid visits devices in enumeration order, so this keeps the last match.
        /// </summary>
        private ConnectedDevice GetLastDeviceBySIDZboardV2(string sid)
        {
            ConnectedDevice lastConnected = null;
            DoActionForSid(dev =>
            {
                lastConnected = dev;
            }, sid);
            return lastConnected;
        }
        /// <summary>
        /// Collects the function keys of every ZboardV2 into one object and skips all other
        /// devices.
        /// </summary>
        public SSShiftFunctionKeys ReadDeviceFunctionKeys()
        {
            SSShiftFunctionKeys keys = new SSShiftFunctionKeys();
            foreach (ConnectedDevice dev in EnumerateDevices())
            {
                if (DeviceIsZboardV2(dev.Handle))
                    busDriver.ReadDeviceFunctionKeys(dev.Handle, keys);
            }
            return keys;
        }

        string MakeFullSID(ConnectedDevice dev)
        {
            return GetDevicePID(dev).MakeHardwareSID();
        }

        /// <summary>
        /// Handles a cover change for a handle. The SID is built before and after the cover map
        /// changes, so the old cover is reported under its own SID with Connected then
        /// Disconnected, the old-then-new order FireDeviceStateChangeEvent uses. The new cover
        /// follows under the new SID. Events are skipped while the driver changes ZBord mode, but
        /// ROM mappings are still written for any non-empty cover.
        /// </summary>
        void FireDeviceCoverChange(uint ID, uint newCoverID, bool trashData)
        {
            bool isCoverInstalled = !busDriver.ChangingZBoardMode;
            DebugOutput.Print("FireDeviceCoverChange ID:{0}, newCoverID:{1}, isCoverInstalled:{2}", ID, newCoverID, isCoverInstalled);
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);

            if (zBoardCovers.ContainsKey(ID))
            {
                var oldCoverID = zBoardCovers[ID];
                if (oldCoverID != zBoardEmptyCoverID)
                {
                   if (isCoverInstalled)
                            OnDeviceStateChange(this, new OnDeviceStateChangeEventArgs(MakeFullSID(dev), ConnectedDevice.State.Connected, ConnectedDevice.State.Disconnected));
                }
            }

            zBoardCovers[ID] = newCoverID;

            if (newCoverID != zBoardEmptyCoverID)
            {
                FeedROMMapping(dev);
            }

            if (isCoverInstalled)
            {
                if (newCoverID != zBoardEmptyCoverID)
                    OnDeviceStateChange(this, new OnDeviceStateChangeEventArgs(MakeFullSID(dev), ConnectedDevice.State.Disconnected, ConnectedDevice.State.Connected));
                else
                    OnDeviceStateChange(this, new OnDeviceStateChangeEventArgs(MakeFullSID(dev), ConnectedDevice.State.Connected, ConnectedDevice.State.Disconnected));

            }
        }

        /// <summary>
        /// Runs the driver sequence that FeedMappingCustomTrigger compiled for a trigger. Throws
        /// while faulted, and does nothing for a trigger without a sequence.
        /// </summary>
        public void InvokeActionList(object trigger)
        {
            CheckIfInitialized();

            if (!triggersMap.ContainsKey(trigger))
                return;

            busDriver.ActionListExecute(triggersMap[trigger]);
        }

        /// <summary>
        /// Compiles each custom trigger's actions into a driver sequence keyed by its trigger data.
        /// Entries without trigger data are skipped, and a trigger already present makes Add throw.
        /// </summary>
        private void FeedMappingCustomTrigger(List<CustomTrigger> map)
        {
            CheckIfInitialized();
            foreach (var mapping in map)
            {
                if (mapping.TriggerData == null)
                    continue;

                var newActionSeq = InitializeActionSequence(mapping.Action);
                triggersMap.Add(mapping.TriggerData, newActionSeq);
            }
        }

        private void CheckIfInitialized()
        {
            if (IsFaulted )
                throw new ExecutionEngineException((new LString("{b0635ec7-227f-49c3-bb28-fa3673fb7738}", "Driver not initialized")).Translated);
        }

        /// <summary>
        /// Compiles an action list into a driver action list: ActionListCreate opens it, each
        /// supported action is appended in order, and ActionListClose returns the handle that the
        /// other methods store and execute. A null list yields an empty sequence.
        /// </summary>
        private uint InitializeActionSequence(Actions.ActionList actions)
        {
            CheckIfInitialized();

            busDriver.ActionListCreate();

            if (actions == null)
                actions = new Actions.ActionList();

            foreach (var action in actions)
            {
                if (action is KeyboardAction)
                {
                    KeyboardAction ka = action as KeyboardAction;
                    // Keyboard actions with code 0, or that fail HIDChecker, are dropped. External
                    // and clipboard actions both become driver events by ID.
                    if (ka.HidId == 0)
                        continue;
                    if (!ZEngineLib.CommunicationsManager.HIDChecker.IsValid((int)ka.HidId, (int)ka.HidPage))
                        continue;
                    if (ka.PressKey)
                        busDriver.ActionListAddPress(ka.HidPage, ka.HidId, ka.ExecuteWithNext);
                    else
                        busDriver.ActionListAddRelease(ka.HidPage, ka.HidId, ka.ExecuteWithNext);
                }
                else
                    if (action is ExternalAction)
                    {
                        ExternalAction ea = action as ExternalAction;

                        busDriver.ActionListAddEvent(ea.Id, ea.ExecuteWithNext);
                    }
                    else
                        if (action is ClipboardAction)
                        {
                            ClipboardAction ca = action as ClipboardAction;
                            busDriver.ActionListAddEvent(ca.Id, ca.ExecuteWithNext); 
                        }
                        else
                            if (action is RepeatAction)
                            {
                                busDriver.ActionListAddRepeat();
                            }
                            else
                                if (action is SpecialAction)
                                {
                                    SpecialAction sa = action as SpecialAction;
                                    busDriver.ActionListAddSpecial(sa.SpecialHidID, sa.A, sa.B);
                                }
                                else
                                    if (action is DelayAction)
                                    {
                                        DelayAction da = action as DelayAction;

                                        busDriver.ActionListAddDelay(da.Miliseconds);
                                    }
                                    else
                                        if (action is MouseMoveAction)
                                        {
                                            MouseMoveAction da = action as MouseMoveAction;

                                            // A mouse move becomes two movement entries: axis 1
                                            // carries X, then axis 2 carries Y.
                                            busDriver.ActionListAddMouseMovment(1, da.DeltaX, da.ExecuteWithNext);
                                            busDriver.ActionListAddMouseMovment(2, da.DeltaY, da.ExecuteWithNext);
                                        }
                                        else
                                            if (action is ActionChangeLayer)
                                            {
                                                // Layer changes cannot be part of a sequence.
                                                // AssignMapping and ExecuteActionList send them
                                                // through SetLayerChangeKey and SetLayerAndLed
                                                // instead.
                                                throw new Exception((new LString("{063d60e1-1538-4b7a-839d-e996b39e05e5}", "Invalid action")).Translated);

                                            }
                                            else
                                            {
                                                DebugOutput.Print("KB:Exeption");

                                                throw new Exception("Unknown action type");
                                            }
            }
            return busDriver.ActionListClose();
        }

        /// <summary>
        /// Lazily yields the SIDs to show for connected devices; nothing runs until the result is
        /// enumerated, and a faulted wrapper only logs and yields nothing. WoW wireless devices are
        /// folded into one wireless SID, yielded once after the loop, and a wireless base counts
        /// only while its wireless device state is Connected. VR and headset SIDs are appended when
        /// enabled or detected.
        /// </summary>
        public IEnumerable<string> EnumerateDevicePIDs()
        {
            bool error = true;
            bool hasWoWWireless = false;
            try
            {
                CheckIfInitialized();
                error = false;
            }
            catch (ExecutionEngineException v)
            {
                LogWriter.LogSystem(v.ToString());
            }

            if (!error)
            {
                foreach (ConnectedDevice device in EnumerateDevices())
                {
                    var hid = device.MakeDeviceIDWithoutCover();
                    if (BusDriverWrapper.DeviceIsWoWWireless(hid))
                    {
                        uint rfDeviceID = device.Handle;

                        var hardwareId = busDriver.GetHardwareIDDontReplace(device.Handle);

                        if (BusDriverWrapper.DeviceIsWoWWirelessBase(new DeviceHID(hardwareId)))
                        {
                            if (BusDriverWrapper.BusDriverInstance.GetWirelessDeviceState(rfDeviceID) == BusDriverWrapper.WirelessDeviceState.Connected)
                            {
                                hasWoWWireless = true;
                            }
                        }
                        else
                            hasWoWWireless = true;
                    }
                    else
                        yield return MakeFullSID(device);

                }

                if (BLManager.BLManager.VREnabled)
                {
                    yield return new DeviceHID(0x9999, 0x1038).MakeHardwareSID();
                }

                if (hasWoWWireless )
                    yield return BusDriverWrapper.zWoWWirelessDevice.MakeHardwareSID();

                if (busDriver.ConnectedHeadsetType == BusDriverWrapper.HeadsetTypeEnum.FrosT)
                    yield return BusDriverWrapper.zD3HeadsetPID.MakeHardwareSID();
                else
                    if(busDriver.ConnectedHeadsetType == BusDriverWrapper.HeadsetTypeEnum.Siberia)
                        yield return BusDriverWrapper.zSiberiaFrostHeadsetPID.MakeHardwareSID();
            }
        }

        /// <summary>
        /// Clears the macros on each connected ZboardV2 and skips all other devices.
        /// </summary>
        public void ClearAllMacros()
        {
            var deviceList = EnumerateDevices();
            foreach (ConnectedDevice dev in deviceList)
            {
                if (DeviceIsZboardV2(dev.Handle) == false)
                    continue;

                busDriver.ClearAllMacros(dev.Handle);
            }
        }
 
        #region Enumerate DEvices Stuff

        /// <summary>
        /// Lists the devices the driver reports, leaving out ZboardV2 boards that are not up to
        /// date or cannot say; those set hasOutdatedDevices instead. A device whose ID lookup
        /// throws is logged and skipped, and a faulted wrapper gives an empty list. Every call
        /// queries the driver again, including the cache-miss path of FindDeviceByHandleExaustive.
        /// </summary>
        public List<ConnectedDevice> EnumerateDevices()
        {
            try
            {
                CheckIfInitialized();


                List<ConnectedDevice> obsoleteList = new List<ConnectedDevice>();
                hasOutdatedDevices = false;

                uint noOfDevices = busDriver.EnumerateDevices();
                for (uint i = 0; i < noOfDevices; i++)
                {
                    try
                    {
                        uint id = busDriver.GetDeviceID(i);
                        var hardwareID = busDriver.GetHardwareID(id);

                        var outdatedCheck = new ConnectedDevice(id, hardwareID);

                        // A V2IsUptoDate result of null counts as outdated, and so does false.
                        if (this.DeviceIsZboardV2(outdatedCheck.MakeIDWithCoverFromSID()))
                        {
                            var check = busDriver.V2IsUptoDate(outdatedCheck.Handle);
                            if ((!check.HasValue) || (check.Value != true))
                            {
                                hasOutdatedDevices = true;
                                continue;
                            }
                        }

                        obsoleteList.Add(new ConnectedDevice(id, hardwareID));
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogSystem(string.Format("Cant get device id:{0}", e.ToString()));
                    }
                }

                return obsoleteList;
            }
            catch (ExecutionEngineException exc)
            {
                LogWriter.LogSystem(exc.ToString());
                // Returns an empty list when the driver is not initialized.
                return new List<ConnectedDevice>();
            }
        }
        #endregion
        #region Mappings code
        /// <summary>
        /// Compiles the custom triggers first, then writes the per-device key mappings.
        /// </summary>
        internal void FeedMapping(List<CustomTrigger> customTriggers, Dictionary<ConnectedDevice, List<Mapping>> mappings)
        {
            FeedMappingCustomTrigger(customTriggers);
            FeedKeyTriggerMapping(mappings);
        }

        /// <summary>
        /// Replaces the maps that hold handles from ActionListClose, and the hotkey registrations,
        /// together with resetting the driver's action lists. Base mappings, covers and the device
        /// cache are kept.
        /// </summary>
        public void ClearAllDeviceEntry()
        {
            layerSwitchExternalActions = new Dictionary<uint, HotkeyActionForDevice>();
            hotspotMappings = new Dictionary<DeviceCoverID, List<Mapping>>();
            hotkeyActionSequences = new Dictionary<ExternalActionLayerID, uint>();
            triggersMap = new Dictionary<object, uint>();
            ledsByLayer = new Dictionary<IxreRia.MivoVex.DeviceCoverID, List<Actions.ActionChangeLayer>>();

             DebugOutput.Print("KB:Clear");

            busDriver.ActionListReset();
        }

        /// <summary>
        /// Writes mappings only for devices whose handle appears in a fresh enumeration, so
        /// mappings for disconnected devices are skipped. Each mapping is written on its own
        /// alternator layer.
        /// </summary>
        private void FeedKeyTriggerMapping(Dictionary<ConnectedDevice, List<Mapping>> list)
        {
            SortedDictionary<uint, ConnectedDevice> deviceDictionary = MakeConnectedDictionary();

            foreach (ConnectedDevice dev in list.Keys)
            {
                if (deviceDictionary.ContainsKey(dev.Handle))
                {
                    foreach (Mapping map in list[dev])
                    {
                        AssignMapping(dev, map, (uint)map.Alternator);
                    }
                }
            }


        }
        /// <summary>
        /// Writes one mapping on one alternator layer. Non-positive HIDs are skipped, and each
        /// remaining HID has its press and release entries cleared. The first HID gets the real
        /// entry: a single press-and-release pair is written directly, a lone layer change becomes
        /// a layer-change key, and anything else is compiled. For HIDs 30 and 31, the entry goes on
        /// 30 and 31 is linked to 30.
        /// </summary>
        private void AssignMapping(ConnectedDevice dev, Mapping map, uint overrideAlternator)
        {

            uint lastAssignedKey = 0;
            Actions.KeyboardAction singleKeyMapPress;
            Actions.KeyboardAction singleKeyMapRelease;

            var isSingleKeyMapping = CheckIsSingleKeyMapping(map.Action.ActionLists, out singleKeyMapPress, out singleKeyMapRelease);


            for (int j = 0; j < map.HID.Length; j++)
            {
                if (map.HID[j] <= 0)
                    continue; 

                busDriver.ClearDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], true);
                busDriver.ClearDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], false);
               
                // Only index 0 gets the real entry. When HID[0] is not positive, lastAssignedKey
                // stays 0 and the remaining HIDs are linked to key 0.
                if (j == 0)
                {
                    if (isSingleKeyMapping)
                    {
                        busDriver.SetDeviceEntryDirect(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], true, singleKeyMapPress.HidPage, singleKeyMapPress.HidId, true);

                        busDriver.SetDeviceEntryDirect(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], false, singleKeyMapRelease.HidPage, singleKeyMapRelease.HidId, false);
                    }
                    else
                    {
                        // Press and release are handled separately, so a layer change can sit on
                        // either side while the other side is an ordinary compiled sequence.
                        var pl = GetActionIfIsLayerChange(map.Action.ActionLists.press);
                        if (pl != null)
                        {
                            busDriver.SetLayerChangeKey(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], true, pl.LayerTo, pl.ChangeLeds, pl.LedsOn, pl.LedsOff);
                            StoreLedByLayer(pl, dev);

                        } else
                        {
                            var newActionSeqPress = InitializeActionSequence(map.Action.ActionLists.press);
                            busDriver.SetDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], true, newActionSeqPress);
                        }

                        var rl = GetActionIfIsLayerChange(map.Action.ActionLists.release);
                        if (rl != null)
                        {
                            busDriver.SetLayerChangeKey(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], false, rl.LayerTo, rl.ChangeLeds, rl.LedsOn, rl.LedsOff);
                            StoreLedByLayer(rl, dev);

                        }
                        else
                        {
                            var newActionSeqRelease = InitializeActionSequence(map.Action.ActionLists.release);
                            busDriver.SetDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], false, newActionSeqRelease);
                        }

                    }
                    lastAssignedKey = (uint)map.HID[j];
                }
                else
                {
                    busDriver.SetKeyLink(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[j], lastAssignedKey);
                }
            }

        }

        /// <summary>
        /// Recognises a single key tap. The combined list must hold a key press first, then one key
        /// release, with at most one delay anywhere and nothing else. For example, press A, delay,
        /// release A gives true with both outputs set; press A alone, two presses, or a release
        /// first give false. The release key is not compared with the press key.
        /// </summary>
        private static bool CheckIsSingleKeyMapping(ActionListCollection actionListCollection, out Actions.KeyboardAction press, out Actions.KeyboardAction release)
        {
            var combined = actionListCollection.Combine();

            int nofKeys = 0;
            int nofDelays = 0;
            press = null;
            release = null;

            if (combined.Count <= 1)
                return false;

            foreach (var exec in combined)
            {
                Actions.KeyboardAction action = (exec as Actions.KeyboardAction);
                if (action != null)
                {
                    if (action.PressKey)
                    {
                        if (nofKeys != 0) 
                            return false;

                        press = action;
                    }
                    else
                    {
                        if (!action.PressKey)
                            if (nofKeys != 1)
                                return false;

                        release = action;
                    }
                    nofKeys++;
                }
                else
                    if (exec is Actions.DelayAction)
                    {
                        nofDelays++;

                        if (nofDelays > 1)
                            return false;
                    }
                    else
                        return false;
            }

            if (nofKeys < 2)
                return false;

            return true;
        }

        /// <summary>
        /// Collects layer-change actions per device-with-cover ID. Entries are appended on every
        /// write and removed only by ClearAllDeviceEntry.
        /// </summary>
        private void StoreLedByLayer(Actions.ActionChangeLayer pressLayerChange, ConnectedDevice dev)
        {
            var devid = dev.MakeIDWithCoverFromSID();
            if (!ledsByLayer.ContainsKey(devid))
                ledsByLayer.Add(devid, new List<ActionChangeLayer>());

            ledsByLayer[devid].Add(pressLayerChange);
        }

        /// <summary>
        /// Only a list holding exactly one action, and that action a layer change, counts; a null
        /// or longer list gives null.
        /// </summary>
        private Actions.ActionChangeLayer GetActionIfIsLayerChange(Actions.ActionList actionList)
        {
            if (actionList == null)
                return null;

            if (actionList.Count != 1)
                return null;

            if (actionList[0] is Actions.ActionChangeLayer)
                return actionList[0] as Actions.ActionChangeLayer;
            
            return null;
        }

        /// <summary>
        /// Handle-keyed view of the current enumeration, used to filter mapping writes.
        /// </summary>
        private SortedDictionary<uint, ConnectedDevice> MakeConnectedDictionary()
        {
            SortedDictionary<uint, ConnectedDevice> result = new SortedDictionary<uint, ConnectedDevice>();
            var list = EnumerateDevices();

            foreach (var cd in list)
                result.Add(cd.Handle, cd);

            return result;
        }

        /// <summary>
        /// Sets the statistics flag requested from outside. The recorder's internal flag is kept
        /// separately, so one cannot switch measure mode off while the other still needs it.
        /// </summary>
        internal void SetStatisticsMode(bool modeState)
        {
            statisticsExternalOn = modeState;
            SetStatisticsAccordingToState();
        }

        private void SetStatisticsModeInternal(bool modeState)
        {
            statisticsInternalOn = modeState;
            SetStatisticsAccordingToState();
        }

        /// <summary>
        /// Sends measure mode only when the combined flag differs from the value last sent. For
        /// example, with external statistics on, the recorder clearing its flag leaves the combined
        /// value on, and no driver call is made. Devices are read from the driver directly, so
        /// ZboardV2 boards that are not up to date are included too.
        /// </summary>
        private void SetStatisticsAccordingToState()
        {
            bool currentState = statisticsExternalOn || statisticsInternalOn;
            if (currentState == statisticsCurrentOn) return;
            statisticsCurrentOn = currentState;
            
            uint noOfDevices = busDriver.EnumerateDevices();
            for (uint i = 0; i < noOfDevices; i++)
            {
                uint dev_id = busDriver.GetDeviceID(i);
                busDriver.SetMesureMode(dev_id, currentState);
            }
        }
        #endregion

        /// <summary>
        /// Yields devices whose full ID, cover included, equals id. Unlike DoActionForSid, a board
        /// carrying another cover does not match.
        /// </summary>
        internal IEnumerable<ConnectedDevice> FilterDevices(DeviceCoverID id)
        {
            foreach (var dev in EnumerateDevices())
            {
                var coverID = GetDevicePID(dev);
                if (coverID.Equals(id))
                    yield return dev;
            }
        }

        #region ZEngine support

        /// <summary>
        /// Replaces all converters with ones built from the given ROM images, keyed by device SID.
        /// </summary>
        public void FeedZBoardROMs(Dictionary<string, byte[]> roms)
        {
            converters = new Dictionary<string, SSBoardHIDConverter>();

            foreach (string pid in roms.Keys)
            {
                SSBoardHIDConverter converter = SSBoardHIDConverter.Split(roms[pid]);
                converters.Add(pid, converter);
            }
        }

        /// <summary>
        /// Writes the converter-derived mapping for a device whose SID, cover included, has a ROM
        /// converter. Other devices are left as they are.
        /// </summary>
        private void FeedROMMapping(ConnectedDevice dev)
        {
            if (converters == null)
                return;

            string pid = GetDeviceSID(dev.Handle);

            Dictionary<ConnectedDevice, List<Mapping>> mapingData = new Dictionary<ConnectedDevice, List<Mapping>>();

            if (converters.ContainsKey(pid))
            {
                SSBoardHIDConverter converter = converters[pid];
                var list = MakeMapping(converter);
                mapingData.Add(dev, list);

                FeedKeyTriggerMapping(mapingData);
            }
        }

        private List<Mapping> MakeMapping(SSBoardHIDConverter converter)
        {
            List<Mapping> list = new List<Mapping>();
            for (uint i = 0; i < 255; i++)
            {
                int[] targets = converter.TranslateCoverToSSboardM((byte)i);

                foreach (int target in targets)
                {

                }
            }

            return list;
        }

        private ActionList MakeActionListOneHID(uint i, bool press)
        {
            ActionList list = new ActionList();
            list.Add(new KeyboardAction(HardcodedHIDNames.KeyboardPage, i, press, string.Empty, false));
            return list;
        }
        #endregion

        /// <summary>
        /// Maps custom trigger data to its compiled driver sequence. FeedMappingCustomTrigger fills
        /// it and ClearAllDeviceEntry replaces it.
        /// </summary>
        private System.Collections.Generic.Dictionary<object, uint> triggersMap = new System.Collections.Generic.Dictionary<object, uint>();

        internal void SimulateUserSwith(bool p)
        {
            busDriver.SimulateUserSwith(p);
        }
        #region ZBoardv2 stuff

        /// <summary>
        /// Writes the macros to every connected device whose ID, ignoring the cover, matches the
        /// SID.
        /// </summary>
        internal void WriteDeviceMacros(Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>> macros, string sid)
        {
            DoActionForSid(dev =>
            {
                WriteDeviceMacros(macros, dev);
            }, sid);
        }

        internal void ClearMacros(string sid)
        {
            DoActionForSid(dev =>
            {
                busDriver.ClearAllMacros(dev.Handle);
            }, sid);
        }

        /// <summary>
        /// Runs the action for each connected device whose device ID, with any cover removed, gives
        /// the same SID as the given one. A SID naming one board with cover 2 therefore also
        /// reaches a device with the same device ID carrying another cover or none. Devices are
        /// enumerated afresh on every call.
        /// </summary>
        private void DoActionForSid(DeviceAction action, string sid)
        {
            var pid = new DeviceCoverID(sid);
            foreach (ConnectedDevice dev in EnumerateDevices())
            {
                var dpid = GetDevicePID(dev);
                if ((pid.DeviceID.MakeHardwareSID() == dpid.DeviceID.MakeHardwareSID() && action != null))
                    action(dev);
            }
        }

        private delegate void DeviceAction(ConnectedDevice dev);

        /// <summary>
        /// Writes function-key macros to a ZboardV2. UpdateFunctionKeyTable returns the keys it
        /// accepted and the GUIDs it removed, and only accepted keys are written. A failure on one
        /// key is logged without stopping the rest, and the macro table is written last with the
        /// removed GUIDs.
        /// </summary>
        private void WriteDeviceMacros(Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>> macros, ConnectedDevice lastConnected)
        {
            if (DeviceIsZboardV2(lastConnected.Handle) == false)
                return;

            Guid[] removed;
            var macroHandles = busDriver.UpdateFunctionKeyTable(macros.Keys, lastConnected.Handle, out removed);
            foreach (SSShiftFunctionKeyIDWithGuid key in macros.Keys)
            {
                List<FunctionKeyAction> seq = macros[key];
                try
                {
                    if (macroHandles.Contains(key))
                        busDriver.WriteFunctionKey(new SSShiftDeviceFunctionKeyID(key.KeyNr, key.LayerNr, lastConnected.Handle), seq);
                }
                catch (Exception e)
                {
                    LogWriter.LogSystem(e.ToString());
                    DebugOutput.Print("Exception in writing key {0} {1} {2} {3}", key.KeyNr, key.LayerNr, lastConnected.Handle, seq.Count);
                }
            }

            busDriver.WriteMacroTable(lastConnected.Handle, removed);
        }

        #endregion
        #region ZBoard V2 Stuff

        /// <summary>
        /// Keeps the mappings for TranslateKey and writes them to connected devices. Convert
        /// matches by full SID, so a board gets only the list for its current cover.
        /// </summary>
        internal void FeedBaseDeviceMappings(Dictionary<DeviceCoverID, List<Mapping>> baseMappings)
        {
            this.baseMappings = baseMappings;
            FeedKeyTriggerMapping(Convert(baseMappings));
        }

        private Dictionary<ConnectedDevice, List<Mapping>> Convert(Dictionary<DeviceCoverID, List<Mapping>> baseMappings)
        {
            Dictionary<ConnectedDevice, List<Mapping>> result = new Dictionary<ConnectedDevice, List<Mapping>>();

            foreach (ConnectedDevice dev in this.EnumerateDevices())
            {
                DeviceCoverID tmpid = new DeviceCoverID(this.MakeFullSID(dev));
                if (baseMappings.ContainsKey(tmpid))
                    result.Add(dev, baseMappings[tmpid]);
            }

            return result;
        }

        /// <summary>
        /// Compiles the list into a new driver sequence on every call and runs it at once.
        /// </summary>
        internal void ExecuteActionList(Actions.ActionList actionList)
        {
            var actionListHandle = InitializeActionSequence(actionList);
            busDriver.ActionListExecute(actionListHandle);
        }

         /// <summary>
         /// Applies only a list made of a single layer change, setting the layer and LEDs on
         /// devices whose full ID matches. Any other list is ignored.
         /// </summary>
         internal void ExecuteActionList(Actions.ActionList actionList, DeviceCoverID deviceCoverID)
        {
            var pl = GetActionIfIsLayerChange(actionList);
            foreach (var dev in FilterDevices(deviceCoverID))
            {
                if ((dev != null) && (pl != null))
                    busDriver.SetLayerAndLed(dev.Handle, pl.LayerTo, pl.LedsOn, pl.LedsOff);
            }
        }

        /// <summary>
        /// Registers the ZboardV2 hotkeys for one device cover, using consecutive external action
        /// IDs from extActionId. For each hotkey, every mapping containing its code has its macro
        /// compiled for that mapping's alternator layer, and the key is mapped to raise its
        /// external action. Starting at 100, the twelve constructor hotkeys use IDs 100 to 111.
        /// Non-ZboardV2 devices return at once.
        /// </summary>
        internal void WriteLayerSwithingMappings(DeviceCoverID deviceCoverID, ref uint extActionId, List<Mapping> list)
        {
            if (!DeviceIsZboardV2(deviceCoverID))
                return;

            // Each hotkey in hotkeysToFunction uses the next external action id, then counts it
            // as used, as UpdateActionIds does, so extActionId leaves this method raised by the
            // hotkey count.
            foreach (uint key in hotkeysToFunction.Keys)
            {
                foreach (var map in list)
                {
                    foreach (int hid in map.HID)
                        if (hid == (int)key)
                            AssignHotkeyAction(extActionId, GetMacroActionList(map.Action.ActionLists), (uint)map.Alternator, hid);
                }

                RememberHotspotMapping(deviceCoverID, ref extActionId, hotkeysToFunction[key], key);
                extActionId++;
            }

            // Add throws when this cover already has hotkey mappings, so ClearAllDeviceEntry must
            // run before they are written again.
            hotspotMappings.Add(deviceCoverID, list);
        }

        /// <summary>
        /// Compiles the macro and stores its handle under the layer, action ID and key. Writing the
        /// same three values again replaces the stored handle.
        /// </summary>
        private void AssignHotkeyAction(uint extActionId, Actions.ActionList actions, uint alternator, int keyHid)
        {
            uint seq3 = InitializeActionSequence(actions);
            var eai = new ExternalActionLayerID(alternator, extActionId, (uint)keyHid);
            hotkeyActionSequences[eai] = seq3;
        }

        /// <summary>
        /// Registration throws on an action ID already in use. The ID is copied to a local because
        /// a lambda cannot capture a ref parameter.
        /// </summary>
        private void RememberHotspotMapping(DeviceCoverID deviceCoverID, ref uint extActionId, HotKeyActionAbstract abstractAction, uint keyId)
        {
            layerSwitchExternalActions.Add(extActionId, new HotkeyActionForDevice(abstractAction, deviceCoverID, extActionId));

            uint actionId = extActionId;
            DoActionForSid(dev =>
            {
                MapLayerSwitchExternalAction(dev, keyId, actionId);
            }, deviceCoverID.MakeHardwareSID());
        }

        /// <summary>
        /// Builds one sequence that raises the external action and makes it the press entry of the
        /// key on all 16 alternator layers, with the release entry cleared. The driver then reports
        /// the hotkey through BusDriverWrapper_OnExternalAction instead of sending a key.
        /// </summary>
        private void MapLayerSwitchExternalAction(ConnectedDevice dev, uint key, uint actionId)
        {           
            ActionList list = new ActionList();
            ExternalAction eAction = new ExternalAction();

            eAction.Id = actionId;
            
            list.Add(eAction);

            uint listHandle = InitializeActionSequence(list);

            for (uint shift = 0; shift < maxAlternatorLayersInDriver; shift++)
            {
                uint page = HardcodedHIDNames.KeyboardPage;
                busDriver.ClearDeviceEntry(dev.Handle, shift, page, key, true);
                busDriver.ClearDeviceEntry(dev.Handle, shift, page, key, false);
                busDriver.SetDeviceEntry(dev.Handle, shift, page, key, true, listHandle);

            }
        }

        internal bool DeviceIsZboardV2(DeviceCoverID deviceCoverID)
        {
            return BusDriverWrapper.DeviceIsZboardV2(deviceCoverID.DeviceID);
        }

        /// <summary>
        /// Prefers the key-trigger list when the collection has one and otherwise uses the press
        /// list.
        /// </summary>
        private ActionList GetMacroActionList(ActionListCollection actionList)
        {
            if (actionList.Collection.ContainsKey(ActionListCollection.ActionListType.KeyTrigger))
                return actionList.Collection[ActionListCollection.ActionListType.KeyTrigger];
            else
                return actionList.press;

        }

        /// <summary>
        /// hasOutdatedDevices is refreshed only by EnumerateDevices, so this enumerates first.
        /// </summary>
        internal bool CheckHasOutdatedDevices()
        {
            EnumerateDevices();
            return hasOutdatedDevices;
        }

        /// <summary>
        /// Recompiles a hotkey macro. It finds the entry stored for the key and layer, and for each
        /// connected device matching the SID compiles the list again and stores the new handle
        /// under that entry. With no matching device, only the first compile happens and the stored
        /// handle is unchanged. Throws when the hotkeys were never registered.
        /// </summary>
        internal void MapKey(ActionList list, uint key, uint layer, DeviceCoverID deviceCoverID)
        {
            uint seq = InitializeActionSequence(list);

            ExternalActionLayerID id = FindHotkeyActionId(hotkeyActionSequences, key, layer);
            if (id == null)
                throw new Exception("Hotkey external actions not initialized");

            uint actionID = hotkeyActionSequences[id];

            DoActionForSid(dev =>
            {
                uint newActionListHandle = InitializeActionSequence(list);
                hotkeyActionSequences[id] = newActionListHandle;

            }, deviceCoverID.MakeHardwareSID());
        }

        private ExternalActionLayerID FindHotkeyActionId(Dictionary<ExternalActionLayerID, uint> hotkeyActionSequences, uint key, uint layer)
        {
            foreach (var id in hotkeyActionSequences.Keys)
            {
                if ((id.KeyHID == key) && (id.LayerID == layer))
                    return id;
            }

            return null;
        }

        #endregion

        #region Mouse Stuff
        /// <summary>
        /// Profile numbers are 1-based here and 0-based in the driver, so profile 1 is written as
        /// 0. An empty list only shows the message; the seven empty button entries are still
        /// written.
        /// </summary>
        internal void X2FeedMappings(uint profileNr, List<Mapping> list)
        {
            if (list.Count <= 0)
                if (ShowResultMessageBoxFromOtherThreadEvent != null) 
                    ShowResultMessageBoxFromOtherThreadEvent(( new LString("{7707fa19-3a73-4b93-a6fb-ba5c45e3fc47}", "No keys to be stored are present")).Translated);

            var newMapping = Convert(list);
            BusDriverWrapper.BusDriverInstance.X2FeedMappings(profileNr - 1, newMapping);
        }

        internal void MLGFeedMappings(uint profileNr, List<Mapping> list)
        {
            if (list.Count <= 0)
                if (ShowResultMessageBoxFromOtherThreadEvent != null)
                    ShowResultMessageBoxFromOtherThreadEvent((new LString("{7707fa19-3a73-4b93-a6fb-ba5c45e3fc47}", "No keys to be stored are present")).Translated);

            var newMapping = Convert(list);
            BusDriverWrapper.BusDriverInstance.MLGFeedMappings(profileNr - 1, newMapping);
        }


        /// <summary>
        /// Builds one entry per mouse button 1 to 7 from page-9 mappings, shifting button numbers
        /// to 0-based indexes. A button without a mapping gets an empty entry, and a conversion
        /// that returns null leaves that button out.
        /// </summary>
        public static List<DriverCommunication.BusDriverWrapper.X2MappingAbstract> Convert(List<Mapping> list)
        {
            List<X2MappingAbstract> mappings = new List<X2MappingAbstract>();

            uint macroIndex = 1;
            uint macroEventIndex = 0;
            for (uint i = 1; i <= 7; i++)
            {
                Mapping m = FindMouseMapping(list, (int)i);
                X2MappingAbstract conv = Convert(i - 1, i, m, ref macroIndex, ref macroEventIndex);
                if (conv != null)
                    mappings.Add(conv);
            }

            return mappings;
        }

        /// <summary>
        /// Puts clones of the edited actions, followed by clones of the hidden ones, into a new
        /// list.
        /// </summary>
        internal ActionList Combine(ActionList actionsToEdit, ActionList actionsToHide)
        {
            var goodOnes = new ActionList();
            goodOnes.AddRange(actionsToEdit.Clone());
            goodOnes.AddRange(actionsToHide.Clone());
            return goodOnes;
        }

        /// <summary>
        /// Converts one button. A missing mapping, or a trigger not on page 9, gives an empty
        /// entry. A single press-and-release mapping becomes a direct key entry, or null when that
        /// key cannot be expressed; any other action list becomes a macro of all its combined
        /// actions.
        /// </summary>
        static X2MappingAbstract Convert(uint buttonIndex, uint hid, Mapping m, ref uint macroIndex, ref uint macroEventIndex)
        {
            if (m == null)
                return MakeEmpty(buttonIndex);

            uint function, scanID;
            if (!ConvertHIDTOFunctionAndMappingTrigger(hid, m.Page, out function, out scanID))
                return MakeEmpty(buttonIndex);

            {
                Actions.KeyboardAction singleKeyMapPress;
                Actions.KeyboardAction singleKeyMapRelease;

                bool isSingleKeyMapping = CheckIsSingleKeyMapping(m.Action.ActionLists, out singleKeyMapPress, out singleKeyMapRelease);

                if (isSingleKeyMapping)
                {
                    uint eventIndex;
                    uint eventType;
                    // The kind comes back through the first out parameter, so eventIndex gets 1
                    // for keyboard or 16 for mouse and eventType gets the code;
                    // EventTypeToFunction then turns the kind into 2 or 0. For example, keyboard
                    // code 4 yields (2, 4) and mouse button 3 yields (0, 4).
                    if (ConvertHIDTOEventIndexAndType(singleKeyMapPress.HidId, (int)singleKeyMapPress.HidPage, out eventIndex, out eventType))
                    {
                        eventIndex = EventTypeToFunction(eventIndex);
                        return new X2KeyButtonMapping(buttonIndex, eventIndex, eventType);
                    }
                    else
                        return null;
                }


                ActionList combined = m.Action.ActionLists.Combine();
                X2Macro genMacro = Convert(combined, buttonIndex);

                X2MacroButtonMapping mapping = new X2MacroButtonMapping(genMacro, null, buttonIndex, function);
                return mapping;
            }
        }

        /// <summary>
        /// Maps the event kind from ConvertHIDTOEventIndexAndType: 16 gives 0, 1 gives 2, and
        /// anything else throws.
        /// </summary>
        private static uint EventTypeToFunction(uint eventType)
        {
            if (eventType == 16)
                return 0;
            else
                if( eventType == 1 )
                    return 2;

                throw new Exception("Invalid event type");
        }

        static bool ConvertHIDTOFunctionAndMappingTrigger(uint mapping, int page, out uint function, out uint scanID)
        {
            function = 0;
            scanID = 0;
            if (page != 0x9)
                return false;

            function = 3;
            mapping = 0; 

            if (mapping < 9)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Keyboard-page codes pass through with kind 1. Page-9 buttons 1 to 5 become a click value
        /// with kind 16; for example, button 4 gives 0x08. Other buttons and pages return false.
        /// </summary>
        static bool ConvertHIDTOEventIndexAndType(uint hid, int page, out uint function, out uint scanCode)
        {
            scanCode = 0;
            function = 0;

            if (page == HardcodedHIDNames.KeyboardPage)
            {
                function = 1;
                scanCode = hid;
                return true;
            }
            else
                if (page == 0x9)
                {
                    uint click = 0;
                    click = ConvertKeyboardHIDToMOuseClick(hid);

                    if (click != 0)
                    {
                        function = 16;
                        scanCode = click;
                        return true;
                    }
                    else
                        return false;
                }

            return false;

        }

        /// <summary>
        /// Inverse of ConvertKeyboardHIDToMOuseClick: click values 1, 2, 4, 8 and 16 give buttons 1
        /// to 5, and any other value gives 0.
        /// </summary>
        uint ConvertMouseClickToKeyboardHID(uint click)
        {
            if (click == 0x01)
                return 0x01;

            if (click == 0x02)
                return 0x02;

            if (click == 0x04)
                return 0x03;

            if (click == 0x08)
                return 0x04;

            if (click == 0x10)
                return 0x05;

            return 0;
        }
        /// <summary>
        /// Maps mouse button n, from 1 to 5, to 1 shifted left by n-1. Other buttons give 0, which
        /// callers treat as unsupported.
        /// </summary>
        private static uint ConvertKeyboardHIDToMOuseClick(uint hid)
        {
            if (hid == 0x01)
                return 0x01;

            if (hid == 0x02)
                return 0x02;

            if (hid == 0x03)
                return 0x04;

            if (hid == 0x04)
                return 0x08;

            if (hid == 0x05)
                return 0x10;

            return 0;
        }

        #region Action conversion

        /// <summary>
        /// An entry with no press or release macro and function 255, for the given button index.
        /// </summary>
        private static X2MacroButtonMapping MakeEmpty(uint nr)
        {
            return new X2MacroButtonMapping(null, null, nr, 255);
        }
        /// <summary>
        /// Builds a macro from the supported actions in order. Each key becomes one event numbered
        /// from 0, and a delay is attached to the event before it rather than added as an event.
        /// The macro's event count is the number of events produced.
        /// </summary>
        private static X2Macro Convert(ActionList actionList, uint buttonIndex)
        {
            List<X2MacroEvent> macroEvents = new List<X2MacroEvent>();

            uint macroEventIndex = 0;
            uint macroIndex = 0;

            uint delay = 0;
            X2MacroEvent lastSuccEvent = null;

            foreach (ActionAbstract action in actionList)
            {

                if (!IsX2ActionSupported(action))
                    continue;

                X2MacroEvent newEvent = ConvertActionToMacroEvent(action, buttonIndex, macroIndex, ref macroEventIndex, ref delay, lastSuccEvent);
                if (newEvent != null)
                {
                    macroEvents.Add(newEvent);
                    lastSuccEvent = newEvent;
                }
            }

            uint addr = CalcAddress(macroIndex - 1);
            X2Macro genMacro = new X2Macro(macroEvents, buttonIndex, (uint)macroEvents.Count);
            return genMacro;
        }

        private static uint CalcAddress(uint macroIndex)
        {
            var addr = (int)macroIndex * 256;
            if (addr - 256 > 2048)
                throw new Exception("Out of address space");

            return (uint)addr;
        }

        /// <summary>
        /// Key actions become events with make 0 for press and 1 for release, and they advance the
        /// event counter. A delay sets the previous event's delay, so a delay before the first key
        /// is dropped and a second delay overwrites the first. Delays and keys that cannot be
        /// converted return null.
        /// </summary>
        private static X2MacroEvent ConvertActionToMacroEvent(ActionAbstract a, uint buttonIndex, uint macroIndex, ref uint macroEventIndex, ref uint delay, X2MacroEvent lastEvent)
        {

            if (a is KeyboardAction)
            {
                var ka = a as KeyboardAction;
                uint eventIndex, eventType;
                if (ConvertHIDTOEventIndexAndType(ka.HidId, (int)ka.HidPage, out eventIndex, out eventType))
                {
                    uint make = 1;
                    if (ka.PressKey)
                        make = 0;

                    X2MacroEvent x2Event = new X2MacroEvent(buttonIndex, macroEventIndex, eventIndex, eventType, make);
                    macroEventIndex++;
                    return x2Event;

                }
            }
            else
                if (a is DelayAction)
                {
                    DelayAction da = a as DelayAction;

                    delay = da.Miliseconds;
                    if (lastEvent != null)
                        lastEvent.Delay = delay;
                }
            return null;
        }

        /// <summary>
        /// Returns the first page-9 mapping whose HID list holds button number i, or null.
        /// </summary>
        static Mapping FindMouseMapping(List<Mapping> list, int i)
        {
            foreach (Mapping map in list)
            {
                if (map.Page != 9)
                    continue;

                foreach (int hid in map.HID)
                {
                    if (hid == i)
                        return map;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the 1-based profile from the driver's 0-based slot and converts it into mappings
        /// keyed by button index.
        /// </summary>
        internal Dictionary<uint, ProfileMapping> X2LoadMappings(uint nr)
        {
            var loaded = busDriver.X2LoadMappings(nr - 1);
            return Convert(loaded);
        }

        internal System.Collections.Generic.Dictionary<uint, ProfileMapping> MLGLoadMappings(uint nr)
        {
            var loaded = busDriver.MLGLoadMappings(nr - 1);
            return Convert(loaded);
        }



        /// <summary>
        /// Keys results by the driver's button index; Add throws if two entries share an index.
        /// </summary>
        private Dictionary<uint, ProfileMapping> Convert(List<X2MacroButtonMapping> mappings)
        {
            Dictionary<uint, ProfileMapping> all = new Dictionary<uint, ProfileMapping>();
            foreach (X2MacroButtonMapping map in mappings)
            {
                all.Add(map.ButtonIndex, this.Convert(map));
            }
            return all;
        }

        /// <summary>
        /// Turns the 0-based button index back into the 1-based button HID and gives the action a
        /// new ID and a translated name. Both the action and the mapping are marked dirty.
        /// </summary>
        private ProfileMapping Convert(X2MacroButtonMapping mapping)
        {
            ProfileMapping res = new ProfileMapping();
            ProfileAction pa = new ProfileAction();

            res.HID = new int[]{(int)mapping.ButtonIndex + 1};
                    
            pa.IsDirty = true;
            pa.ID = Guid.NewGuid();
            pa.Name = (new LString("{7c2736bd-efe2-41b0-aa70-1f62df62f669}", "On-Board Macro").Translated);

            pa.ActionLists = ConvertActions(mapping.MacroPress, mapping.MacroRelease);
                
            pa.IsDirty = true;
            res.Action = pa;
            res.IsDirty = true;

            return res;
        }
        #endregion

        /// <summary>
        /// A delay, any keyboard-page key, or mouse buttons 1 to 5 on page 9 can be stored on the
        /// device. Everything else is skipped when macros are built.
        /// </summary>
        public static bool IsX2ActionSupported(ActionAbstract action)
        {
            if (action is DelayAction)
                return true;
            else
                if (action is KeyboardAction)
                {
                    var kba = action as KeyboardAction;

                    if( kba.HidPage == HardcodedHIDNames.KeyboardPage)
                        return true;
                    else
                        if (kba.HidPage == 9)
                        {
                            if( kba.HidId > 5 )
                                return false;

                            if( kba.HidId <= 0 )
                                return false;

                            return true;
                        }
                }

            return false;

        }

        private ActionListCollection ConvertActions(X2Macro pressMacro, X2Macro releaseMacro)
        {
            ActionListCollection res = new ActionListCollection();
            res.Add(ActionListCollection.ActionListType.KeyPress, Convert(pressMacro));
            res.Add(ActionListCollection.ActionListType.KeyRelease, Convert(releaseMacro));
            return res;
        }

        /// <summary>
        /// A null macro or event list gives an empty list. Each known event becomes a key action,
        /// pressed when Make is 0, followed by a delay action when the event carries a non-zero
        /// delay. This undoes the way ConvertActionToMacroEvent attaches delays.
        /// </summary>
        private ActionList Convert(X2Macro x2Macro)
        {
            ActionList list = new ActionList();
            if ((x2Macro == null) || (x2Macro.Events == null))
                return list;

            foreach (X2MacroEvent ev in x2Macro.Events)
            {
                KeyIdentified identified = Convert(ev);
                if (identified == null)
                    continue;

                string name = HardcodedHIDNames.GetName(identified);

                list.Add(new KeyboardAction(identified.UsagePage, identified.UsageID, ev.Make == 0, name, false));
                if (ev.Delay > 0)
                    list.Add(new DelayAction(ev.Delay));
            }

            return list;
        }

        /// <summary>
        /// Event type 1 is a keyboard-page key with the action as its code. Type 16 is a mouse
        /// click turned back into a button number on page 9. Other types give null and are skipped.
        /// </summary>
        private KeyIdentified Convert(X2MacroEvent ev)
        {
            if (ev.EventType == 1)
            {
                return new KeyIdentified(HardcodedHIDNames.KeyboardPage, ev.Action);
            }
             else if(ev.EventType == 16)
            {
                   uint hid = ConvertMouseClickToKeyboardHID(ev.Action);
                   return new KeyIdentified(9, hid);
            }

            return null;
        }


        #endregion

        #region Version stuff

        /// <summary>
        /// Each of these getters asks the driver for the software version of one fixed device ID
        /// and returns the driver's value unchanged.
        /// </summary>
        internal int GetShiftVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zBoardPID2);
        }

        internal int GetSenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zSenseiPID);
        }

        internal int GetD3MVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zD3PID);
        }

        internal int GetKanaVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zKana);
        }

        internal int GetKinzuV2Version()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zKinzuV2);
        }

        internal int GetDOTA2Version()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zDOTA2);
        }

        internal int GetCSGOVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zCSGO);
        }

        internal int GetSenseiRawVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zSenseiRaw);
        }

        internal int GetGW2SenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zGW2Sensei);
        }

        internal int GetCODSenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zCODSensei);
        }

        internal int GetMLGSenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zMLGSensei);
        }

        internal int GetWoWGoldVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoWGold);
        }

        internal int GetWoWWirelessDeviceVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoWWirelessDevice);
        }

        internal string GetFreeDeviceVersion()
        {
            return busDriver.GetFreeDeviceVersion();
        }

        internal int GetWoWWirelessBaseVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoWWirelessBase);
        }

        internal int GetFreeVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zFREEPID);
        }

        internal int GetD3HeadsetVersion()
        {
            return busDriver.GetD3HeadsetFWVersion();
        }

        

        internal BusDriverWrapper.HeadsetTypeEnum ConnectedHeadsetType { get { return busDriver.ConnectedHeadsetType; } }

        #endregion

        #region MLG profiles support

        /// <summary>
        /// Profile numbers are 1-based for callers and shifted to the driver's 0-based numbering.
        /// </summary>
        internal void X2SetProfileName(uint nr, string name, bool orientation)
        {
            busDriver.X2SetProfileName(nr - 1, name, orientation);
        }

        internal void MLGSetProfileName(uint nr, string name, bool orientation)
        {
            busDriver.MLGSetProfileName(nr - 1, name, orientation);
        }


        internal void X2GetProfileName(uint nr, out string name, out bool orientation)
        {
            busDriver.X2GetProfileName(nr - 1, out name, out orientation);
        }

        internal void MLGGetProfileName(uint nr, out string name, out bool orientation)
        {
            busDriver.MLGGetProfileName(nr - 1, out name, out orientation);
        }

        internal Dictionary<int, string> X2GetProfileNames()
        {
            return busDriver.X2GetProfileNames();
        }

        internal Dictionary<int, string> MLGGetProfileNames()
        {
            return busDriver.MLGGetProfileNames();
        }

        #endregion

        internal void D3GetClickCount(out uint left, out uint right, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            busDriver.D3GetClickCount(out left, out right, out button3, out button4, out button5, out button6, out button7);
        }

        /// <summary>
        /// After the driver's cleanup, activates one fixed Device entry for each connected WoW gold
        /// device, and another for each connected WoW wireless device or base.
        /// </summary>
        internal void PerformWoWInGameModeCleanup()
        {
            busDriver.PerformWoWInGameModeCleanup();

            foreach (ConnectedDevice dev in this.EnumerateDevices())
            {
                DeviceHID hid = new DeviceHID(dev.HardwareID);
                if (BusDriverWrapper.DeviceIsWoWGold(hid))
                {
                    Device dd = new Device(new Guid("a3623890-e5ec-4639-8770-ee477ac8ad06"));
                    dd.SetActive();
                }
                else
                    if (BusDriverWrapper.DeviceIsWoWWireless(hid) || BusDriverWrapper.DeviceIsWoWWirelessBase(hid))
                    {
                        Device dd = new Device(new Guid("3ee888ff-2fe3-4fd5-a91c-518a0495bae0"));
                        dd.SetActive();
                    }
            }
        }
    }
}
