/*
 * Keeps only the driver's devices whose VID and PID match a given hardware ID, puts those into
 * measure mode, and relays key and mouse measurements for them alone. The constructor hooks the
 * driver events and then scans. Each connect event rescans and replaces the handle list. Parameter
 * get and set calls pass straight through to the driver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ISSPlugin;

namespace WoWGoldPlugin
{
    public class DriverWrapper
    {
        readonly ISSDriverWrapper _driver;
        private readonly string _hardwareID;

        public DriverWrapper(ISSDriverWrapper driver, string hardwareID)
        {
            _driver = driver;
            // Handlers are attached before the first scan. The connect handler rebuilds the handle
            // list on any connect notification.
            _driver.Connect += (driver_Connect);
            _driver.MesureKey += new MesureKeyEventHandler(driver_MesureKey);
            _driver.MesureMouse += new MesureMouseEventHandler(driver_MesureMouse);
            _hardwareID = hardwareID;
            EnumerateDevices(hardwareID);
        }
        private List<uint> _handles = new List<uint>();
        private void EnumerateDevices(string hardwareID)
        {
            // A fresh list is built on each scan, so handles from earlier scans never linger.
            _handles = new List<uint>();
            for (uint i = 0; i < _driver.EnumerateDevices(); i++)
            {
                uint handle = _driver.GetDeviceID(i);
                var deviceSID = _driver.GetHardwareID(handle);
                if (CheckDeviceSID(deviceSID, hardwareID))
                {
                    _driver.SetMesureMode(handle,true);
                    _handles.Add(handle);                    
                }
            }
        }
        private bool CheckDeviceSID(string deviceSID, string hardwareID)
        {            
            // The VID values must be equal, and so must the PID values, compared as exact,
            // case-sensitive strings. Any parsing exception counts as no match.
            try
            {
            if (ExtractVid(deviceSID) != ExtractVid(hardwareID))
            {
                return false;
            }
            if (ExtractPid(deviceSID) != ExtractPid(hardwareID))
            {
                return false;
            }            
            return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private const string Vid = "VID";

        public static string ExtractVid(string hardwareString)
        {
            return ExtractPart(hardwareString, Vid);
        }

        private const string Pid = "PID";

        public static string ExtractPid(string hardwareString)
        {
            return ExtractPart(hardwareString, Pid);
        }

        private const string Sepparators = "\\&_";
        /// <summary>
        /// Splits on backslash, ampersand and underscore, then returns the token after the first
        /// one that equals part, ignoring case. For example, "USB\VID_12AB&amp;PID_34CD" splits to
        /// USB, VID, 12AB, PID, 34CD, so "VID" gives "12AB". It throws when no token matches.
        /// </summary>
        private static string ExtractPart(string hardwareString, string part)
        {
            string[] parts = hardwareString.Split(Sepparators.ToCharArray()); 
            for (var i = 0; i< parts.Length; i++)
            {
                if (parts[i].ToLowerInvariant() == part.ToLowerInvariant())
                {
                    return parts[i + 1];
                }

            }
            throw new Exception("Error parsing pid");
           
        }

        public IEnumerable<uint> EnumerateHandles()
        {
            // foreach reads the _handles field once, so a rescan during iteration leaves this
            // enumeration on the old list.
            foreach (var handle in _handles)
            {
                yield return handle;
            }
        }
        private volatile bool _editorIsWatching;
        public bool EditorIsWatching
        {
            get
            {
                return _editorIsWatching;
            }
            set
            {
                _editorIsWatching = value;
            }
        }
        public event MesureKeyEventHandler MeasureKey;

        public event MesureMouseEventHandler MeasureMouseMovement;

        void driver_MesureMouse(uint ID, int MoveX, int MoveY, int MoveW)
        {
            // A measurement is forwarded only when a listener exists and the reporting device is a
            // matched handle. All others are dropped.
            if(MeasureMouseMovement != null  &&  _handles.Contains(ID))
            {
                MeasureMouseMovement(ID,MoveX,MoveY,MoveW);
            }
        }

       
        void driver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {

            if (MeasureKey != null && _handles.Contains(ID) )
            {
                MeasureKey(ID, UsagePage, UsageID, IsPress, ClickTime);
            }

        }

        /// <summary>
        /// The arguments are ignored. Every notification triggers a full rescan with the stored
        /// hardware ID.
        /// </summary>
        void driver_Connect(int ID, bool IsConnect, int Device)
        {
            EnumerateDevices(_hardwareID);
        }

        internal void WoWGoldSetParams(uint cpi, uint intensity,uint pulsation, uint polling, bool isInGameMode)
        {
            _driver.WoWGoldSetParams(cpi,intensity,pulsation,polling, isInGameMode);
        }
        internal void WoWGoldGetParams(out uint cpi, out uint intensity, out uint pulsation, out uint polling, out bool isInGameMode)
        {
            _driver.WoWGoldGetParams(out cpi, out intensity, out pulsation, out polling, out isInGameMode);
        }

    }
}
