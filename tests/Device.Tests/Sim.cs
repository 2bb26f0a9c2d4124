using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using DriverCommunication;
using Xunit;

namespace Device.Tests
{
    /// <summary>
    /// The device stand-in's test hooks (plug devices, press keys, read and set what the driver
    /// stored), the driver id of a connected device, and waiting for what they set off.
    /// </summary>
    static class Sim
    {
        const string Lib = "BelneNorLinkMac.dll";
        [DllImport(Lib)] public static extern uint SimConnect(string hwid, bool connected);
        [DllImport(Lib)] public static extern bool SimGet(uint id, string name, ulong idx, out long val);
        [DllImport(Lib)] public static extern void SimSet(uint id, string name, ulong idx, long val);
        [DllImport(Lib)] public static extern ulong SimEntryKey(uint layer, uint page, uint usage, bool press);
        [DllImport(Lib)] public static extern void SimKey(uint id, uint page, uint usage, bool press, uint clickTime);
        [DllImport(Lib)] public static extern void SimMouse(uint id, int x, int y, int w);
        [DllImport(Lib)] public static extern void SimFree(uint id, int x1, int y1, int x2, int y2);
        [DllImport(Lib)] public static extern void SimHeadset(bool connected);

        /// <summary>What the device holds under that name and index, or -1.</summary>
        public static long Get(uint id, string name, ulong idx = 0)
        {
            long v;
            return SimGet(id, name, idx, out v) ? v : -1;
        }

        /// <summary>Driver id of the first connected device whose hardware id contains pid.</summary>
        public static uint Id(string pid)
        {
            BusDriverWrapper d = BusDriverWrapper.BusDriverInstance;
            for (uint i = 0; i < d.EnumerateDevices(); i++)
                if (d.GetHardwareID(d.GetDeviceID(i)).Contains(pid))
                    return d.GetDeviceID(i);
            throw new Exception(pid + " not connected");
        }

        /// <summary>Waits up to ten seconds for done; the failure names the calling line.</summary>
        public static void Until(Func<bool> done, [CallerLineNumber] int line = 0)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !done(); Thread.Sleep(20))
                Assert.True(DateTime.Now < end, "timed out at line " + line);
        }
    }
}
