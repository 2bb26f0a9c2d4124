/*
 * Sends headset settings to the driver when the detector is initialized. A null settings object is
 * replaced with defaults built for the headset kind chosen at construction. Any other object that
 * is not a D3HeadsetSettings makes the call return without sending anything. Otherwise the mixer,
 * preamp, mic, intensity and pulsation values go to the driver in one call.
 */
using System.Collections.Generic;
using ISSPlugin;

namespace D3HeadsetPlugin.D3
{
    public class D3HeadsetDetector : ISSDetector
    {
        private readonly bool isD3H = true;
        private readonly ISSDriverWrapper _driver;
        public D3HeadsetDetector(ISSDriverWrapper driver, bool isD3Headset)
        {
            _driver = driver;
            isD3H = isD3Headset;
        }

        public void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback,
            OnActionEvent onActionCallback, object settings, bool isInGameMode)
        {
            if (settings == null)
            {
                // With the flag set, the defaults use pulsation 2, otherwise 0; the mixer holds
                // five levels of 50.
                settings = new D3HeadsetSettings(isD3H);
            }

            if (settings as D3HeadsetSettings == null) return;

            var headsetSettings = (D3HeadsetSettings)settings;

            _driver.D3HeadsetSetParams(headsetSettings.Mixer, headsetSettings.Preamp, headsetSettings.Mic, headsetSettings.Intensity, headsetSettings.Pulsation);
        }


        public void SetStatisticsMode(bool mode)
        {
        }

        public void Dispose()
        {
        }
    }
}
