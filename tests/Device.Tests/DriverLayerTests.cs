using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DriverCommunication;
using Xunit;
using static Device.Tests.Sim;

namespace Device.Tests
{
    /// <summary>
    /// The driver layer (004) over the bus driver (001) down to the native device stand-in,
    /// whose test hooks plug devices in, press keys and read back what the driver stored.
    /// </summary>
    [Collection("Device driver")]
    public class DriverLayerTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        static BusDriverWrapper Driver
        {
            get
            {
                Assert.True(BusDriverWrapper.InitializeBusDriver());
                return BusDriverWrapper.BusDriverInstance;
            }
        }

        [Fact]
        public void ActionListReachesDeviceAndRunsFromItsKeyEntry()
        {
            var d = Driver;
            uint dev = Id("PID_1362");
            var actions = new BlockingCollection<uint>();
            BusDriverWrapper.ActionEventEventHandler onAction = code => actions.Add(code);
            d.OnExternalAction += onAction;
            try
            {
                d.ActionListCreate();
                d.ActionListAddPress(7, 0x04, true);
                d.ActionListAddDelay(20);
                d.ActionListAddRelease(7, 0x04, false);
                d.ActionListAddMouseMovment(2, -3.0, false);
                d.ActionListAddEvent(42, false);
                uint list = d.ActionListClose();
                d.ClearDeviceEntry(dev, 0, 7, 0x1e, true);
                d.SetDeviceEntry(dev, 0, 7, 0x1e, true, list);

                Assert.Equal(5, Get(0, "list.len", list));
                ulong step = (ulong)list << 32;
                Assert.Equal(new long[] { 1, 7, 0x04 }, new[] { Get(0, "step.type", step), Get(0, "step.a", step), Get(0, "step.b", step) });
                Assert.Equal(20, Get(0, "step.a", step + 1));
                Assert.Equal(-3, Get(0, "step.b", step + 3));
                ulong key = SimEntryKey(0, 7, 0x1e, true);
                Assert.Equal(1, Get(dev, "entry.kind", key));
                Assert.Equal(list, (uint)Get(dev, "entry.a", key));

                SimKey(dev, 7, 0x1e, true, 0);
                uint code;
                Assert.True(actions.TryTake(out code, Wait));
                Assert.Equal(42u, code);
            }
            finally
            {
                d.OnExternalAction -= onAction;
            }
        }

        [Fact]
        public void KeyLinkAndLayerChangeKeyAreWhatTheDeviceHolds()
        {
            var d = Driver;
            uint dev = SimConnect("USB\\VID_1038&PID_1100&MI_00", true);
            d.SetDeviceEntryDirect(dev, 0, 7, 0x05, true, 7, 0x06, true);
            d.SetDeviceEntryDirect(dev, 0, 7, 0x05, false, 7, 0x06, false);
            d.SetKeyLink(dev, 0, 7, 0x07, 0x05);
            foreach (bool press in new[] { true, false })
            {
                Assert.Equal(2, Get(dev, "entry.kind", SimEntryKey(0, 7, 0x07, press)));
                Assert.Equal(0x06, Get(dev, "entry.b", SimEntryKey(0, 7, 0x07, press)));
            }

            d.ClearDeviceEntry(dev, 0, 7, 0x05, false);
            d.SetKeyLink(dev, 0, 7, 0x08, 0x05);
            Assert.Equal(0, Get(dev, "entry.kind", SimEntryKey(0, 7, 0x05, false)));
            long unset;
            Assert.False(SimGet(dev, "entry.kind", SimEntryKey(0, 7, 0x08, false), out unset));

            d.SetLayerAndLed(dev, 0, 0, 0);
            d.SetLayerChangeKey(dev, 0, 7, 0x90, true, 2, true, 1u << 5, 1u << 7);
            Assert.Equal(4, Get(dev, "entry.kind", SimEntryKey(0, 7, 0x90, true)));
            SimKey(dev, 7, 0x90, true, 0);
            Assert.Equal(2u, d.GetCurrentLayer(dev));
            d.SetLayerAndLed(dev, 0, 1u << 3, 0);
            Assert.Equal(0u, d.GetCurrentLayer(dev));
            Assert.True(d.GetLedState(dev, 3));
        }

        [Fact]
        public void HeadsetAndWirelessMouseChangesArriveAsTheirEvents()
        {
            var d = Driver;
            Assert.Equal(BusDriverWrapper.HeadsetTypeEnum.FrosT, d.ConnectedHeadsetType);
            var changes = new BlockingCollection<string>();
            BusDriverWrapper.NonIDDeviceStateChange onHeadset = (sid, o, n) => changes.Add(sid + " " + o + ">" + n);
            EventHandler<BusDriverWrapper.WirelessDeviceStateChangeArgs> onWireless =
                (s, e) => changes.Add(e.DeviceID + " " + e.NewState);
            d.OnNonIDDeviceStateChange += onHeadset;
            d.WirelessDeviceStateChange += onWireless;
            try
            {
                SimHeadset(false);
                string change;
                Assert.True(changes.TryTake(out change, Wait));
                Assert.Equal("VID_1038&PID_8888 True>False", change);
                Assert.Equal(0, d.GetD3HeadsetFWVersion());
                SimHeadset(true);
                Assert.True(changes.TryTake(out change, Wait));
                Assert.Equal("VID_1038&PID_8888 False>True", change);

                uint mouse = SimConnect("USB\\VID_1038&PID_1332&MI_00", true);
                SimSet(mouse, "rfstatus", 0, 1);
                Assert.Equal(BusDriverWrapper.WirelessDeviceState.Connected, d.GetWirelessDeviceState(mouse));
                SimSet(mouse, "rfstatus", 0, 0);
                int mode = -1, status = -1;
                d.WoWWirelessGetWirelessParams(ref mode, ref status);
                Assert.Equal(0, status);
                Assert.True(changes.TryTake(out change, Wait));
                Assert.Equal(mouse + " Disconnected", change);
                SimConnect("USB\\VID_1038&PID_1332&MI_00", false);
            }
            finally
            {
                d.OnNonIDDeviceStateChange -= onHeadset;
                d.WirelessDeviceStateChange -= onWireless;
            }
        }

        [Fact]
        public void HIDNamesCoverKeyboardConsumerAndMousePagesOnly()
        {
            Assert.Equal("KEY_A", HardcodedHIDNames.GetName(new KeyIdentified(HardcodedHIDNames.KeyboardPage, 0x04)));
            Assert.Equal("Mute", HardcodedHIDNames.GetName(new KeyIdentified(0x0C, 0xE2)));
            Assert.Equal("Mouse Button 2", HardcodedHIDNames.GetName(new KeyIdentified(9, 2)));
            Assert.Throws<KeyNotFoundException>(() => HardcodedHIDNames.GetName(new KeyIdentified(7, 0x03)));
            Assert.Throws<KeyNotFoundException>(() => HardcodedHIDNames.GetName(new KeyIdentified(9, 8)));
        }
    }
}
