// The plugin contract between the engine, its driver wrapper and the device plugins.
// Only the members the callers use are declared.
using System;
using System.Collections.Generic;
using System.IO;

namespace ISSPlugin
{
    public delegate void OnStatisticsEvent(ISSDetector detector, int timeStamp, int hid, int page, string genericName, string customTriggerName, bool isPress);
    public delegate void OnActionEvent(ISSDetector detector, object trigger, int actionId);

    public delegate void ConnectEventHandler(int ID, bool IsConnect, int DeviceNr);
    public delegate void MesureKeyEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime);
    public delegate void MesureMouseEventHandler(uint ID, int MoveX, int MoveY, int MoveW);
    public delegate void MesureFreeEventHandler(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2);

    public interface ISSPlugin
    {
        ISSDetector GetDetector();
        string GetDriverID();
        int InitializeDriverInstance(string sid, out string error);
        byte[] Serialize(object actions);
        object Deserialize(byte[] bytes);
        string DeviceID { get; set; }
        object DriverInstance { get; set; }
    }

    public interface ISSDetector : IDisposable
    {
        void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, bool isInGameMode);
        void SetStatisticsMode(bool statisticsModeState);
    }

    public interface ISSEditor
    {
    }

    public interface ISSSettingsEditor : ISSEditor
    {
    }

    /// <summary>The driver as the plugins see it.</summary>
    public interface ISSDriverWrapper
    {
        event ConnectEventHandler Connect;
        event MesureKeyEventHandler MesureKey;
        event MesureMouseEventHandler MesureMouse;

        uint EnumerateDevices();
        uint GetDeviceID(uint deviceNr);
        string GetHardwareID(uint deviceID);
        void SetMesureMode(uint deviceID, bool on);

        void SetWOWBackColor(uint deviceID, ushort red, ushort green, ushort blue);
        void SetWOWLightIntensity(uint deviceID, ushort intensity);
        void SetWOWLightPulsation(uint deviceID, ushort pulsation);

        void D3SetParams(uint CpiLed1On, uint CpiLed2Off, uint IllumnationIntensity, uint IllumnationPulsation, uint PollingRate);
        void D3GetParams(out uint CpiLed1On, out uint CpiLed2Off, out uint IllumnationIntensity, out uint IllumnationPulsation, out uint PollingRate);
        void WoWGoldSetParams(uint cpi, uint intensity, uint pulsation, uint polling, bool isInGameMode);
        void WoWGoldGetParams(out uint cpi, out uint intensity, out uint pulsation, out uint polling, out bool isInGameMode);
        void WoWWirelessSetParams(uint cpi1, uint cpi2, uint intensity, uint pulsation, uint polling, uint lift, bool isInGameMode);
        void D3HeadsetSetParams(Dictionary<int, int> mixer, int preamp, int mic, int intensity, int pulsation);
    }

    /// <summary>A MemoryStream that stays open when a wrapping stream closes it.</summary>
    public class NoCloseMS : MemoryStream
    {
        public override void Close()
        {
        }

        public MemoryStream GetMS()
        {
            return this;
        }
    }
}
