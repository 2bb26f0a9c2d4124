/*
 * Wraps one native driver handle: it creates and opens the handle, passes it to every
 * configuration, query and action-list call, enumerates devices, and turns native callbacks into
 * .NET events. Each static Fire* callback reaches the object through the static Instance, builds
 * an event-info object and queues it on the dispatcher for that kind of event. The dispatcher
 * calls the matching Forward* method, which raises the public event while holding the shared
 * static _mutexLock. Open must succeed before the other calls mean anything, because they all pass
 * driver_handle. Enumeration numbers map to device IDs through nrToId, hardware IDs are cached in
 * hwIDCache, and connect events are filtered per hardware ID through driverStates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZaltaLia;
using Utilities;

namespace DraneFen
{
    /// <summary>
    /// Dispose only calls Destroy, so disposing closes and releases the native handle if one is
    /// open.
    /// </summary>
    public class BusDriver : IDisposable
    {
        /// <summary>
        /// Set by the constructor. The static native callbacks read it to reach the dispatchers and
        /// events. Nothing in this class clears it, so it stays set after Destroy.
        /// </summary>
        public static BusDriver Instance;

        /// <summary>
        /// Carries one connect or disconnect callback to ConnectForward. The id is stored as int
        /// because FireConnectEventHandler casts the native uint, and ConnectForward casts it back
        /// to uint for the hardware ID lookup.
        /// </summary>
        public class ConnectEventInfo
        {
            public ConnectEventInfo(int id, bool isConnect, int device)
            {
                this.id = id;
                this.isConnect = isConnect;
                this.device = device;
            }

            private int id;

            private bool isConnect;
            private int device;

            public int Device
            {
                get { return device; }
            }

            public int Id
            {
                get { return id; }
            }

            public bool IsConnect
            {
                get { return isConnect; }
            }
        }

        /// <summary>
        /// Carries the event code from FireActionEventEventHandler to ForwardActionEvent.
        /// </summary>
        public class ActionEventInfo
        {
            public ActionEventInfo(uint eventCode)
            {
                this.eventCode = eventCode;
            }

            private uint eventCode;

            public uint EventCode
            {
                get { return eventCode; }
            }
        }

        /// <summary>
        /// Holds two coordinate pairs from FireMesureFreeEventHandler. Unlike the other event-info
        /// types its properties have public setters.
        /// </summary>
        public class MesureFreeEventInfo
        {
            public MesureFreeEventInfo(uint id, int x1, int y1, int x2, int y2)
            {
                ID = id;
                X1 = x1;
                Y1 = y1;
                X2 = x2;
                Y2 = y2;
            }

            public uint ID { get; set; }

            public int X1 { get; set; }

            public int Y1 { get; set; }

            public int X2 { get; set; }

            public int Y2 { get; set; }
        }

        /// <summary>
        /// Holds the X, Y and W movement values queued by FireMesureMouseEventHandler and passed
        /// unchanged to MesureMouse.
        /// </summary>
        public class MesureMouseEventInfo
        {
            public MesureMouseEventInfo(uint id, int x, int y, int w)
            {
                ID = id;
                X = x;
                Y = y;
                W = w;
            }

            public uint ID { get; set; }

            public int X { get; set; }

            public int Y { get; set; }

            public int W { get; set; }
        }

        /// <summary>
        /// Holds the key data of one record callback. It is read only, and
        /// ForwardRecordKeyEventHandler passes its four values to RecordKey in this order.
        /// </summary>
        public class RecordEventInfo
        {
            public RecordEventInfo(uint id, uint usagePage, uint usageID, bool isPress)
            {
                this.id = id;
                this.usagePage = usagePage;
                this.usageID = usageID;
                this.isPress = isPress;
            }

            private uint id;

            private uint usagePage;

            private uint usageID;

            private bool isPress;

            public uint Id
            {
                get { return id; }
            }

            public uint UsagePage
            {
                get { return usagePage; }
            }

            public uint UsageID
            {
                get { return usageID; }
            }

            public bool IsPress
            {
                get { return isPress; }
            }
        }

        /// <summary>
        /// The same key data as RecordEventInfo plus ClickTime, which ForwardMeasureKeyEvent passes
        /// to MesureKey as the last argument.
        /// </summary>
        public class MeasureEventInfo
        {
            public MeasureEventInfo(uint id, uint usagePage, uint usageID, bool isPress, uint clickTime)
            {
                this.id = id;
                this.usagePage = usagePage;
                this.usageID = usageID;
                this.isPress = isPress;
                this.clickTime = clickTime;
            }

            private uint id;

            private uint usagePage;

            private uint usageID;

            private bool isPress;

            private uint clickTime;

            public uint ClickTime
            {
                get { return clickTime; }
            }

            public uint Id
            {
                get { return id; }
            }

            public uint UsagePage
            {
                get { return usagePage; }
            }

            public uint UsageID
            {
                get { return usageID; }
            }

            public bool IsPress
            {
                get { return isPress; }
            }
        }

        /// <summary>
        /// The Instance check comes first, so a second construction throws before it touches the
        /// existing instance or its dispatchers. Instance is assigned before the dispatchers are
        /// created, and the callbacks that Open registers later use both. Each dispatcher is bound
        /// to one Forward* method. Only the connect dispatcher gets the extra 5000 argument, whose
        /// meaning lies in EventDispatcher.
        /// </summary>
        public BusDriver()
        {
            if (Instance != null)
            {
                throw new Exception("Multiple instances detected");
            }

            BusDriver.Instance = this;

            connectDispatcher = new EventDispatcher<ConnectEventInfo>(ConnectForward, 5000);
            recordDispatcher = new EventDispatcher<RecordEventInfo>(ForwardRecordKeyEventHandler);
            measureDispatcher = new EventDispatcher<MeasureEventInfo>(ForwardMeasureKeyEvent);
            actionDispatcher = new EventDispatcher<ActionEventInfo>(ForwardActionEvent);
            mesureFreeDispatcher = new EventDispatcher<MesureFreeEventInfo>(ForwardMesureFreeEvent);
            mesureMouseDispatcher = new EventDispatcher<MesureMouseEventInfo>(ForwardMesureMouseEvent);
        }

        /// <summary>
        /// Zero means no open driver. Open sets it and Destroy resets it to zero, and every wrapper
        /// method passes it unchanged to the native wrapper.
        /// </summary>
        int driver_handle;

        public void SetJoystick2DMouseMovementArray(uint deviceID, ZaltaLia.JoystickIndex joystick, ZaltaLia.MouseSpeedDef[,] mouseTable)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetJoystick2DMouseMovementArray(driver_handle, deviceID,
                joystick, mouseTable);
        }

        public void put_DiabloMouseLiftoffDistance(uint id, uint lift)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloMouseLiftoffDistance(driver_handle, id, lift);
        }

        public void SetNullMapping(uint deviceID)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetNullMapping(driver_handle, deviceID);
        }

        public void SetListenMode(uint deviceID, bool isInGameMode)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetListenMode(driver_handle, deviceID, isInGameMode);
        }

        /// <summary>
        /// C# needs each out parameter assigned before it can be passed by ref. Zeroing them first
        /// also means that any value the native call does not write reads as 0.
        /// </summary>
        public void DiabloGetDeviceParametersEx(uint deviceID, out uint button3L, out uint button4L, out uint button5L,
            out uint button6L, out uint button7L)
        {
            button3L = 0;
            button4L = 0;
            button5L = 0;
            button6L = 0;
            button7L = 0;

            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.DiabloGetDeviceParametersEx(driver_handle, deviceID,
                ref button3L, ref button4L, ref button5L, ref button6L, ref button7L);
        }

        /// <summary>
        /// The lambda captures rez, so every attempt made by ThreadUtils.Retry writes into the same
        /// local. The method returns rez only when Retry reports success and 0 otherwise, so a
        /// failure and a reported version of 0 look the same to callers.
        /// </summary>
        public uint get_KKDFirmwareVersion(uint deviceID)
        {
            uint rez = 0;
            if (ThreadUtils.Retry(5, 2000, 1000,
                    () => DraneFen.WithLog.BelneNorLinkMacNativeWrapper.get_KKDFirmwareVersion(driver_handle, deviceID,
                        ref rez)))
            {
                return rez;
            }

            return 0;
        }


        /// <summary>
        /// The setter replaces the handle without going through Open. Open throws if the handle is
        /// already nonzero, and Destroy only closes a nonzero handle.
        /// </summary>
        public int DriverHandle
        {
            get { return driver_handle; }
            set { this.driver_handle = value; }
        }


        public void KKDSaveProfileSetting(uint deviceID)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.KKDSaveProfileSetting(driver_handle, deviceID);
        }

        public void KKDSetMode(uint deviceID, KKDModes mode)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.KKDSetMode(driver_handle, deviceID, mode);
        }

        public void set_KKDUsbPoolingRate(uint id, uint pollingRate)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDUsbPoolingRate(driver_handle, id, pollingRate);
        }

        public uint get_KKDUsbPoolingRate(uint id)
        {
            uint rez = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.get_KKDUsbPoolingRate(driver_handle, id, ref rez);
            return rez;
        }

        /// <summary>
        /// The cast runs in an unchecked context by default, so a negative level wraps around. For
        /// example, -1 is sent as 4294967295.
        /// </summary>
        public void set_KKDMouseResolution(uint id, int level, uint resolution)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(
                driver_handle, id, (uint)level, resolution);
        }

        /// <summary>
        /// The same cast applies to index: a negative index wraps to a large uint value.
        /// </summary>
        public void set_KKDLedBrightness(uint id, int index, uint illumnationIntensity)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(
                driver_handle, id, (uint)index, illumnationIntensity);
        }

        public void set_DiabloLedPulsationSpeed(uint id, uint index, uint illumnationPulsation)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(
                driver_handle, id, index, illumnationPulsation);
        }

        /// <summary>
        /// Adds one to falseCount for each false call result. The two SetParams methods below turn
        /// that count into their three-valued result.
        /// </summary>
        public void Check(ref bool rez, ref int falseCount, bool callResult)
        {
            if (callResult == false) falseCount++;
        }

        /// <summary>
        /// Makes ten native calls in a fixed order: listen mode; then pulsation speed, brightness
        /// and resolution for slot 1 (CpiLed1On) and for slot 2 (CpiLed2Off); then liftoff distance
        /// and polling rate; and last the profile save. The calls are spaced by 10 ms sleeps, with
        /// 100 ms before and after the save. A failed call does not stop the sequence. The result
        /// counts failures: none gives true, 1 to 9 give false, all ten give null.
        /// </summary>
        public bool? WoWWSetParamsMacAndCheck(uint id, uint CpiLed1On, uint CpiLed2Off, uint IllumnationIntensity, uint IllumnationPulsation,
    uint PollingRate, uint lift, bool inGameMode)
        {
            var rez = true;
            var falseCount = 0;

            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetListenMode(driver_handle, id, inGameMode));
            Thread.Sleep(10);

            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(driver_handle, id, 1, IllumnationPulsation));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(driver_handle, id, 1, IllumnationIntensity));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(driver_handle, id, 1, CpiLed1On));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(driver_handle, id, 2, IllumnationPulsation));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(driver_handle, id, 2, IllumnationIntensity));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(driver_handle, id, 2, CpiLed2Off));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloMouseLiftoffDistance(driver_handle, id, lift));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDUsbPoolingRate(driver_handle, id, PollingRate));
            Thread.Sleep(100);

            Check(ref rez, ref falseCount,
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.KKDSaveProfileSetting(driver_handle, id));

            Thread.Sleep(100);

            // The threshold of 10 equals the number of Check calls above, so null means every call
            // failed. For example, 3 failures return false.
            if (falseCount >= 10) return null;
            if (falseCount > 0) return false;
            return true;
        }
        /// <summary>
        /// The same sequence as WoWWSetParamsMacAndCheck but without listen mode and liftoff
        /// distance, so it makes eight native calls. Zero failures return true, 1 to 7 return
        /// false, and 8 return null.
        /// </summary>
        public bool? D3SetParamsMacAndCheck(uint id, uint CpiLed1On, uint CpiLed2Off, uint IllumnationIntensity, uint IllumnationPulsation, uint PollingRate)
        {
            var rez = true;
            var falseCount = 0;

            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(
                driver_handle, id, 1, IllumnationPulsation));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(driver_handle, id, 1,
                IllumnationIntensity));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(driver_handle, id, 1,
                CpiLed1On));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(
                driver_handle, id, 2, IllumnationPulsation));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(driver_handle, id, 2,
                IllumnationIntensity));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(driver_handle, id, 2,
                CpiLed2Off));
            Thread.Sleep(10);
            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.put_KKDUsbPoolingRate(driver_handle, id,
                PollingRate));
            Thread.Sleep(100);

            Check(ref rez, ref falseCount, DraneFen.WithLog.BelneNorLinkMacNativeWrapper.KKDSaveProfileSetting(driver_handle, id));

            Thread.Sleep(100);

            // The 8 matches the eight Check calls here. If a call is added or removed, this
            // threshold must change with it, or null will no longer mean total failure.
            if (falseCount >= 8) return null;
            if (falseCount > 0) return false;
            return true;
        }

        /// <summary>
        /// Searches the current enumeration for the first device whose hardware ID contains both
        /// pid and vid, and resumes only that device. Only the hardware ID is lowercased, so pid
        /// and vid must be given in lowercase to match letters. The method returns the native ret
        /// for the matched device. It also returns 0 when nothing matches, so 0 does not show
        /// whether a device was found.
        /// </summary>
        public uint DeviceWakeUp(bool setKKD, string pid, string vid)
        {
            var devices = EnumerateDevices();
            for (uint i = 0; i < devices; i++)
            {
                // GetDeviceID may enumerate again on a miss, which replaces nrToId during this
                // loop.
                var id = GetDeviceID(i);
                var hardwareID = GetHardwareID(id).ToLowerInvariant();
                if (hardwareID.Contains(pid) && hardwareID.Contains(vid))
                {
                    uint ret = 0;
                    DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ResumeUSBDevice(driver_handle, id, ref ret);
                    // The mode switch is attempted only after a resume that left ret at 0. It
                    // waits 2 s first, then goes through ThreadUtils.Retry, and the result of
                    // Retry is not checked.
                    if (ret == 0 && setKKD)
                    {
                        Thread.Sleep(2000);
                        ThreadUtils.Retry(5, 5000, 1000,
                            () => DraneFen.WithLog.BelneNorLinkMacNativeWrapper.KKDSetMode(driver_handle, id,
                                KKDModes.KKDDriverMode ));
                    }

                    return ret;
                }
            }

            return 0;
        }

        /// <summary>
        /// Zeroes all nine out parameters for the same reason as DiabloGetDeviceParametersEx. The
        /// order of the ref arguments must match the order of the native wrapper's parameters
        /// exactly.
        /// </summary>
        public void DiabloGetDeviceParameters(uint deviceID, out uint _PollingRate, out uint currentResolution,
            out uint _CpiLed1On, out uint _CpiLed2Off, out uint _IllumnationPulsation, out uint _IllumnationIntensity,
            out uint liftDistance,
            out uint leftClickCount, out uint rightClickCount)
        {
            _PollingRate = 0;
            currentResolution = 0;
            _CpiLed1On = 0;
            _CpiLed2Off = 0;
            _IllumnationPulsation = 0;
            _IllumnationIntensity = 0;
            liftDistance = 0;
            leftClickCount = 0;
            rightClickCount = 0;

            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.DiabloGetDeviceParameters(driver_handle, deviceID,
                ref _PollingRate, ref currentResolution, ref _CpiLed1On, ref _CpiLed2Off, ref _IllumnationPulsation,
                ref _IllumnationIntensity, ref liftDistance, ref leftClickCount, ref rightClickCount);
        }


        public void DiabloSaveClickTrackingCount(uint deviceID)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.DiabloSaveClickTrackingCount(driver_handle, deviceID);
        }


        public void SetDeviceEntryDirect(uint iD, uint layer, uint usagePage, uint usageID, bool isPress,
            uint targetUsagePage, uint targetUsageID, bool targetIsPress)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetDeviceEntryDirect(driver_handle, iD, layer, usagePage, usageID, isPress,
                targetUsagePage, targetUsageID, targetIsPress);
        }

        public void ActionListCreate()
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListCreate(driver_handle);
        }

        public void GetVersion(uint deviceID, out uint softwareVersion, out uint hardwareVersion)
        {
            softwareVersion = 0;
            hardwareVersion = 0;
        }

        public void SetLed(uint deviceHandle, uint led, bool on)
        {
        }

        public void SetCurrentLayer(uint deviceHandle, uint layer)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetCurrentLayer(driver_handle, deviceHandle, layer);
        }

        public void SetDeviceEntry(uint ID, uint Layer, uint UsagePage, uint UsageID, bool IsPress, uint Handle)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetDeviceEntry(driver_handle, ID, Layer, UsagePage, UsageID, IsPress,
                Handle);
        }

        public void ClearDeviceEntry(uint ID, uint Layer, uint UsagePage, uint UsageID, bool IsPress)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ClearDeviceEntry(driver_handle, ID, Layer, UsagePage, UsageID,
                IsPress);
        }

        public void ActionListReset()
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListReset(driver_handle);
        }

        /// <summary>
        /// Returns whatever the native ActionListClose writes into rez. It returns 0 if the native
        /// call writes nothing.
        /// </summary>
        public uint ActionListClose()
        {
            uint rez = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListClose(driver_handle, ref rez);
            return rez;
        }

        public void ActionListAddMouseMovment(uint moveAxis, int moveValue, bool linkWithNext)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddMouseMovment(driver_handle, moveAxis, moveValue, linkWithNext);
        }

        public void ActionListAddDelay(uint delay)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddDelay(driver_handle, delay);
        }

        public void ActionListAddSpecial(uint specialID, uint valueA, uint valueB)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddSpecial(driver_handle, specialID, valueA, valueB);
        }

        public void ActionListAddRepeat()
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddRepeat(driver_handle);
        }

        public void ActionListAddEvent(uint eventCode, bool linkWithNext)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddEvent(driver_handle, eventCode, linkWithNext);
        }

        /// <summary>
        /// linkWithNext is ignored and true is always passed. For usagePage equal to 9, a delay of
        /// 1 is appended right after the release.
        /// </summary>
        public void ActionListAddRelease(uint usagePage, uint usageID, bool linkWithNext)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddRelease(driver_handle, usagePage, usageID, true);
            if (usagePage == 9)
            {
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddDelay(driver_handle,1);
            }
        }

        /// <summary>
        /// linkWithNext is ignored and true is always passed. For usagePage equal to 9, a delay of
        /// 1 is appended right after the press.
        /// </summary>
        public void ActionListAddPress(uint usagePage, uint usageID, bool linkWithNext)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddPress(driver_handle, usagePage, usageID, true);
            if (usagePage == 9)
            {
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListAddDelay(driver_handle, 1);
            }
        }

        public void ActionListExecute(uint handle)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ActionListExecute(driver_handle, handle);
        }

        public void SetZBoardModeSync(uint deviceID, bool state)
        {
        }

        /// <summary>
        /// Sets record mode for the single deviceID given.
        /// </summary>
        public void SetRecordModeHID(uint deviceID, bool mode)
        {
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetRecordMode(driver_handle, deviceID, mode);
        }

        /// <summary>
        /// Sets the mode on each device in a fresh enumeration, whatever deviceID is passed. Use
        /// SetRecordModeHID to target a single device.
        /// </summary>
        public void SetRecordMode(uint deviceID, bool mode)
        {
            var devices = EnumerateDevices();
            for (uint i = 0; i < devices; i++)
            {
                var id = GetDeviceID(i);
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetRecordMode(driver_handle, id, mode);
            }
        }

        public void KeyboardUnhook()
        {
        }

        public uint GetHIDDeviceType(uint i)
        {
            return 0;
        }

        /// <summary>
        /// Reads the hardware ID straight from the native side into a 255-character buffer, with
        /// 255 passed as the size. An empty result is logged and returned as "". GetHardwareID
        /// relies on that empty value to decide what it does not cache.
        /// </summary>
        public string GetHardwareIDNonCache(uint deviceId)
        {
            var str = new System.Text.StringBuilder(255);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetHardwareID(driver_handle, deviceId, str, 255);
            var rez = str.ToString();

            if (rez == "")
            {
                SystemOutput.WriteLine("Hardware id is empty");
            }

            return rez;
        }

        public void BlockKeyboard()
        {
        }

        public void BlockKeyboard(bool par1)
        {
        }

        public void KeyboardHookAll()
        {
        }

        /// <summary>
        /// The ID is cast to int for the native call, so IDs above int.MaxValue arrive as negative
        /// numbers.
        /// </summary>
        public string GetHIDDeviceName(uint deviceId)
        {
            var deviceName = new System.Text.StringBuilder(255);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceName(driver_handle, (int)deviceId, deviceName, 255);
            return deviceName.ToString();
        }

        /// <summary>
        /// Returns the native root device ID. GetHIDDeviceTypes uses it as the key that groups HID
        /// IDs belonging to one physical device.
        /// </summary>
        public ulong GetHIDDeviceGroup(uint ID)
        {
            ulong dev = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetRootDeviceID(driver_handle, ID, ref dev);
            return dev;
        }

        /// <summary>
        /// Takes an enumeration index, not a device ID; GetHIDDeviceTypes passes the loop index i
        /// here. It throws when the native call returns false, instead of returning a default.
        /// </summary>
        public uint GetHIDDeviceSubsetType(uint index)
        {
            uint type = 0;
            if (!DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceType(driver_handle, index, ref type))
            {
                throw new Exception("Get type failed, are you using ID and not index?");
            }
            return type;
        }

        /// <summary>
        /// Collects each HID device's ID, root group and subset type, then gives every ID in a
        /// group one common type: 2 if any member reports 2, otherwise 1, even when members report
        /// other values. For example, a group whose members report 1 and 2 maps both IDs to 2, and
        /// a group reporting only 0 maps to 1. If the same ID appears at two indices, the Add calls
        /// throw ArgumentException.
        /// </summary>
        public Dictionary<uint, uint> GetHIDDeviceTypes()
        {
            var deviceCount = EnumerateHIDDevices();
            var groupToIDSMap = new Dictionary<ulong, List<uint>>();
            var idSubsetMap = new Dictionary<uint, uint>();

            for (uint i = 0; i < deviceCount; i++)
            {
                var id = GetHIDDeviceID(i);
                var group = GetHIDDeviceGroup(id);

                if (!groupToIDSMap.ContainsKey(@group))
                {
                    groupToIDSMap.Add(@group, new List<uint>());
                }
                groupToIDSMap[@group].Add(id);

                var type = GetHIDDeviceSubsetType(i);
                idSubsetMap.Add(id, type);
            }

            var rez = new Dictionary<uint, uint>();

            foreach (var group in groupToIDSMap.Keys)
            {
                // Starts at 1 and can only be raised to 2, so the order of IDs within a group does
                // not change the result.
                uint bestSubsetType = 1;
                foreach (var idInGroup in groupToIDSMap[group])
                {
                    if (idSubsetMap[idInGroup] == 2)
                    {
                        bestSubsetType = 2;
                    }
                }

                foreach (var idInGroup in groupToIDSMap[group])
                {
                    rez.Add(idInGroup, bestSubsetType);
                }
            }


            return rez;
        }

        /// <summary>
        /// The native count arrives as an int and is cast to uint.
        /// </summary>
        public uint EnumerateHIDDevices()
        {
            var devices = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.EnumerateHIDDevices(driver_handle, ref devices);
            return (uint)devices;
        }

        public uint GetHIDDeviceID(uint i)
        {
            uint id = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceID(driver_handle, (int)i, ref id);
            return id;
        }

        /// <summary>
        /// Translates an enumeration number into a device ID while holding _mutexLock. On a miss it
        /// enumerates once more through the NoLock variant, because the lock is already held. It
        /// throws only if the number is still missing after that refresh. For example, with entries
        /// 0 and 1 cached, asking for 2 triggers a refresh and succeeds if three devices are now
        /// present.
        /// </summary>
        public uint GetDeviceID(uint nr)
        {
            uint deviceId = 0;

            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                if (!nrToId.ContainsKey(nr))
                {
                    this.EnumerateDevicesNoLock();
                    if (!nrToId.ContainsKey(nr))
                    {
                        throw new Exception(string.Format("Invalid device nr {0}", nr));
                    }
                }

                deviceId = nrToId[nr];
            });
            return deviceId;
        }


        /// <summary>
        /// Returns the raw native device count and leaves nrToId alone. That count can be larger
        /// than the number of usable IDs.
        /// </summary>
        public uint EnumerateDevicesFull()
        {
            var devices = 0;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.EnumerateDevices(driver_handle, ref devices);
            return (uint)devices;
        }

        /// <summary>
        /// With needsLock false, it enumerates once without the lock and then again through the
        /// locked EnumerateDevices. With true, only the locked pass runs. In both cases the
        /// returned count comes from the locked pass.
        /// </summary>
        public uint EnumerateDevices(bool needsLock)
        {
            if (!needsLock)
            {
                this.EnumerateDevicesNoLock();
            }

            return this.EnumerateDevices();
        }

        /// <summary>
        /// Callers are expected to hold _mutexLock, since this method replaces nrToId. When the
        /// native count is 0, it returns 0 and keeps the previous map. Otherwise it builds a new
        /// map that numbers only the indices whose native GetDeviceID succeeds, with no gaps. For
        /// example, if the count is 3 and index 1 fails, the map is {0: id of index 0, 1: id of
        /// index 2} and the method returns 2.
        /// </summary>
        public uint EnumerateDevicesNoLock()
        {
            var devices = EnumerateDevicesFull();

            if (!(devices > 0))
            {
                return 0;
            }
            else
            {

                nrToId = new Dictionary<uint, uint>();

                uint realDevices = 0;
                for (uint i = 0; i < devices; i++)
                {
                    uint id = 0;
                    if (DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetDeviceID(driver_handle, (int) i, ref id))
                    {
                        nrToId[realDevices] = id;
                        realDevices++;
                    }
                }

                return (uint)nrToId.Count;
            }
        }

        /// <summary>
        /// Runs EnumerateDevicesNoLock while holding _mutexLock. Most callers in this class use
        /// this form.
        /// </summary>
        public uint EnumerateDevices()
        {
            uint count = 0;
            _mutexLock.ExecuteCodeUsingLock(() => { count = this.EnumerateDevicesNoLock(); });
            return count;
        }

        /// <summary>
        /// The handle must be zero on entry. If Open fails after CreateDriver, the handle is reset
        /// to 0 before the throw, so a later Open call passes the first check again. The six
        /// record, measure, connect, action and mouse callbacks are registered only after a
        /// successful Open. They are static readonly delegates, so the same delegate objects are
        /// passed on every Open.
        /// </summary>
        public void Open()
        {
            if (driver_handle != 0)
            {
                throw new Exception("Error driver already initialized");
            }

            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.CreateDriver(ref driver_handle);

            if (driver_handle == 0)
            {
                throw new Exception("Error during driver init");
            }

            if (!DraneFen.WithLog.BelneNorLinkMacNativeWrapper.Open(driver_handle))
            {
                driver_handle = 0;
                throw new Exception("Error during driver Open");
            }

            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetRecordKeyCallbackFnc(driver_handle,
                recordKeyCallback);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetMesureKeyCallbackFnc(driver_handle,
                mesureKeyCallback);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetConnectCallbackFnc(driver_handle,
                connectCallback);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetActionEventCallbackFnc(driver_handle,
                actionEventCallback);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetMesureFreeCallbackFnc(driver_handle,
                mesureFreeCallback);
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetMesureMouseCallbackFnc(driver_handle,
                mesureMouseCallback);

            // The delegate is stored in the static field before it is handed to CallMe, so that
            // field keeps it reachable for as long as the native side may call it.
            notifyCallback = OnNotify;
            DraneFen.WithLog.BelneNorLinkMacNativeWrapper.CallMe(notifyCallback);

            SystemOutput.WriteLine("Callback5");
        }

        void OnNotify()
        {
            SystemOutput.WriteLine("Callback");
        }

        void HandleHandleRecordKeyCallbackFncfnc(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
        }

        public bool CheckIfBootmodeDeviceExists()
        {
            return false;
        }

        /// <summary>
        /// Like SetRecordMode, it applies isOn to each enumerated device. The handle argument does
        /// not select a device.
        /// </summary>
        public void SetMesureMode(uint handle, bool isOn)
        {
            var devices = EnumerateDevices();
            for (uint i = 0; i < devices; i++)
            {
                var id = GetDeviceID(i);
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetMesureMode(driver_handle, id, isOn);
            }
        }

        /// <summary>
        /// Close runs before ReleaseDriver. Zeroing the handle afterwards makes repeated Destroy or
        /// Dispose calls do nothing, and it allows Open to run again.
        /// </summary>
        public void Destroy()
        {
            if (driver_handle != 0)
            {
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.Close(driver_handle);
                DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ReleaseDriver(driver_handle);
                driver_handle = 0;
            }
        }


        /// <summary>
        /// Runs when the measure dispatcher delivers an event. MesureKey handlers run while
        /// _mutexLock is held, so they are serialized with enumeration and with the other Forward*
        /// methods.
        /// </summary>
        void ForwardMeasureKeyEvent(MeasureEventInfo e)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                if (BusDriver.Instance.MesureKey != null)
                    BusDriver.Instance.MesureKey(e.Id, e.UsagePage, e.UsageID, e.IsPress, e.ClickTime);
            });
        }

        /// <summary>
        /// Native callback. It only queues the event for ForwardMeasureKeyEvent and always returns
        /// true to the native side.
        /// </summary>
        static bool
            FireMesureKeyEvent(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            BusDriver.Instance.measureDispatcher.AddEvent(new MeasureEventInfo(ID, UsagePage, UsageID, IsPress,
                ClickTime));
            return true;
        }

        void ForwardRecordKeyEventHandler(RecordEventInfo e)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                if (BusDriver.Instance.RecordKey != null)
                    BusDriver.Instance.RecordKey(e.Id, e.UsagePage, e.UsageID, e.IsPress);
            });
        }

        /// <summary>
        /// Logs before and after queuing the event, so a missing End line in the log shows that
        /// AddEvent did not return.
        /// </summary>
        static bool FireRecordKeyEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
            SystemOutput.WriteLine("FireRecordKeyEventHandler");
            BusDriver.Instance.recordDispatcher.AddEvent(new RecordEventInfo(ID, UsagePage, UsageID, IsPress));
            SystemOutput.WriteLine("FireRecordKeyEventHandlerEnd");
            return true;
        }

        /// <summary>
        /// Public entry into the connect dispatcher, so events added here go through the same
        /// per-hardware-ID filtering in ConnectForward as native ones.
        /// </summary>
        public void AddConnectEvent(ConnectEventInfo eventInfo)
        {
            this.connectDispatcher.AddEvent(eventInfo);
        }

        /// <summary>
        /// For a known hardware ID, returns the last state that was forwarded. For an unknown one,
        /// returns !IsConnect. With ConnectForward's checks, this means the first event for any
        /// hardware ID is always forwarded, whether it is a connect or a disconnect.
        /// </summary>
        public bool HasHwId(string hw_id, bool IsConnect)
        {
            if (this.driverStates.ContainsKey(hw_id))
            {
                return driverStates[hw_id];
            }

            return !IsConnect;
        }

        /// <summary>
        /// Records the connect state that ConnectForward is about to raise, overwriting any earlier
        /// state for the same hardware ID.
        /// </summary>
        public void MarkHasHW(string hw_id, bool isConnect)
        {
            this.driverStates[hw_id] = isConnect;
        }

        /// <summary>
        /// Maps a device ID to its hardware ID string. Access is guarded by locking the dictionary
        /// itself, not _mutexLock, and entries are never removed in this class.
        /// </summary>
        Dictionary<uint, string> hwIDCache = new Dictionary<uint, string>();

        /// <summary>
        /// Only non-empty results are cached, so a device whose hardware ID read back empty is
        /// queried again on the next call.
        /// </summary>
        public string GetHardwareID(uint iD)
        {
            lock (this.hwIDCache)
            {
                if (this.hwIDCache.ContainsKey(iD))
                {
                    return this.hwIDCache[iD];
                }

                string str = this.GetHardwareIDNonCache(iD);
                if (str != "")
                {
                    this.hwIDCache[iD] = str;
                }

                return str;
            }
        }

        /// <summary>
        /// Native callback. The uint ID is cast to int: for example, 2147483648 becomes
        /// -2147483648, and ConnectForward's cast back to uint restores 2147483648.
        /// </summary>
        public static bool FireConnectEventHandler(uint ID, bool IsConnect, int Device)
        {
            Instance.AddConnectEvent(new ConnectEventInfo((int) ID, IsConnect, Device));
            Utilities.SystemOutput.WriteLine("Connect!");
            return true;
        }

        /// <summary>
        /// Raises ActionEvent with the queued code while holding _mutexLock, like the other
        /// Forward* methods.
        /// </summary>
        void ForwardActionEvent(ActionEventInfo e)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                if (BusDriver.Instance.ActionEvent != null)
                    BusDriver.Instance.ActionEvent(e.EventCode);
            });
        }

        /// <summary>
        /// Passes the two coordinate pairs to MesureFree in the order X1, Y1, X2, Y2 while holding
        /// _mutexLock.
        /// </summary>
        void ForwardMesureFreeEvent(MesureFreeEventInfo e)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                if (BusDriver.Instance.MesureFree != null)
                    BusDriver.Instance.MesureFree(e.ID, e.X1, e.Y1, e.X2, e.Y2);
            });
        }

        static bool FireActionEventEventHandler(uint EventCode)
        {
            BusDriver.Instance.actionDispatcher.AddEvent(new ActionEventInfo(EventCode));
            return true;
        }

        /// <summary>
        /// Passes X, Y and W to MesureMouse while holding _mutexLock.
        /// </summary>
        void ForwardMesureMouseEvent(MesureMouseEventInfo e)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                if (BusDriver.Instance.MesureMouse != null)
                    BusDriver.Instance.MesureMouse(e.ID, e.X, e.Y, e.W);
            });
        }

        /// <summary>
        /// Native callback. It only queues the movement for ForwardMesureMouseEvent.
        /// </summary>
        static void FireMesureMouseEventHandler(uint ID, int MoveX, int MoveY, int MoveW)
        {
            BusDriver.Instance.mesureMouseDispatcher.AddEvent(new MesureMouseEventInfo(ID, MoveX, MoveY, MoveW));
        }

        /// <summary>
        /// Native callback. Like FireMesureMouseEventHandler, it only queues the event, here for
        /// ForwardMesureFreeEvent.
        /// </summary>
        static void FireMesureFreeEventHandler(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2)
        {
            BusDriver.Instance.mesureFreeDispatcher.AddEvent(new MesureFreeEventInfo(ID, MoveX1, MoveY1, MoveX2, MoveY2));
        }

        /// <summary>
        /// Maps an enumeration number to a device ID. EnumerateDevicesNoLock replaces it as a
        /// whole, and GetDeviceID reads it, both while holding _mutexLock.
        /// </summary>
        private Dictionary<uint, uint> nrToId = new Dictionary<uint, uint>();

        /// <summary>
        /// Forwards a connect event only when it changes the stored state for that hardware ID.
        /// Examples: connect A is raised; a second connect A is dropped; disconnect A is raised; a
        /// second disconnect A is dropped. Devices that report the same hardware ID share one state
        /// entry, so their events filter each other.
        /// </summary>
        void ConnectForward(ConnectEventInfo e)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                var hw_id = Instance.GetHardwareID((uint) e.Id);
                if (e.IsConnect)
                {
                    var hasHw = this.HasHwId(hw_id, e.IsConnect);
                    if (hasHw)
                    {
                        return;
                    }
                }
                else
                {
                    if (!this.HasHwId(hw_id, e.IsConnect))
                    {
                        return;
                    }
                }

                // The state is stored before the event is raised, so a handler that queues the
                // same event again will see it filtered out.
                this.MarkHasHW(hw_id, e.IsConnect);


                // The field-like event connect is also the backing store for the Connect
                // accessors, so handlers added through either name are raised here.
                if (this.connect != null)
                {
                    this.connect(e.Id, e.IsConnect, e.Device);
                }
            });
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Destroy();
        }

        #endregion

        /// <summary>
        /// Returns the native result directly. The status values are written into the caller's ref
        /// variables.
        /// </summary>
        public bool WoWWPollChargerStatus(uint ID, ref uint charggingMode, ref uint batteryStatus)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.PollChargerStatus(this.driver_handle, ID,
                ref charggingMode, ref batteryStatus);
        }

        public bool WoWWPollRFModeStatus(uint ID, ref uint mode, ref uint status)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.PollRFStatus(this.driver_handle, ID, ref mode,
                ref status);
        }

        public bool ClearHotspots(uint ID)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.ClearHotspots(this.driver_handle, ID);
        }

        public bool SetJoystickEntryMouseMovement(uint ID, JoystickAxe axe, int value, int speedX, int speedY, int speedW)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetJoystickEntryMouseMovement(this.driver_handle, ID, axe, value,
                speedX, speedY, speedW);
        }

        public bool RegisterHotspot(uint ID, ZaltaLia.JoystickIndex index, int x, int y, uint usageId)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.RegisterHotSpot(this.driver_handle, ID, index, x, y, usageId);
        }

        public bool DefineDeadzone(uint ID, ZaltaLia.JoystickIndex index, int radius)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.DefineDeadzone(this.driver_handle, ID, index, radius);
        }

        /// <summary>
        /// Passes the edges to SetDeadZone in the order left, top, bottom, right. The native
        /// wrapper's parameters must use the same order.
        /// </summary>
        public bool DefineDeadzone(uint ID, ZaltaLia.JoystickIndex index, int left, int top, int bottom, int right)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.SetDeadZone(this.driver_handle, ID, index, left, top, bottom, right);
        }

        public bool EnableFree(uint deviceID, bool b)
        {
            return DraneFen.WithLog.BelneNorLinkMacNativeWrapper.EnableFree(this.driver_handle, deviceID, b);
        }


        /// <summary>
        /// No buffer length is passed with the 255-capacity builder. When the native call returns
        /// false, the result is "", not a partial string.
        /// </summary>
        public string get_FreeVersion(uint device_id)
        {
            var str = new System.Text.StringBuilder(255);
            if (DraneFen.WithLog.BelneNorLinkMacNativeWrapper.GetFreeControllerFirmwareVersion(this.driver_handle, device_id,
                str))
            {
                return str.ToString();
            }

            return "";
        }

        public event _IBusDriverEvents_MesureKeyEventHandler MesureKey;

        public event _IBusDriverEvents_MesureFreeKeyEventHandler MesureFree;

        public event _IBusDriverEvents_MesureMouseEventHandler MesureMouse;

        public event _IBusDriverEvents_RecordKeyEventHandler RecordKey;

        /// <summary>
        /// A public field-like event. Connect below adds and removes handlers on this same
        /// invocation list.
        /// </summary>
        public event _IBusDriverEvents_ConnectEventHandler connect;


        public event _IBusDriverEvents_ConnectEventHandler Connect
        {
            add { this.connect += value; }
            remove { this.connect -= value; }
        }

        public event _IBusDriverEvents_ActionEventEventHandler ActionEvent;

        public event _IBusDriverEvents_ZBoardKeysetEventHandler ZBoardKeyset;

        public event _IBusDriverEvents_HIDKeyboardEventHandler HIDKeyboard;

        public event _IBusDriverEvents_BurnProgressEventHandler BurnProgress;
        /// <summary>
        /// Its target is ConnectForward, which does the per-hardware-ID filtering.
        /// </summary>
        private EventDispatcher<ConnectEventInfo> connectDispatcher;

        /// <summary>
        /// Maps a hardware ID to the last connect state forwarded for it. In this class it is read
        /// and written through HasHwId and MarkHasHW from ConnectForward, while _mutexLock is held.
        /// </summary>
        private Dictionary<string, bool> driverStates = new Dictionary<string, bool>();

        EventDispatcher<RecordEventInfo> recordDispatcher;
        EventDispatcher<MeasureEventInfo> measureDispatcher;
        EventDispatcher<ActionEventInfo> actionDispatcher;


        EventDispatcher<MesureFreeEventInfo> mesureFreeDispatcher;
        EventDispatcher<MesureMouseEventInfo> mesureMouseDispatcher;

        // The native side keeps only the function pointers, so the delegates are held here for
        // the life of the process.
        static readonly NoLog.BelneNorLinkMacNativeWrapper.RecordKeyCallbackFnc recordKeyCallback = FireRecordKeyEventHandler;
        static readonly NoLog.BelneNorLinkMacNativeWrapper.MesureKeyCallbackFnc mesureKeyCallback = FireMesureKeyEvent;
        static readonly NoLog.BelneNorLinkMacNativeWrapper.ConnectCallbackFnc connectCallback = FireConnectEventHandler;
        static readonly NoLog.BelneNorLinkMacNativeWrapper.ActionEventCallbackFnc actionEventCallback = FireActionEventEventHandler;
        static readonly NoLog.BelneNorLinkMacNativeWrapper.MesureFreeCallbackFnc mesureFreeCallback = FireMesureFreeEventHandler;
        static readonly NoLog.BelneNorLinkMacNativeWrapper.MesureMouseCallbackFnc mesureMouseCallback = FireMesureMouseEventHandler;
        /// <summary>
        /// Not readonly because Open assigns it, each time Open runs, before passing it to CallMe.
        /// </summary>
        static NoLog.BelneNorLinkMacNativeWrapper.NotifyFunc notifyCallback;

        /// <summary>
        /// Static and shared by every Forward* method and by device enumeration. It is wrapped in
        /// MutexLockLoggingDecorator, so every ExecuteCodeUsingLock call goes through that
        /// decorator first.
        /// </summary>
        static readonly IMutexLock _mutexLock = new MutexLockLoggingDecorator(new MutexLock("BusDriverMutexLock"));
    }
}
