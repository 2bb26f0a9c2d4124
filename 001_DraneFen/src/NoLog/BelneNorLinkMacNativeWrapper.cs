/*
 * Declares P/Invoke bindings to the native BelneNorLinkMac.dll for creating and opening a driver,
 * enumerating devices, building action lists and binding them to per-layer key entries, device
 * settings, headset LED and equalizer control, and joystick mapping. Most calls take the 32-bit
 * handle written by CreateDriver, while the D3H calls take the 64-bit handle written by
 * CreateD3HeadsetDriver. Managed delegates reach native code as callbacks through the
 * Set...Callback imports and CallMe. No import sets CharSet or CallingConvention, so StringBuilder
 * buffers cross as ANSI text, delegates as Winapi function pointers, and Boolean and bool values
 * as 4-byte integers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ZaltaLia;


namespace DraneFen.NoLog
{
    public static class BelneNorLinkMacNativeWrapper
    {
        
        /// <summary>
        /// Each callback delegate becomes a native function pointer that stays valid only while the
        /// delegate object is reachable from managed code, so an instance meant to be called later
        /// has to stay referenced by the caller, for instance in a static field, for as long as
        /// native code may call it.
        /// </summary>
        public delegate bool ConnectCallbackFnc(UInt32 ID, bool IsConnect, int Unused);
        public delegate bool RecordKeyCallbackFnc(UInt32 ID, UInt32 UsagePage, UInt32 UsageID, bool IsPress);
        public delegate bool ActionEventCallbackFnc(UInt32 EventCode);
        public delegate bool MesureKeyCallbackFnc(UInt32 ID, UInt32 UsagePage, UInt32 UsageID, bool IsPress, UInt32 ClickTime);
        /// <summary>
        /// Taken by CallMe; with no arguments and no return value it needs no marshalling beyond
        /// the function pointer itself.
        /// </summary>
        public delegate void NotifyFunc();
        /// <summary>
        /// Registered through D3HSetConnectCallback with the 64-bit headset handle, and receives
        /// only a connect flag.
        /// </summary>
        public delegate void D3HeasetConnectCallbackFnc(bool Connect);

        /// <summary>
        /// HID counterpart of EnumerateDevices, GetDeviceName and GetDeviceID; int and Int32 are
        /// the same type, so the two sets take identical argument shapes.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean EnumerateHIDDevices(int param, ref int count);

        /// <summary>
        /// The StringBuilder is marshalled as an ANSI buffer sized by its Capacity and copied back
        /// up to the first null, so bufSize should not exceed that Capacity; for example new
        /// StringBuilder(256) pairs with bufSize 256.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetHIDDeviceName(int param, int index, StringBuilder deviceName, int bufSize);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetHIDDeviceID(int handle, int index, ref uint ID);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void CallMe(NotifyFunc func);

        /// <summary>
        /// Writes a 32-bit handle into addr; ReleaseDriver and the Int32 driver_handle parameters
        /// have the same 32-bit width, unlike the 64-bit headset handle.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void CreateDriver(ref int addr);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void ReleaseDriver(int addr);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean Open(Int32 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean EnumerateDevices(Int32 param, ref Int32 count);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetDeviceName(Int32 param, Int32 index, StringBuilder deviceName, Int32 bufSize);

        /// <summary>
        /// Writes a UInt32 ID for the given index; the per-device calls below are keyed by such a
        /// UInt32 ID rather than by an index.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetDeviceID(Int32 handle, Int32 index, ref UInt32 ID);

        /// <summary>
        /// Same buffer rule as GetHIDDeviceName, with len in the role of bufSize.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetHardwareID(Int32 handle, UInt32 ID, StringBuilder hardID, Int32 len);

        /// <summary>
        /// The registered delegate is a ConnectCallbackFnc, so the lifetime rule on that delegate
        /// applies.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void SetConnectCallbackFnc(Int32 handle, ConnectCallbackFnc fnc);

        /// <summary>
        /// Returns nothing, so unlike Open no success flag comes back.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void Close(Int32 driver_handle);

        /// <summary>
        /// None of the ActionListAdd calls takes a list handle, only the driver handle; the only
        /// UInt32 Handle written back in this API is the one from ActionListClose, which has the
        /// type of the Handle parameter of ActionListExecute, ActionListDelete and SetDeviceEntry.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListCreate(Int32 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddPress(Int32 driver_handle, UInt32 UsagePage, UInt32 UsageID, Boolean LinkWithNext);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddRelease(Int32 driver_handle, UInt32 UsagePage, UInt32 UsageID, Boolean LinkWithNext);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListClose(Int32 driver_handle, ref UInt32 Handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListDelete(Int32 driver_handle, UInt32 Handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListExecute(Int32 driver_handle, UInt32 Handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddDelay(Int32 driver_handle, UInt32 Delay);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddEvent(Int32 driver_handle, UInt32 EventCode, Boolean LinkWithNext);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddRepeat(Int32 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddStopRepeat(Int32 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddSpecial(Int32 driver_handle, UInt32 SpecialID, UInt32 ValueA, UInt32 ValueB);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListReset(Int32 driver_handle);

        /// <summary>
        /// MoveValue is the only signed argument among the ActionListAdd calls.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ActionListAddMouseMovment(Int32 driver_handle, UInt32 MoveAxis, Int32 MoveValue, Boolean LinkWithNext);

        /// <summary>
        /// The entry calls share the key ID, Layer, UsagePage, UsageID and IsPress, which
        /// ClearDeviceEntry also takes; the four Set variants differ only in the target: an
        /// action-list Handle, a target usage, a layer, or a layer plus LED bitmaps.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetDeviceEntry(Int32 driver_handle, UInt32 ID, UInt32 Layer, UInt32 UsagePage, UInt32 UsageID, Boolean IsPress, UInt32 Handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetDeviceEntryDirect(Int32 driver_handle, UInt32 ID, UInt32 Layer, UInt32 UsagePage, UInt32 UsageID, Boolean IsPress, UInt32 TargetUsagePage, UInt32 TargetUsageID, Boolean TargetIsPress);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetDeviceEntrySetLayer(Int32 driver_handle, UInt32 ID, UInt32 Layer, UInt32 UsagePage, UInt32 UsageID, Boolean IsPress, UInt32 TargetLayer);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetDeviceEntrySetLayerWithLed(Int32 driver_handle, UInt32 ID, UInt32 Layer, UInt32 UsagePage, UInt32 UsageID, Boolean IsPress, UInt32 TargetLayer, UInt32 LedBitmapOn, UInt32 LedBitmapOff);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ClearDeviceEntry(Int32 driver_handle, UInt32 ID, UInt32 Layer, UInt32 UsagePage, UInt32 UsageID, Boolean IsPress);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetRecordMode(Int32 driver_handle, UInt32 ID, Boolean IsRecordMode);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetMesureMode(Int32 driver_handle, UInt32 ID, Boolean IsOn);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetCurrentLayer(Int32 driver_handle, UInt32 ID, ref UInt32 Layer);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetCurrentLayer(Int32 driver_handle, UInt32 ID, UInt32 Layer);

        /// <summary>
        /// Callback registration takes only the driver handle, while SetRecordMode and
        /// SetMesureMode switch modes per device ID; the record and measure callbacks carry that ID
        /// as their first argument.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void SetRecordKeyCallbackFnc(Int32 driver_handle, RecordKeyCallbackFnc fnc);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void SetMesureKeyCallbackFnc(Int32 driver_handle, MesureKeyCallbackFnc fnc);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void SetActionEventCallbackFnc(Int32 driver_handle, ActionEventCallbackFnc fnc);

        /// <summary>
        /// The root device ID comes back as 64 bits, wider than the UInt32 device IDs used
        /// elsewhere.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetRootDeviceID(Int32 driver_handle, UInt32 ID, ref UInt64 RootDeviceID);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetHIDDeviceType(Int32 driver_handle, UInt32 indexPosition, ref UInt32 type);

        /// <summary>
        /// Fills nine outputs in the order listed, through pointers into the caller's variables, so
        /// each must be a separate variable passed with ref.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DiabloGetDeviceParameters(Int32 driver_handle, UInt32 ID, ref UInt32 PoolingRate, ref UInt32 CurrentResolution, ref UInt32 ResolutionLevel1, ref UInt32 ResolutionLevel2,
                                                                 ref UInt32 Led1PulsationMode, ref UInt32 Led1Brightness,
                                                                 ref UInt32 LiftDistance, ref UInt32 LeftClickCount, ref UInt32 RightClickCount);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean KKDResetDevice(Int32 driver_handle, UInt32 ID);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDFirmwareVersion(Int32 driver_handle, UInt32 ID, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDModelNumber(Int32 driver_handle, UInt32 ID, ref UInt32 pVal);

        /// <summary>
        /// Resolution is read and written per Level, while get/put_KKDResolutionLevel handle a
        /// single value with no level argument.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDMouseResolution(Int32 driver_handle, UInt32 ID, UInt32 Level, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_KKDMouseResolution(Int32 driver_handle, UInt32 ID, UInt32 Level, UInt32 newVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDUsbPoolingRate(Int32 driver_handle, UInt32 ID, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_KKDUsbPoolingRate(Int32 driver_handle, UInt32 ID, UInt32 newVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDLedBrightness(Int32 driver_handle, UInt32 ID, UInt32 Index, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_KKDLedBrightness(Int32 driver_handle, UInt32 ID, UInt32 Index, UInt32 newVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDResolutionLevel(Int32 driver_handle, UInt32 ID, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_KKDResolutionLevel(Int32 driver_handle, UInt32 ID, UInt32 newVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean KKDSaveProfileSetting(Int32 driver_handle, UInt32 ID);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_DiabloLedPulsationSpeed(Int32 driver_handle, UInt32 ID, UInt32 Index, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_DiabloLedPulsationSpeed(Int32 driver_handle, UInt32 ID, UInt32 Index, UInt32 newVal);

        /// <summary>
        /// Takes the same arguments as put_DiabloLedPulsationSpeed plus an errorCode written back;
        /// get_KKDFirmwareVersion2 adds usbError the same way.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_DiabloLedPulsationSpeed2(Int32 driver_handle, UInt32 ID, UInt32 Index, UInt32 newVal, ref UInt32 errorCode);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DiabloSaveClickTrackingCount(Int32 driver_handle, UInt32 ID);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_DiabloMouseLiftoffDistance(Int32 driver_handle, UInt32 ID, ref UInt32 pVal);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean put_DiabloMouseLiftoffDistance(Int32 driver_handle, UInt32 ID, UInt32 newVal);

        /// <summary>
        /// DiabloMapButton and DiabloClearMappingTable take no device ID; only
        /// DiabloWriteMappingTable names the target ID.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DiabloMapButton(Int32 driver_handle, UInt32 ButtonIndex, UInt32 FunctionID, UInt32 KeyCode1, UInt32 KeyCode2);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DiabloClearMappingTable(Int32 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DiabloWriteMappingTable(Int32 driver_handle, UInt32 ID);

        #region D3Headset

        /// <summary>
        /// Binds the same export as the Int64 overload below; IntPtr is 4 bytes in a 32-bit process
        /// and 8 in a 64-bit one, while Int64 and the value CreateD3HeadsetDriver writes are always
        /// 8.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void ReleaseD3HeadsetDriver(IntPtr addr);

        /// <summary>
        /// Every D3H call takes the 64-bit headset handle, and only D3HSetLedBlinkingDelay also
        /// takes a device ID.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HOpen(Int64 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void D3HClose(Int64 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HSetLedBlinkingDelay(Int64 driver_handle, UInt32 ID, UInt32 Delay, UInt32 DutyCyclePercent);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HSetLedColor(Int64 driver_handle, UInt32 Red, UInt32 Green, UInt32 Blue);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HSetLedMode(Int64 driver_handle, Boolean IsShowAudio);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HSendEqualizerToDevice(Int64 driver_handle);

        /// <summary>
        /// Sits in the headset region but takes the 32-bit driver handle and a device ID; Mode
        /// crosses as an int, 1, 2 or 16 for the defined KKDModes values.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean KKDSetMode(Int32 driver_handle, UInt32 ID, KKDModes Mode);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HSetEqualizer(Int64 driver_handle, UInt32 BandIndex, UInt32 Frequency, Int32 Power);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HResetEqualizer(Int64 driver_handle);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void D3HSetConnectCallback(Int64 driver_handle, D3HeasetConnectCallbackFnc fnc);

        /// <summary>
        /// FadeMode crosses as an int from 0 to 4 for the defined values.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HSetLedFadeMode(Int64 driver_handle, FadeModes FadeMode);






        /// <summary>
        /// The headset driver handle is written as a 64-bit value, and the D3H calls take it as an
        /// Int64 handle.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void CreateD3HeadsetDriver(ref long driver_handle);

        /// <summary>
        /// Pairs with CreateD3HeadsetDriver, whose long output it takes unchanged.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern void ReleaseD3HeadsetDriver(Int64 driver_handle);

        /// <summary>
        /// The version comes back as a UInt32 here, while GetFreeControllerFirmwareVersion fills a
        /// string buffer.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean D3HGetFirmwareVersion(Int64 driver_handle, ref UInt32 version);
        #endregion


        /// <summary>
        /// Like ClearPipeStall and get_KKDFirmwareVersion2, reports a separate error value through
        /// a ref argument besides the Boolean result.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ResumeUSBDevice(Int32 driver_handle, UInt32 ID, ref UInt32 ErrorCode);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DiabloGetDeviceParametersEx(Int32 driver_handle, UInt32 ID, ref UInt32 MClickCount, ref UInt32 Button4tClickCount, ref UInt32 Button5ClickCount, ref UInt32 M1ClickCount, ref UInt32 M2ClickCount);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetInterfaceID(Int32 driver_handle, UInt32 ID, ref UInt32 InterfaceID);

        /// <summary>
        /// Two status values come back through pointers; PollRFStatus has the same shape.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean PollChargerStatus(Int32 driver_handle, UInt32 ID, ref UInt32 charggingMode, ref UInt32 batteryStatus);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean get_KKDFirmwareVersion2(Int32 driver_handle, UInt32 ID, ref UInt32 pVal, ref UInt32 usbError);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ClearPipeStall(Int32 driver_handle, UInt32 ID, ref UInt32 usbError);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetNullMapping(Int32 driver_handle, UInt32 ID);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetListenMode(Int32 driver_handle, UInt32 ID, Boolean setMode);
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean PollRFStatus(Int32 driver_handle, UInt32 ID, ref UInt32 mode, ref UInt32 status);


        // JOYSTICK MAPPING
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetJoystickEntryMouseMovement(Int32 driver_handle, UInt32 ID, JoystickAxe axe, Int32 value, Int32 speedX, Int32 speedY, Int32 speedW);

        /// <summary>
        /// The managed name differs from the export only in case; EntryPoint makes the binding use
        /// the exact native name RegisterHotspot.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll", EntryPoint = "RegisterHotspot")]
        public static extern Boolean RegisterHotSpot(Int32 driver_handle, UInt32 ID, JoystickIndex index, Int32 x, Int32 y, UInt32 usageId);

        /// <summary>
        /// Rectangle bounds; the DefineDeadzone method below uses a radius instead.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetDeadZone(Int32 driver_handle, UInt32 ID, JoystickIndex index, Int32 left, Int32 top, Int32 bottom, Int32 right);

        /// <summary>
        /// Clears by device ID alone, whereas ClearJoystick2D also takes a JoystickIndex.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ClearHotspots(Int32 driver_handle, UInt32 ID);

        /// <summary>
        /// Radius form of the dead zone, with JoystickIndex marshalled as an int, 0 or 1.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean DefineDeadzone(Int32 driver_handle, UInt32 ID, JoystickIndex Joystick, Int32 Radius);

        /// <summary>
        /// Same as SetJoystickEntryMouseMovement without the value argument.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetJoystick2DEntryMouseMovement(Int32 driver_handle, UInt32 ID, JoystickAxe axe, Int32 speedX, Int32 speedY, Int32 speedW);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean ClearJoystick2D(Int32 driver_handle, UInt32 ID, JoystickIndex Joystick);


        /// <summary>
        /// Exposed as EnableFree, but EntryPoint binds it to the native export EnableJoystick.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll", EntryPoint = "EnableJoystick")]
        public static extern Boolean EnableFree(Int32 driver_handle, UInt32 ID, Boolean IsEnabled);

        /// <summary>
        /// The two-dimensional array is passed as one contiguous row-major block of 4-byte
        /// MouseSpeedDef elements, so rows and cols must match its dimensions; for a [2,3] array,
        /// rows 2 and cols 3 give 6 elements in 24 bytes, and element [1,0] sits at flat index
        /// 1*3+0 = 3.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean SetJoystick2DMouseMovementArray(Int32 driver_handle, UInt32 ID, JoystickIndex Joystick, Int32 rows, Int32 cols, MouseSpeedDef[,] pArray);


        [DllImport("BelneNorLinkMac.dll")]
        public static extern void SetMesureMouseCallbackFnc(Int32 driver_handle, MesureMouseCallbackFnc fnc);
        /// <summary>
        /// Returns void, unlike the bool-returning key, event and connect callbacks.
        /// </summary>
        public delegate void MesureMouseCallbackFnc(UInt32 ID, Int32 MoveX, Int32 MoveY, Int32 MoveW);

        [DllImport("BelneNorLinkMac.dll")]
        public static extern void SetMesureFreeCallbackFnc(Int32 driver_handle, MesureFreeCallbackFnc fnc);
        public delegate void MesureFreeCallbackFnc(UInt32 ID, Int32 MoveX1, Int32 MoveY1, Int32 MoveX2, Int32 MoveY2);

        /// <summary>
        /// No size is passed, so the StringBuilder must be created with enough Capacity before the
        /// call; the native side gets only a buffer of that size.
        /// </summary>
        [DllImport("BelneNorLinkMac.dll")]
        public static extern Boolean GetFreeControllerFirmwareVersion(Int32 driver_handle, UInt32 ID, StringBuilder buffer);
    }
}
