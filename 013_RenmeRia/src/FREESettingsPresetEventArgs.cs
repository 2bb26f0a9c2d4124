/*
 * Event data carrying a FREESettings object, stored at construction and returned unchanged through
 * the read-only Settings property.
 */
using System;
using IxreRia.Devices;

namespace RenmeRia
{
    public class FREESettingsPresetEventArgs : EventArgs
    {
        private FREESettings _Settings;
        public FREESettingsPresetEventArgs(FREESettings settings)
        {
            _Settings = settings;
        }

        public FREESettings Settings
        {
            get { return _Settings; }
        }
    }
}
