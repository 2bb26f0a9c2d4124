/*
 * Holds a serializable, read-only set of mouse parameters. The parameterless constructor keeps the
 * field defaults (intensity 4, pulsation 1, CPI 2, polling 1), and the other constructor sets all
 * four at once.
 */
using System;
using PluginAbstract;

namespace WoWGoldPlugin
{
    
    [Serializable]
    public class MousePluginSettings: PluginSettings
    {
        private readonly uint _ledIntensity = 4;
        private readonly uint _ledPulsation = 1;
        private readonly uint _cpi = 2;
        private readonly uint _pollingRate = 1;
        public MousePluginSettings()
        {
            
        }
        /// <summary>
        /// Values are stored as given, with no range check.
        /// </summary>
        public MousePluginSettings(uint ledIntensity, uint ledPulsation, uint cpi, uint pollingRate)
        {
            _ledIntensity = ledIntensity;
            _ledPulsation = ledPulsation;
            _cpi = cpi;
            _pollingRate = pollingRate;
        }
        public uint LedIntensity
        {
            get { return _ledIntensity; }
        }
        public uint LedPulsation
        {
            get { return _ledPulsation; }    
        }
        public uint CPI
        {
            get { return _cpi; }
        }
        public uint PollingRate
        {
            get { return _pollingRate; }
        }
    }
}
