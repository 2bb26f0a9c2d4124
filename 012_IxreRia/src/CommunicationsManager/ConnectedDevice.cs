using System;
using IxreRia.MivoVex;
using DeviceHID = DriverCommunication.DeviceHID;

namespace IxreRia.CommunicationsManager
{
    /// <summary>
    /// Store device handle and hardware ID data.
    /// </summary>
    public class ConnectedDevice : IEquatable<ConnectedDevice>
    {
        /// <summary>
        /// Identity of the device: Equals and GetHashCode compare only this value, so two instances
        /// with different hardware IDs but the same handle count as equal.
        /// </summary>
        private readonly uint _handle;
        private readonly string _hardwareID;

        public ConnectedDevice(uint handle, string hardwareID)
        {
            _handle = handle;
            _hardwareID = hardwareID;
        }

        /// <summary>
        /// Make device HID without 'Cover Area' from <see cref="HardwareID"/>.
        /// </summary>
        /// <returns></returns>
        public DeviceHID MakeDeviceIDWithoutCover()
        {
            return new DeviceHID(HardwareID);
        }
            
        /// <summary>
        /// Indicate the ST_HANDLE of current connected device.
        /// </summary>
        public uint Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Device hardware ID(HID).
        /// </summary>
        public string HardwareID
        {
            get { return _hardwareID; }
        }

        public bool Equals(ConnectedDevice other)
        {
            // A null argument yields false rather than throwing. HardwareID is ignored, so a
            // reconnected device given a new handle is treated as a different device.
            return other != null && other.Handle == Handle;
        }

        public override int GetHashCode()
        {
            // Hashes the same field Equals compares, keeping equal devices in the same hash
            // bucket.
            return Handle.GetHashCode();
        }

        /// <summary>
        /// Builds the cover-area variant from the same HardwareID used by MakeDeviceIDWithoutCover.
        /// </summary>
        internal DeviceCoverID MakeIDWithCoverFromSID()
        {
            return new DeviceCoverID(HardwareID);
        }

        /// <summary>
        /// Indicate device connection state.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Device connection state is unknown.
            /// </summary>
            Unknown,
            /// <summary>
            /// Device is connected.
            /// </summary>
            Connected,
            /// <summary>
            /// Device connection is lost.
            /// </summary>
            Disconnected,
        }
    }
}
