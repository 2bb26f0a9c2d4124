/*
 * Reads and writes user settings as key/value rows in a UserSettings table through BLManager.DBM,
 * and exposes them as static properties. Values come back as byte arrays and are decoded as UTF-8
 * strings, as Guids or as a flag taken from the first byte. Several properties cache the last
 * value read or written in static fields, so later reads skip the database. Writes update that
 * cache only when the database call succeeded. Read and write failures are swallowed and become
 * null, Guid.Empty or false.
 */
using System;
using System.Data.SQLite;
using System.Text;
using System.Xml.Serialization;
using IxreRia.BLManager;

namespace IxreRia.Utils
{
    public class UserSettings
    {
        public UserSettings()
        {
        }

        private const string skinKey = "LastSelectedSkin";
        private const string wowSkinKey = "WoWSkinAvailable";
        private const string d3SkinKey = "D3SkinAvailable";
        private const string trueString = "true";

        /// <summary>
        /// Guid.Empty and a null flag mean not yet loaded. A Guid that is missing or unreadable
        /// stays Empty and is queried again on each read.
        /// </summary>
        private static Guid _lastDevice = Guid.Empty;
        private static Guid _lastProfile = Guid.Empty;
        private static bool? _ShowWoWActionWarning = null;
        private static string _Language = string.Empty;

        public static bool D3SkinAvailable
        {
            // True only when the stored bytes decode to exactly "true". Assigning false writes
            // nothing, so a stored true stays.
            get { return (getStringValue(d3SkinKey) == trueString); }
            set
            {
                if (value)
                {
                    setValue(d3SkinKey, trueString);
                }
            }
        }

        public static bool WoWSkinAvailable
        {
            get { return (getStringValue(wowSkinKey) == trueString); }
            set
            {
                if (value)
                {
                    setValue(wowSkinKey, trueString);
                }
            }
        }

        public static string LastSelectedSkin
        {
            get { return getStringValue(skinKey); }
            set { setValue(skinKey, value); }
        }

        public static string Language
        {
            get
            {
                // A missing row stores null here, which is not string.Empty, so the value is not
                // queried again until a successful set.
                if (_Language == string.Empty)
                {
                    _Language = getStringValue("Language");
                }
                return _Language;
            }
            set
            {
                if (setValue("Language", value))
                {
                    _Language = value;
                }
            }
        }

        public static Guid LastSelectedDevice
        {
            get
            {
                if (_lastDevice == Guid.Empty)
                {
                    _lastDevice = getGuidValue("LastDevice");
                }
                return _lastDevice;
            }
            set
            {
                if (setValue("LastDevice", value))
                {
                    _lastDevice = value;
                }
            }
        }

        public static Guid LastSelectedProfile
        {
            get
            {
                if (_lastProfile == Guid.Empty)
                {
                    _lastProfile = getGuidValue("LastProfile");
                }
                return _lastProfile;
            }
            set
            {
                if (setValue("LastProfile", value))
                {
                    _lastProfile = value;
                }
            }
        }

        public static bool ShowWoWActionWarning
        {
            get
            {
                if (!_ShowWoWActionWarning.HasValue)
                {
                    object result = getValue("ShowWoWActionWarning");
                    if (result == null)
                    {
                        _ShowWoWActionWarning = true;
                    }
                    else
                    {
                        // The warning is off only when the stored value's first byte is 0x30. Any
                        // other first byte, or no row at all, turns it on.
                        _ShowWoWActionWarning = !(((byte[])result)[0] == 0x30);
                    }
                }
                return _ShowWoWActionWarning.Value;
            }
            set
            {
                if (setValue("ShowWoWActionWarning", value))
                {
                    _ShowWoWActionWarning = value;
                }
            }
        }

        private static Guid getGuidValue(string key)
        {
            try
            {
                SQLiteParameter[] parameters = { new SQLiteParameter("@key", key) };
                string commandText = "select Value from UserSettings where Key = @key";

                // new Guid(byte[]) needs exactly 16 bytes. A missing row gives null, and that or
                // any other length throws, which is caught below and returned as Guid.Empty.
                byte[] guidBytes = BLManager.BLManager.DBM.ExecuteScalar(commandText, parameters) as byte[];

                return new Guid(guidBytes);
            }
            catch
            {
                return Guid.Empty;
            }
        }

        private static string getStringValue(string key)
        {
            object result = getValue(key);
            byte[] data;

            // Anything other than a byte array reads as null, including the null returned for a
            // missing row or a failed query.
            if ((data = result as byte[]) == null)
            {
                return null;

            }
            string ret = Encoding.UTF8.GetString(data);

            return ret;
        }

        /// <summary>
        /// Public wrappers give other code access to arbitrary keys. The setter drops the success
        /// flag.
        /// </summary>
        public static string GetStringValueExt(string key)
        {
            return getStringValue(key);
        }

        public static void SetStringValueExt(string key, string val)
        {
            setValue(key, val);
        }

        private static object getValue(string key)
        {
            try
            {
                SQLiteParameter[] parameters = { new SQLiteParameter("@key", key) };
                string commandText = "select Value from UserSettings where Key = @key";

                return BLManager.BLManager.DBM.ExecuteScalar(commandText, parameters);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true once the statement runs without throwing and false on any exception. The
        /// property setters use this result to decide whether to update their cached value.
        /// </summary>
        private static bool setValue(string key, object value)
        {
            try
            {
                SQLiteParameter[] parameters =
                    {
                        new SQLiteParameter("@key", key),
                        new SQLiteParameter("@value", value)
                    };
                string commandText = "insert or replace into UserSettings(Key, Value) values(@key,@value)";

                BLManager.BLManager.DBM.ExecuteNonQuery(commandText, parameters);

                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
