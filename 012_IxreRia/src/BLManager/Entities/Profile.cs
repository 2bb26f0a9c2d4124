using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

using IxreRia.Actions;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// One device's part of a master profile: its layers (alternators) of mappings, the actions it
    /// owns, custom triggers, device settings, left-handed and in-game flags. The device's default
    /// actions (DeviceActions) are offered as ProfileActions in the Default state; mappings point
    /// either at them or at the profile's own actions (ProfileActions).
    /// </summary>
    public class Profile : IDisposable
    {
        #region Constructor

        public Profile()
        {
        }

        /// <summary>
        /// Loads the Profiles row and then the profile's data. If no row matches, the fields stay
        /// at their defaults.
        /// </summary>
        public Profile(Guid id)
        {
            _id = id;
            if (loadProfileRow())
                loadProfileData();
        }

        #endregion

        #region Properties

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Changing the device id drops the loaded device.
        /// </summary>
        public Guid DeviceID
        {
            get { return _deviceId; }
            set
            {
                if (_deviceId != value)
                    _device = null;
                _deviceId = value;
            }
        }

        public ProfileStateEnum State { get; set; }
        public string Name { get; set; }
        public Guid CategoryID { get; set; }
        public int Version { get; set; }
        public bool IsLeftHanded { get; set; }
        public bool IsInGameMode { get; set; }

        /// <summary>
        /// Device-specific settings object (plugin settings, FREESettings), or null.
        /// </summary>
        public object Settings { get; set; }

        public MasterProfile Parent { get; set; }

        /// <summary>
        /// The device, loaded from the database on first read.
        /// </summary>
        public Device Device
        {
            get
            {
                if (_device == null)
                    _device = new Device(_deviceId);
                return _device;
            }
        }

        public Dictionary<int, string> Alternators { get; set; }
        public ActionList StartupAction { get; set; }
        public Dictionary<int, Mappings> Layers = new Dictionary<int, Mappings>();
        public Dictionary<int, Mappings> HotKeyLayers = new Dictionary<int, Mappings>();

        /// <summary>
        /// The actions this profile owns (ProfileActions rows and fresh ones added by the editor).
        /// </summary>
        public List<Action> Actions = new List<Action>();

        public List<CustomTrigger> CustomTriggers = new List<CustomTrigger>();

        /// <summary>
        /// A profile can be mirrored for left-handed use when its device is a mouse whose first
        /// layer holds both buttons of a mirrored pair.
        /// </summary>
        public bool IfCanBeLeftHanded
        {
            get
            {
                if (Device.DeviceType != DeviceType.Mouse || !Layers.ContainsKey(0))
                    return false;
                foreach (Mapping m in Layers[0])
                {
                    if (findMirrored(Layers[0], m) != null)
                        return true;
                }
                return false;
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Reads the Profiles row into a new profile; the rest of the data is loaded by
        /// loadProfileData once the reader is closed. Returns null when the row cannot be read.
        /// </summary>
        public static Profile processProfileReader(DbDataReader rdr)
        {
            try
            {
                Profile p = new Profile();
                processProfileReader(rdr, p);
                return p;
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return null;
            }
        }

        private static void processProfileReader(DbDataReader rdr, Profile p)
        {
            p.ID = (Guid)rdr["id"];
            p.Name = (string)rdr["Name"];
            p.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)rdr["State"]).ToString());
            p.DeviceID = (Guid)rdr["DeviceID"];
            p.CategoryID = rdr["CategoryID"] == DBNull.Value ? Guid.Empty : (Guid)rdr["CategoryID"];
            p.Version = (int)rdr["Version"];
            p.IsLeftHanded = (bool)rdr["IsLeftHanded"];
            p.IsInGameMode = (bool)rdr["IsInGameMode"];
            // The settings need the device's plugin, so they are turned into an object in
            // loadProfileData.
            p._settingsData = rdr["Settings"] == DBNull.Value ? null : (byte[])rdr["Settings"];
            p.StartupAction = rdr["StartupAction"] == DBNull.Value ? new ActionList() : ActionList.Deserialize((byte[])rdr["StartupAction"]);
        }

        /// <summary>
        /// The rows of table whose column holds id.
        /// </summary>
        private static DbDataReader selectWhere(string table, string column, Guid id)
        {
            SQLiteParameter[] parms =
            {
                new SQLiteParameter("@id", id)
            };
            return BLManager.DBM.ExecuteReader("select * from " + table + " where " + column + " = @id", parms) as DbDataReader;
        }

        private bool loadProfileRow()
        {
            var rdr = selectWhere("Profiles", "id", _id);
            bool found = rdr.Read();
            if (found)
                processProfileReader(rdr, this);
            rdr.Close();
            return found;
        }

        /// <summary>
        /// Loads the device, its default actions, the alternators, the profile's actions, the
        /// mappings of every alternator, the custom triggers and the hotkey layers. Order matters:
        /// mappings look up the actions, custom triggers need the device.
        /// </summary>
        public void loadProfileData()
        {
            Settings = deserializeSettings(_settingsData);

            loadDefaultActions();

            //alternators
            Alternators = new Dictionary<int, string>();
            var rdr = selectWhere("ProfileAlternators", "ProfileID", _id);
            while (rdr.Read())
            {
                Alternators.Add((int)rdr["id"], (string)rdr["Name"]);
            }
            rdr.Close();
            // A profile without stored alternators uses the device's.
            if (Alternators.Count == 0)
                Alternators = new Dictionary<int, string>(Device.Alternators);

            //actions
            Actions = loadActions("Profile", _id, this);

            //mappings
            Layers = new Dictionary<int, Mappings>();
            foreach (KeyValuePair<int, string> entry in Alternators)
            {
                Layers.Add(entry.Key, loadMappings(entry.Key));
            }

            //custom triggers
            CustomTriggers = new List<CustomTrigger>();
            rdr = selectWhere("CustomTriggers", "ProfileID", _id);
            while (rdr.Read())
            {
                CustomTrigger trigger = new CustomTrigger(this);
                trigger.loadFromDataReader(rdr);
                CustomTriggers.Add(trigger);
            }
            rdr.Close();

            PrepareHotkeyLayers();
        }

        /// <summary>
        /// The device's actions, as ProfileActions, so a profile mapping can point at them.
        /// </summary>
        private void loadDefaultActions()
        {
            _defaultActions = loadActions("Device", _deviceId, Device);
        }

        /// <summary>
        /// The rows of {tblPrefix}Actions owned by ownerId, as ProfileActions with the given parent.
        /// </summary>
        private static List<Action> loadActions(string tblPrefix, Guid ownerId, object parent)
        {
            List<Action> actions = new List<Action>();
            SQLiteParameter[] parms =
            {
                new SQLiteParameter("@ownerId", ownerId)
            };
            var rdr = BLManager.DBM.ExecuteReader(string.Format(@"
                select
                    *, {0}ID ParentID
                from
                    {0}Actions
                where
                    {0}ID = @ownerId", tblPrefix),
                parms) as DbDataReader;
            while (rdr.Read())
            {
                ProfileAction action = new ProfileAction();
                Action.readActionReader(rdr, action);
                action.Parent = parent;
                actions.Add(action);
            }
            rdr.Close();
            return actions;
        }

        /// <summary>
        /// Mappings of one alternator, each joined with its hotspot like the device's mappings.
        /// A mapping whose stored default action is missing uses its action as default.
        /// </summary>
        private Mappings loadMappings(int alternator)
        {
            Mappings mappings = new Mappings();

            SQLiteParameter[] parms =
            {
                new SQLiteParameter("@profileId", _id),
                new SQLiteParameter("@alternator", alternator)
            };
            var rdr = BLManager.DBM.ExecuteReader(@"
                select
                    pm.*, dh.[Key], dh.[Page]
                from
                    ProfileMappings pm
                inner join
                    DeviceHotspots dh on pm.HotspotID = dh.id and IsHotKey = 0
                where
                    pm.ProfileID = @profileId and
                    Alternator = @alternator",
                parms) as DbDataReader;

            while (rdr.Read())
            {
                ProfileMapping map = new ProfileMapping();

                map.ID = (Guid)rdr["id"];
                map.HID = IxreRia.Utils.SSUtil.ConvertKeyStringToArray((string)rdr["Key"]);
                map.Page = (int)rdr["Page"];
                map.Alternator = (int)rdr["Alternator"];
                map.Action = findAction((Guid)rdr["Action"]);
                Action defaultAction = rdr["DefaultAction"] == DBNull.Value ? null : findAction((Guid)rdr["DefaultAction"]);
                map.DefaultAction = defaultAction ?? map.Action;
                map.HotspotID = (Guid)rdr["HotspotID"];

                Hotspot hotspot = Device.DevicePicture.Hotspots[map.HotspotID];
                map.Points = new List<Point>(hotspot.Coordinates);
                map.LabelRectangle = hotspot.LabelRectangle;
                map.Type = hotspot.Type;
                map.Profile = this;
                mappings.Add(map);
            }
            rdr.Close();

            return mappings;
        }

        /// <summary>
        /// Finds an action by id among the profile's own actions, then the device's defaults.
        /// </summary>
        private Action findAction(Guid actionId)
        {
            foreach (Action action in Actions)
                if (action.ID == actionId)
                    return action;
            foreach (Action action in _defaultActions)
                if (action.ID == actionId)
                    return action;
            return null;
        }

        /// <summary>
        /// Fills a new profile from its device: the device's mappings for each of the profile's
        /// alternators become dirty profile mappings with new ids, pointing at the device's
        /// default actions.
        /// </summary>
        public void populateProfileFromDevice()
        {
            loadDefaultActions();
            Actions = new List<Action>();
            CustomTriggers = new List<CustomTrigger>();
            if (Alternators == null)
                Alternators = new Dictionary<int, string>(Device.Alternators);
            if (StartupAction == null)
                StartupAction = new ActionList();

            Layers = new Dictionary<int, Mappings>();
            foreach (KeyValuePair<int, string> entry in Alternators)
            {
                Mappings mappings = new Mappings();
                if (Device.Mappings.ContainsKey(entry.Key))
                {
                    foreach (Mapping deviceMap in Device.Mappings[entry.Key])
                    {
                        ProfileMapping map = new ProfileMapping();
                        map.ID = Guid.NewGuid();
                        map.HotspotID = deviceMap.HotspotID;
                        map.HID = deviceMap.HID;
                        map.Page = deviceMap.Page;
                        map.Alternator = deviceMap.Alternator;
                        map.Points = deviceMap.Points;
                        map.LabelRectangle = deviceMap.LabelRectangle;
                        map.Type = deviceMap.Type;
                        map.Action = findAction(deviceMap.Action.ID);
                        map.DefaultAction = map.Action;
                        map.Profile = this;
                        map.IsDirty = true;
                        mappings.Add(map);
                    }
                }
                Layers.Add(entry.Key, mappings);
            }

            PrepareHotkeyLayers();
        }

        /// <summary>
        /// Reloads the stored profile, dropping unsaved changes. An unsaved profile is left as it
        /// is.
        /// </summary>
        public void ReloadProfile()
        {
            if (loadProfileRow())
                loadProfileData();
        }

        #endregion

        #region Save and Delete

        public bool Save(bool alreadyInTransaction)
        {
            return Save(alreadyInTransaction, false);
        }

        /// <summary>
        /// Writes the Profiles row, alternators, dirty or deleted actions, dirty mappings and the
        /// custom triggers. A stored profile in the Default state is only overwritten when
        /// overwriteDefaultProfile is set; otherwise nothing is written and false is returned.
        /// With alreadyInTransaction the caller owns commit and rollback. Errors are logged and
        /// returned as false.
        /// </summary>
        public bool Save(bool alreadyInTransaction, bool overwriteDefaultProfile)
        {
            if (!alreadyInTransaction)
                BLManager.DBM.BeginTransaction();
            try
            {
                object state = storedState(_id);

                if (state != null && (int)state == (int)ProfileStateEnum.Default && !overwriteDefaultProfile)
                {
                    if (!alreadyInTransaction)
                        BLManager.DBM.RollbackTransaction();
                    return false;
                }

                SQLiteParameter[] parms = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", _id),
                    // A profile made for a master profile without a name of its own takes the
                    // master profile's name.
                    new SQLiteParameter("@name", Name ?? (Parent == null ? string.Empty : Parent.Name)),
                    new SQLiteParameter("@state", (int)State),
                    new SQLiteParameter("@deviceId", _deviceId),
                    new SQLiteParameter("@categoryId", CategoryID),
                    new SQLiteParameter("@version", Version),
                    new SQLiteParameter("@isLeftHanded", IsLeftHanded),
                    new SQLiteParameter("@isInGameMode", IsInGameMode),
                    new SQLiteParameter("@settings", serializeSettings(Settings)),
                    new SQLiteParameter("@startupAction", StartupAction == null ? null : ActionList.Serialize(StartupAction))
                };
                if (state == null)
                {
                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into
                            Profiles
                            (id, Name, State, DeviceID, CategoryID, Version, IsLeftHanded, IsInGameMode, Settings, StartupAction)
                        values
                            (@id, @name, @state, @deviceId, @categoryId, @version, @isLeftHanded, @isInGameMode, @settings, @startupAction)", parms);
                }
                else
                {
                    BLManager.DBM.ExecuteNonQuery(@"
                        update
                            Profiles
                        set
                            Name = @name,
                            State = @state,
                            DeviceID = @deviceId,
                            CategoryID = @categoryId,
                            Version = @version,
                            IsLeftHanded = @isLeftHanded,
                            IsInGameMode = @isInGameMode,
                            Settings = @settings,
                            StartupAction = @startupAction
                        where
                            id = @id", parms);
                }

                //alternators are rewritten in full
                parms = new SQLiteParameter[]
                {
                    new SQLiteParameter("@profileId", _id)
                };
                BLManager.DBM.ExecuteNonQuery(@"
                    delete from ProfileAlternators
                        where ProfileID = @profileId", parms);
                foreach (KeyValuePair<int, string> entry in Alternators)
                {
                    parms = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@profileId", _id),
                        new SQLiteParameter("@id", entry.Key),
                        new SQLiteParameter("@name", entry.Value)
                    };
                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into
                            ProfileAlternators
                            (ProfileID, id, [Name])
                        values
                            (@profileId, @id, @name)", parms);
                }

                foreach (Action action in Actions)
                {
                    if (action.IsDirty || action.IsDeleted)
                    {
                        if (!action.Save(true, _id))
                            throw new ApplicationException("Saving action " + action.ID + " failed");
                    }
                }

                foreach (KeyValuePair<int, Mappings> layer in Layers)
                {
                    foreach (Mapping mapping in layer.Value)
                    {
                        if (!mapping.Save(false))
                            throw new ApplicationException("Saving mapping " + mapping.ID + " failed");
                    }
                }

                CustomTrigger.DeleteAllFromProfile(_id);
                foreach (CustomTrigger trigger in CustomTriggers)
                {
                    trigger.Save();
                }

                if (!alreadyInTransaction)
                    BLManager.DBM.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                if (!alreadyInTransaction)
                    BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// The State of the stored Profiles row, or null when there is none.
        /// </summary>
        private static object storedState(Guid id)
        {
            SQLiteParameter[] parms = new SQLiteParameter[] { new SQLiteParameter("@id", id) };
            return BLManager.DBM.ExecuteScalar("select State from Profiles where id = @id", parms);
        }

        /// <summary>
        /// Deletes the profile with its alternators, actions, mappings, custom triggers and its
        /// master profile links. A profile in the Default state is deleted only when
        /// deleteIfDefault is set. Runs inside the caller's transaction, if any; errors are
        /// logged and returned as false.
        /// </summary>
        public static bool Delete(Guid profileId, bool deleteIfDefault)
        {
            SQLiteParameter[] parms;
            object o = storedState(profileId);
            if (o == null || o == DBNull.Value)
                return false;
            if (!deleteIfDefault && (int)o == (int)ProfileStateEnum.Default)
                return false;

            try
            {
                foreach (string table in new string[] { "ProfileMappings", "ProfileActions", "ProfileAlternators", "CustomTriggers", "MasterProfileProfiles" })
                {
                    parms = new SQLiteParameter[] { new SQLiteParameter("@id", profileId) };
                    BLManager.DBM.ExecuteNonQuery("delete from " + table + " where ProfileID = @id", parms);
                }
                parms = new SQLiteParameter[] { new SQLiteParameter("@id", profileId) };
                BLManager.DBM.ExecuteNonQuery("delete from Profiles where id = @id", parms);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Settings are stored by the device's plugin when it has one, otherwise with the binary
        /// formatter (FREESettings).
        /// </summary>
        private byte[] serializeSettings(object settings)
        {
            if (settings == null)
                return null;
            ISSPlugin.ISSPlugin plugin;
            if (BLManager.Plugins.TryGetValue(Device.PhysicalID, out plugin) && plugin != null)
                return plugin.Serialize(settings);
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, settings);
            return ms.ToArray();
        }

        private object deserializeSettings(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            try
            {
                ISSPlugin.ISSPlugin plugin;
                if (BLManager.Plugins.TryGetValue(Device.PhysicalID, out plugin) && plugin != null)
                    return plugin.Deserialize(data);
                return new BinaryFormatter().Deserialize(new MemoryStream(data));
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return null;
            }
        }

        #endregion

        #region Mappings

        /// <summary>
        /// The mappings of one alternator laid over the base alternator 0, as copies carrying that
        /// alternator.
        /// </summary>
        public List<Mapping> GetMappings(int alternator)
        {
            Mappings newMappings = new Mappings();
            foreach (Mapping mapping in Layers[0])
            {
                Mapping m = mapping.Clone();
                m.Alternator = alternator;
                if (newMappings[mapping.HotspotID] == null)
                    newMappings.Add(m);
                else
                    newMappings[mapping.HotspotID] = m;
            }
            if (alternator != 0 && Layers.ContainsKey(alternator))
            {
                foreach (Mapping mapping in Layers[alternator])
                {
                    Mapping m = mapping.Clone();
                    m.Alternator = alternator;
                    if (newMappings[mapping.HotspotID] == null)
                        newMappings.Add(m);
                    else
                        newMappings[mapping.HotspotID] = m;
                }
            }
            return newMappings;
        }

        /// <summary>
        /// Puts the stored action back on the mapping (its default action if it was never saved).
        /// </summary>
        public void ResetMapping(Mapping mapping)
        {
            SQLiteParameter[] parms = new SQLiteParameter[] { new SQLiteParameter("@id", mapping.ID) };
            object actionId = BLManager.DBM.ExecuteScalar(@"
                select
                    Action
                from
                    ProfileMappings
                where
                    id = @id", parms);
            Action action = actionId == null || actionId == DBNull.Value ? null : findAction((Guid)actionId);
            mapping.Action = action ?? mapping.DefaultAction;
            mapping.IsDirty = false;
        }

        /// <summary>
        /// Reloads the action from its stored row (the profile's own, else the device's).
        /// </summary>
        public void ResetAction(Action action)
        {
            if (!Action.reloadAction(action.ID, action, "Profile"))
                Action.reloadAction(action.ID, action, "Device");
        }

        #endregion

        #region Actions

        /// <summary>
        /// The profile's own actions followed by the device's default actions it does not
        /// override.
        /// </summary>
        public List<Action> GetAllActions()
        {
            List<Action> all = new List<Action>(Actions);
            foreach (Action action in _defaultActions)
            {
                if (!Actions.Exists(a => a.ID == action.ID))
                    all.Add(action);
            }
            return all;
        }

        /// <summary>
        /// The user's own actions that are not deleted.
        /// </summary>
        public List<Action> GetCustomActions()
        {
            return Actions.FindAll(a => a.State == ActionStateEnum.User && !a.IsDeleted);
        }

        /// <summary>
        /// Default actions that press one keyboard key (HID page 7).
        /// </summary>
        public List<Action> GetSingleKeyKeyboardActions()
        {
            return GetAllActions().FindAll(a => a.State == ActionStateEnum.Default && singleKeyPage(a) == 7);
        }

        /// <summary>
        /// Default actions that press one mouse button (HID page 9).
        /// </summary>
        public List<Action> GetSingleKeyMouseActions()
        {
            return GetAllActions().FindAll(a => a.State == ActionStateEnum.Default && singleKeyPage(a) == 9);
        }

        /// <summary>
        /// Default actions that are not a single key or button.
        /// </summary>
        public List<Action> GetMacroActions()
        {
            return GetAllActions().FindAll(a => a.State == ActionStateEnum.Default && singleKeyPage(a) != 7 && singleKeyPage(a) != 9);
        }

        /// <summary>
        /// The HID page of an action whose press list is one keyboard action (and whose release
        /// list, if any, holds at most one), else -1.
        /// </summary>
        private static long singleKeyPage(Action action)
        {
            ActionListCollection lists = action.ActionLists;
            if (lists == null || lists.press == null || lists.press.Count != 1)
                return -1;
            KeyboardAction key = lists.press[0] as KeyboardAction;
            if (key == null || (lists.release != null && lists.release.Count > 1))
                return -1;
            return key.HidPage;
        }

        /// <summary>
        /// The name itself when no other action of the profile (all actions except the one with
        /// actionId) has it, else "name (n)" with the lowest free n, shortened to maxLength.
        /// </summary>
        public string GetUniqueActionName(string baseName, Guid actionId, int maxLength)
        {
            List<string> nameList = new List<string>();
            foreach (Action action in GetAllActions())
            {
                if (action.ID != actionId && !action.IsDeleted)
                    nameList.Add(action.Name);
            }
            if (!nameList.Contains(baseName))
                return baseName;
            return BLManager.GetUniqueProfileName(baseName, maxLength, nameList, 1);
        }

        #endregion

        #region Left-handed mirroring

        /// <summary>
        /// Mouse buttons (HID page 9) whose actions trade places for left-handed use: the left
        /// and the right button.
        /// </summary>
        private static readonly Dictionary<int, int> MirroredButtons = new Dictionary<int, int>
        {
            { 1, 2 }, { 2, 1 }
        };

        private const int MouseButtonPage = 9;

        /// <summary>
        /// The mapping of the same alternator on the mirrored button, or null.
        /// </summary>
        private static Mapping findMirrored(IEnumerable<Mapping> mappings, Mapping mapping)
        {
            if (mapping.Page != MouseButtonPage || mapping.HID == null || mapping.HID.Length == 0
                || !MirroredButtons.ContainsKey(mapping.HID[0]))
                return null;
            int mirroredHid = MirroredButtons[mapping.HID[0]];
            foreach (Mapping m in mappings)
            {
                if (m.Page == MouseButtonPage && m.HID != null && m.HID.Length > 0 && m.HID[0] == mirroredHid
                    && m.Alternator == mapping.Alternator)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Swaps the actions of each mirrored button pair, per alternator, in the given mappings
        /// (the copies fed to the driver). The pairs are the same for every device.
        /// </summary>
        public static void MirrorButtons(string physId, Mappings mappings)
        {
            List<Mapping> done = new List<Mapping>();
            foreach (Mapping mapping in mappings)
            {
                if (done.Contains(mapping))
                    continue;
                Mapping mirrored = findMirrored(mappings, mapping);
                if (mirrored == null)
                    continue;
                Action action = mapping.Action;
                mapping.Action = mirrored.Action;
                mirrored.Action = action;
                done.Add(mapping);
                done.Add(mirrored);
            }
        }

        /// <summary>
        /// The first-layer mapping whose action the given mapping's button runs when the profile
        /// is mirrored, or null when the button has no mirror.
        /// </summary>
        public Mapping GetMirroredMapping(Guid mappingId)
        {
            if (!Layers.ContainsKey(0))
                return null;
            Mapping mapping = Layers[0].Find(m => m.ID == mappingId);
            if (mapping == null)
                return null;
            return findMirrored(Layers[0], mapping);
        }

        #endregion

        #region Hotkeys

        /// <summary>
        /// One entry per distinct hotkey layer, labelled one-based, for example layer 0 shows as
        /// "[1]".
        /// </summary>
        public Dictionary<int, string> GetHotKeyAlternators()
        {
            return Device.GetHotKeyAlternators();
        }

        /// <summary>
        /// The device's hotkey mappings, built anew from the current hotkeys, as copies owned by
        /// this profile.
        /// </summary>
        public void PrepareHotkeyLayers()
        {
            Device.PrepareHotkeyLayers();
            HotKeyLayers = new Dictionary<int, Mappings>();
            foreach (KeyValuePair<int, Mappings> layer in Device.HotKeyLayers)
            {
                Mappings mappings = new Mappings();
                foreach (Mapping deviceMap in layer.Value)
                {
                    Mapping m = deviceMap.Clone();
                    m.Parent = this;
                    m.IsHotKey = true;
                    if (m.IsOriginal)
                    {
                        // No macro recorded yet: an action with an empty press list, which the
                        // driver feed writes as an empty hotkey.
                        m.Action = new ProfileAction();
                        m.Action.ActionLists.press = new ActionList();
                    }
                    mappings.Add(m);
                }
                HotKeyLayers.Add(layer.Key, mappings);
            }
        }

        public Guid getHotKeyMacroID(int poz, int layer)
        {
            return Device.getHotKeyMacroID(poz, layer);
        }

        #endregion

        public void Dispose()
        {
            Layers = null;
            HotKeyLayers = null;
            Actions.Clear();
        }

        private Guid _id;
        private Guid _deviceId;
        private Device _device;
        private byte[] _settingsData;
        private List<Action> _defaultActions = new List<Action>();
    }
}
