/*
 * Event data carrying a MasterProfile, stored at construction without a null check and returned by
 * the read-only Item property.
 */
using System;
using IxreRia.BLManager.Entities;

namespace RenmeRia
{
    public class ProfileChangedEventArgs : EventArgs
    {
        private MasterProfile _Item;
        public ProfileChangedEventArgs(MasterProfile item)
        {
            _Item = item;
        }

        public MasterProfile Item
        {
            get { return _Item; }
        }
    }
}
