/*
 * Wraps the host driver for one hardware ID. It keeps the handles of devices whose VID and PID
 * match that ID, and relays key and mouse events only for those handles. The constructor
 * subscribes to the driver's Connect, key and mouse events, then enumerates devices, and every
 * connect notification rebuilds the handle list from scratch. Parameter and lighting calls go
 * straight to the driver with the caller's handle.
 */
using System;
using System.Collections.Generic;

namespace D3MousePlugin {
   public class DriverWrapper {
      readonly ISSPlugin.ISSDriverWrapper _driver;
      readonly string _hardwareID;
      /// <summary>
      /// This list is replaced, not modified, on each enumeration, so an EnumerateHandles loop
      /// already running keeps iterating the previous list.
      /// </summary>
      List<uint> _handles = new List<uint>();
      const String Vid = "VID";
      const String Pid = "PID";
      /// <summary>
      /// Characters used to split hardware IDs: backslash, ampersand and underscore.
      /// </summary>
      const String Sepparators = "\\&_";

      public DriverWrapper(ISSPlugin.ISSDriverWrapper driver, string hardwareID) {
         _driver = driver;
         _driver.Connect += driver_Connect;
         _driver.MesureKey += driver_MesureKey;
         _driver.MesureMouse += driver_MesureMouse;
         _hardwareID = hardwareID;
         EnumerateDevices(hardwareID);
      }

      public event ISSPlugin.MesureKeyEventHandler MeasureKey;

      public event ISSPlugin.MesureMouseEventHandler MeasureMouseMovement;
      /// <summary>
      /// Volatile declaration to make sure that threads always see the latest value of the variable.
      /// </summary>
      volatile bool _editorIsWatching;
      public bool EditorIsWatching {
         get { return _editorIsWatching; }
         set { _editorIsWatching = value; }
      }

      /// <summary>
      /// Asks the driver for its device count on each loop pass. Each index is mapped to a device
      /// ID, and IDs whose hardware string matches by VID and PID are kept.
      /// </summary>
      void EnumerateDevices(string hardwareID) {
         _handles = new List<uint>();
         for (uint i = 0; i < _driver.EnumerateDevices(); i++) {
            uint deviceID = _driver.GetDeviceID(i);

            string hwid = _driver.GetHardwareID(deviceID);
            if (CheckDeviceSID(hwid, hardwareID)) {
               _handles.Add(deviceID);
            }
         }
      }

      /// <summary>
      /// Matches only when both VID and PID equal; other segments such as revision are ignored.
      /// A string with no VID or PID does not match.
      /// </summary>
      bool CheckDeviceSID(string deviceSID, string hardwareID) {
         // Any parse failure, including a missing token or one at the end of the string, counts as
         // a mismatch instead of propagating.
         try {
         if (ExtractVid(deviceSID) != ExtractVid(hardwareID)) {
            return false;
         }
         if (ExtractPid(deviceSID) != ExtractPid(hardwareID)) {
            return false;
         }
         return true;
         } catch (Exception) {
            return false;
         }
      }

      public static string ExtractVid(string hardwareString) {
         return ExtractPart(hardwareString, Vid);
      }

      public static string ExtractPid(string hardwareString) {
         return ExtractPart(hardwareString, Pid);
      }

      /// <summary>
      /// Splits on the separators and returns the token after a case-insensitive match. For
      /// "USB\VID_1234&amp;PID_5678" the parts are USB, VID, 1234, PID, 5678, so VID gives "1234".
      /// A matching token in last place makes parts[i + 1] throw IndexOutOfRangeException, and no
      /// match throws a plain Exception.
      /// </summary>
      private static string ExtractPart(string hardwareString, string part) {
         string[] parts = hardwareString.Split(Sepparators.ToCharArray());
         for (int i = 0; i < parts.Length; i++) {
            if (parts[i].ToLowerInvariant() == part.ToLowerInvariant()) {
               return parts[i + 1];
            }
         }
         throw new Exception("Error parsing pid");
      }

      public IEnumerable<uint> EnumerateHandles() {
         foreach (uint handle in _handles) {
            yield return handle;
         }
      }

      /// <summary>
      /// Forwards only events from matched handles; with no subscriber or an unknown ID the event
      /// is dropped.
      /// </summary>
      void driver_MesureMouse(uint ID, int MoveX, int MoveY, int MoveW) {
         if (MeasureMouseMovement != null && _handles.Contains(ID)) {
            MeasureMouseMovement(ID, MoveX, MoveY, MoveW);
         }
      }

      void driver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime) {
         if (MeasureKey != null && _handles.Contains(ID)) {
            MeasureKey(ID, UsagePage, UsageID, IsPress, ClickTime);
         }
      }

      /// <summary>
      /// The arguments are ignored; any connect or disconnect triggers a full re-enumeration
      /// against the stored hardware ID.
      /// </summary>
      void driver_Connect(int ID, bool IsConnect, int Device) {
         EnumerateDevices(_hardwareID);
      }

      internal void SetWOWBackColor(uint handle, ushort red, ushort green, ushort blue) {
         _driver.SetWOWBackColor(handle, red, green, blue);
      }

      internal void SetWOWLightIntensity(uint handle, ushort intensity) {
         _driver.SetWOWLightIntensity(handle, intensity);
      }

      internal void SetWOWLightPulsation(uint handle, ushort pulsation) {
         _driver.SetWOWLightPulsation(handle, pulsation);
      }

      /// <summary>
      /// Arguments keep the driver's order. The detector passes the polling code from
      /// GetPollingRateFromArr here, not the rate in Hz.
      /// </summary>
      internal void D3SetParams(uint CpiLed1On, uint CpiLed2Off, uint IllumnationIntensity, uint IllumnationPulsation, uint PollingRate) {
         _driver.D3SetParams(CpiLed1On, CpiLed2Off, IllumnationIntensity, IllumnationPulsation, PollingRate);
      }

      internal void D3GetParams(out uint CpiLed1On, out uint CpiLed2Off, out uint IllumnationIntensity, out uint IllumnationPulsation, out uint PollingRate) {
         _driver.D3GetParams(out CpiLed2Off, out CpiLed1On, out IllumnationIntensity, out IllumnationPulsation, out PollingRate);
      }
   }
}
