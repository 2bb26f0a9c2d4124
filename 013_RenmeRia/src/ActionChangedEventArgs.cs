/*
 * Event data carrying a ProfileAction read through Item; Empty builds a new instance with a null
 * Item on every access instead of sharing one.
 */
using System;
using IxreRia.BLManager.Entities;

namespace RenmeRia
{
    public class ActionChangedEventArgs : EventArgs
    {
        private ProfileAction _Item;
        public ActionChangedEventArgs(ProfileAction action)
        {
            _Item = action;
        }

        public static ActionChangedEventArgs Empty
        {
            get { return new ActionChangedEventArgs(null); }
        }

        public ProfileAction Item
        {
            get { return _Item; }
        }
    }
}
