using System;
using PluginAbstract;

namespace WoWWirelessPlugin
{
    /// <summary>
    /// Settings of the wireless game mouse, as its settings tab edits them: LED intensity and
    /// pulsation, two CPI steps, polling rate and lift distance. Serializable so the profile can
    /// store them; values are read-only after construction.
    /// </summary>
    [Serializable]
    public class MousePluginSettings : PluginSettings
    {
        private readonly uint _ledIntensity = 4;
        private readonly uint _ledPulsation = 1;
        private readonly uint _cpi1 = 2;
        private readonly uint _cpi2 = 4;
        private readonly uint _pollingRate = 1;
        private readonly uint _liftDistance = 1;

        public MousePluginSettings()
        {
        }

        public MousePluginSettings(uint ledIntensity, uint ledPulsation, uint cpi1, uint cpi2, uint pollingRate, uint liftDistance)
        {
            _ledIntensity = ledIntensity;
            _ledPulsation = ledPulsation;
            _cpi1 = cpi1;
            _cpi2 = cpi2;
            _pollingRate = pollingRate;
            _liftDistance = liftDistance;
        }

        public uint LedIntensity { get { return _ledIntensity; } }
        public uint LedPulsation { get { return _ledPulsation; } }
        public uint CPI1 { get { return _cpi1; } }
        public uint CPI2 { get { return _cpi2; } }
        public uint PollingRate { get { return _pollingRate; } }
        public uint LiftDistance { get { return _liftDistance; } }

        public override string ToString()
        {
            return string.Format("LED {0}/{1}, CPI {2}/{3}, polling {4}, lift {5}", _ledIntensity, _ledPulsation, _cpi1, _cpi2, _pollingRate, _liftDistance);
        }
    }
}
