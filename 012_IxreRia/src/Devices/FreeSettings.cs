/*
 * Holds tuning for a left and a right joystick plus an SSE mode flag, as plain read-write
 * properties on a Serializable class. The parameterless constructor supplies the defaults that
 * FREEPresets starts from, and the full constructor sets every property. SetSSEModeDirectly is
 * separate: it sends a flag straight to the bus driver without touching any instance.
 */
using System;
using DriverCommunication;

namespace IxreRia.Devices
{
    [Serializable]
    public class FREESettings
    {
        /// <summary>
        /// Both sides share dead zone 25, speed range 2.0 to 9.0, acceleration mode 1, auto corners
        /// on and no Y inversion; they differ only in joystick type, 1 on the left and 3 on the
        /// right.
        /// </summary>
        public FREESettings()
        {
            SSEMode = true;

            LeftJoystickType = 1;
            LeftJoystickAutoCorners = true;
            LeftAccelerationMode = 1;

            RightJoystickType = 3;
            RightJoystickAutoCorners = true;
            RightAccelerationMode = 1;

            LeftDeadZone = 25;
            LeftSpeedMin = 2.0;
            LeftSpeedMax = 9.0;
            LeftYInvert = false;

            RightDeadZone = 25;
            RightSpeedMin = 2.0;
            RightSpeedMax = 9.0;
            RightYInvert = false;
        }

        /// <summary>
        /// Speeds arrive as int and widen to double, so this constructor only gives whole numbers,
        /// for example 2 becomes 2.0. Parameters run per side in the order type, auto corners, dead
        /// zone, min speed, max speed, Y invert, acceleration mode. Values are stored as given with
        /// no range checks, so min 9 and max 2 stay that way.
        /// </summary>
        public FREESettings(bool sseMode, int leftJoystickType, bool leftJoystickAutoCorners, int leftDeadZone, int leftSpeedMin, int leftSpeedMax, bool leftYInvert,
            int leftAccelerationMode,
            int rightJoystickType, bool rightJoystickAutoCorners, int rightDeadZone, int rightSpeedMin, int rightSpeedMax, bool rightYInvert,
            int rightAccelerationMode)
        {
            SSEMode = sseMode;

            LeftJoystickType = leftJoystickType;
            LeftJoystickAutoCorners = leftJoystickAutoCorners;
            LeftAccelerationMode = leftAccelerationMode;

            RightJoystickType = rightJoystickType;
            RightJoystickAutoCorners = rightJoystickAutoCorners;
            RightAccelerationMode = rightAccelerationMode;

            LeftDeadZone = leftDeadZone;
            LeftSpeedMin = leftSpeedMin;
            LeftSpeedMax = leftSpeedMax;
            LeftYInvert = leftYInvert;

            RightDeadZone = rightDeadZone;
            RightSpeedMin = rightSpeedMin;
            RightSpeedMax = rightSpeedMax;
            RightYInvert = rightYInvert;
        }

        public bool SSEMode
        {
            get;
            set;
        }

        public int LeftJoystickType
        {
            get;
            set;
        }

        public bool LeftJoystickAutoCorners
        {
            get;
            set;
        }

        public int RightJoystickType
        {
            get;
            set;
        }

        public bool RightJoystickAutoCorners
        {
            get;
            set;
        }

        public int LeftDeadZone
        {
            get;
            set;
        }

        public double LeftSpeedMin
        {
            get;
            set;
        }

        public double LeftSpeedMax
        {
            get;
            set;
        }

        public bool LeftYInvert
        {
            get;
            set;
        }

        public int RightDeadZone
        {
            get;
            set;
        }

        public double RightSpeedMin
        {
            get;
            set;
        }

        public double RightSpeedMax
        {
            get;
            set;
        }

        public bool RightYInvert
        {
            get;
            set;
        }

        public int LeftAccelerationMode
        {
            get;
            set;
        }

        public int RightAccelerationMode
        {
            get;
            set;
        }

        /// <summary>
        /// Static and instance-free: it calls the driver singleton at once and neither reads nor
        /// changes the SSEMode property of any FREESettings.
        /// </summary>
        public static void SetSSEModeDirectly(bool sseMode)
        {
            BusDriverWrapper.BusDriverInstance.FreeSetSSEMode(sseMode);
        }
    }
}
