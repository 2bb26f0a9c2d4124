/*
 * On initialization, pushes mouse settings (CPI, LED intensity and pulsation, polling rate and
 * game mode) to the driver through the plugin's shared DriverWrapper. When the base settings are
 * not MousePluginSettings, it uses a default instance instead.
 */
using System;
using System.Collections.Generic;
using PluginAbstract;
using ISSPlugin;
using Utilities;

namespace WoWGoldPlugin
{
    public class MouseDetector: DetectorAbstract
    {
        private string _sid;
        private readonly Plugin _plugin;
        private readonly DriverWrapper _wrapper;

        public MouseDetector(string sid, Plugin plugin)
        {
            _sid = sid;
            _plugin = plugin;
            _wrapper = _plugin.GetDriverWrapper();            
        }

        #region ISSDetector Members

        public override void Dispose()
        {
            
        }

        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            var set = settings as MousePluginSettings;
            if (set == null)
            {
                set = new MousePluginSettings();
            }
            // A null wrapper means the plugin had no driver instance, and then no settings are
            // sent.
            if (_wrapper != null)
            {
                foreach (var handle in _wrapper.EnumerateHandles())
                {

                    try
                    {
                        // The call takes no handle, so the same parameters go out once per matched
                        // device. Failures are logged and the loop continues.
                        _wrapper.WoWGoldSetParams(set.CPI, set.LedIntensity, set.LedPulsation,set.PollingRate, isInGameMode);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                    }

                }
            }
        }
        #endregion
    }
}
