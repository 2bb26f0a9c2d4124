/*
 * Pushes the stored mouse settings to the driver when the detector is initialized. The constructor
 * gets a driver wrapper from the plugin, and Initialize sends CPI, illumination and polling values
 * through it.
 */
using System.Collections.Generic;
using PluginAbstract;
using Utilities;

namespace D3MousePlugin {
   public class D3MouseDetector : DetectorAbstract {
      #region Member Variables
      const int defaultProfileNr = 0;
      D3Plugin plugin;
      readonly DriverWrapper wrapper;
      #endregion

      public D3MouseDetector(D3Plugin plugin) {
         this.plugin = plugin;
         wrapper = plugin.GetDriverWrapper();
      }

      public override void Dispose() {
      }

      /// <summary>
      /// Settings that are missing or of another type are replaced by a default-constructed object,
      /// so the driver always receives a full parameter set. The polling value sent is the driver
      /// code from GetPollingRateFromArr, not a rate in Hz.
      /// </summary>
      protected override void Initialize(Dictionary<object, int> triggers2ActionIDs) {
         var mouseSettings = settings as D3MousePluginSettings;
         if (mouseSettings == null) {
            SystemOutput.WriteLine("Settings recreated plugin");
            mouseSettings = new D3MousePluginSettings();
         }
         if (mouseSettings != null && wrapper != null) {
            SystemOutput.WriteLine("Mouse settings to driver:{0}", mouseSettings);
            wrapper.D3SetParams(mouseSettings.CpiLed1On, mouseSettings.CpiLed2Off, mouseSettings.Illumnationuintensity, mouseSettings.IllumnationPulsation, mouseSettings.GetPollingRateFromArr());
         }
      }
   }
}
