/*
 * Holds the serializable mouse parameters and turns a stored polling index into either a driver
 * code or a rate in Hz. pollingRate indexes two parallel tables: index 3 means code 1 and 1000 Hz.
 * ConvertPollingRate goes the other way, from Hz to index.
 */
using System;

namespace D3MousePlugin {
   [Serializable]
   public class D3MousePluginSettings : PluginAbstract.PluginSettings {
      readonly uint _cpiLed1On = 0x10;
      readonly uint _cpiLed2Off = 0x20;
      uint pollingRate = 3;
      readonly uint illumnationuintensity = 0x04;
      readonly uint illumnationPulsation = 0x02;

      public D3MousePluginSettings()
      {
      }

      public D3MousePluginSettings(uint cpiLed1On, uint cpiLed2Off, uint pollingRate, uint illumnationuintensity, uint illumnationPulsation) {
         _cpiLed1On = cpiLed1On;
         _cpiLed2Off = cpiLed2Off;
         this.pollingRate = pollingRate;
         this.illumnationuintensity = illumnationuintensity;
         this.illumnationPulsation = illumnationPulsation;
      }

      #region Properties

      /// <summary>
      /// Entries at the same position describe the same setting, so both tables must keep equal
      /// length and matching order.
      /// </summary>
      static readonly uint[] polligArr = { 4, 3, 2, 1 };
      static readonly uint[] polligValsArr = { 125, 250, 500, 1000 };

      public override String ToString() {
         return String.Format("Cpi1 {0}, Cpi2 {1}, Intensity {2}, Pulsation {3} Polling {4}", _cpiLed1On, _cpiLed2Off, illumnationuintensity, illumnationPulsation, GetPollingRateFromArr());
      }

      /// <summary>
      /// Returns the index of an exact Hz match, so 500 gives 2. Any rate not in the table, such as
      /// 300, yields 0, which is the 125 Hz slot.
      /// </summary>
      public static uint ConvertPollingRate(uint rate) {
         for (int i = 0; i < polligValsArr.Length; i++) {
            if (polligValsArr[i] == rate) {
               return (uint)i;
            }
         }
         return 0;
      }

      public uint CpiLed1On {
         get { return _cpiLed1On; }
      }
      public uint CpiLed2Off {
         get { return _cpiLed2Off; }
      }
      public uint PollingRate {
         get { return pollingRate; }
      }
      public uint Illumnationuintensity {
         get { return illumnationuintensity; }
      }
      public uint IllumnationPulsation {
         get { return illumnationPulsation; }
      }
      #endregion

      /// <summary>
      /// Clamps an out-of-range index to the last entry and writes it back into the field, so a
      /// stored 7 becomes 3 and returns 1000.
      /// </summary>
      internal uint GetPollingRateFromArrValues() {
         if (pollingRate < 0) {
            pollingRate = 0;
         }
         if (pollingRate >= polligValsArr.Length) {
            pollingRate = (uint)(polligValsArr.Length - 1);
         }
         return polligValsArr[pollingRate];
      }

      /// <summary>
      /// Same clamping against polligArr, so index 2 returns code 2. ToString also calls this, so
      /// formatting can rewrite pollingRate.
      /// </summary>
      internal uint GetPollingRateFromArr() {
         if (pollingRate < 0) {
            pollingRate = 0;
         }
         if (pollingRate >= polligArr.Length) {
            pollingRate = (uint)(polligArr.Length - 1);
         }
         return polligArr[pollingRate];
      }
   }
}
