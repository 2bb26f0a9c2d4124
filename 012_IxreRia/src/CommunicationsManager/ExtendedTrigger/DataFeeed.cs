/*
 * Carries one device's configuration as a read-only bundle: a hardware ID string wrapped into a
 * DeviceCoverID, custom triggers, key mappings, hotspot mappings from Mapping to Guid, an untyped
 * settings object, a game-mode flag and activation actions. Both constructors only store their
 * arguments, and every property returns the stored field. The lists and dictionary are therefore
 * the caller's own instances, and changes made through them are visible to every holder.
 */
using System;
using System.Collections.Generic;
using IxreRia.BLManager.Entities;
using IxreRia.BLManager;
using IxreRia.MivoVex;
using IxreRia.Actions;

namespace IxreRia.CommunicationsManager.ExtendedTrigger
{
    public class DataFeeed
    {
        private readonly DeviceCoverID _hardwareID;
        private readonly List<CustomTrigger> _customTriggers;
        private readonly List<Mapping> _keyMappings;
        private readonly Dictionary<Mapping, Guid> _hotspots;
        private readonly bool _isInGameMode;
        private readonly object _settings;
        private readonly ActionList _activationActions = null;

        /// <summary>
        /// Short form for callers without hotspots or activation actions: it passes a new empty
        /// ActionList, a new empty hotspot dictionary and false for game mode to the full
        /// constructor.
        /// </summary>
        public DataFeeed(string hardwareID, List<CustomTrigger> customTriggers, List<Mapping> keyMappings, object settings)
            : this(hardwareID, new ActionList(), customTriggers, keyMappings, new Dictionary<Mapping, Guid>(), settings, false)
        { }

        public DataFeeed(string hardwareID, ActionList activationActions, List<CustomTrigger> customTriggers, List<Mapping> keyMappings, Dictionary<Mapping, Guid> hotspotMappings, object settings, bool isInGameMode)
        {
            this._activationActions = activationActions;
            this._customTriggers = customTriggers;
            this._keyMappings = keyMappings;
            // The raw hardware string is converted once here, so HardwareID returns the same
            // DeviceCoverID object on every call.
            this._hardwareID = new DeviceCoverID(hardwareID);
            this._settings = settings;
            this._hotspots = hotspotMappings;
            this._isInGameMode = isInGameMode;
        }

        public DeviceCoverID HardwareID
        {
            get
            {
                return this._hardwareID;
            }
        }

        public List<CustomTrigger> CustomTriggers
        {
            get
            {
                return this._customTriggers;
            }
        }

        public List<Mapping> KeyMappings
        {
            get
            {
                return this._keyMappings;
            }
        }

        public Dictionary<Mapping, Guid> Hotspots
        {
            get
            {
                return this._hotspots;
            }
        }

        public bool IsInGameMode
        {
            get
            {
                return this._isInGameMode;
            }
        }

        public object Settings
        {
            get
            {
                return this._settings;
            }
        }

        public ActionList ActivationActions
        {
            get
            {
                return this._activationActions;
            }
        }
    }
}
