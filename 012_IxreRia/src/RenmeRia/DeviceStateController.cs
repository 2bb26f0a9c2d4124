using System;
using System.Threading;
using System.Timers;
using DriverCommunication;
using Utilities;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using EventArgs = System.EventArgs;
using Timer = System.Timers.Timer;

namespace RenmeRia
{
    public class DeviceStateController
    {
        private Timer checkBatteryTimer;
        private BatterStateEventArgs oldBatteryArgs;
        private bool eventInProgress;
        private static DeviceStateController instance;
        public event EventHandler<BatterStateEventArgs> WoWBatteryStateEvent;

        protected DeviceStateController()
        {
            checkBatteryTimer = new Timer(1000);
            checkBatteryTimer.Enabled = true;
            checkBatteryTimer.Elapsed += OnBatteryTimerElapsed;
            oldBatteryArgs = new BatterStateEventArgs(0, 0);
        }

        public BatterStateEventArgs OldBatteryArgs
        {
            get { return oldBatteryArgs; }
        }
        
        private void OnBatteryTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if(!BusDriverWrapper.BusDriverInstance.BusDriverState)
                return;

            if(eventInProgress)
                return;

            eventInProgress = true;
            try
            {
                uint batteryStatus = 0;
                uint chargingMode = 0;
                BusDriverWrapper.BusDriverInstance.WoWWirelessGetBatteryParams(ref chargingMode, ref batteryStatus);
                Thread.Sleep(50);
                int wireless = 0;
                int charging = 0;
                BusDriverWrapper.BusDriverInstance.WoWWirelessGetWirelessParams(ref wireless, ref charging);

                SystemOutput.WriteLine("Battery {0} {1}", batteryStatus, chargingMode);
                SystemOutput.WriteLine("Wireless {0} {1}", wireless, charging);

                var newBatteryArgs = new BatterStateEventArgs(chargingMode, batteryStatus);
                if(newBatteryArgs.Equals(oldBatteryArgs))
                    return;
                if(WoWBatteryStateEvent != null)
                    WoWBatteryStateEvent.Invoke(this, newBatteryArgs);
                oldBatteryArgs = newBatteryArgs;
            }
            catch(Exception)
            {
                LogWriter.LogSystem("Error updating battery status");
            }
            finally
            {
                eventInProgress = false;
            }
        }

        public static void Initialize()
        {
            if(instance == null)
            {
                instance = new DeviceStateController();
            }
        }

        public static DeviceStateController Instance
        {
            get
            {
                Initialize();
                return instance;
            }
        }

        public class BatterStateEventArgs : EventArgs, IEquatable<BatterStateEventArgs>
        {
            private uint chargingMode;
            private uint batteryStatus;

            public BatterStateEventArgs(uint charggingMode, uint batteryStatus)
            {
                chargingMode = charggingMode;
                this.batteryStatus = batteryStatus;
            }

            public uint BatteryStatus
            {
                get { return batteryStatus; }
            }

            public uint ChargingMode
            {
                get { return chargingMode; }
            }

            public bool Equals(BatterStateEventArgs other)
            {
                if(other.batteryStatus != batteryStatus)
                    return false;
                if(other.chargingMode != chargingMode)
                    return false;
                return true;
            }
        }
    }
}
