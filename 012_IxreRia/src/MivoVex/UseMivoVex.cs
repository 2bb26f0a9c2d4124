/*
 * Defines a StringWriter that reports an encoding chosen by the caller, and DeviceCoverID, a key
 * that pairs a DeviceHID with an integer cover ID read from a "kid" field. A DeviceCoverID can be
 * parsed from a hardware ID string through DeviceHID.SplitString, or built from parts or from hex
 * strings. MakeHardwareSID turns it back into an ID string, and its comparison, equality and
 * hashing let it serve as a sorted or hashed key.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DriverCommunication;
using Microsoft.CSharp;
using Utilities;


namespace IxreRia.MivoVex
{
    public class StringWriterWithEncoding: System.IO.StringWriter
    {
        readonly System.Text.Encoding _encoding;

        public StringWriterWithEncoding(System.Text.StringBuilder builder, System.Text.Encoding encoding)
            :base(builder)
    {
        _encoding = encoding;
    }

    /// <summary>
    /// StringWriter otherwise reports UTF-16; writers that read Encoding, such as an XmlWriter
    /// writing its declaration, pick up this value instead.
    /// </summary>
    public override System.Text.Encoding Encoding
    {
        get { return _encoding; }
    }
}

    public class DeviceCoverID : IComparable<DeviceCoverID>, IEquatable<DeviceCoverID>
    {
        private const string kid_string = "kid";
        private readonly DeviceHID deviceID;
        private readonly int coverID;

        public DeviceCoverID(string hid)
            : this(DeviceHID.SplitString(hid))
        {
        }

        /// <summary>
        /// When the parsed fields have no "kid" entry, the cover ID becomes 0, which NoCover treats
        /// as having no cover.
        /// </summary>
        public DeviceCoverID(Dictionary<string, string> parsed)
        {
            deviceID = new DeviceHID(parsed);
            coverID = ExtractCoverID(parsed);
        }

        public DeviceCoverID(DeviceHID deviceID, int coverID)
        {
            this.deviceID = deviceID;
            this.coverID = coverID;
        }

        public DeviceCoverID(string vidStr, string pidStr, string kidStr)
        {
            int vidInt = DeviceHID.HexStringToInt(vidStr);
            int pidInt = DeviceHID.HexStringToInt(pidStr);
            int kidInt = DeviceHID.HexStringToInt(kidStr);
            // The DeviceHID constructor takes the pid before the vid, the reverse of this
            // constructor's parameter order.
            deviceID = new DeviceHID(pidInt, vidInt);
            coverID = kidInt;
        }

        public DeviceHID DeviceID
        {
            get { return deviceID; }
        }

        public int CoverID
        {
            get { return coverID; }
        }

        private int ExtractCoverID(Dictionary<string, string> parsed)
        {
            if (parsed.ContainsKey(kid_string))
            {
                return DeviceHID.HexStringToInt(parsed[kid_string]);
            }
            else
            {
                return 0;
            }
        }

        public bool NoCover
        {
            get { return coverID == 0; }
        }

        public bool UsesCover
        {
            // Decided only by the device's Pid, independently of whether a cover ID is set.
            get { return BusDriverWrapper.DeviceUsesCover(deviceID.Pid); }
        }

        public string MakeHardwareSID()
        {
            if (NoCover)
            {
                return deviceID.MakeHardwareSID();
            }
            else
            {
                string kidString = DeviceHID.IntToHexString(coverID);
                // Left-pads the hex text to six characters; for example, "A3" becomes "0000A3",
                // giving "<device SID>&KID_0000A3".
                while (kidString.Length < 6)
                {
                    kidString = "0" + kidString;
                }
                return string.Format("{2}&{0}_{1}", kid_string.ToUpperInvariant(), kidString, deviceID.MakeHardwareSID());
            }
        }

        public override int GetHashCode()
        {
            // Hashes only coverID, which stays consistent with Equals because equal keys share a
            // cover ID; keys that differ only by device hash alike.
            return coverID.GetHashCode();
        }

        public int CompareTo(DeviceCoverID other)
        {
            // Compares other's device with this one, so devices sort in the reverse of DeviceHID's
            // order, while cover IDs sort ascending.
            int deviceIDComp = other.DeviceID.CompareTo(DeviceID);
            if (deviceIDComp != 0)
            {
                return deviceIDComp;
            }
            return coverID.CompareTo(other.CoverID);
        }

        public bool Equals(DeviceCoverID other)
        {
            return CompareTo(other) == 0;
        }
    }
}
