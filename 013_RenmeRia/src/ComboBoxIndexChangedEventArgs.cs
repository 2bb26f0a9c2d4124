/*
 * Event data holding a combo box index, set once in the constructor and read through Item.
 */
using System;

namespace RenmeRia
{
    public class ComboBoxIndexChangedEventArgs : EventArgs
    {
        private int _Item;
        public ComboBoxIndexChangedEventArgs(int index)
        {
            _Item = index;
        }

        public int Item
        {
            get { return _Item; }
        }
    }
}
