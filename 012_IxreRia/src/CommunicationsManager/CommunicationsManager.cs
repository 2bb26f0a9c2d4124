/*
 * Wraps an execution engine wrapper as a one-instance hub that turns grouped device mappings into
 * engine entries, per-device detectors and numbered external and clipboard actions. It also
 * re-raises the engine's device, recording, bus driver and exit events to its own subscribers.
 * FeedMapping is the core path: under a shared lock it clears the previous state, numbers triggers
 * and actions, feeds each group to the engine, writes device macros, and creates detectors whose
 * callbacks lead back into OnActionCallbackMethod and OnStatisticsCallbackMethod. The last mapping
 * is kept, so that every device state change feeds it again. Statistics recording runs between
 * StartStatisticsRecording and StopRecordingStatistics, and a timer ends it after the requested
 * duration.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Timers;
using Localization;
using CommunicationsManager;
using IxreRia.Actions;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using IxreRia.CommunicationsManager.ExtendedTrigger;
using ISSPlugin;
using System.Threading;
using IxreRia.Devices;
using DriverCommunication;
using static DriverCommunication.ActionMemmory;
using Utilities;
using ZEngineLib.CommunicationsManager;
using RenmeRia;
using IxreRia.MivoVex;
using static DriverCommunication.BusDriverWrapper;

namespace IxreRia.CommunicationsManager
{
    /// <summary>
    /// The constructor allows only one live instance. It wires every engine event and the battery
    /// event before any mapping is fed, so no early notification is missed.
    /// </summary>
    public class CommunicationsManager
    {
        public delegate void OnExternalExitRequestHandler();

        public delegate void OnWoWWirelessBatteryStateChangedHandler();

        /// <summary>
        /// Set by the first constructor call; a second construction throws instead of replacing it.
        /// </summary>
        private static CommunicationsManager _instance;
        /// <summary>
        /// The last mapping passed to FeedMapping. It is fed again whenever a device changes state,
        /// and FindTrigger searches it. ClearMapping sets it to null to stop both.
        /// </summary>
        private List<DataFeeed> lastMapping;
        /// <summary>
        /// Null whenever statistics are not being recorded; AddStatisticsEvent uses that null as
        /// its signal to drop events.
        /// </summary>
        private List<StatisticsEvent> statisticsData;
        private bool statisticsModeOn;
        private int duration;
        private readonly ExecutionEngineManagedWrapper executionEngine;

        public event OnExternalExitRequestHandler ExternalExitRequest;

        public event OnWoWWirelessBatteryStateChangedHandler WoWWirelessBatteryStateChanged;

        public event OnExternalExecuteRequestHandler OnExternalExecuteRequest;

        public event OnClipboardActionRequestedHandler OnClipboardActionRequested;

        public event RecordKeyWithNameEventHandler OnRecordKey;

        /// <summary>
        /// Starts at full power with the charger off. Instance_WoWBatteryStateEvent only overwrites
        /// these values when a reported value differs.
        /// </summary>
        public BateryStatusEnum WoWWirelessBatteryStatus = BateryStatusEnum.Power100;
        public BateryChargerModeEnum WoWWirelessBatteryMode = BateryChargerModeEnum.ChargerOff;

        public event EventHandler<StatisticsFinishedEvent> OnStatisticsFinished;

        public event EventHandler<UserRecordedActionEventArgs> OnUserRecordedAction;

        public event EventHandler<OnDeviceStateChangeEventArgs> OnDeviceStateChange;

        public event EventHandler<BusDriverWrapper.BusDriverStateEventArgs> OnBusDriverStateChanged;

        /// <summary>
        /// Detectors built by the latest FeedMapping, one per group whose CreateDetector call
        /// returned non-null.
        /// </summary>
        private List<ISSDetector> detectors = new List<ISSDetector>();
        private readonly Stopwatch durationTimer = new Stopwatch();
        /// <summary>
        /// Maps each detector to the device it serves, so that detector callbacks can build the
        /// hardware SID for statistics events.
        /// </summary>
        private Dictionary<ISSDetector, DeviceCoverID> detectorsToHardwareIDs = new Dictionary<ISSDetector, DeviceCoverID>();

        /// <summary>
        /// Per detector, the trigger-data-to-id table that was handed to that detector's Initialize
        /// call.
        /// </summary>
        private Dictionary<ISSDetector, Dictionary<object, int>> triggersToActionIds = new Dictionary<ISSDetector, Dictionary<object, int>>();
        /// <summary>
        /// Keyed by the ids that UpdateActionIds writes into the actions. The engine's external
        /// action event reports one of these ids, and executionEngine_OnExternalAction looks it up
        /// here.
        /// </summary>
        private Dictionary<uint, ExternalAction> externalActions = new Dictionary<uint, ExternalAction>();
        private Dictionary<uint, ClipboardAction> clipboardActions = new Dictionary<uint, ClipboardAction>();
        /// <summary>
        /// Fires once after the duration given to StartStatisticsRecording. Its handler stops the
        /// recording, which also stops the timer.
        /// </summary>
        private readonly System.Timers.Timer statisticsFinishTimer = new System.Timers.Timer();

        public CommunicationsManager()
        {
            // A second CommunicationsManager throws here, so the existing instance and its engine
            // subscriptions stay the only ones.
            if (_instance != null)
                throw new Exception("Error in core logic. Singletone class dublicated.");

            _instance = this;

            executionEngine = new ExecutionEngineManagedWrapper();
            executionEngine.OnDeviceStateChange += executionEngine_OnDeviceStateChange;
            executionEngine.OnExternalAction += executionEngine_OnExternalAction;
            executionEngine.OnStatisticsEvent += executionEngine_OnStatisticsEvent;
            executionEngine.OnRecordKey += executionEngine_OnRecordKey;
            executionEngine.OnBusDriverStateChanged += executionEngine_OnBusDriverStateChanged;
            executionEngine.OnRecordStateChangeAction += executionEngine_OnRecordStateChangeAction;
            executionEngine.ExternalExitRequest += executionEngine_ExternalExitRequest;

            statisticsFinishTimer.Elapsed += statisticsFinishTimer_Elapsed;

            // DeviceStateController must be initialized before its Instance is used to subscribe
            // to battery changes.
            DeviceStateController.Initialize();
            DeviceStateController.Instance.WoWBatteryStateEvent += Instance_WoWBatteryStateEvent;
        }

        /// <summary>
        /// Static and shared by the whole class; FeedMapping runs its entire rebuild through
        /// ExecuteCodeUsingLock.
        /// </summary>
        private static readonly IMutexLock _mutexLock = new MutexLockLoggingDecorator(new MutexLock("CommunicationsManagerMutexLock"));

        /// <summary>
        /// Reads the stopwatch that statistics recording resets and starts. After a stop it keeps
        /// the last elapsed value until the next start.
        /// </summary>
        public TimeSpan GetStatisticsTimeSpan()
        {
            return durationTimer.Elapsed;
        }

        /// <summary>
        /// Raises WoWWirelessBatteryStateChanged only when the charging mode or the battery status
        /// differs from the stored values. For example, an event that repeats the stored mode and
        /// status changes nothing. A change in either value replaces both values and raises the
        /// event.
        /// </summary>
        private void Instance_WoWBatteryStateEvent(object sender, DeviceStateController.BatterStateEventArgs e)
        {
            if (!((int)WoWWirelessBatteryMode == e.ChargingMode && (int)WoWWirelessBatteryStatus == e.BatteryStatus))
            {
                WoWWirelessBatteryMode = (BateryChargerModeEnum)e.ChargingMode;
                WoWWirelessBatteryStatus = (BateryStatusEnum)e.BatteryStatus;
                if (WoWWirelessBatteryStateChanged != null)
                    WoWWirelessBatteryStateChanged();
            }
        }

        private void executionEngine_ExternalExitRequest()
        {
            if (ExternalExitRequest != null)
                ExternalExitRequest();
        }


        /// <summary>
        /// Acts only on a transition from Recording to None; every other state change returns
        /// early.
        /// </summary>
        private void executionEngine_OnRecordStateChangeAction(object sender, ExecutionEngineManagedWrapper.RecordStateEventArgs e)
        {
            if (e.NewState != ExecutionEngineManagedWrapper.RecordState.None)
                return;

            if (e.OldState != ExecutionEngineManagedWrapper.RecordState.Recording)
                return;

            // With no subscriber, the recorded keys are neither converted nor mapped into the
            // engine.
            if (OnUserRecordedAction != null)
            {
                ActionList newActionList = ConvertFunctionKeysToActionList(e.Recorded);
                ActionListCollection actions = new ActionListCollection();
                actions.Add(ActionListCollection.ActionListType.KeyTrigger, newActionList);

                // The recorded list is first mapped onto the target key, layer and device in the
                // engine, and only then reported. Subscribers therefore see a mapping that is
                // already active.
                executionEngine.MapKey(newActionList, e.RecordingToKey, e.RecordingToLayer, e.DeviceCoverID);
                OnUserRecordedAction(sender, new UserRecordedActionEventArgs(
                                                 actions,
                                                 e.RecordingToKey,
                                                 e.RecordingToLayer, e.DeviceCoverID));
            }
        }

        /// <summary>
        /// Turns engine key and delay items into an ActionList. A Key becomes a KeyboardAction with
        /// its page and display name looked up from the HID number, and a Delay becomes a
        /// DelayAction. Any other item type throws inside the try. The catch logs the error and
        /// returns an empty list, so one unknown item discards the whole list. The same happens
        /// when functionKeys is null.
        /// </summary>
        public ActionList ConvertFunctionKeysToActionList(List<FunctionKeyAction> functionKeys)
        {
            ActionList list = new ActionList();
            try
            {
                foreach (FunctionKeyAction action in functionKeys)
                {
                    if (action is Key)
                    {
                        Key key = (Key)action;
                        uint hidId = key.KeyNr;
                        uint page = HIDChecker.GetPage(key.KeyNr);
                        string keyName = HardcodedHIDNames.GetName(new KeyIdentified(page,hidId));
                        list.Add(new KeyboardAction(page, key.KeyNr, key.IsPress, keyName, false));
                    }
                    else if (action is Delay)
                    {
                        Delay delay = (Delay)action;
                        list.Add(new DelayAction(delay.Lenght));
                    }
                    else
                    {
                        throw new Exception(new LString("{041eb519-7c14-4b72-b36e-f2897560f39c}", "Unknown action").Translated);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return new ActionList();
            }
            return list;
        }

        /// <summary>
        /// Does the reverse of ConvertFunctionKeysToActionList for keyboard and delay actions only;
        /// every other action type is skipped without error. The Key is built from the negated
        /// PressKey flag and from HidId truncated to ushort.
        /// </summary>
        public List<FunctionKeyAction> ConvertActionListToFunctionKeys(ActionList list)
        {
            List<FunctionKeyAction> keys = new List<FunctionKeyAction>();
            foreach (ActionAbstract action in list)
            {
                if (action is KeyboardAction)
                {
                    KeyboardAction keyboardAction = (KeyboardAction)action;
                    keys.Add(new Key(!keyboardAction.PressKey, (ushort)(keyboardAction.HidId)));
                }
                else if (action is DelayAction)
                {
                    DelayAction delayAction = (DelayAction)action;
                    // Delays are capped before the ushort cast. For example, 20000 ms becomes
                    // 16383, while 500 ms stays 500.
                    ushort lenght = (ushort)(Math.Min(delayAction.Miliseconds, 16383));
                    keys.Add(new Delay(lenght));
                }
            }
            return keys;
        }

        private void executionEngine_OnBusDriverStateChanged(object sender, BusDriverWrapper.BusDriverStateEventArgs e)
        {
            if (OnBusDriverStateChanged != null)
            {
                OnBusDriverStateChanged(sender, e);
            }
        }

        private void executionEngine_OnRecordKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, string genericName)
        {
            if (OnRecordKey != null)
            {
                OnRecordKey(ID, UsagePage, UsageID, IsPress, genericName);
            }
        }

        /// <summary>
        /// The engine reports the action as a number, which is cast to uint and looked up among the
        /// ids assigned by UpdateActionIds. External actions are checked first, then clipboard
        /// actions. An id found in neither dictionary, or one with no subscriber, is ignored.
        /// </summary>
        private void executionEngine_OnExternalAction(object sender, OnActionArgs e)
        {
            DebugOutput.Print("IEC execution return");
            //execute external command
            uint id = (uint)e.Action;
            if (externalActions.ContainsKey(id))
            {
                if (OnExternalExecuteRequest != null)
                    OnExternalExecuteRequest(externalActions[id].Command);
            }
            else if (clipboardActions.ContainsKey(id))
            {
                if (OnClipboardActionRequested != null)
                    OnClipboardActionRequested(clipboardActions[id]);
            }
        }

        /// <summary>
        /// Runs on a timer thread when the recording duration has passed.
        /// </summary>
        private void statisticsFinishTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopRecordingStatistics();
        }

        /// <summary>
        /// Disposes and forgets every detector and drops lastMapping, so later device state changes
        /// no longer feed a mapping again. Engine entries are cleared only when the engine is not
        /// faulted.
        /// </summary>
        public void ClearMapping()
        {
            lastMapping = null;

            if (detectors != null)
            {
                foreach (ISSDetector detector in detectors)
                {
                    detector.Dispose();
                }
                detectors.Clear();
            }

            if (!executionEngine.IsFaulted) executionEngine.ClearAllDeviceEntry();
        }

        private void executionEngine_OnStatisticsEvent(object sender, ExecutionEngineManagedWrapper.StatisticsEventArgs e)
        {
            AddStatisticsEvent(e);
        }

        /// <summary>
        /// Records only press events, and only while a statistics list exists. The event's
        /// timestamp is replaced with the stopwatch's elapsed milliseconds. For example, a press
        /// 1200 ms after StartStatisticsRecording is stored with TimeStamp 1200. Release events and
        /// events after a stop are dropped.
        /// </summary>
        private void AddStatisticsEvent(ExecutionEngineManagedWrapper.StatisticsEventArgs e)
        {
            if (statisticsData == null)
                return;
            if (e.Data.IsPress)
            {
                e.Data.TimeStamp = (int)durationTimer.ElapsedMilliseconds;
                statisticsData.Add(e.Data);
            }
        }

        public bool ConnectToBusDriver()
        {
            return executionEngine.ConnectToDriver();
        }

        public bool IsBusDriverFaulted
        {
            get { return executionEngine.IsFaulted; }
        }

        /// <summary>
        /// Subscribers hear about the change first. After that, the whole last mapping is fed again
        /// so that the devices now present receive their entries.
        /// </summary>
        private void executionEngine_OnDeviceStateChange(object sender, OnDeviceStateChangeEventArgs e)
        {
            if (OnDeviceStateChange != null)
                OnDeviceStateChange(this, e);

            if (lastMapping != null)
                FeedMapping(lastMapping);

            DebugOutput.Print("Device {1} state changed to:{0}", e.NewState, e.RelatedDevice);
        }

        private bool IsDriverNotInstalled
        {
            get { return executionEngine.IsFaulted; }
        }

        public IEnumerable<string> EnumerateDevices()
        {
            return executionEngine.EnumerateDevicePIDs();
        }

        public bool StatisticsModeOn
        {
            get { return statisticsModeOn; }
        }

        /// <summary>
        /// The duration is in milliseconds and becomes the timer interval. The list is created
        /// before statistics mode is switched on, so events raised right away have somewhere to go.
        /// The stopwatch is reset so that timestamps count from this call.
        /// </summary>
        public void StartStatisticsRecording(int duration)
        {
            this.duration = duration;
            statisticsData = new List<StatisticsEvent>();
            SetStatisticsMode(true);

            durationTimer.Reset();
            durationTimer.Start();

            statisticsFinishTimer.Interval = duration;
            statisticsFinishTimer.Start();
        }

        /// <summary>
        /// Keeps the flag, the engine and every current detector in the same statistics mode.
        /// Detectors created later by FeedMapping are not switched here.
        /// </summary>
        private void SetStatisticsMode(bool mode)
        {
            statisticsModeOn = mode;
            executionEngine.SetStatisticsMode(mode);
            foreach (ISSDetector detector in detectors)
            {
                detector.SetStatisticsMode(mode);
            }
        }

        /// <summary>
        /// The timer is stopped first so it cannot call this method again. The list is taken before
        /// the field is set to null: subscribers receive what was collected, and any event that
        /// arrives later is dropped by AddStatisticsEvent. Calling this without a prior start hands
        /// subscribers a null list.
        /// </summary>
        public void StopRecordingStatistics()
        {
            statisticsFinishTimer.Stop();
            SetStatisticsMode(false);

            List<StatisticsEvent> returnWhat = statisticsData;
            executionEngine.SetStatisticsMode(false);
            statisticsData = null;
            durationTimer.Stop();
            FireStatisticsFinishedEvent(returnWhat);
        }

        private void FireStatisticsFinishedEvent(List<StatisticsEvent> returnWhat)
        {
            if (OnStatisticsFinished != null)
            {
                OnStatisticsFinished(this, new StatisticsFinishedEvent(returnWhat));
            }
        }

        /// <summary>
        /// These version getters only forward to the matching engine query.
        /// </summary>
        public int GetShiftVersion()
        {
            return executionEngine.GetShiftVersion();
        }
        public int GetSenseiVersion()
        {
            return executionEngine.GetSenseiVersion();
        }
        public int GetD3MVersion()
        {
            return executionEngine.GetD3MVersion();
        }
        public int GetKanaVersion()
        {
            return executionEngine.GetKanaVersion();
        }

        public int GetKinzuV2Version()
        {
            return executionEngine.GetKinzuV2Version();
        }

        public int GetSenseiRawVersion()
        {
            return executionEngine.GetSenseiRawVersion();
        }
        public int GetMLGSenseiVersion()
        {
            return executionEngine.GetMLGSenseiVersion();
        }
        public int GetWoWGoldVersion()
        {
            return executionEngine.GetWoWGoldVersion();
        }
        public int GetWoWWirelessDeviceVersion()
        {
            return executionEngine.GetWoWWirelessDeviceVersion();
        }
        public string GetFreeDeviceVersion()
        {
            return executionEngine.GetFreeDeviceVersion();
        }

        public int GetWoWWirelessBaseVersion()
        {
            return executionEngine.GetWoWWirelessBaseVersion();
        }
        public int GetFreeVersion()
        {
            return executionEngine.GetFreeVersion();
        }
        public int GetGW2Version()
        {
            return executionEngine.GetGW2SenseiVersion();
        }
        public int GetCODVersion()
        {
            return executionEngine.GetCODSenseiVersion();
        }

        public int GetDoTA2Version()
        {
            return executionEngine.GetDOTA2Version();
        }

        public int GetCSGOVersion()
        {
            return executionEngine.GetCSGOVersion();
        }
        public int GetD3HeadsetVersion()
        {
            return executionEngine.GetD3HeadsetVersion();
        }

        /// <summary>
        /// True only when the engine reports this headset type as connected.
        /// </summary>
        public bool IsSiberiaFrostConnected
        {
            get
            {
                return executionEngine.ConnectedHeadsetType == HeadsetTypeEnum.HEADSET_SIBERIA_FROST;
            }
        }
        public const string MouseHardwareID = "MouseHardwareID";
        public const string VoiceDeviceID = "VoiceDeviceID";
        /// <summary>
        /// Rebuilds all mapping state from scratch. The old detectors are disposed, engine entries
        /// are cleared, and the id dictionaries are replaced, so nothing from a previous feed
        /// survives. Trigger ids and action ids each start at 1 and keep counting across all
        /// groups. For example, two triggers in the first group get ids 1 and 2, and a trigger in
        /// the second group gets 3. The engine's device keys are cached once, after every group has
        /// been fed.
        /// </summary>
        public void FeedMapping(List<global::IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed> mapping)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                lastMapping = mapping;
                DisposeDetectors();
                executionEngine.ClearAllDeviceEntry();

                detectorsToHardwareIDs = new Dictionary<ISSDetector, DeviceCoverID>();
                triggersToActionIds = new Dictionary<ISSDetector, Dictionary<object, int>>();
                externalActions = new Dictionary<uint, ExternalAction>();
                clipboardActions = new Dictionary<uint, ClipboardAction>();
                int iteratorTrigger = 1;
                uint extActionId = 1;
                foreach (DataFeeed feedByGroup in mapping)
                {
                    Dictionary<object, int> triggersToIds = new Dictionary<object, int>();
                    foreach (CustomTrigger customTrigger in feedByGroup.CustomTriggers)
                    {
                        // Triggers with null TriggerData get no id, and their action is not
                        // numbered. A TriggerData that appears twice in one group makes Add throw.
                        if (customTrigger.TriggerData != null)
                        {
                            triggersToIds.Add(customTrigger.TriggerData, iteratorTrigger);
                            ++iteratorTrigger;
                            if (customTrigger.Action != null)
                            {
                                // One counter numbers both external and clipboard actions. For
                                // example, a trigger action holding an external and a clipboard
                                // action uses ids 1 and 2, and the next numbered action gets 3.
                                extActionId = UpdateActionIds(ref extActionId, customTrigger.Action);
                            }
                        }
                    }
                    foreach (Mapping mapp in feedByGroup.KeyMappings)
                    {
                        if (mapp.Action.ActionLists.press != null)
                        {
                            extActionId = UpdateActionIds(ref extActionId, mapp.Action.ActionLists.press);
                        }
                        if (mapp.Action.ActionLists.release != null)
                        {
                            extActionId = UpdateActionIds(ref extActionId, mapp.Action.ActionLists.release);
                        }
                    }
                    // Engine entries for this group are fed before its hotkeys are written.
                    // WriteHotkeys continues the same action id counter.
                    executionEngine.FeedMapping(feedByGroup.CustomTriggers, Convert(feedByGroup.HardwareID, feedByGroup.KeyMappings));
                    WriteHotkeys(feedByGroup.HardwareID, feedByGroup.Hotspots, ref extActionId);

                    // A group without a detector still has its engine mapping and activation
                    // actions; it simply gets no custom-trigger detection.
                    ISSDetector detector = CreateDetector(feedByGroup.HardwareID);

                    if (detector != null)
                    {
                        // The detector is registered with its device before Initialize, so
                        // callbacks raised during or after initialization can look up its hardware
                        // SID.
                        detectorsToHardwareIDs.Add(detector, feedByGroup.HardwareID);
                        detector.Initialize(triggersToIds, OnStatisticsCallbackMethod, OnActionCallbackMethod, feedByGroup.Settings, feedByGroup.IsInGameMode);
                        triggersToActionIds.Add(detector, triggersToIds);

                        detectors.Add(detector);
                    }
                    // Runs the group's activation actions on its device right after that group is
                    // mapped.
                    executionEngine.ExecuteActionList(feedByGroup.ActivationActions, feedByGroup.HardwareID);
                }
                executionEngine.CacheAllDeviceKeys();
            });
        }

        /// <summary>
        /// Writes the exception to the system log and hands the message to BLManager, which shows
        /// it from another thread.
        /// </summary>
        private static void LogAndShowPluginInitializationError(Exception exception, string message)
        {
            LogWriter.LogSystem($"Error during plugin initialization {exception}");
            BLManager.BLManager.ShowResultMessageBoxFromOtherThreadEvent(message);
        }

        public void X2GetProfileName(uint nr, out string name, out bool orientation)
        {
            executionEngine.X2GetProfileName(nr, out name, out orientation);
        }
        public void MLGGetProfileName(uint nr, out string name, out bool orientation)
        {
            executionEngine.MLGGetProfileName(nr, out name, out orientation);
        }
        public void X2SetProfileName(uint nr, string name, bool orientation)
        {
            executionEngine.X2SetProfileName(nr, name, orientation);
        }
        public void MLGSetProfileName(uint nr, string name, bool orientation)
        {
            executionEngine.MLGSetProfileName(nr, name, orientation);
        }

        public Dictionary<int, string> X2GetProfileNames()
        {
            return executionEngine.X2GetProfileNames();
        }
        public Dictionary<int, string> MLGGetProfileNames()
        {
            return executionEngine.MLGGetProfileNames();
        }
        public Dictionary<uint, ProfileMapping> X2LoadProfile(uint nr)
        {
            return executionEngine.X2LoadMappings(nr);
        }
        public Dictionary<uint, ProfileMapping> MLGLoadProfile(uint nr)
        {
            return executionEngine.MLGLoadMappings(nr);
        }
        /// <summary>
        /// Only the KeyMappings of the given feed are saved to the profile slot; its other fields
        /// are ignored here.
        /// </summary>
        public void X2SaveProfile(uint nr, DataFeeed saveWhat)
        {
            executionEngine.X2FeedMappings(nr, saveWhat.KeyMappings);
        }
        public void MLGSaveProfile(uint nr, DataFeeed saveWhat)
        {
            executionEngine.MLGFeedMappings(nr, saveWhat.KeyMappings);
        }
        public void ExecuteActionList(ActionList actionList)
        {
            executionEngine.ExecuteActionList(actionList);
        }

        public ActionList CombineActionLists(ActionList actionList1, ActionList actionList2)
        {
            return executionEngine.Combine(actionList1, actionList2);
        }

        public void ExecuteActionList(ActionList actionList, DeviceCoverID deviceCoverID)
        {
            executionEngine.ExecuteActionList(actionList, deviceCoverID);
        }

        /// <summary>
        /// Applies only to devices that the engine identifies as ZboardV2; for any other device
        /// this returns at once. Each hotkey mapping's action lists are numbered first. Then each
        /// of its HIDs that has a known position becomes a key id made from position, alternator
        /// and the mapping's Guid. HIDs without a position are skipped, and a repeated key id makes
        /// Add throw.
        /// </summary>
        private void WriteHotkeys(DeviceCoverID deviceCoverID, Dictionary<Mapping, Guid> list, ref uint extActionId)
        {
            if (!executionEngine.DeviceIsZboardV2(deviceCoverID))
                return;
            Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> listToWrite = new Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection>();

            foreach (Mapping mapping in list.Keys)
            {
                foreach (ActionList actionList in mapping.Action.ActionLists.Collection.Values)
                {
                    extActionId = UpdateActionIds(ref extActionId, actionList);
                }
                foreach (int hid in mapping.HID)
                {
                    if (!(BLManager.BLManager.HIDToPosition.ContainsKey(hid))) continue;
                    int position = BLManager.BLManager.HIDToPosition[hid];
                    Guid guid = list[mapping];
                    SSShiftFunctionKeyIDWithGuid ID = new SSShiftFunctionKeyIDWithGuid(position, mapping.Alternator, guid);
                    listToWrite.Add(ID, mapping.Action.ActionLists);
                }
            }
            string sid = deviceCoverID.MakeHardwareSID();
            {
                WriteDeviceMacros(listToWrite, sid);
                // Uses the same action id counter after the macros, so layer-switching actions
                // continue the numbering.
                executionEngine.WriteLayerSwithingMappings(deviceCoverID, ref extActionId, new List<Mapping>(list.Keys));
            }
        }

        /// <summary>
        /// Writes a fresh id into each ExternalAction and ClipboardAction of the list and registers
        /// that action under the id. The counter is advanced through ref and also returned, so the
        /// caller's assignment keeps the same value. Other action types are left unnumbered.
        /// </summary>
        private uint UpdateActionIds(ref uint extActionId, ActionList list)
        {
            foreach (ActionAbstract action in list)
            {
                if (action is ExternalAction)
                {
                    ExternalAction ext = action as ExternalAction;
                    ext.Id = extActionId++;

                    externalActions.Add(ext.Id, ext);
                }
                else if (action is ClipboardAction)
                {
                    ClipboardAction ext = action as ClipboardAction;
                    ext.Id = extActionId++;

                    clipboardActions.Add(ext.Id, ext);
                }
            }
            return extActionId;
        }

        /// <summary>
        /// Called by detectors. The detector's device is resolved to its hardware SID, and the
        /// event goes through AddStatisticsEvent, so it is kept only while recording and only for
        /// presses. A detector missing from detectorsToHardwareIDs makes the lookup throw.
        /// </summary>
        public void OnStatisticsCallbackMethod(ISSDetector detector, int _timeStamp, int _hid, int _page, string _genericName, string _customTriggerName, bool _isPress)
        {
            string sid = detectorsToHardwareIDs[detector].MakeHardwareSID();
            AddStatisticsEvent(new ExecutionEngineManagedWrapper.StatisticsEventArgs(new StatisticsEvent(sid, _timeStamp, sid, _hid, _page, _isPress)));
        }

        /// <summary>
        /// The engine always runs the action list for the trigger. Only while statistics mode is on
        /// is the matching custom trigger found and recorded under its name, with the current
        /// stopwatch time.
        /// </summary>
        public void OnActionCallbackMethod(ISSDetector detector, object trigger, int action)
        {
            DebugOutput.Print("IEC dispatcher");
            executionEngine.InvokeActionList(trigger);
            if (statisticsModeOn)
            {
                CustomTrigger customTrigger = FindTrigger(trigger);
                if (customTrigger != null)
                {
                    string sid = detectorsToHardwareIDs[detector].MakeHardwareSID();
                    AddStatisticsEvent(new ExecutionEngineManagedWrapper.StatisticsEventArgs(new StatisticsEvent(customTrigger.Name, (int)durationTimer.ElapsedMilliseconds, sid, customTrigger.ID)));
                }
            }
        }

        /// <summary>
        /// The free device id always gets a FreeDetector. Any other device uses the plugin
        /// registered under its hardware SID. With no such plugin the result is null.
        /// </summary>
        private ISSDetector CreateDetector(DeviceCoverID deviceIDTypeRegion)
        {
            if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zFREEPID))
            {
                return FreeDetector.CreateInstance();
            }
            else
            {
                string key = deviceIDTypeRegion.MakeHardwareSID();
                if (BLManager.BLManager.Plugins.ContainsKey(key))
                {
                    return BLManager.BLManager.Plugins[key].GetDetector();
                }
                else
                {
                    return null;
                }
            }
        }

        private void detector_OnStatisticsEvent(object sender, ExecutionEngineManagedWrapper.StatisticsEventArgs e)
        {
            AddStatisticsEvent(e);
        }

        /// <summary>
        /// Every non-null device the engine matches to this id receives the same mapping list
        /// instance.
        /// </summary>
        private Dictionary<ConnectedDevice, List<Mapping>> Convert(DeviceCoverID id, List<Mapping> dictionary)
        {
            Dictionary<ConnectedDevice, List<Mapping>> connectedDeviceToMapping = new Dictionary<ConnectedDevice, List<Mapping>>();
            foreach (ConnectedDevice device in executionEngine.FilterDevices(id))
            {
                if (device != null)
                {
                    connectedDeviceToMapping.Add(device, dictionary);
                }
            }
            return connectedDeviceToMapping;
        }

        /// <summary>
        /// Replaces the list with a new one instead of clearing it, after disposing each detector.
        /// </summary>
        private void DisposeDetectors()
        {
            if (detectors != null)
            {
                foreach (ISSDetector detector in detectors)
                {
                    detector.Dispose();
                }
            }
            detectors = new List<ISSDetector>();
        }

        /// <summary>
        /// Compares TriggerData by reference, so only the exact object handed to the detector is
        /// found. It returns the first match in lastMapping, or null when nothing has been fed.
        /// </summary>
        private CustomTrigger FindTrigger(object zExtendedTrigger)
        {
            if (lastMapping == null)
                return null;
            foreach (DataFeeed dataFeeder in lastMapping)
            {
                foreach (CustomTrigger trigger in dataFeeder.CustomTriggers)
                {
                    if (trigger.TriggerData == zExtendedTrigger)
                        return trigger;
                }
            }
            return null;
        }

        public void FeedZBoardROMs(Dictionary<string, byte[]> roms)
        {
            executionEngine.FeedZBoardROMs(roms);
        }

        public void SimulateUserSwith(bool p)
        {
            executionEngine.SimulateUserSwith(p);
        }

        public bool BusDriverState
        {
            get { return executionEngine.BusDriverState; }
        }

        public Dictionary<Guid, SSShiftDeviceFunctionKeyID> EnumerateDeviceFunctionKeys(string sid)
        {
            return executionEngine.EnumerateDeviceFunctionKeys(sid);
        }

        /// <summary>
        /// Returns null when the engine knows no key with this id. Otherwise the key's macro is
        /// converted and stored under KeyTrigger.
        /// </summary>
        public ActionListCollection GetMacroByFunctionKeyID(SSShiftDeviceFunctionKeyID id)
        {
            SSShiftFunctionKey key = executionEngine.GetFunctionKeysByID(id);
            if (key == null)
                return null;
            ActionListCollection result = new ActionListCollection();
            ActionList list = ConvertFunctionKeysToActionList(key.Macro);
            result.Add(ActionListCollection.ActionListType.KeyTrigger, list);
            return result;
        }

        public void WriteDeviceMacros(Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> macros, string sid)
        {
            executionEngine.WriteDeviceMacros(Convert(macros), sid);
        }

        /// <summary>
        /// For each key id, the KeyTrigger list is used if present, otherwise the press list, and
        /// it is converted to engine items. Items other than keys and delays are dropped along the
        /// way.
        /// </summary>
        private Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>> Convert(Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> macros)
        {
            Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>> result = new Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>>();
            foreach (SSShiftFunctionKeyIDWithGuid key in macros.Keys)
            {
                ActionList actionList = GetCurrentActionList(macros[key]);
                List<FunctionKeyAction> functionKeys = ConvertActionListToFunctionKeys(actionList);
                result.Add(key, functionKeys);
            }
            return result;
        }

        private static ActionList GetCurrentActionList(ActionListCollection macros)
        {
            if (macros.Collection.ContainsKey(ActionListCollection.ActionListType.KeyTrigger))
            {
                return macros.Collection[ActionListCollection.ActionListType.KeyTrigger];
            }
            else
            {
                return macros.press;
            }
        }

        public void ClearMacros(string sid)
        {
            executionEngine.ClearMacros(sid);
        }

        public void UnregisterRecordKeyEvents()
        {
            executionEngine.UnregisterRecordKeyEvents();
        }

        public void FeedBaseDeviceMappings(Dictionary<DeviceCoverID, List<Mapping>> baseMappings)
        {
            executionEngine.FeedBaseDeviceMappings(baseMappings);
        }

        public void ClearAllMacros()
        {
            executionEngine.ClearAllMacros();
        }

        /// <summary>
        /// Carries a finished recording to OnUserRecordedAction subscribers: the actions plus the
        /// key, layer and device they were mapped onto.
        /// </summary>
        public class UserRecordedActionEventArgs : EventArgs
        {
            private readonly ActionListCollection actions;
            private readonly uint hid;
            private readonly uint layer;
            private readonly DeviceCoverID coverID;

            public UserRecordedActionEventArgs(ActionListCollection actions, uint hid, uint layer, DeviceCoverID coverID)
            {
                this.actions = actions;
                this.hid = hid;
                this.layer = layer;
                this.coverID = coverID;
            }

            public ActionListCollection Actions
            {
                get { return actions; }
            }

            public uint Page // Use only for ZBoard because that device is keyboard only.
            {
                get
                {
                    return HardcodedHIDNames.KeyboardPage;
                }
            }

            public uint Hid
            {
                get { return hid; }
            }

            public uint Layer
            {
                get { return layer; }
            }

            public DeviceCoverID CoverID
            {
                get
                {
                    return coverID;
                }
            }
        }

        /// <summary>
        /// Carries the list collected between start and stop; it is null if no recording was
        /// running.
        /// </summary>
        public class StatisticsFinishedEvent : EventArgs
        {
            private readonly List<StatisticsEvent> statisticsData;

            public StatisticsFinishedEvent(List<StatisticsEvent> statisticsData)
            {
                this.statisticsData = statisticsData;
            }

            public List<StatisticsEvent> StatisticsData
            {
                get
                {
                    return statisticsData;
                }
            }
        }

        /// <summary>
        /// Connected means the engine is not faulted and the bus driver reports a true state.
        /// </summary>
        internal bool CheckIsConnected()
        {
            if (IsBusDriverFaulted)
            {
                return false;
            }
            if (!(BusDriverState))
            {
                return false;
            }
            return true;
        }

        public bool CheckHasOutdatedDevices()
        {
            //The backend does not perform this check anymore.
            return false;
        }

        public void ClearCaches()
        {
            executionEngine.ClearCachedKeyNames();
        }

        public void D3GetClickCount(out uint left, out uint right, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            executionEngine.D3GetClickCount(out left, out right, out button3, out button4, out button5, out button6, out button7);
        }

        /// <summary>
        /// Builds one list from the start key actions, a delay, a four-step key shortcut, another
        /// delay and the end key actions, then runs it. The shortcut presses two keys in order and
        /// releases them in reverse order. A Delay of zero or less becomes 1 ms; for example, Delay
        /// 0 gives a 1 ms pause and Delay 50 gives 50 ms. The delay list is cloned for each use, so
        /// the two pauses are separate entries.
        /// </summary>
        public void ExecuteClipboardAction(ClipboardAction action)
        {
            ActionList actions = new ActionList();

            ActionList delayAction = new ActionList();
            delayAction.Add(new DelayAction((uint)(action.Delay > 0 ? action.Delay : 1)));//in case someone sets delay to zero
            ActionList shortcut = new ActionList();
            shortcut.Add(new KeyboardAction(HardcodedHIDNames.KeyboardPage, 0xE3, true, "Win (Apple key)", false));
            shortcut.Add(new KeyboardAction(HardcodedHIDNames.KeyboardPage, 0x19, true, "V", false));
            shortcut.Add(new KeyboardAction(HardcodedHIDNames.KeyboardPage, 0x19, false, "Win (Apple key)", false));
            shortcut.Add(new KeyboardAction(HardcodedHIDNames.KeyboardPage, 0xE3, false, "V", false));
            // Combining starts from an empty list, so the start key actions come first in the
            // result.
            actions = CombineActionLists(actions, action.StartKey);
            actions = CombineActionLists(actions, delayAction.Clone());
            actions = CombineActionLists(actions, shortcut);
            actions = CombineActionLists(actions, delayAction.Clone());
            actions = CombineActionLists(actions, action.EndKey);
            ExecuteActionList(actions);
        }

        public void PerformWoWInGameModeCleanup()
        {
            executionEngine.PerformWoWInGameModeCleanup();
        }

    }
}
