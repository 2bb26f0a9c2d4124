/*
 * Event handler signatures for driver notifications: actions, burn progress, connection, keyboard
 * input, key and mouse measurement, key recording and keysets, plus a headset connect event.
 */
namespace DraneFen
{
    public delegate void _IBusDriverEvents_ActionEventEventHandler(uint EventCode);

    public delegate void _IBusDriverEvents_BurnProgressEventHandler(uint Percent, uint Status);

    public delegate void _IBusDriverEvents_ConnectEventHandler(int ID, bool IsConnect, int Device);

    public delegate void _IBusDriverEvents_HIDKeyboardEventHandler(uint Index, uint MakeCode, uint Flags, uint VKey, uint WindowMessage, uint ExtraInfo);

    public delegate void _IBusDriverEvents_MesureFreeKeyEventHandler(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2);

    public delegate void _IBusDriverEvents_MesureKeyEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime);

    /// <summary>
    /// Same parameter list as the wrapper's MesureMouseCallbackFnc.
    /// </summary>
    public delegate void _IBusDriverEvents_MesureMouseEventHandler(uint ID, int MoveX, int MoveY, int MoveW);

    public delegate void _IBusDriverEvents_RecordKeyEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress);

    public delegate void _IBusDriverEvents_ZBoardKeysetEventHandler(uint ID, uint KeysetID, bool IsCoverInstalled);

    /// <summary>
    /// Carries a device count and an ID string, unlike the wrapper's D3HeasetConnectCallbackFnc,
    /// which receives only a bool.
    /// </summary>
    public delegate void _ID3HeadsetEvents_ConnectEventHandler(uint DevicesNumber, string DeviceID);
}
