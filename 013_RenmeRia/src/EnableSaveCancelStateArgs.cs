/*
 * Event data holding one enable flag, stored at construction and read through Item.
 */
using System;

namespace RenmeRia
{
    public class EnableSaveCancelStateArgs : EventArgs
    {
        private bool _Item;
        public EnableSaveCancelStateArgs(bool enable)
        {
            _Item = enable;
        }

        public bool Item
        {
            get { return _Item; }
        }
    }
}
