/*
 * Event data carrying a tab name, fixed at construction and read through TabName.
 */
using System;

namespace RenmeRia
{
    public class ChangeTabsEventArgs : EventArgs
    {
        private string _TabName;
        public ChangeTabsEventArgs(string tab)
        {
            _TabName = tab;
        }

        public string TabName
        {
            get
            {
                return _TabName;
            }
        }
    }
}
