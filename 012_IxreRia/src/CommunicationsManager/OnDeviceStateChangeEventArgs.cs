/*
 * Event data for a device state transition: the device's identifying string plus the state it left
 * and the state it entered, both ConnectedDevice.State values. They are fixed at construction, so
 * a handler can compare OldState with NewState to react only to specific transitions.
 */
using System;

namespace IxreRia.CommunicationsManager
{
    public class OnDeviceStateChangeEventArgs : EventArgs
    {
        private readonly string _relatedDevice;
        private readonly ConnectedDevice.State _oldState;
        private readonly ConnectedDevice.State _newState;

        public OnDeviceStateChangeEventArgs(string relatedDevice, ConnectedDevice.State oldState, ConnectedDevice.State newState)
        {
            _relatedDevice = relatedDevice;
            _oldState = oldState;
            _newState = newState;
        }

        public string RelatedDevice
        {
            get { return _relatedDevice; }
        }

        public ConnectedDevice.State OldState
        {
            get { return _oldState; }
        }

        public ConnectedDevice.State NewState
        {
            get { return _newState; }
        }
    }
}
