using System;
using System.Collections.Generic;
using DraneFen;
using ISSPlugin;
using Utilities;
using ZaltaLia;
using static DriverCommunication.ActionMemmory;

namespace DriverCommunication
{
    /// <summary>
    /// The engine's one way to the devices: opens the bus driver (and the headset driver), hands
    /// each call on to the driver member that does the work and raises the driver's events as the
    /// events the engine and the plugins subscribe to. Device features this platform's driver has
    /// no call for (covers, on-board macros and profiles, ROM and firmware flashing) answer with
    /// "nothing there": false, 0, empty.
    /// </summary>
    public class BusDriverWrapper : ISSDriverWrapper
    {
        #region Nested types

        public class BusDriverStateEventArgs : EventArgs
        {
            public BusDriverStateEventArgs(bool newDriverState)
            {
                NewDriverState = newDriverState;
            }

            public bool NewDriverState { get; private set; }
        }

        public enum WirelessDeviceState
        {
            Disconnected,
            Connected
        }

        public class WirelessDeviceStateChangeArgs : EventArgs
        {
            public WirelessDeviceStateChangeArgs(uint deviceID, WirelessDeviceState newState)
            {
                DeviceID = deviceID;
                NewState = newState;
            }

            public uint DeviceID { get; private set; }

            public WirelessDeviceState NewState { get; private set; }
        }

        /// <summary>
        /// FrosT is the headset reported as zD3HeadsetPID, Siberia the one reported as
        /// zSiberiaFrostHeadsetPID; HEADSET_SIBERIA_FROST names the same headset as Siberia.
        /// </summary>
        public enum HeadsetTypeEnum
        {
            None,
            FrosT,
            Siberia,
            HEADSET_SIBERIA_FROST = Siberia
        }

        public abstract class X2MappingAbstract
        {
            protected X2MappingAbstract(uint buttonIndex)
            {
                ButtonIndex = buttonIndex;
            }

            public uint ButtonIndex { get; private set; }
        }

        public class X2KeyButtonMapping : X2MappingAbstract
        {
            public X2KeyButtonMapping(uint buttonIndex, uint eventIndex, uint eventType)
                : base(buttonIndex)
            {
            }
        }

        public class X2MacroButtonMapping : X2MappingAbstract
        {
            public X2MacroButtonMapping(X2Macro macroPress, X2Macro macroRelease, uint buttonIndex, uint function)
                : base(buttonIndex)
            {
                MacroPress = macroPress;
                MacroRelease = macroRelease;
            }

            public X2Macro MacroPress { get; private set; }

            public X2Macro MacroRelease { get; private set; }
        }

        public class X2Macro
        {
            public X2Macro(List<X2MacroEvent> events, uint buttonIndex, uint eventCount)
            {
                Events = events;
            }

            public List<X2MacroEvent> Events { get; private set; }
        }

        public class X2MacroEvent
        {
            public X2MacroEvent(uint buttonIndex, uint eventIndex, uint action, uint eventType, uint make)
            {
                Action = action;
                EventType = eventType;
                Make = make;
            }

            public uint Action { get; private set; }

            public uint EventType { get; private set; }

            /// <summary>
            /// 0 is a press, 1 a release.
            /// </summary>
            public uint Make { get; private set; }

            public uint Delay { get; set; }
        }

        /// <summary>
        /// A ROM image for a keyboard cover; this platform has none.
        /// </summary>
        public class RomFILE
        {
        }

        public delegate void RecordKeyEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress);

        public delegate void ActionEventEventHandler(uint EventCode);

        public delegate void NonIDDeviceStateChange(string sid, bool oldState, bool newState);

        public delegate void OnExternalExitRequestHandler();

        public delegate void ZBoardKeysetEventHandler(uint ID, uint KeysetID, bool IsCoverInstalled);

        public delegate void BurnProgressEventHandler(uint Percent, uint Status);

        public delegate void DeviceAction(string hardwareID, uint deviceID);

        #endregion

        #region Device ids

        const int vendorID = 0x1038;

        // The product ids the engine itself names: PID_1100 is the keyboard with hotkeys and
        // on-board macros (read through the ZBoard V2 function keys), PID_1361 the mouse whose
        // profile names come from X2GetProfileNames, PID_136B the one using MLGGetProfileNames,
        // PID_1362 the mouse with lifetime click counts, PID_8888 the headset the headset plugin
        // tells apart by "_8888", 0x1311 and 0x1332 the WoW family and 0x1412 the device with the
        // SSE skin (the FREE controller, whose settings carry the SSE mode).
        public static readonly DeviceHID zBoardPID2 = new DeviceHID(0x1100, vendorID);
        public static readonly DeviceHID zSenseiPID = new DeviceHID(0x1361, vendorID);
        public static readonly DeviceHID zMLGSensei = new DeviceHID(0x136B, vendorID);
        public static readonly DeviceHID zD3PID = new DeviceHID(0x1362, vendorID);
        public static readonly DeviceHID zD3HeadsetPID = new DeviceHID(0x8888, vendorID);
        public static readonly DeviceHID zWoWGold = new DeviceHID(0x1311, vendorID);
        public static readonly DeviceHID zWoWWirelessDevice = new DeviceHID(0x1332, vendorID);
        public static readonly DeviceHID zFREEPID = new DeviceHID(0x1412, vendorID);

        // Devices whose product id the engine never names: product id 0, which no device
        // reports, so they are never found connected and their versions read 0.
        public static readonly DeviceHID zKana = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zKinzuV2 = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zDOTA2 = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zCSGO = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zSenseiRaw = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zGW2Sensei = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zCODSensei = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zWoWWirelessBase = new DeviceHID(0, vendorID);
        public static readonly DeviceHID zSiberiaFrostHeadsetPID = new DeviceHID(0, vendorID);

        public static bool DeviceIsD3(DeviceHID hid)
        {
            return hid.Equals(zD3PID);
        }

        public static bool DeviceIsD3HS(DeviceHID hid)
        {
            return hid.Equals(zD3HeadsetPID);
        }

        public static bool DeviceIsWoWGold(DeviceHID hid)
        {
            return hid.Equals(zWoWGold);
        }

        public static bool DeviceIsWoWWireless(DeviceHID hid)
        {
            return hid.Equals(zWoWWirelessDevice);
        }

        public static bool DeviceIsWoWWirelessBase(DeviceHID hid)
        {
            return hid.Equals(zWoWWirelessBase);
        }

        /// <summary>
        /// No first-generation cover keyboard is known on this platform.
        /// </summary>
        public static bool DeviceIsZboardV1(DeviceHID hid)
        {
            return false;
        }

        public static bool DeviceIsZboardV2(DeviceHID hid)
        {
            return hid.Equals(zBoardPID2);
        }

        public static bool DeviceUsesCover(int pid)
        {
            return pid == zBoardPID2.Pid;
        }

        public static bool DeviceIsUsingCovers(DeviceHID hid)
        {
            return DeviceUsesCover(hid.Pid);
        }

        #endregion

        #region Instance and driver start

        static readonly BusDriverWrapper busDriverInstance = new BusDriverWrapper();

        /// <summary>
        /// Exists from the start; the driver below it is opened by InitializeBusDriver.
        /// </summary>
        public static BusDriverWrapper BusDriverInstance
        {
            get { return busDriverInstance; }
        }

        public static bool IsFlashed { get; set; }

        BusDriver driver;
        D3Headset headset;

        /// <summary>
        /// Creates and opens the bus driver, then the headset driver. A failed bus driver gives
        /// false; a missing headset is only logged. Once open, further calls only retry the
        /// headset.
        /// </summary>
        public static bool InitializeBusDriver()
        {
            return busDriverInstance.Initialize();
        }

        bool Initialize()
        {
            try
            {
                if (driver == null)
                {
                    // The bus driver allows one instance per process.
                    driver = BusDriver.Instance ?? new BusDriver();
                    driver.Connect += driver_Connect;
                    driver.MesureKey += driver_MesureKey;
                    driver.MesureMouse += driver_MesureMouse;
                    driver.MesureFree += driver_MesureFree;
                    driver.RecordKey += driver_RecordKey;
                    driver.ActionEvent += driver_ActionEvent;
                    driver.ZBoardKeyset += driver_ZBoardKeyset;
                    driver.BurnProgress += driver_BurnProgress;
                }

                if (driver.DriverHandle == 0)
                    driver.Open();
            }
            catch (Exception e)
            {
                LogWriter.LogSystem(e.ToString());
                SetBusDriverState(false);
                return false;
            }

            OpenHeadset();
            SetBusDriverState(true);
            return true;
        }

        void OpenHeadset()
        {
            if (headset != null)
                return;

            try
            {
                headset = new D3Headset();
                headset.Connect += headset_Connect;
                headset.D3HOpen();
                SetHeadsetConnected(true);
            }
            catch (Exception e)
            {
                LogWriter.LogSystem(e.ToString());
            }
        }

        public bool BusDriverState { get; private set; }

        void SetBusDriverState(bool state)
        {
            if (BusDriverState == state)
                return;

            BusDriverState = state;
            if (OnBusDriverStateChanged != null)
                OnBusDriverStateChanged(this, new BusDriverStateEventArgs(state));
        }

        /// <summary>
        /// Closes the bus driver (before a flash); Reconnect opens it again.
        /// </summary>
        public void Disconnect()
        {
            driver.Destroy();
            SetBusDriverState(false);
        }

        public void Reconnect()
        {
            Initialize();
        }

        #endregion

        #region Events

        public event ConnectEventHandler OnConnect;
        public event ConnectEventHandler Connect;
        public event MesureKeyEventHandler OnMesureKey;
        public event MesureKeyEventHandler MesureKey;
        public event MesureMouseEventHandler MesureMouse;
        public event MesureFreeEventHandler MesureFree;
        public event RecordKeyEventHandler OnRecordKey;
        public event ActionEventEventHandler OnExternalAction;
        public event EventHandler<BusDriverStateEventArgs> OnBusDriverStateChanged;
        public event NonIDDeviceStateChange OnNonIDDeviceStateChange;
        public event EventHandler<WirelessDeviceStateChangeArgs> WirelessDeviceStateChange;
        public event ZBoardKeysetEventHandler OnZBoardKeyset;
        public event BurnProgressEventHandler OnBurnProgress;

        /// <summary>
        /// Nothing in this platform's driver asks the program to quit.
        /// </summary>
        public event OnExternalExitRequestHandler ExternalExitRequest;

        void driver_Connect(int ID, bool IsConnect, int Device)
        {
            if (OnConnect != null)
                OnConnect(ID, IsConnect, Device);
            if (Connect != null)
                Connect(ID, IsConnect, Device);
        }

        void driver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            if (OnMesureKey != null)
                OnMesureKey(ID, UsagePage, UsageID, IsPress, ClickTime);
            if (MesureKey != null)
                MesureKey(ID, UsagePage, UsageID, IsPress, ClickTime);
        }

        void driver_MesureMouse(uint ID, int MoveX, int MoveY, int MoveW)
        {
            if (MesureMouse != null)
                MesureMouse(ID, MoveX, MoveY, MoveW);
        }

        void driver_MesureFree(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2)
        {
            if (MesureFree != null)
                MesureFree(ID, MoveX1, MoveY1, MoveX2, MoveY2);
        }

        void driver_RecordKey(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
            if (OnRecordKey != null)
                OnRecordKey(ID, UsagePage, UsageID, IsPress);
        }

        void driver_ActionEvent(uint EventCode)
        {
            if (OnExternalAction != null)
                OnExternalAction(EventCode);
        }

        void driver_ZBoardKeyset(uint ID, uint KeysetID, bool IsCoverInstalled)
        {
            if (OnZBoardKeyset != null)
                OnZBoardKeyset(ID, KeysetID, IsCoverInstalled);
        }

        void driver_BurnProgress(uint Percent, uint Status)
        {
            if (OnBurnProgress != null)
                OnBurnProgress(Percent, Status);
        }

        /// <summary>
        /// The headset driver reports a device count: 1 is connected, 0 disconnected.
        /// </summary>
        void headset_Connect(uint DevicesNumber, string DeviceID)
        {
            SetHeadsetConnected(DevicesNumber > 0);
        }

        /// <summary>
        /// The headset has no bus driver id, so it is reported by its SID, once per change.
        /// </summary>
        void SetHeadsetConnected(bool connected)
        {
            bool wasConnected = ConnectedHeadsetType != HeadsetTypeEnum.None;
            if (wasConnected == connected)
                return;

            ConnectedHeadsetType = connected ? HeadsetTypeEnum.FrosT : HeadsetTypeEnum.None;
            if (OnNonIDDeviceStateChange != null)
                OnNonIDDeviceStateChange(zD3HeadsetPID.MakeHardwareSID(), wasConnected, connected);
        }

        public HeadsetTypeEnum ConnectedHeadsetType { get; private set; }

        #endregion

        #region Devices

        public uint EnumerateDevices()
        {
            return driver.EnumerateDevices();
        }

        public uint GetDeviceID(uint deviceNr)
        {
            return driver.GetDeviceID(deviceNr);
        }

        public string GetHardwareID(uint deviceID)
        {
            return driver.GetHardwareID(deviceID);
        }

        /// <summary>
        /// The driver reports each device under its own hardware id, so there is nothing to
        /// replace.
        /// </summary>
        public string GetHardwareIDDontReplace(uint deviceID)
        {
            return driver.GetHardwareID(deviceID);
        }

        /// <summary>
        /// Driver ids of the connected devices whose hardware id matches.
        /// </summary>
        List<uint> FindDevices(Func<DeviceHID, bool> match)
        {
            List<uint> ids = new List<uint>();
            if (driver == null || !BusDriverState)
                return ids;

            uint count = driver.EnumerateDevices();
            for (uint i = 0; i < count; i++)
            {
                uint id = driver.GetDeviceID(i);
                if (match(new DeviceHID(driver.GetHardwareID(id))))
                    ids.Add(id);
            }
            return ids;
        }

        public bool IsConnected(DeviceHID hid)
        {
            return FindDevices(hid.Equals).Count > 0;
        }

        public void RunAction(DeviceAction action)
        {
            uint count = driver.EnumerateDevices();
            for (uint i = 0; i < count; i++)
            {
                uint id = driver.GetDeviceID(i);
                action(driver.GetHardwareID(id), id);
            }
        }

        public void SetMesureMode(uint deviceID, bool on)
        {
            driver.SetMesureMode(deviceID, on);
        }

        public bool CurrentRecordMode { get; private set; }

        /// <summary>
        /// The driver applies record mode to every device.
        /// </summary>
        public void SetRecordMode(bool mode)
        {
            CurrentRecordMode = mode;
            driver.SetRecordMode(0, mode);
        }

        public bool CurrentZboardMode { get; private set; }

        /// <summary>
        /// The driver switches the mode at once, so it is never seen changing.
        /// </summary>
        public bool ChangingZBoardMode
        {
            get { return false; }
        }

        public void SetZBordMode(bool mode)
        {
            CurrentZboardMode = mode;
            foreach (uint id in FindDevices(DeviceIsUsingCovers))
                driver.SetZBoardModeSync(id, mode);
        }

        /// <summary>
        /// The version of the first connected device of that kind; 0 when none is connected.
        /// </summary>
        public int GetSWVersion(DeviceHID hid)
        {
            foreach (uint id in FindDevices(hid.Equals))
                return (int)driver.get_KKDFirmwareVersion(id);
            return 0;
        }

        public void GetVersion(uint deviceID, out uint softwareVersion, out uint hardwareVersion)
        {
            driver.GetVersion(deviceID, out softwareVersion, out hardwareVersion);
        }

        /// <summary>
        /// Up to date when the firmware is at least the version the hardware supports.
        /// </summary>
        public bool? V2IsUptoDate(uint deviceID)
        {
            uint softwareVersion, hardwareVersion;
            driver.GetVersion(deviceID, out softwareVersion, out hardwareVersion);
            return softwareVersion >= hardwareVersion;
        }

        public void SimulateUserSwith(bool p)
        {
        }

        #endregion

        #region Action lists and key entries

        public void ActionListCreate()
        {
            driver.ActionListCreate();
        }

        public void ActionListAddPress(uint page, uint hid, bool executeWithNext)
        {
            driver.ActionListAddPress(page, hid, executeWithNext);
        }

        public void ActionListAddRelease(uint page, uint hid, bool executeWithNext)
        {
            driver.ActionListAddRelease(page, hid, executeWithNext);
        }

        public void ActionListAddEvent(uint eventCode, bool executeWithNext)
        {
            driver.ActionListAddEvent(eventCode, executeWithNext);
        }

        public void ActionListAddRepeat()
        {
            driver.ActionListAddRepeat();
        }

        public void ActionListAddSpecial(uint specialID, uint valueA, uint valueB)
        {
            driver.ActionListAddSpecial(specialID, valueA, valueB);
        }

        public void ActionListAddDelay(uint miliseconds)
        {
            driver.ActionListAddDelay(miliseconds);
        }

        /// <summary>
        /// The driver moves by whole units, so the fraction is dropped.
        /// </summary>
        public void ActionListAddMouseMovment(uint axis, double delta, bool executeWithNext)
        {
            driver.ActionListAddMouseMovment(axis, (int)delta, executeWithNext);
        }

        public uint ActionListClose()
        {
            return driver.ActionListClose();
        }

        public void ActionListReset()
        {
            driver.ActionListReset();
        }

        public void ActionListExecute(uint list)
        {
            driver.ActionListExecute(list);
        }

        /// <summary>
        /// What each key entry was last set to, by device, layer, page, usage and press, so that
        /// SetKeyLink can give another key the same entry.
        /// </summary>
        readonly Dictionary<string, Action<uint>> entries = new Dictionary<string, Action<uint>>();

        static string EntryKey(uint deviceID, uint layer, uint page, uint hid, bool press)
        {
            return string.Format("{0}/{1}/{2}/{3}/{4}", deviceID, layer, page, hid, press);
        }

        void SetEntry(uint deviceID, uint layer, uint page, uint hid, bool press, Action<uint> set)
        {
            entries[EntryKey(deviceID, layer, page, hid, press)] = set;
            set(hid);
        }

        public void ClearDeviceEntry(uint deviceID, uint layer, uint page, uint hid, bool press)
        {
            entries.Remove(EntryKey(deviceID, layer, page, hid, press));
            driver.ClearDeviceEntry(deviceID, layer, page, hid, press);
        }

        public void SetDeviceEntry(uint deviceID, uint layer, uint page, uint hid, bool press, uint list)
        {
            SetEntry(deviceID, layer, page, hid, press,
                key => driver.SetDeviceEntry(deviceID, layer, page, key, press, list));
        }

        public void SetDeviceEntryDirect(uint deviceID, uint layer, uint page, uint hid, bool press,
            uint targetPage, uint targetHid, bool targetPress)
        {
            SetEntry(deviceID, layer, page, hid, press,
                key => driver.SetDeviceEntryDirect(deviceID, layer, page, key, press, targetPage, targetHid, targetPress));
        }

        public void SetLayerChangeKey(uint deviceID, uint layer, uint page, uint hid, bool press, uint layerTo,
            bool changeLeds, uint ledsOn, uint ledsOff)
        {
            SetEntry(deviceID, layer, page, hid, press, key =>
            {
                if (changeLeds)
                    DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetDeviceEntrySetLayerWithLed(driver.DriverHandle,
                        deviceID, layer, page, key, press, layerTo, ledsOn, ledsOff);
                else
                    DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetDeviceEntrySetLayer(driver.DriverHandle,
                        deviceID, layer, page, key, press, layerTo);
            });
        }

        /// <summary>
        /// Gives key hid the press and release entries key linkTo has on that layer.
        /// </summary>
        public void SetKeyLink(uint deviceID, uint layer, uint page, uint hid, uint linkTo)
        {
            foreach (bool press in new[] { true, false })
            {
                Action<uint> set;
                if (entries.TryGetValue(EntryKey(deviceID, layer, page, linkTo, press), out set))
                    SetEntry(deviceID, layer, page, hid, press, set);
            }
        }

        #endregion

        #region Layers and LEDs

        public uint GetCurrentLayer(uint deviceID)
        {
            uint layer = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetCurrentLayer(driver.DriverHandle, deviceID, ref layer);
            return layer;
        }

        /// <summary>
        /// LED states as last set, one bit per LED number, by device.
        /// </summary>
        readonly Dictionary<uint, uint> leds = new Dictionary<uint, uint>();

        public void SetLayerAndLed(uint deviceID, uint layer, uint ledsOn, uint ledsOff)
        {
            driver.SetCurrentLayer(deviceID, layer);
            for (uint led = 0; led < 32; led++)
            {
                if ((ledsOn & (1u << (int)led)) != 0)
                    SetLedState(deviceID, led, true);
                if ((ledsOff & (1u << (int)led)) != 0)
                    SetLedState(deviceID, led, false);
            }
        }

        public void SetLedState(uint deviceID, uint led, bool on)
        {
            uint state;
            leds.TryGetValue(deviceID, out state);
            leds[deviceID] = on ? state | (1u << (int)led) : state & ~(1u << (int)led);
            driver.SetLed(deviceID, led, on);
        }

        public bool GetLedState(uint deviceID, int led)
        {
            uint state;
            leds.TryGetValue(deviceID, out state);
            return (state & (1u << led)) != 0;
        }

        #endregion

        #region On-board macros and profiles

        /// <summary>
        /// The keyboard's macro memory, by device: each key and layer slot holds the Guid of the
        /// macro written there and the slot's words as the keyboard stores them (ActionMemmory).
        /// The driver has no call for it, so it is kept here.
        /// </summary>
        readonly Dictionary<uint, Dictionary<Tuple<int, int>, KeyValuePair<Guid, ushort[]>>> macros =
            new Dictionary<uint, Dictionary<Tuple<int, int>, KeyValuePair<Guid, ushort[]>>>();

        Dictionary<Tuple<int, int>, KeyValuePair<Guid, ushort[]>> MacroSlots(uint deviceID)
        {
            Dictionary<Tuple<int, int>, KeyValuePair<Guid, ushort[]>> slots;
            if (!macros.TryGetValue(deviceID, out slots))
                macros[deviceID] = slots = new Dictionary<Tuple<int, int>, KeyValuePair<Guid, ushort[]>>();
            return slots;
        }

        public Dictionary<Guid, SSShiftDeviceFunctionKeyID> EnumerateFunctionKeys(uint deviceID)
        {
            var result = new Dictionary<Guid, SSShiftDeviceFunctionKeyID>();
            foreach (var slot in MacroSlots(deviceID))
                result[slot.Value.Key] = new SSShiftDeviceFunctionKeyID(slot.Key.Item1, slot.Key.Item2, deviceID);
            return result;
        }

        public SSShiftFunctionKey ReadFunctionKey(SSShiftDeviceFunctionKeyID id)
        {
            KeyValuePair<Guid, ushort[]> slot;
            if (!MacroSlots(id.DeviceHandle).TryGetValue(Tuple.Create(id.KeyNr, id.LayerNr), out slot))
                return null;
            return new SSShiftFunctionKey(id.ID, ParseSignleSlot(slot.Value));
        }

        public void ReadDeviceFunctionKeys(uint deviceID, SSShiftFunctionKeys keys)
        {
            foreach (var slot in MacroSlots(deviceID))
                keys.Keys[slot.Value.Key] = new SSShiftFunctionKey(new SSShiftFunctionKeyID(slot.Key.Item1, slot.Key.Item2), ParseSignleSlot(slot.Value.Value));
        }

        /// <summary>
        /// Gives each key's slot the key's Guid and returns the keys whose slot held another macro
        /// (they are to be written); the Guids they replace come back in removed.
        /// </summary>
        public ICollection<SSShiftFunctionKeyIDWithGuid> UpdateFunctionKeyTable(IEnumerable<SSShiftFunctionKeyIDWithGuid> keys,
            uint deviceID, out Guid[] removed)
        {
            var slots = MacroSlots(deviceID);
            var changed = new List<SSShiftFunctionKeyIDWithGuid>();
            var replaced = new List<Guid>();
            foreach (SSShiftFunctionKeyIDWithGuid key in keys)
            {
                var at = Tuple.Create(key.KeyNr, key.LayerNr);
                KeyValuePair<Guid, ushort[]> slot;
                if (slots.TryGetValue(at, out slot))
                {
                    if (slot.Key == key.Guid)
                        continue;
                    replaced.Add(slot.Key);
                }
                slots[at] = new KeyValuePair<Guid, ushort[]>(key.Guid, SerializeSlot(new List<FunctionKeyAction>()));
                changed.Add(key);
            }
            removed = replaced.ToArray();
            return changed;
        }

        public void WriteFunctionKey(SSShiftDeviceFunctionKeyID id, List<FunctionKeyAction> macro)
        {
            var slots = MacroSlots(id.DeviceHandle);
            var at = Tuple.Create(id.KeyNr, id.LayerNr);
            KeyValuePair<Guid, ushort[]> slot;
            ushort[] words = SerializeSlot(macro);
            if (slots.TryGetValue(at, out slot) && words != null)
                slots[at] = new KeyValuePair<Guid, ushort[]>(slot.Key, words);
        }

        /// <summary>
        /// Completes the table: slots left without steps hold no macro.
        /// </summary>
        public void WriteMacroTable(uint deviceID, Guid[] removed)
        {
            var slots = MacroSlots(deviceID);
            foreach (var at in new List<Tuple<int, int>>(slots.Keys))
                if (ParseSignleSlot(slots[at].Value).Count == 0)
                    slots.Remove(at);
        }

        public void ClearAllMacros(uint deviceID)
        {
            macros.Remove(deviceID);
        }

        public void X2FeedMappings(uint profileNr, List<X2MappingAbstract> mappings)
        {
        }

        public void MLGFeedMappings(uint profileNr, List<X2MappingAbstract> mappings)
        {
        }

        public List<X2MacroButtonMapping> X2LoadMappings(uint profileNr)
        {
            return new List<X2MacroButtonMapping>();
        }

        public List<X2MacroButtonMapping> MLGLoadMappings(uint profileNr)
        {
            return new List<X2MacroButtonMapping>();
        }

        public void X2SetProfileName(uint profileNr, string name, bool orientation)
        {
        }

        public void MLGSetProfileName(uint profileNr, string name, bool orientation)
        {
        }

        public void X2GetProfileName(uint profileNr, out string name, out bool orientation)
        {
            name = string.Empty;
            orientation = false;
        }

        public void MLGGetProfileName(uint profileNr, out string name, out bool orientation)
        {
            name = string.Empty;
            orientation = false;
        }

        public Dictionary<int, string> X2GetProfileNames()
        {
            return new Dictionary<int, string>();
        }

        public Dictionary<int, string> MLGGetProfileNames()
        {
            return new Dictionary<int, string>();
        }

        #endregion

        #region Mice

        public void D3SetParams(uint CpiLed1On, uint CpiLed2Off, uint IllumnationIntensity, uint IllumnationPulsation, uint PollingRate)
        {
            foreach (uint id in FindDevices(DeviceIsD3))
                driver.D3SetParamsMacAndCheck(id, CpiLed1On, CpiLed2Off, IllumnationIntensity, IllumnationPulsation, PollingRate);
        }

        /// <summary>
        /// Reads the first connected D3 mouse; all 0 when none is connected.
        /// </summary>
        public void D3GetParams(out uint CpiLed1On, out uint CpiLed2Off, out uint IllumnationIntensity, out uint IllumnationPulsation, out uint PollingRate)
        {
            uint resolution, lift, left, right;
            CpiLed1On = CpiLed2Off = IllumnationIntensity = IllumnationPulsation = PollingRate = 0;
            foreach (uint id in FindDevices(DeviceIsD3))
            {
                driver.DiabloGetDeviceParameters(id, out PollingRate, out resolution, out CpiLed1On, out CpiLed2Off,
                    out IllumnationPulsation, out IllumnationIntensity, out lift, out left, out right);
                return;
            }
        }

        public void D3GetClickCount(out uint left, out uint right, out uint button3, out uint button4, out uint button5,
            out uint button6, out uint button7)
        {
            uint polling, resolution, cpi1, cpi2, pulsation, intensity, lift;
            left = right = button3 = button4 = button5 = button6 = button7 = 0;
            foreach (uint id in FindDevices(DeviceIsD3))
            {
                driver.DiabloGetDeviceParameters(id, out polling, out resolution, out cpi1, out cpi2, out pulsation,
                    out intensity, out lift, out left, out right);
                driver.DiabloGetDeviceParametersEx(id, out button3, out button4, out button5, out button6, out button7);
                return;
            }
        }

        bool wowGoldInGameMode;

        public void WoWGoldSetParams(uint cpi, uint intensity, uint pulsation, uint polling, bool isInGameMode)
        {
            wowGoldInGameMode = isInGameMode;
            foreach (uint id in FindDevices(DeviceIsWoWGold))
            {
                driver.SetListenMode(id, isInGameMode);
                driver.set_DiabloLedPulsationSpeed(id, 1, pulsation);
                driver.set_KKDLedBrightness(id, 1, intensity);
                driver.set_KKDMouseResolution(id, 1, cpi);
                driver.set_KKDUsbPoolingRate(id, polling);
                driver.KKDSaveProfileSetting(id);
            }
        }

        /// <summary>
        /// The device does not report its listen mode, so the mode last set is given.
        /// </summary>
        public void WoWGoldGetParams(out uint cpi, out uint intensity, out uint pulsation, out uint polling, out bool isInGameMode)
        {
            uint resolution, cpi2, lift, left, right;
            cpi = intensity = pulsation = polling = 0;
            isInGameMode = wowGoldInGameMode;
            foreach (uint id in FindDevices(DeviceIsWoWGold))
            {
                driver.DiabloGetDeviceParameters(id, out polling, out resolution, out cpi, out cpi2, out pulsation,
                    out intensity, out lift, out left, out right);
                return;
            }
        }

        public void WoWWirelessSetParams(uint cpi1, uint cpi2, uint intensity, uint pulsation, uint polling, uint lift, bool isInGameMode)
        {
            foreach (uint id in FindDevices(DeviceIsWoWWireless))
                driver.WoWWSetParamsMacAndCheck(id, cpi1, cpi2, intensity, pulsation, polling, lift, isInGameMode);
        }

        /// <summary>
        /// The driver has no colour call for mice.
        /// </summary>
        public void SetWOWBackColor(uint deviceID, ushort red, ushort green, ushort blue)
        {
        }

        public void SetWOWLightIntensity(uint deviceID, ushort intensity)
        {
            driver.set_KKDLedBrightness(deviceID, 1, intensity);
            driver.set_KKDLedBrightness(deviceID, 2, intensity);
        }

        public void SetWOWLightPulsation(uint deviceID, ushort pulsation)
        {
            driver.set_DiabloLedPulsationSpeed(deviceID, 1, pulsation);
            driver.set_DiabloLedPulsationSpeed(deviceID, 2, pulsation);
        }

        public void PerformWoWInGameModeCleanup()
        {
            foreach (uint id in FindDevices(hid => DeviceIsWoWGold(hid) || DeviceIsWoWWireless(hid)))
                driver.SetListenMode(id, false);
        }

        readonly Dictionary<uint, WirelessDeviceState> wirelessStates = new Dictionary<uint, WirelessDeviceState>();

        public WirelessDeviceState GetWirelessDeviceState(uint deviceID)
        {
            uint mode = 0, status = 0;
            return PollWireless(deviceID, ref mode, ref status);
        }

        /// <summary>
        /// Polls the radio link of a wireless mouse; a link state that differs from the last
        /// poll is raised as WirelessDeviceStateChange.
        /// </summary>
        WirelessDeviceState PollWireless(uint deviceID, ref uint mode, ref uint status)
        {
            driver.WoWWPollRFModeStatus(deviceID, ref mode, ref status);
            WirelessDeviceState state = status != 0 ? WirelessDeviceState.Connected : WirelessDeviceState.Disconnected;

            WirelessDeviceState old;
            bool known = wirelessStates.TryGetValue(deviceID, out old);
            wirelessStates[deviceID] = state;
            if (known && old != state && WirelessDeviceStateChange != null)
                WirelessDeviceStateChange(this, new WirelessDeviceStateChangeArgs(deviceID, state));
            return state;
        }

        /// <summary>
        /// Charging mode and battery status of the first wireless mouse; unchanged when none is
        /// connected.
        /// </summary>
        public void WoWWirelessGetBatteryParams(ref uint chargingMode, ref uint batteryStatus)
        {
            foreach (uint id in FindDevices(hid => DeviceIsWoWWireless(hid) || DeviceIsWoWWirelessBase(hid)))
            {
                driver.WoWWPollChargerStatus(id, ref chargingMode, ref batteryStatus);
                return;
            }
        }

        /// <summary>
        /// Radio mode and link status of the first wireless mouse; unchanged when none is
        /// connected.
        /// </summary>
        public void WoWWirelessGetWirelessParams(ref int mode, ref int status)
        {
            foreach (uint id in FindDevices(hid => DeviceIsWoWWireless(hid) || DeviceIsWoWWirelessBase(hid)))
            {
                uint m = 0, s = 0;
                PollWireless(id, ref m, ref s);
                mode = (int)m;
                status = (int)s;
                return;
            }
        }

        #endregion

        #region Headset

        public int GetD3HeadsetFWVersion()
        {
            if (headset == null || ConnectedHeadsetType == HeadsetTypeEnum.None)
                return 0;
            return headset.FirmwareVersion;
        }

        /// <summary>
        /// Sends the equalizer levels band by band, then the LED pulsation as the fade mode.
        /// The driver has no call for preamp, microphone or LED intensity.
        /// </summary>
        public void D3HeadsetSetParams(Dictionary<int, int> mixer, int preamp, int mic, int intensity, int pulsation)
        {
            if (headset == null || ConnectedHeadsetType == HeadsetTypeEnum.None)
                return;

            foreach (KeyValuePair<int, int> band in mixer)
                headset.SetEqualizer((uint)band.Key, (uint)band.Key, band.Value);
            headset.SendEqualizerToDevice();
            headset.SetLedFadeMode((FadeModes)pulsation);
        }

        #endregion

        #region FREE controller

        public void FreeSetSSEMode(bool sseMode)
        {
            foreach (uint id in FindDevices(hid => hid.Equals(zFREEPID)))
                driver.EnableFree(id, sseMode);
        }

        /// <summary>
        /// Sends the dead zones of both sticks and the SSE mode. The driver takes the stick speeds
        /// only as a ready speed table, which the engine does not hand over, so speed,
        /// acceleration, inversion and corner settings are not sent.
        /// </summary>
        public void FreeControllerSetParams(int leftJoystickType, int leftDeadZone, int leftOuterDeadZone,
            double leftSpeedMin, double leftSpeedMax, int leftAccelerationMode, bool leftXInvert, bool leftYInvert,
            double leftCornerAngle, double leftCornerSize, bool leftAutoCorners,
            int rightJoystickType, int rightDeadZone, int rightOuterDeadZone,
            double rightSpeedMin, double rightSpeedMax, int rightAccelerationMode, bool rightXInvert, bool rightYInvert,
            double rightCornerAngle, double rightCornerSize, bool rightAutoCorners,
            bool sseMode, Dictionary<int, uint> mouseSpeeds)
        {
            foreach (uint id in FindDevices(hid => hid.Equals(zFREEPID)))
            {
                driver.DefineDeadzone(id, JoystickIndex.Joystick1, leftDeadZone);
                driver.DefineDeadzone(id, JoystickIndex.Joystick2, rightDeadZone);
                driver.EnableFree(id, sseMode);
            }
        }

        public void FreeControllerSetMesureMode(bool on)
        {
            foreach (uint id in FindDevices(hid => hid.Equals(zFREEPID)))
                driver.SetMesureMode(id, on);
        }

        public string GetFreeDeviceVersion()
        {
            foreach (uint id in FindDevices(hid => hid.Equals(zFREEPID)))
                return driver.get_FreeVersion(id);
            return string.Empty;
        }

        #endregion

        #region Firmware and cover ROM flashing (not available on this platform)

        public bool KeyboardInBootMode
        {
            get { return driver.CheckIfBootmodeDeviceExists(); }
        }

        public bool CheckIfBootmodeDeviceExists()
        {
            return driver.CheckIfBootmodeDeviceExists();
        }

        public void RebootZBoardIntoBootMode(uint deviceID)
        {
        }

        public void UpdateFlash(string firmwareFileName)
        {
        }

        public void CMP_WaitNoPendingInstallEvents()
        {
        }

        public bool CheckIfDeviceIsOldROM(uint deviceID)
        {
            return false;
        }

        public uint GetROMNR(uint deviceID)
        {
            return 0;
        }

        public bool DeviceROMIsOutdated(uint romNr)
        {
            return false;
        }

        public static string ToStringRomID(uint romNr)
        {
            return romNr.ToString();
        }

        public string GetRomUpdateFile(string romID)
        {
            return null;
        }

        public void UpdateKeyset(uint deviceID, string romFile)
        {
        }

        #endregion
    }
}
