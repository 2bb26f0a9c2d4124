/*
 * Loads one device and its dependent rows from SQLite, keeps them in memory, writes them back, and
 * hands the device's mappings to the communications manager. The Guid constructor reads the
 * Devices row, then loadData reads hotspots into the picture, then actions, then per-alternator
 * mappings that look up both, then custom data, and finally builds hotkey layers from
 * BLManager.HotKeys. Save replaces the Devices insert, alternator and hotspot rows, while Modify
 * first deletes the Devices row and also saves every mapping inside one transaction. SetActive
 * merges base and alternator mappings through getMappings, adds hotkey macro IDs for one
 * physical-ID prefix, and feeds the result on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Data.SQLite;
using System.Windows;

namespace IxreRia.BLManager.Entities
{
    public class Device : IDisposable
    {
        #region Constructor
        /// <summary>
        /// An instance made here has no picture until DevicePicture is first read, and Save and
        /// loadMappings use _picture directly, so the picture must exist before either runs.
        /// </summary>
        public Device() { }
        /// <summary>
        /// If no Devices row matches, the fields keep their defaults and loadData still runs
        /// against the current _id.
        /// </summary>
        public Device(Guid devId)
        {
            //Load device
            SQLiteParameter[] parms = 
            {                
                new SQLiteParameter("@devId", devId)
            };

            // Each reader is closed before the next query, so this one is closed before loadData
            // opens its own readers.
            var rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    Devices 
                where 
                    id = @devId",
                parms) as System.Data.Common.DbDataReader;

            if(rdr.Read())            
                processDeviceReader(rdr, this);                
                                                           

            rdr.Close();

            //data
            loadData();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Keyed by alternator id and filled once per key of Alternators in loadData; getMappings
        /// always reads key 0, so it must be present.
        /// </summary>
        public Dictionary<int, Mappings> Mappings = new Dictionary<int, Mappings>();
        /// <summary>
        /// Keyed by hotkey layer number and rebuilt from scratch each time PrepareHotkeyLayers
        /// runs.
        /// </summary>
        internal Dictionary<int, Mappings> HotKeyLayers = new Dictionary<int, Mappings>();
        /// <summary>
        /// Returns _picture as it stands and can be null, unlike DevicePicture, which creates a
        /// picture on first read.
        /// </summary>
        public DevicePicture Picture { get { return _picture; } }
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string PhysicalID
        {
            get { return _physId; }
            set { _physId = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<Action> Actions { get { return _actions; } }

        public DeviceType DeviceType
        {
            get { return _type; }
            set { _type = value; }
        }

        public DevicePicture DevicePicture
        {
            get
            {
                if (_picture == null)
                    _picture = new DevicePicture();

                return _picture;
            }
            set
            {
                if (_picture == null)
                    _picture = new DevicePicture();

                _picture = value;
            }
        }

        public string PluginDLL
        {
            get { return _pluginDll; }
            set { _pluginDll = value; }
        }

        /// <summary>
        /// Stored in the ZTranslation column; Save writes DBNull when this is null or has length 0,
        /// and loading turns DBNull back into null.
        /// </summary>
        public byte[] SSTranslation
        {
            get
            {
                return _sstranslation;
            }
            set
            {
                _sstranslation = value;
            }
        }

        /// <summary>
        /// Starts as an empty ActionList; processDeviceReader replaces it only when the row has a
        /// StartupAction column, and Save does not write it.
        /// </summary>
        public IxreRia.Actions.ActionList StartupAction
        {
            get { return _startupAction; }
            set { _startupAction = value; }
        }

        /// <summary>
        /// Reads this device's rows for one alternator, joined only to hotspots that are not
        /// hotkeys, into DeviceMapping objects. Each mapping's action is found by a linear search
        /// of Actions and stays unset when no ID matches, and its geometry is copied from the
        /// hotspot in _picture. Hotspots and actions must therefore be loaded first, and every
        /// HotspotID must be in the picture, since the indexer returns null for an unknown id and
        /// its members are read directly.
        /// </summary>
        private Mappings loadMappings(int alternator)
        {
            Mappings mappings = new Mappings();

            SQLiteParameter[] parms = 
            {
                new SQLiteParameter("@deviceId", _id),
                new SQLiteParameter("@alternator", alternator)
            };
            var rdr = BLManager.DBM.ExecuteReader(@"
                select 
                    dm.*, dh.[Key], dh.[Page]
                from 
                    DeviceMappings dm
                inner join 
                    DeviceHotspots dh on dm.HotspotID = dh.id and IsHotKey = 0
                where 
                    dm.DeviceID = @deviceId and
                    Alternator = @alternator", 
                parms) as System.Data.Common.DbDataReader;

            while (rdr.Read())
            {
                DeviceMapping deviceMap = new DeviceMapping();

                deviceMap.ID = (Guid)rdr["id"];
                // The Key column holds HIDs as text; SSUtil turns it into the int array kept on
                // the mapping.
                string hidString = (string)rdr["Key"];
                deviceMap.HID = IxreRia.Utils.SSUtil.ConvertKeyStringToArray(hidString);
                deviceMap.Page = (int)rdr["Page"];
                deviceMap.Alternator = (int)rdr["Alternator"];
                Guid actionId = (Guid)rdr["Action"];
                foreach (Action action in this.Actions)
                {
                    if (action.ID == actionId)
                    {
                        deviceMap.Action = action;
                        break;
                    }
                }
                Guid hotspotId = (Guid)rdr["HotspotID"];
                deviceMap.HotspotID = hotspotId;

                Hotspot hotspot = _picture.Hotspots[hotspotId];

                // A new list is built so that editing the mapping's points leaves the hotspot's
                // own list untouched.
                deviceMap.Points = new List<Point>(hotspot.Coordinates);
                deviceMap.LabelRectangle = hotspot.LabelRectangle;
                deviceMap.Type = hotspot.Type;
                deviceMap.Device = this;
                mappings.Add(deviceMap);
            }
            rdr.Close();

            return mappings;
        }

        /// <summary>
        /// Must run once per instance: a second run appends hotspots and actions again and
        /// Mappings.Add throws on an alternator key it already holds. The order of the steps
        /// matters because mappings look up hotspots and actions, and hotkey layers look up
        /// hotspots.
        /// </summary>
        internal void loadData()
        {
            //hotspots

            SQLiteParameter[] parms = 
            {                
                new SQLiteParameter("@devId", _id)
            };
            // Ordered by Name, so hotspots enter the picture in name order.
            var rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    DeviceHotspots 
                where 
                DeviceId = @devId order by Name",
                parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                Hotspot hotspot = new Hotspot();
                hotspot.Id = (Guid)rdr["id"];
                hotspot.Name = (string)rdr["Name"];
                var key = (string)rdr["key"];
                hotspot.Key =  IxreRia.Utils.SSUtil.ConvertKeyStringToArray(key);
                hotspot.Page = (int)rdr["page"];
                hotspot.IsHotKey = (bool)rdr["IsHotKey"];
                var coords = (string)rdr["coords"];
                // Coords holds flat x|y pairs: "10|20|30|40" gives (10,20) and (30,40). Length / 2
                // truncates, so "10|20|30" gives one point and an empty string gives none.
                var p = coords.Split('|');
                for (int i = 0; i < p.Length / 2; i++)
                {
                    int x = int.Parse(p[i * 2]);
                    int y = int.Parse(p[i * 2 + 1]);
                    Point point = new Point(x, y);
                    hotspot.Coordinates.Add(point);
                }
                var lCoords = (string)rdr["LabelCoords"];
                // LabelCoords holds x|y|width|height (see GetLabelCoordString).
                var lp = lCoords.Split('|');
                // int.Parse throws on fewer than four parts or on non-integer text, which ends the
                // whole load.
                hotspot.LabelRectangle = new Rect(int.Parse(lp[0]), int.Parse(lp[1]),
                    int.Parse(lp[2]), int.Parse(lp[3]));
                // Enum.Parse on the numeric string yields the enum value with that number, even
                // one the enum does not name.
                hotspot.Type = (HotspotTypeEnum)Enum.Parse(typeof(HotspotTypeEnum), 
                    ((int)rdr["HotspotType"]).ToString());

                // Goes through DevicePicture so that a picture exists even when the Devices row
                // was not found.
                this.DevicePicture.Hotspots.Add(hotspot);
            }
            rdr.Close();



            //actions - load actions from db. we need them now
            string sql = @"
                select 
                    *, DeviceID ParentID
                from
                    DeviceActions
                where 
                    DeviceID = @devId";
            parms = new SQLiteParameter[] { 
            new SQLiteParameter("@devId", _id)
            }; 
            rdr = BLManager.DBM.ExecuteReader(sql, parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                DeviceAction action = new DeviceAction();
                Action.readActionReader(rdr, action);
                _actions.Add(action);
            }
            rdr.Close();

            // Alternators is read lazily from DeviceAlternators and holds at least key 0, so
            // Mappings always gets a base entry.
            foreach (KeyValuePair<int, string> entry in Alternators)
            {
                Mappings map = loadMappings(entry.Key);                
                this.Mappings.Add(entry.Key, map);
                
            }

            // Replaces the field's initial dictionary, so data from any earlier load is dropped.
            CustomDeviceData = new Dictionary<CustomDeviceDataTypeEnum, object>();
            sql = @"
                select 
                    *
                from
                    CustomDeviceData
                where 
                    DeviceID = @devId";
            parms = new SQLiteParameter[] { 
            new SQLiteParameter("@devId", _id)
            }; 
            rdr = BLManager.DBM.ExecuteReader(sql, parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                byte[] data = (byte[])rdr["DataObject"];
                CustomDeviceDataTypeEnum dType = (CustomDeviceDataTypeEnum)Enum.Parse(typeof(CustomDeviceDataTypeEnum), ((int)rdr["DataType"]).ToString());

                // Only the four background-image types are kept, each decoded into an image by
                // Utils.ByteArrayToImage; other types are skipped. A second row of the same type
                // makes Add throw.
                switch (dType)
                {
                case CustomDeviceDataTypeEnum.MLGSenseiBackgroundImage:
                    CustomDeviceData.Add(CustomDeviceDataTypeEnum.MLGSenseiBackgroundImage, Utils.ByteArrayToImage(data));
                    break;
                case CustomDeviceDataTypeEnum.GW2MouseBackgroundImage:
                    CustomDeviceData.Add(CustomDeviceDataTypeEnum.GW2MouseBackgroundImage, Utils.ByteArrayToImage(data));
                    break;
                case CustomDeviceDataTypeEnum.CSGOMouseBackgroundImage:
                    CustomDeviceData.Add(CustomDeviceDataTypeEnum.CSGOMouseBackgroundImage, Utils.ByteArrayToImage(data));
                    break;
                case CustomDeviceDataTypeEnum.DoTA2MouseBackgroundImage:
                    CustomDeviceData.Add(CustomDeviceDataTypeEnum.DoTA2MouseBackgroundImage, Utils.ByteArrayToImage(data));
                    break;
                }
            }
            rdr.Close();
            // Runs last because matching hotkeys to hotspots needs the hotspots loaded above.
            PrepareHotkeyLayers();
        }

        /// <summary>
        /// Rewrites the device in one transaction: the Devices row is deleted and inserted again,
        /// then every mapping of each alternator is saved inside the same transaction. A failed
        /// save or any exception rolls back everything; errors are logged and reported as false.
        /// </summary>
        public bool Modify()
        {
            bool ok = false;
            try
            {
                BLManager.DBM.BeginTransaction();
                SQLiteParameter[] parms = 
                {
                    new SQLiteParameter("@id", _id),
                };
                // Deleting the row first lets Save(true) insert it again under the same id.
                BLManager.DBM.ExecuteNonQuery("DELETE FROM Devices WHERE id = @id;", parms);                

                // Passing true makes Save leave begin, commit and rollback to this method.
                ok = Save(true);

                foreach (KeyValuePair<int, string> entry in Alternators)
                {
                    // Indexing Mappings by each alternator key throws if an alternator has no
                    // loaded mappings; the catch then rolls back.
                    foreach (Mapping mapping in Mappings[entry.Key])
                    {
                        // Every mapping is still saved after one fails, but a single failure makes
                        // the whole transaction roll back.
                        if (!mapping.Save(false)) ok = false;
                    }
                }

                if (ok)
                    BLManager.DBM.CommitTransaction();
                else
                    BLManager.DBM.RollbackTransaction();
                return ok;
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }
#endregion
        #region Methods
        /// <summary>
        /// Discards the result; failures are only logged inside Save(bool).
        /// </summary>
        public void Save()
        {
            Save(false);
        }
        /// <summary>
        /// When transactionOpen is true the caller owns the transaction and this method neither
        /// begins, commits nor rolls back. Alternator and hotspot rows are deleted and written
        /// again from memory, but mapping rows are not touched. The Region column gets a fresh Guid
        /// on every save.
        /// </summary>
        public bool Save(bool transactionOpen)
        {
            try
            {
                if (!transactionOpen)
                    BLManager.DBM.BeginTransaction();

                SQLiteParameter[] parms = 
                {
                    new SQLiteParameter("@id", _id),
                    new SQLiteParameter("@physId", _physId),
                    new SQLiteParameter("@name", _name),
                    new SQLiteParameter("@devType", (int)_type),
                    new SQLiteParameter("@image", _picture.ImageData),
                    new SQLiteParameter("@plugin", _pluginDll),
                    new SQLiteParameter("@ztran", _sstranslation),
                    new SQLiteParameter("@region", Guid.NewGuid())
                };
                // parms[5] is @plugin: null, empty or whitespace-only names are stored as DBNull.
                parms[5].DbType = DbType.String;
                if (_pluginDll == null || _pluginDll.Trim() == string.Empty)
                {
                    parms[5].Value = DBNull.Value;
                }
                else
                {
                    parms[5].Value = _pluginDll;
                }              
                // parms[6] is @ztran: a null or zero-length array is stored as DBNull.
                parms[6].DbType = DbType.Object;
                if (_sstranslation == null || _sstranslation.Length == 0)
                {
                    parms[6].Value = DBNull.Value;
                }
                else
                {
                    parms[6].Value = _sstranslation;
                }             
                // The insert expects no Devices row with this id to exist yet; Modify deletes that
                // row before calling here.
                BLManager.DBM.ExecuteNonQuery(@"
                insert into 
                    Devices  
                    (id, PhysID, Name, [Image], DeviceType, Region, PluginDLL, ZTranslation) 
                    
                    Values 
                    (@id, @physId, @name,@image,@devType, @region, @plugin, @ztran)", parms);




                parms = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@deviceId", _id),                    
                };
                // Alternator rows are replaced as a set, with one insert for each entry of
                // Alternators.
                BLManager.DBM.ExecuteNonQuery(@"
                delete from DeviceAlternators
                    where DeviceId = @deviceId", parms);

                foreach (KeyValuePair<int, string> entry in Alternators)
                {
                    parms = new SQLiteParameter[] 
                    { 
                    new SQLiteParameter("@id", entry.Key), 
                    new SQLiteParameter("@deviceId", _id),     
                    new SQLiteParameter("@name", entry.Value), 
                    };
                    parms[0].DbType = DbType.Int32;
                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into 
                            DeviceAlternators
                            (id, DeviceId, [Name]) 
                        Values 
                            (@id, @deviceId, @name)", parms);
                }

                //Hotspots
                parms = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@deviceId", _id),                    
                };
                // Hotspots are replaced as a set from _picture; coordinates go out through
                // GetCoordString and GetLabelCoordString, the pipe-separated forms loadData splits
                // when reading.
                BLManager.DBM.ExecuteNonQuery(@"
                delete from DeviceHotspots
                    where DeviceId = @deviceId", parms);

                //fill the new one with hotspots 
                foreach(Hotspot h in _picture.Hotspots)
                {
                    parms = new SQLiteParameter[] 
                    { 
                    new SQLiteParameter("@id", h.Id), 
                    new SQLiteParameter("@deviceId", _id), 
                    new SQLiteParameter("@name", h.Name), 
                    new SQLiteParameter("@key", IxreRia.Utils.SSUtil.ConvertKeyArrayToString(h.Key)), 
                    new SQLiteParameter("@page", h.Page), 
                    new SQLiteParameter("@coords", h.GetCoordString()), 
                    new SQLiteParameter("@lcoords", h.GetLabelCoordString()), 
                    new SQLiteParameter("@isHotKey", h.IsHotKey) 
                    };
                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into 
                            DeviceHotspots  
                            (id, DeviceId, [Name], [Key], [Page], Coords, LabelCoords, IsHotKey) 
                        Values 
                            (@id, @deviceId, @name, @key, @page, @coords, @lcoords, @isHotKey)", parms);
                }

                if (!transactionOpen)
                    BLManager.DBM.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                if (!transactionOpen)
                    BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

 

        /// <summary>
        /// Returns one summary per Devices row, without image, hotspots or mappings; a DBNull
        /// PluginDLL becomes null.
        /// </summary>
        internal static List<DeviceInfoStruct> loadDevicesFromDB()
        {
            var ret = new List<DeviceInfoStruct>();
            var rdr = BLManager.DBM.ExecuteReader("select * from Devices") as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                var item = new DeviceInfoStruct()
                {
                    ID = (Guid)rdr["id"],
                    Name = (string)rdr["Name"],
                    PhysicalID = (string)rdr["PhysID"],
                    PluginDLL = rdr["PluginDLL"] == DBNull.Value ? null : (string)rdr["PluginDLL"],
                    DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), ((int)rdr["DeviceType"]).ToString()),
                };
                ret.Add(item);
            }
            rdr.Close();
            return ret;
        }
        /// <summary>
        /// Builds a bare Device from the reader's current row; unlike the Guid constructor it does
        /// not call loadData.
        /// </summary>
        private static Device processDeviceReader(System.Data.Common.DbDataReader rdr)
        {
            Device dev = new Device();
            processDeviceReader(rdr, dev);
            return dev;
        }
        /// <summary>
        /// Copies the row's columns onto dev. StartupAction is read only when a column of that name
        /// exists, found by a case-insensitive scan of the column names: DBNull gives an empty
        /// ActionList, and a missing column leaves the current value.
        /// </summary>
        private static void processDeviceReader(System.Data.Common.DbDataReader rdr, Device dev)
        {
            dev.ID = (Guid)rdr["id"];

            dev.PhysicalID = (string)rdr["PhysID"];
            dev.Name = (string)rdr["Name"];
            // Goes through DevicePicture so that a picture is created before ImageData is set.
            dev.DevicePicture.ImageData = (byte[])rdr["Image"];
            dev._type = (DeviceType)Enum.Parse(typeof(DeviceType), ((int)rdr["DeviceType"]).ToString());
            dev.PluginDLL = rdr["PluginDLL"] == DBNull.Value ? null : (string)rdr["PluginDLL"];
            dev.SSTranslation = rdr["ZTranslation"] == DBNull.Value ? null : (byte[])rdr["ZTranslation"];
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                if (rdr.GetName(i).Equals("StartupAction", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (rdr["StartupAction"] != DBNull.Value)
                    {
                        dev.StartupAction = IxreRia.Actions.ActionList.Deserialize((byte[])rdr["StartupAction"]);
                    }
                    else
                    {
                        dev.StartupAction = new IxreRia.Actions.ActionList();
                    }
                    break;
                }
            }
        }
        #endregion

        #region Alternators implementation

        /// <summary>
        /// Cache for Alternators; it stays null until the property is first read.
        /// </summary>
        Dictionary<int, string> _alternators;


        /// <summary>
        /// The first read queries by the current _id and caches the result, so it should come after
        /// ID is set; later changes to ID or to the table do not refresh it.
        /// </summary>
        public Dictionary<int, string> Alternators
        {
            get
            {
                if (_alternators == null)
                {
                    _alternators = getAlternators();
                }
                return _alternators;
            }
        }        

        /// <summary>
        /// With no rows the result is {0: "Base"}, so callers always find alternator 0. Duplicate
        /// ids would make Add throw.
        /// </summary>
        Dictionary<int, string> getAlternators()
        {
            Dictionary<int, string> _alt = new Dictionary<int, string>();

            var parms = new SQLiteParameter[] 
                {
                    new SQLiteParameter("@deviceId", _id),
                };

            var rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    DeviceAlternators 
                where 
                    DeviceID = @deviceId",
                parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                _alt.Add((int)rdr["id"], (string)rdr["Name"]);
            }
            rdr.Close();
            if (_alt.Count == 0)
            {
                _alt.Add(0, "Base");
            }
            return _alt;
        }
        #endregion


        #region SetAsActiveDevice

        /// <summary>
        /// The profile gets its own copy of the alternator dictionary, so changes to it leave the
        /// device's copy alone; StartupAction is shared by reference.
        /// </summary>
        public Profile CreateProfile()
        {

            Profile p = new Profile();            
            //create some data so we can work on this profile
            p.ID = Guid.NewGuid();
            p.DeviceID = _id;
            p.State = ProfileStateEnum.User;
            p.Alternators = new Dictionary<int, string>(Alternators);
            p.StartupAction = this.StartupAction;
            p.populateProfileFromDevice();
                        

            // FREESettings is chosen only when the HID built from the profile's device physical ID
            // equals BusDriverWrapper.zFREEPID.
            if (new DriverCommunication.DeviceHID(p.Device.PhysicalID).Equals(DriverCommunication.BusDriverWrapper.zFREEPID))
            {
                p.Settings = new IxreRia.Devices.FREESettings();
            }
            return p;
        }

        

        /// <summary>
        /// This will set the device as active device for listening
        /// </summary>
        public void SetActive()
        {
            //first check that this device is connected
            try
            {
                // IsConnected enumerates devices on each read; a device that is not connected is
                // skipped silently.
                if (!IsConnected) return;
                List<IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed> Feeds = new List<IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed>();

                List<Mapping> mapList = new List<Mapping>();
                List<CustomTrigger> cList = new List<CustomTrigger>();

                // Each alternator adds its full merged set from getMappings, so a base mapping
                // appears once per alternator, each copy carrying that alternator's number.
                foreach (KeyValuePair<int, string> entry in Alternators)
                {
                    Mappings maps = getMappings(entry.Key);
                    mapList.AddRange(maps);
                }


                //create a dictionary of mappings and macroguids to load               
                Dictionary<Mapping, Guid> mapsToLoadGuids = new Dictionary<Mapping, Guid>();

                // Hotkey macro IDs are added only for physical IDs starting with this prefix,
                // compared without regard to case.
                if (PhysicalID.StartsWith("VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                {
                    //we need the hotspots                    
                    foreach (var hotKeyLayerId in GetHotKeyAlternators())
                    {
                        // GetHotKeyAlternators and HotKeyLayers are both built from
                        // BLManager.HotKeys, so a layer is skipped only if HotKeys changed after
                        // PrepareHotkeyLayers ran.
                        if (!HotKeyLayers.Keys.Contains(hotKeyLayerId.Key)) continue;
                        foreach (var mapping in HotKeyLayers[hotKeyLayerId.Key])
                        {
                            // A hotkey that matched no hotspot has no HID and is left out.
                            if (mapping.HID == null) continue;
                            // The first HID is turned into a position through
                            // BLManager.HIDToPosition, and that position with the mapping's
                            // alternator picks the hotkey whose MacroGUID is used.
                            var macroGuid = getHotKeyMacroID(BLManager.HIDToPosition[mapping.HID[0]], mapping.Alternator);
                            if (macroGuid != Guid.Empty)
                                mapsToLoadGuids.Add(mapping, macroGuid);
                            else
                                //no macro for this mapping, so it gets the no macro designation
                                mapsToLoadGuids.Add(mapping, new Guid("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF"));
                        }
                    }
                }

                //pass the mappings to the event dispatcher;
                IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed feed =
                    new IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed(PhysicalID, new IxreRia.Actions.ActionList(), new List<CustomTrigger>(), mapList, mapsToLoadGuids, null, false);

                Feeds.Add(feed);
                // The whole list goes out in one call; any exception above is only logged.
                BLManager.ComsManager.FeedMapping(Feeds);
                BLManager.UpdateNotificationToolTip(_name);
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }
        }

        /// <summary>
        /// get the mappings and apply the alternator based mappings on the base alternator 0
        /// </summary>
        /// <param name="alternator"></param>
        /// <returns></returns>
        Mappings getMappings(int alternator)
        {
            Mappings newMappings = new Mappings();
            //first copy all mappings of base profile
            Mappings baseMaps = Mappings[0];
            foreach (DeviceMapping mapping in baseMaps)
            {
                //we need to create a copy and set the alternator to what we need. If alternator is 0, we want this
                Mapping m = mapping.Clone();
                m.Alternator = alternator;//even if alternator is 0... we want to set it to it.
                if (newMappings[mapping.HotspotID] == null)
                {
                    newMappings.Add(m);
                }
                else
                {
                    newMappings[mapping.HotspotID] = m;
                }
            }        
            if(alternator != 0)
            {
                Mappings altMaps = Mappings[alternator];
                foreach (DeviceMapping mapping in altMaps)
                {
                    //we need to create a copy and set the alternator to what we need.
                    Mapping m = mapping.Clone();
                    m.Alternator = alternator;
                    if (newMappings[mapping.HotspotID] == null)
                    {
                        newMappings.Add(m);
                    }
                    else
                    {
                        newMappings[mapping.HotspotID] = m;
                    }
                }
            }
            return newMappings;
        }

        #endregion

        #region DeviceKeyNames for HotKeyEditor

        /// <summary>
        /// Queries the database on every read, so hotspot changes that are not saved yet do not
        /// appear.
        /// </summary>
        public SortedDictionary<PageAndHIDs, string> DeviceKeyNames
        {
            get
            {
                return GetDeviceKeyNames(_id);
            }
        }

        /// <summary>
        /// Keys are page plus HID array, sorted by PageAndHIDs; when several hotspots share a key,
        /// the first row read keeps its name. Hotkey hotspots are included, since the query does
        /// not filter IsHotKey.
        /// </summary>
        public static SortedDictionary<PageAndHIDs, string> GetDeviceKeyNames(Guid deviceId)
        {
            var ret = new SortedDictionary<PageAndHIDs, string>();
            string sql = "select Name, Key, Page from DeviceHotspots where DeviceID = @did";
            var param = new SQLiteParameter[]
            {
                new SQLiteParameter("@did", deviceId)
            };
            var rdr = BLManager.DBM.ExecuteReader(sql, param) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                var name = (string)rdr["Name"];
                var page = (int)rdr["Page"];
                var hids = IxreRia.Utils.SSUtil.ConvertKeyStringToArray((string)rdr["Key"]);
                var key = new PageAndHIDs(page, hids);
                if (!ret.ContainsKey(key))
                    ret.Add(key, name);
            }
            rdr.Close();
            return ret;
        }

        #endregion      
        /// <summary>
        /// This method checks if device is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                var devs = BLManager.ComsManager.EnumerateDevices();
                foreach (string dev in devs)
                {
                    // IDs are compared after trimming and lowercasing, so case and surrounding
                    // spaces do not matter.
                    if (dev.ToLowerInvariant().Trim() == _physId.ToLowerInvariant().Trim())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null when the type was not loaded.
        /// </summary>
        public object GetCustomDeviceData(CustomDeviceDataTypeEnum dataType)
        {
            if (!CustomDeviceData.Keys.Contains(dataType)) return null;
            return CustomDeviceData[dataType];
        }

        /// <summary>
        /// One entry per distinct hotkey layer, named with its number plus one in brackets: layer 0
        /// becomes "[1]".
        /// </summary>
        public Dictionary<int, string> GetHotKeyAlternators()
        {
            var ret = new Dictionary<int, string>();
            foreach (var hk in BLManager.HotKeys)
            {
                if (!ret.Keys.Contains(hk.Layer))
                {
                    ret.Add(hk.Layer, "[" + (hk.Layer + 1).ToString() + "]");
                }
            }

            return ret;
        }

        /// <summary>
        /// Creates one ProfileMapping per hotkey, grouped by layer. A mapping takes the geometry
        /// and HIDs of a hotkey hotspot whose Key contains the HID for the hotkey's position; the
        /// loop does not stop at a match, so the last matching hotspot wins. On a match Parent
        /// changes from the hotkey to this device.
        /// </summary>
        internal void PrepareHotkeyLayers()
        {
            HotKeyLayers = new Dictionary<int, Mappings>();
            foreach (var hk in BLManager.HotKeys)
            {
                if (!HotKeyLayers.Keys.Contains(hk.Layer))
                {
                    HotKeyLayers.Add(hk.Layer, new Mappings());
                }                

                // A hotkey whose position matches no hotspot still adds this bare mapping, and it
                // has no HID. SetActive leaves such mappings out of the hotkey macros it sends.
                ProfileMapping m = new ProfileMapping();
                m.ID = Guid.NewGuid();
                m.Parent = hk;
                m.Alternator = hk.Layer;
                m.IsHotKey = true;
                foreach (var hotspot in this.DevicePicture.Hotspots)
                {
                    // PositionToHID must hold every hotkey's Position, or the indexer throws.
                    if (hotspot.IsHotKey && hotspot.Key.Contains(BLManager.PositionToHID[hk.Position]))
                    {
                        m.HotspotID = hotspot.Id;
                        m.HID = hotspot.Key;
                        m.Page = hotspot.Page;
                        m.LabelRectangle = hotspot.LabelRectangle;
                        // Unlike loadMappings this shares the hotspot's point list instead of
                        // copying it.
                        m.Points = hotspot.Coordinates;
                        m.Type = hotspot.Type;
                        m.Parent = this;
                        m.Alternator = hk.Layer;
                        if (hk.Action == null)
                        {
                            m.Action = null;
                        }
                        else
                        {
                            if (!hk.Action.IsDeleted)
                            {
                                //we need a copy since we may change it onLayer change
                                //but first we need to know if this is the actual one, so in case of a change, we could
                                //recreate it
                                m.IsOriginal = false;
                                m.Action = hk.Action.Clone();
                                m.DefaultAction = hk.Action.Clone();
                            }
                            else
                            {
                                m.IsOriginal = true;
                                m.Action = null;
                            }
                        }
                    }
                }
                HotKeyLayers[hk.Layer].Add(m);
            }
        }

        /// <summary>
        /// Returns the MacroGUID of the first hotkey with that position and layer, or Guid.Empty
        /// when none matches.
        /// </summary>
        internal Guid getHotKeyMacroID(int poz, int layer)
        {
            foreach (var hk in BLManager.HotKeys)
            {
                if (hk.Position == poz && hk.Layer == layer)
                {
                    return hk.MacroGUID;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Only Mappings and Actions are released; any later read of Mappings through getMappings
        /// or Modify will fail because it is null.
        /// </summary>
        public void Dispose()
        {
            this.Mappings = null;
            this.Actions.Clear();
        }



        /// <summary>
        /// Key type for the sorted key-name dictionary. CompareTo compares other against this, so
        /// the order is descending: keys on page 2 come before keys on page 1. Equal pages are then
        /// ordered by HID count and then element by element.
        /// </summary>
        public class PageAndHIDs : IEquatable<PageAndHIDs>, IComparable<PageAndHIDs>
        {
            private readonly int page;
            private readonly int[] hids;

            public PageAndHIDs(int page, int[] hids)
            {
                this.page = page;
                this.hids = hids;
            }

            public int Page { get { return page; } }
            public int[] Hids { get { return hids; } }

            public bool Equals(PageAndHIDs other)
            {
                return other.CompareTo(this) == 0;
            }


            public int CompareTo(PageAndHIDs other)
            {
                var cmp = other.page.CompareTo(page);
                if (cmp != 0) return cmp;
                // Lengths are compared before the loop, so it runs only when both arrays have the
                // same length and no index goes out of range.
                cmp = other.hids.Length.CompareTo(hids.Length);
                if (cmp != 0) return cmp;
                for (int i = 0; i < other.hids.Length; i++)
                {
                    cmp = other.hids[i].CompareTo(hids[i]);
                    if (cmp != 0) return cmp;
                }
                return 0;
            }

            /// <summary>
            /// Equal keys always share a page, so hashing on the page alone stays consistent with
            /// Equals.
            /// </summary>
            public override int GetHashCode()
            {
                //hids length is always the same in our app :P (4 in this case)
                return page;
            }
        }
    

        private Guid _id;
        private string _physId;
        private string _name;
        private DevicePicture _picture;
        private string _pluginDll;
        private DeviceType _type;

        /// <summary>
        /// Filled by loadData and searched by loadMappings; Dispose clears it.
        /// </summary>
        private readonly List<Action> _actions = new List<Action>();
        /// <summary>
        /// Replaced by loadData and read through GetCustomDeviceData.
        /// </summary>
        public Dictionary<CustomDeviceDataTypeEnum, object> CustomDeviceData = new Dictionary<CustomDeviceDataTypeEnum, object>();
        private byte[] _sstranslation;
        private IxreRia.Actions.ActionList _startupAction = new IxreRia.Actions.ActionList();

    }

    /// <summary>
    /// Summary row returned by loadDevicesFromDB; ToString gives Name, or "Unnamed" when Name is
    /// null.
    /// </summary>
    public struct DeviceInfoStruct
    {
        public Guid ID;
        public string Name;
        public string PhysicalID;
        public DeviceType DeviceType;
        public string PluginDLL;

        public override string ToString()
        {
            if (Name == null)
                return "Unnamed";
            return Name;
        }
    }
}
