using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using DriverCommunication;
using ISSPlugin;
using IxreRia;
using IxreRia.Actions;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using IxreRia.Utils;
using Utilities;
using Xunit;
using static Device.Tests.Sim;
using CM = IxreRia.CommunicationsManager.CommunicationsManager;

namespace Device.Tests
{
    /// <summary>
    /// The device core's jobs after start-up, each from its entry point down to the simulated
    /// devices and the user's database: statistics, macro recording on the keyboard, external and
    /// clipboard actions, the FREE controller, the wireless mouse's battery and the versions.
    /// The started core reacts to what the driver tests do to the devices, so this class is named
    /// to run after them in the collection.
    /// </summary>
    [Collection("Device driver")]
    public class JobsAfterStartupTests
    {
        static BusDriverWrapper Driver { get { return BusDriverWrapper.BusDriverInstance; } }

        static T Take<T>(BlockingCollection<T> q, [CallerLineNumber] int line = 0)
        {
            T item;
            Assert.True(q.TryTake(out item, 10000), "timed out at line " + line);
            return item;
        }

        /// <summary>Plugs or unplugs a device and waits until the core has handled it (it
        /// feeds its mapping again under the one lock the driver layer shares).</summary>
        static uint Plug(string hwid, bool connected)
        {
            bool listed = Enumerable.Range(0, (int)Driver.EnumerateDevices())
                .Any(i => new DeviceHID(Driver.GetHardwareID(Driver.GetDeviceID((uint)i))).Equals(new DeviceHID(hwid)));
            var reloaded = new BlockingCollection<bool>();
            ReloadDeviceListEventHandler onReload = () => reloaded.Add(true);
            BLManager.OnReloadDeviceListEvent += onReload;
            try
            {
                uint id = SimConnect(hwid, connected);
                if (listed != connected)
                    Take(reloaded);
                new MutexLock("test").ExecuteCodeUsingLock(() => { });
                return id;
            }
            finally
            {
                BLManager.OnReloadDeviceListEvent -= onReload;
            }
        }

        /// <summary>Key presses and releases in the order the driver hands them on.</summary>
        static void Keys(uint id, uint page, params uint[] usages)
        {
            int seen = 0;
            MesureKeyEventHandler count = (i, p, u, press, t) => Interlocked.Increment(ref seen);
            Driver.MesureKey += count;
            foreach (uint usage in usages)
            {
                SimKey(id, page, usage, true, 10);
                SimKey(id, page, usage, false, 10);
            }
            Until(() => seen == 2 * usages.Length);
            Driver.MesureKey -= count;
        }

        /// <summary>Edits a copy of the active master profile for one device and activates it;
        /// dispose puts the original back.</summary>
        sealed class ProfileCopy : IDisposable
        {
            readonly Guid original = BLManager.DriverProfile.ID;
            public readonly MasterProfile Copy;

            public ProfileCopy(string physId, Action<Profile> edit)
            {
                Guid device = BLManager.ConnectedDevices.First(d => d.PhysicalID == physId).ID;
                Copy = new MasterProfile(original, device);
                edit(Copy.Profile);
                Assert.True(Copy.CreateCopy());
                Assert.True(Copy.Save());
                Copy.SetActive();
            }

            public void Dispose()
            {
                new MasterProfile(original, BLManager.ConnectedDevices[0].ID).SetActive();
                MasterProfile.Delete(Copy.ID);
            }
        }

        [Fact]
        public void AStatisticsRunCountsTheMeasuredPressesAndIsSaved()
        {
            DeviceCore.Start();
            uint mouse = Id("PID_1311"), d3 = Id("PID_1362");
            var finished = new BlockingCollection<List<StatisticsEvent>>();
            EventHandler<CM.StatisticsFinishedEvent> onFinished = (s, e) => finished.Add(e.StatisticsData);
            BLManager.ComsManager.OnStatisticsFinished += onFinished;
            try
            {
                Statistics.StartStatistics();
                Assert.True(Statistics.CheckIsRecordingState());
                Assert.Equal(1, Get(mouse, "mesure"));
                Keys(mouse, 9, 1, 1, 2);
                Statistics.FinishStatistics();

                var stats = new Statistics { Data = Take(finished) };
                Assert.Equal(0, Get(mouse, "mesure"));
                Assert.Equal(2, stats.GetActivationCount("VID_1038&PID_1311", new[] { 1 }, 9));
                Assert.Equal(3, stats.GetActivationCount("VID_1038&PID_1311", new[] { 1, 2 }, 9));
                Assert.Equal(0, stats.GetActivationCount("VID_1038&PID_1362", new[] { 1 }, 9));

                stats.Save();
                Statistics saved = Statistics.GetAllStatistics().Values.Single(s => s.ID == stats.ID);
                Assert.Equal(new[] { 1, 1, 2 }, saved.Data.Select(e => e.HID).OrderBy(h => h));
                Assert.All(saved.Data, e => Assert.Equal("Mouse Button " + e.HID, e.GenericName));

                // Lifetime counts come from the mouse's own click counters, page 9 only.
                SimSet(d3, "clicks", 1, 4321);
                Assert.Equal(4321, stats.GetD3MLifeActivationCount("VID_1038&PID_1362", new[] { 2, 1 }, 9));
                Assert.Equal(0, stats.GetD3MLifeActivationCount("VID_1038&PID_1362", new[] { 2 }, 7));
            }
            finally
            {
                BLManager.ComsManager.OnStatisticsFinished -= onFinished;
            }
        }

        [Fact]
        public void AStoredStatisticsSessionCountsAsItDidBeforeItWasSaved()
        {
            DeviceCore.Start();
            Guid trigger = Guid.NewGuid();
            var stats = new Statistics { ColectionDate = new DateTime(2001, 1, 1), Data = new List<StatisticsEvent> {
                new StatisticsEvent("Mouse Button 1", 10, "VID_1038&PID_1311", 1, 9, true),
                new StatisticsEvent("Combo", 20, "VID_1038&PID_1311", trigger) } };
            stats.Save();

            Statistics saved = Statistics.GetAllStatistics().Values.Single(s => s.ID == stats.ID);
            Assert.Equal(1, saved.GetActivationCount("VID_1038&PID_1311", new[] { 1 }, 9));
            Assert.Equal(1, saved.GetActivationCount(trigger));
        }

        [Fact]
        public void RecordingOnTheKeyboardStoresTheMacroOnItAndInTheHotkeyTables()
        {
            DeviceCore.Start();
            const string hwid = "USB\\VID_1038&PID_1100&MI_00";
            uint kb = Plug(hwid, true);
            var recorded = new BlockingCollection<CM.UserRecordedActionEventArgs>();
            EventHandler<CM.UserRecordedActionEventArgs> onRecorded = (s, e) => recorded.Add(e);
            int actions = 0;
            BusDriverWrapper.ActionEventEventHandler onAction = code => Interlocked.Increment(ref actions);
            BLManager.ComsManager.OnUserRecordedAction += onRecorded;
            Driver.OnExternalAction += onAction;
            try
            {
                // The profile fed on connect puts the record key and hotkey 2 on the keyboard.
                Until(() => Get(kb, "entry.kind", SimEntryKey(0, 7, 155, true)) == 1
                    && Get(kb, "entry.kind", SimEntryKey(0, 7, 145, true)) == 1);

                // Record armed, then a key that is no hotkey: recording is called off.
                SimKey(kb, 7, 155, true, 0);
                Until(() => actions == 1);
                Assert.Equal(1, Get(kb, "mesure"));
                SimKey(kb, 7, 4, true, 0);
                Until(() => Get(kb, "mesure") == 0);

                SimKey(kb, 7, 155, true, 0);
                Until(() => actions == 2);
                SimKey(kb, 7, 145, true, 0);
                Until(() => actions == 3);
                Keys(kb, 7, 4);
                SimKey(kb, 7, 155, true, 0);

                CM.UserRecordedActionEventArgs e = Take(recorded);
                Assert.Equal(new uint[] { 145, 0 }, new[] { e.Hid, e.Layer });

                HotKey hotkey = BLManager.HotKeys.Single(h => h.Position == 1 && h.Layer == 0);
                Assert.NotEqual(Guid.Empty, hotkey.MacroGUID);
                Assert.Equal("Hotkey 2[1]", hotkey.Action.Name);
                var steps = hotkey.Action.ActionLists.Collection[ActionListCollection.ActionListType.KeyTrigger].ToList();
                Assert.Equal(3, steps.Count);
                Assert.True(steps[0] is KeyboardAction k1 && k1.HidId == 4 && k1.PressKey);
                Assert.IsType<DelayAction>(steps[1]);
                Assert.True(steps[2] is KeyboardAction k2 && k2.HidId == 4 && !k2.PressKey);

                // The keyboard holds the macro under the same Guid.
                SSShiftDeviceFunctionKeyID slot = Driver.EnumerateFunctionKeys(kb)[hotkey.MacroGUID];
                Assert.Equal(new[] { 1, 0 }, new[] { slot.KeyNr, slot.LayerNr });
                Assert.Equal(0, Get(kb, "mesure"));

                // The hotkey now plays the macro.
                SimKey(kb, 7, 145, true, 0);
                Until(() => Get(0, "step.b", (ulong)Get(0, "last") << 32) == 4 && Get(0, "list.len", (ulong)Get(0, "last")) == 3);
            }
            finally
            {
                BLManager.ComsManager.OnUserRecordedAction -= onRecorded;
                Driver.OnExternalAction -= onAction;
                Plug(hwid, false);
            }
        }

        [Fact]
        public void TheKeyboardIsFedWhenAHotkeyHasNoHotspotOnIt()
        {
            DeviceCore.Start();
            const string hwid = "USB\\VID_1038&PID_1100&MI_00";
            // Hotkey 8 drawn as a plain key: hotkey position 7 has no hotspot on the keyboard.
            const string hotkey8 = "update DeviceHotspots set IsHotKey = {0} where Name = 'Hotkey 8'";
            BLManager.DBM.ExecuteNonQuery(string.Format(hotkey8, 0));
            try
            {
                uint kb = Plug(hwid, true);
                Until(() => Get(kb, "entry.kind", SimEntryKey(0, 7, 145, true)) == 1);
            }
            finally
            {
                BLManager.DBM.ExecuteNonQuery(string.Format(hotkey8, 1));
                Plug(hwid, false);
            }
        }

        [Fact]
        public void ExternalAndClipboardActionsOnMouseButtonsReachTheirHandlers()
        {
            DeviceCore.Start();
            var commands = new BlockingCollection<string>();
            var clips = new BlockingCollection<ClipboardAction>();
            OnExternalActionExecuteHandler onCommand = c => commands.Add(c);
            // As the app does: the text goes to the pasteboard, then the paste keys are sent.
            OnClipboardActionExecuteHandler onClip = a => { BLManager.ComsManager.ExecuteClipboardAction(a); clips.Add(a); };
            BLManager.OnExternalActionExecute += onCommand;
            BLManager.OnClipboardActionExecute += onClip;
            Func<ActionAbstract, ProfileAction> action = a =>
            {
                var p = new ProfileAction { Name = a.GetType().Name, State = ActionStateEnum.User, IsFresh = true, IsDirty = true };
                p.ActionLists.press = new ActionList { a };
                p.ActionLists.release = new ActionList();
                return p;
            };
            try
            {
                using (new ProfileCopy("VID_1038&PID_1311", p =>
                {
                    foreach (var m in new[] {
                        Tuple.Create(2, action(new ExternalAction("open -a Calculator", false))),
                        Tuple.Create(3, action(new ClipboardAction(new ActionList(), new ActionList(), "hello", 5, false))) })
                    {
                        p.Actions.Add(m.Item2);
                        Mapping mapping = p.Layers[0].First(x => x.HID.Contains(m.Item1));
                        mapping.Action = m.Item2;
                        mapping.IsDirty = true;
                    }
                }))
                {
                    uint mouse = Id("PID_1311");
                    SimKey(mouse, 9, 2, true, 0);
                    Assert.Equal("open -a Calculator", Take(commands));

                    SimKey(mouse, 9, 3, true, 0);
                    Assert.Equal("hello", Take(clips).Command);
                    // The paste shortcut between two delays, the list the device ran last.
                    ulong list = (ulong)Get(0, "last");
                    var steps = Enumerable.Range(0, (int)Get(0, "list.len", list))
                        .Select(i => Get(0, "step.type", list << 32 | (uint)i) + ":" + Get(0, "step.b", list << 32 | (uint)i));
                    Assert.Equal(new[] { "3:0", "1:227", "1:25", "2:25", "2:227", "3:0" }, steps);
                }
            }
            finally
            {
                BLManager.OnExternalActionExecute -= onCommand;
                BLManager.OnClipboardActionExecute -= onClip;
            }
        }

        [Fact]
        public void AFreePresetRemapsTheProfileAndTheControllerGetsItsSettings()
        {
            DeviceCore.Start();
            using (var copy = new ProfileCopy("VID_1038&PID_1412", p =>
            {
                FREEPresets.RemapByPreset(p, 3);
                Assert.Equal("LeftControl", p.Layers[0][FreeConstants.HS_LeftTrigger, 0].Action.Name);
                Assert.Equal("c", p.Layers[0][FreeConstants.HS_Button1, 0].Action.Name);
            }))
            {
                uint free = Id("PID_1412");
                Until(() => Get(free, "entry.b", SimEntryKey(0, 9, 16, true)) == 0xE0);
                Guid device = BLManager.ConnectedDevices.First(d => d.PhysicalID == "VID_1038&PID_1412").ID;
                var settings = (FREESettings)new MasterProfile(copy.Copy.ID, device).Profile.Settings;
                Assert.Equal(new[] { 2, 1 }, new[] { settings.LeftJoystickType, settings.RightJoystickType });
                Assert.Equal(1, Get(free, "joyenabled"));

                FREESettings.SetSSEModeDirectly(false);
                Assert.Equal(0, Get(free, "joyenabled"));
                FreeDetector.SetMesureMode(true);
                Assert.Equal(1, Get(free, "mesure"));
                FreeDetector.SetMesureMode(false);

                var moves = new BlockingCollection<int[]>();
                MesureFreeEventHandler onMove = (id, x1, y1, x2, y2) => moves.Add(new[] { (int)id, x1, y1, x2, y2 });
                FreeDetector.FreeJoystickMoved += onMove;
                SimFree(free, 3, -4, 5, 6);
                Assert.Equal(new[] { (int)free, 3, -4, 5, 6 }, Take(moves));
                FreeDetector.FreeJoystickMoved -= onMove;
            }
        }

        [Fact]
        public void ATriggerStoredWithoutPluginDataLoadsWithItsProfile()
        {
            DeviceCore.Start();
            // The FREE controller has no plugin, so its triggers are stored without Data.
            using (var copy = new ProfileCopy("VID_1038&PID_1412", p => { }))
            {
                BLManager.DBM.ExecuteNonQuery(
                    "insert into CustomTriggers (id, ProfileID, Name, Data, Action) values (@id, @profileId, 'Combo', null, @action)",
                    new[] {
                        new System.Data.SQLite.SQLiteParameter("@id", Guid.NewGuid()),
                        new System.Data.SQLite.SQLiteParameter("@profileId", copy.Copy.Profile.ID),
                        new System.Data.SQLite.SQLiteParameter("@action", ActionList.Serialize(new ActionList())) });

                Guid device = BLManager.ConnectedDevices.First(d => d.PhysicalID == "VID_1038&PID_1412").ID;
                CustomTrigger trigger = new MasterProfile(copy.Copy.ID, device).Profile.CustomTriggers.Single();
                Assert.Equal("Combo", trigger.Name);
                Assert.Null(trigger.TriggerData);
            }
        }

        [Fact]
        public void TheWirelessMouseBatteryReachesTheCoreAndTheApp()
        {
            DeviceCore.Start();
            const string hwid = "USB\\VID_1038&PID_1332&MI_00";
            uint mouse = Plug(hwid, true);
            var states = new BlockingCollection<uint[]>();
            var changed = new BlockingCollection<bool>();
            EventHandler<RenmeRia.DeviceStateController.BatterStateEventArgs> onState =
                (s, e) => states.Add(new[] { e.ChargingMode, e.BatteryStatus });
            OnWoWWirelessBatteryStateChangedHandler onChanged = () => changed.Add(true);
            RenmeRia.DeviceStateController.Instance.WoWBatteryStateEvent += onState;
            BLManager.WoWWirelessBatteryStateChanged += onChanged;
            try
            {
                SimSet(mouse, "battery", 0, (long)BateryStatusEnum.Power75);
                SimSet(mouse, "charging", 0, (long)BateryChargerModeEnum.ChargerOn);
                // Polled once a second; values from before may come first.
                while (!Take(states).SequenceEqual(new uint[] { 2, 4 }))
                {
                }
                Assert.Equal(BateryStatusEnum.Power75, BLManager.ComsManager.WoWWirelessBatteryStatus);
                Assert.Equal(BateryChargerModeEnum.ChargerOn, BLManager.ComsManager.WoWWirelessBatteryMode);
                Take(changed);
            }
            finally
            {
                RenmeRia.DeviceStateController.Instance.WoWBatteryStateEvent -= onState;
                BLManager.WoWWirelessBatteryStateChanged -= onChanged;
                Plug(hwid, false);
            }
        }

        [Fact]
        public void VersionsAreTheConnectedDevicesFirmware()
        {
            DeviceCore.Start();
            uint d3 = Id("PID_1362"), free = Id("PID_1412");
            try
            {
                SimSet(d3, "firmware", 0, 0x215);
                SimSet(free, "firmware", 0, 7);
                Assert.Equal(0x215, BLManager.ComsManager.GetD3MVersion());
                Assert.Equal("7", BLManager.ComsManager.GetFreeDeviceVersion());
                Assert.Equal(7, BLManager.ComsManager.GetFreeVersion());
                Assert.Equal(0, BLManager.ComsManager.GetSenseiVersion());
                Assert.True(BLManager.IsD3Connected && BLManager.IsFreeConnected && BLManager.ComsManager.BusDriverState);
            }
            finally
            {
                SimSet(d3, "firmware", 0, 1);
                SimSet(free, "firmware", 0, 1);
            }
        }

        [Fact]
        public void UserSettingsAreStoredInTheUsersDatabase()
        {
            DeviceCore.Start();
            string language = UserSettings.Language;
            try
            {
                UserSettings.Language = "de";
                UserSettings.ShowWoWActionWarning = false;
                UserSettings.SetStringValueExt("LastTab", "Statistics");
                Assert.Equal(new[] { "de", "0", "Statistics" },
                    new[] { "Language", "ShowWoWActionWarning", "LastTab" }.Select(UserSettings.GetStringValueExt));
                // The skin flags are only ever set.
                UserSettings.D3SkinAvailable = true;
                UserSettings.D3SkinAvailable = false;
                Assert.True(UserSettings.D3SkinAvailable);
            }
            finally
            {
                UserSettings.Language = language;
                UserSettings.ShowWoWActionWarning = true;
            }
        }
    }
}
