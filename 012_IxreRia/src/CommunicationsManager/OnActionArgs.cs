/*
 * Event data for a fired action: an integer action code, the trigger that caused it as an untyped
 * object, and the hardware device ID as a plain string. All three are set once by the constructor
 * and exposed read-only, so handlers must cast Trigger themselves.
 */
using System;
using DriverCommunication;
using Utilities;
using IxreRia.DBManager;

namespace CommunicationsManager
{
    public class OnActionArgs:EventArgs
    {
        private readonly object _trigger;
        private readonly int _action;
        private readonly String _hardwareDeviceId;

        public OnActionArgs(int action, object trigger, string hardwareDeviceId)
        {
            _action = action;
            _trigger = trigger;
            _hardwareDeviceId = hardwareDeviceId;
        }

        public object Trigger
        {
            get
            { return _trigger; }
        }

        public int Action
        {
            get
            { return _action; }
        }

        public string HardwareDeviceId
        {
            get { return _hardwareDeviceId; }
        }
    }
}
