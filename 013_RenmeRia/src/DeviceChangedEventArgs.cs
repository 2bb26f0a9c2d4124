/*
 * Event data carrying a DeviceInfoStruct, stored at construction and exposed read-only through
 * Item.
 */
using System;
using IxreRia.BLManager.Entities;

namespace RenmeRia
{
    public class DeviceChangedEventArgs : EventArgs
    {
        private DeviceInfoStruct _Item;
        public DeviceChangedEventArgs(DeviceInfoStruct item)
        {
            _Item = item;
        }

        public DeviceInfoStruct Item
        {
            get { return _Item; }
        }
    }
}
