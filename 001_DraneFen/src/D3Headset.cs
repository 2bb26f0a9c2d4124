/*
 * Wraps a native headset driver: the constructor creates a driver handle and registers a static
 * connect callback, and each LED, equalizer, open and firmware member passes that handle to the
 * native wrapper. Native connect notifications arrive in FireConnectEventHandler, are turned into
 * a device count and queued on an EventDispatcher. The dispatcher's own thread later calls
 * ForwardConnectEvent, which raises Connect. The static instance field links the static callback
 * to an object, so the most recently constructed headset receives every connect event.
 */
using System;
using Utilities;
using DraneFen.WithLog;


namespace DraneFen
{
    public class D3Headset
    {
        /// <summary>
        /// Native driver handle, which stays 0 until the constructor succeeds; every native call
        /// below passes it.
        /// </summary>
        long driver_handle = 0;

        public class D3HOpenException : Exception
        {
            public D3HOpenException(string msg) : base(msg)
            {
            }
        }

        public class ConnectEventInfo
        {
            uint devicesNumber;
            public uint DevicesNumber
            {
                get { return devicesNumber; }
            }

            public ConnectEventInfo(uint devicesNumber)
            {
                this.devicesNumber = devicesNumber;
            }
        }

        static D3Headset instance = null;

        // Held here so the garbage collector keeps the delegate the native side calls.
        static readonly NoLog.BelneNorLinkMacNativeWrapper.D3HeasetConnectCallbackFnc connectCallback = FireConnectEventHandler;

        EventDispatcher<ConnectEventInfo> connectDispatcher;

        public D3Headset()
        {
            // Set on each construction, so a later headset replaces an earlier one as the target
            // of connect events.
            instance = this;

            // Created before the native callback is registered below, so a notification that
            // arrives right after registration already has a dispatcher to queue on.
            connectDispatcher = new EventDispatcher<ConnectEventInfo>(ForwardConnectEvent);

            Int64 d3_handle = 0;
            WithLog.BelneNorLinkMacNativeWrapper.CreateD3HeadsetDriver(ref d3_handle);
            // A zero handle means creation failed; the exception leaves driver_handle at 0 and
            // registers no callback.
            if (d3_handle == 0)
                throw (new System.Exception("Error creating device"));
            else
                driver_handle = d3_handle;


            WithLog.BelneNorLinkMacNativeWrapper.D3HSetConnectCallback(driver_handle, connectCallback);
        }

        public event _ID3HeadsetEvents_ConnectEventHandler Connect;

        void Destroy()
        {
            if (driver_handle != 0)
            {
                WithLog.BelneNorLinkMacNativeWrapper.ReleaseD3HeadsetDriver(driver_handle);
                driver_handle = 0;
            }
        }

        public string HardwareID
        {
            get
            {
                return "1210";
            }
        }

        public static D3Headset Instance
        {
            get
            {
                return instance;
            }
        }

        void ForwardConnectEvent(ConnectEventInfo e)
        {
            // Reads the handlers from the static Instance, not from this object, and drops the
            // event when there are no subscribers. It runs on the dispatcher thread, not on the
            // native callback thread.
            if (Instance.Connect != null)
                Instance.Connect(e.DevicesNumber, HardwareID);
        }

        public void SetLedFadeMode(FadeModes fadeMode)
        {
            WithLog.BelneNorLinkMacNativeWrapper.D3HSetLedFadeMode(driver_handle, fadeMode);
        }

        public void SetLedMode(bool triggerMode)
        {
            WithLog.BelneNorLinkMacNativeWrapper.D3HSetLedMode(driver_handle, triggerMode);
        }

        public void SendEqualizerToDevice()
        {
            WithLog.BelneNorLinkMacNativeWrapper.D3HSendEqualizerToDevice(driver_handle);
        }

        public void SetEqualizer(uint bandIndex, uint frequency, int power)
        {
            WithLog.BelneNorLinkMacNativeWrapper.D3HSetEqualizer(driver_handle, bandIndex, frequency, power);
        }

        public void SetLedColor(uint r, uint g, uint b)
        {
            WithLog.BelneNorLinkMacNativeWrapper.D3HSetLedColor(driver_handle, r, g, b);
        }

        public void D3HOpen()
        {
            SystemOutput.WriteLine("Before DH3 Connect");
            bool bResult = WithLog.BelneNorLinkMacNativeWrapper.D3HOpen(driver_handle);
            if (!bResult)
            {
                SystemOutput.WriteLine("DH3 Connect fail");
                // A false result from the native open is logged and then raised as
                // D3HOpenException with the message Unsupported.
                throw new D3HOpenException("Unsupported");
            }
            else
            {
                SystemOutput.WriteLine("DH3 Connect success");
            }
        }

        public void SetLedBlinkingDelay(uint delay, int dutyCyclePercent)
        {
            // A fixed 0 is passed before the delay. Casting the duty cycle to uint makes a
            // negative value wrap: for example, -1 becomes 4294967295.
            WithLog.BelneNorLinkMacNativeWrapper.D3HSetLedBlinkingDelay(driver_handle, 0, delay, (uint)dutyCyclePercent);
        }

        #region Event Handlers
        static void FireConnectEventHandler(bool Connect)
        {
            // Maps the native flag to a device count: true gives 1 and false gives 0.
            uint devicesNumber = 0;
            if (Connect)
                devicesNumber = 1;
            else
                devicesNumber = 0;

            // Only queues the event and returns. Instance is already set, because the constructor
            // assigns it before registering this callback.
            Instance.connectDispatcher.AddEvent(new ConnectEventInfo(devicesNumber));
        }
        #endregion

        public int FirmwareVersion
        {
            get
            {
                uint ver = 0;
                bool result = WithLog.BelneNorLinkMacNativeWrapper.D3HGetFirmwareVersion(driver_handle, ref ver);
                // A failed read reports version 0, so callers cannot tell a failure from a real
                // version of zero.
                if (!result)
                    return 0;
                return (int)ver;
            }
        }

        public uint WakeUp() {
            uint errorCode = 0;
            // The second argument is always 0; errorCode stays 0 unless the native call fills it.
            NoLog.BelneNorLinkMacNativeWrapper.ResumeUSBDevice((int)driver_handle, 0, ref errorCode);
            return errorCode;
        }
    }
}
