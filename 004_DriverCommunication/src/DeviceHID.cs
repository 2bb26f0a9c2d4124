using System;
using System.Collections.Generic;
using System.Globalization;

namespace DriverCommunication
{
    /// <summary>
    /// Vendor and product id of a device, read from a hardware id such as
    /// "USB\VID_1038&amp;PID_1362&amp;MI_00" or a database PhysID such as "VID_1038&amp;PID_1362".
    /// Two ids are equal when vendor and product match; other parts (interface, cover) are ignored.
    /// </summary>
    public class DeviceHID : IComparable<DeviceHID>
    {
        private const string vid_string = "vid";
        private const string pid_string = "pid";

        private readonly int vid;
        private readonly int pid;

        public DeviceHID(string hid)
            : this(SplitString(hid))
        {
        }

        /// <summary>
        /// A missing "vid" or "pid" key gives 0.
        /// </summary>
        public DeviceHID(Dictionary<string, string> parsed)
        {
            vid = parsed.ContainsKey(vid_string) ? HexStringToInt(parsed[vid_string]) : 0;
            pid = parsed.ContainsKey(pid_string) ? HexStringToInt(parsed[pid_string]) : 0;
        }

        public DeviceHID(int pid, int vid)
        {
            this.pid = pid;
            this.vid = vid;
        }

        public int Pid
        {
            get { return pid; }
        }

        /// <summary>
        /// Splits at '\' and '&amp;', then each part at its first '_', into lower-case keys:
        /// "USB\VID_1038&amp;PID_1362&amp;KID_00001A" gives vid=1038, pid=1362, kid=00001A. Parts
        /// without '_' are skipped.
        /// </summary>
        public static Dictionary<string, string> SplitString(string hid)
        {
            Dictionary<string, string> parsed = new Dictionary<string, string>();
            foreach (string part in hid.Split('\\', '&'))
            {
                int i = part.IndexOf('_');
                if (i > 0)
                    parsed[part.Substring(0, i).ToLowerInvariant()] = part.Substring(i + 1);
            }
            return parsed;
        }

        public static int HexStringToInt(string hex)
        {
            return int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Upper-case hex without padding: 26 gives "1A".
        /// </summary>
        public static string IntToHexString(int value)
        {
            return value.ToString("X", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The form the database keeps in Devices.PhysID, e.g. "VID_1038&amp;PID_1362".
        /// </summary>
        public string MakeHardwareSID()
        {
            return string.Format("VID_{0}&PID_{1}", IntToHexString(vid).PadLeft(4, '0'), IntToHexString(pid).PadLeft(4, '0'));
        }

        /// <summary>
        /// Orders by vendor, then by product.
        /// </summary>
        public int CompareTo(DeviceHID other)
        {
            int vidComp = vid.CompareTo(other.vid);
            if (vidComp != 0)
                return vidComp;
            return pid.CompareTo(other.pid);
        }

        public override bool Equals(object obj)
        {
            DeviceHID other = obj as DeviceHID;
            return other != null && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return (vid << 16) ^ pid;
        }

        public override string ToString()
        {
            return MakeHardwareSID();
        }
    }
}
