/*
 * Base plugin class that keeps the device ID, hardware ID and driver instance, and turns trigger
 * and action objects into bytes and back. Serialization writes a BinaryFormatter graph through
 * BZip2. Deserialization first tries BZip2 and, when that throws, logs the error and reads the
 * bytes as an uncompressed graph. The instance Serialize and Deserialize methods forward to the
 * static versions.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.BZip2;
using System.IO;
using Utilities;
using System.Runtime.Serialization.Formatters.Binary;

namespace PluginAbstract
{
    /// <summary>
    /// Abstract base for plugin settings; DetectorAbstract casts its settings argument to this
    /// type.
    /// </summary>
    [Serializable]
    public abstract class PluginSettings
    {
        protected PluginSettings()
        { }
    }

    public abstract class SSAbstractPlugin : ISSPlugin.ISSPlugin
    {
        protected string deviceID;

        public abstract ISSPlugin.ISSEditor GetEditor();
        public abstract ISSPlugin.ISSDetector GetDetector();
        public abstract ISSPlugin.ISSSettingsEditor GetSettingsEditor();
        public abstract bool TestPrerequisities(out Dictionary<int, string> testResults);
        public abstract string GetDriverID();

        /// <summary>
        /// Initializes the driver instance but not using hardwareID that this device is connected to
        /// </summary>
        public abstract int InitializeDriverInstance(out String error);
        /// <summary>
        /// Hardware ID given to the two-argument InitializeDriverInstance; it stays null until then
        /// and is exposed as DriverHWID.
        /// </summary>
        private string sid = null;

        protected SSAbstractPlugin() { }

        /// <summary>
        /// This method is used for serialization of the actions/triggers
        /// </summary>
        public static byte[] SerializeStatic(object actions)
        {
            ISSPlugin.NoCloseMS ms = new ISSPlugin.NoCloseMS();
            using (BZip2OutputStream bzippedStream = new BZip2OutputStream(ms))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(bzippedStream, actions);
                bzippedStream.Flush();
            }
            // The bytes are taken after the using block, once the BZip2 stream has been closed and
            // its compressed output finished.
            return ms.GetMS().ToArray();
        }

        public byte[] Serialize(object actions)
        {
            return SSAbstractPlugin.SerializeStatic(actions);
        }

        public static Object DeserializeStatic(byte[] bytes)
        {
            // An empty array gives null rather than a formatter error.
            if (bytes.Length == 0)
                return null;

            MemoryStream ms = new MemoryStream(bytes);

            // The BZip2 stream reads its header when constructed, so plain data fails there.
            try
            {
                using (BZip2InputStream bzippedStream = new BZip2InputStream(ms))
                {
                    return DeserializeFromStream(bzippedStream);
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }

            // Any failure in the compressed path, including one inside the formatter, ends up
            // here. A fresh stream is needed because the first one has already been read from.
            ms = new MemoryStream(bytes);
            return DeserializeFromStream(ms);
        }

        public object Deserialize(byte[] bytes)
        {
            return SSAbstractPlugin.DeserializeStatic(bytes);
        }
        private static object DeserializeFromStream(Stream ms)
        {
            BinaryFormatter bf = new BinaryFormatter();
            return bf.Deserialize(ms);
        }


        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }
        public object SSEngineDriver { get; set; }

        public string DriverHWID
        {
            get
            {
                return sid;
            }
        }

        public virtual int InitializeDriverInstance(string sid, out string error)
        {
            // Stored before the call so the derived overload can read it through DriverHWID.
            this.sid = sid;
            return InitializeDriverInstance(out error);
        }

        protected object driverInstance;
        public object DriverInstance
        {
            get
            {
                return driverInstance;
            }
            set
            {
                driverInstance = value;
            }
        }

    }
}
