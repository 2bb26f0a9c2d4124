/*
 * Models function keys as plain values. An identifier holds a key number and a layer number, and
 * variants of it add a device handle or a Guid. A key pairs an identifier with a list of
 * FunctionKeyAction entries as its macro, and a collection holds keys by Guid. The device-handle
 * and key wrappers forward LayerNr, KeyNr, GetHID and GetPage to their inner SSShiftFunctionKeyID,
 * so those answers always come from it.
 */
using System;
using System.Collections.Generic;
using static DriverCommunication.ActionMemmory;

namespace DriverCommunication {
    /// <summary>
    /// The Keys property returns the live dictionary itself, so callers' adds and removes change
    /// this instance directly.
    /// </summary>
    public class SSShiftFunctionKeys {
        private readonly Dictionary<Guid, SSShiftFunctionKey> keys = new Dictionary<Guid, SSShiftFunctionKey>();

        public SSShiftFunctionKeys() {
        }

        public Dictionary<Guid, SSShiftFunctionKey> Keys {
            get {
                return keys;
            }
        }
    }

    public class SSShiftDeviceFunctionKeyID {
        private readonly SSShiftFunctionKeyID id;
        private readonly uint deviceHandle;

        /// <summary>
        /// The inner identifier is built here from keyNr and layerNr, and the device handle stays
        /// fixed afterward.
        /// </summary>
        public SSShiftDeviceFunctionKeyID(int keyNr, int layerNr, uint deviceHandle) {
            this.id = new SSShiftFunctionKeyID(keyNr, layerNr);
            this.deviceHandle = deviceHandle;
        }

        public SSShiftFunctionKeyID ID {
            get {
                return id;
            }
        }

        public int LayerNr {
            get {
                return id.LayerNr;
            }
        }

        public int KeyNr {
            get {
                return id.KeyNr;
            }
        }

        public int GetHID() {
            return id.GetHID();
        }

        public int GetPage() {
            return id.GetPage();
        }

        public uint DeviceHandle {
            get {
                return deviceHandle;
            }
        }
    }

    /// <summary>
    /// The Guid is set once in the constructor and can't change.
    /// </summary>
    public class SSShiftFunctionKeyIDWithGuid : SSShiftFunctionKeyID {
        private readonly Guid guid;

        public SSShiftFunctionKeyIDWithGuid(int keyNr, int layerNr, Guid guid) : base(keyNr, layerNr) {
            this.guid = guid;
        }

        public Guid Guid {
            get {
                return guid;
            }
        }
    }

    public class SSShiftFunctionKeyID {
        private readonly int layerNr;
        private readonly int keyNr;

        /// <summary>
        /// Key number comes first and layer second. Both are int, so swapped arguments at a call
        /// site compile and silently exchange the values.
        /// </summary>
        public SSShiftFunctionKeyID(int keyNr, int layerNr) {
            this.layerNr = layerNr;
            this.keyNr = keyNr;
        }

        public int LayerNr {
            get {
                return layerNr;
            }
        }

        public int KeyNr {
            get {
                return keyNr;
            }
        }

        public int GetHID() {
            return HidFromNr(keyNr);
        }

        public int GetPage() {
            return 12;
        }

        private int HidFromNr(int keyNr) {
            return -1;
        }
    }

    public class SSShiftFunctionKey {
        private readonly SSShiftFunctionKeyID id;
        private readonly List<FunctionKeyAction> macro;

        /// <summary>
        /// The id and list are stored as given, without copying or null checks. A null id makes
        /// LayerNr, KeyNr, GetHID and GetPage throw NullReferenceException.
        /// </summary>
        public SSShiftFunctionKey(SSShiftFunctionKeyID id, List<FunctionKeyAction> macro) {
            this.id = id;
            this.macro = macro;
        }

        public SSShiftFunctionKeyID ID {
            get {
                return id;
            }
        }

        public int LayerNr {
            get {
                return id.LayerNr;
            }
        }

        public int KeyNr {
            get {
                return id.KeyNr;
            }
        }

        public int GetHID() {
            return id.GetHID();
        }

        public int GetPage() {
            return id.GetPage();
        }

        public List<FunctionKeyAction> Macro {
            get {
                return macro;
            }
        }
    }
}
