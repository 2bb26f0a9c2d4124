/*
 * Event data carrying a new size value, fixed at construction and read-only afterward.
 */
using System;

namespace RenmeRia
{
    public class ControllerSizeChangedEventArgs : EventArgs
    {
        public ControllerSizeChangedEventArgs(float newSize)
        {
            NewSize=newSize;
        }

        public float NewSize { get; private set; }
    }
}
