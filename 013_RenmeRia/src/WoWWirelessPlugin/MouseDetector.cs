using System;
using System.Collections.Generic;
using PluginAbstract;
using ISSPlugin;
using Utilities;

namespace WoWWirelessPlugin
{
    /// <summary>
    /// Sends the profile's settings (defaults when it holds none) to the wireless mice when the
    /// profile is activated.
    /// </summary>
    public class MouseDetector : DetectorAbstract
    {
        private readonly ISSDriverWrapper _driver;

        public MouseDetector(ISSDriverWrapper driver)
        {
            _driver = driver;
        }

        public override void Dispose()
        {
        }

        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            var set = settings as MousePluginSettings ?? new MousePluginSettings();
            // No driver instance: nothing to send to.
            if (_driver == null)
                return;
            try
            {
                _driver.WoWWirelessSetParams(set.CPI1, set.CPI2, set.LedIntensity, set.LedPulsation, set.PollingRate, set.LiftDistance, isInGameMode);
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }
        }
    }
}
