/*
 * Stores a profile's user-defined trigger in the CustomTriggers SQLite table. Each trigger has a
 * name, a plugin-specific data object and an action list. Save chooses one of three writes by
 * checking whether a row with the current id exists and which profile owns it: insert, update, or
 * insert under a fresh id. The data object is converted to and from bytes by the plugin registered
 * for the profile's device PhysicalID, and actions by ActionList's serializer. The _isSaved flag,
 * set when saving or loading from a row, decides whether ResetCustomTrigger reloads from the table
 * or just clears fields.
 */
using System;
using System.Data.Common;
using ISSPlugin;
using IxreRia.Actions;
using Utilities;
using System.Data.SQLite;

namespace IxreRia.BLManager.Entities
{
    [Serializable]
    public class CustomTrigger
    {
        /// <summary>
        /// A random id is created in the constructor, and Save may replace it when the stored row
        /// belongs to another profile.
        /// </summary>
        private Guid _id;
        private string _name;
        /// <summary>
        /// An opaque payload that is turned into bytes only by the plugin registered for the
        /// profile's device, never by this class.
        /// </summary>
        private object _data;
        private ActionList _action;
        private Profile _prof;
        /// <summary>
        /// Set by Save and loadFromDataReader, and never set back to false in this class, so once
        /// true the trigger always reloads from the table on reset.
        /// </summary>
        private bool _isSaved;

        /// <summary>
        /// A new trigger gets a fresh random id, so its first Save normally takes the plain insert
        /// branch.
        /// </summary>
        internal CustomTrigger(Profile profile)
        {
            _prof = profile;
            _id = Guid.NewGuid();
        }

        internal Profile Profile
        {
            get
            {
                return _prof;
            }
            set
            {
                _prof = value;
            }
        }

        public Guid ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public object TriggerData
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public ActionList Action
        {
            get
            {
                return _action;
            }
            set
            {
                _action = value;
            }
        }

        /// <summary>
        /// Deletes every CustomTriggers row with the given profile id in one statement; instances
        /// already in memory keep their fields and _isSaved flag.
        /// </summary>
        public static void DeleteAllFromProfile(Guid _profileId)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@profileId", _profileId) };
            BLManager.DBM.ExecuteNonQuery(
                @"
                    delete from
                        CustomTriggers
                        Where
                            profileId = @profileId"
                ,
                parameters);
        }

        public void Save()
        {
            SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@id", _id) };
            // Returns the owning profile of a stored row with this id, or null when there is none,
            // which leads to the final insert branch.
            object result = BLManager.DBM.ExecuteScalar("select ProfileID from CustomTriggers where id = @id", parameters);

            if (result != null)
            {
                // A direct unboxing cast, so the provider must return ProfileID as a Guid here.
                Guid profileId = (Guid)result;

                if (profileId != Profile.ID)
                {
                    //если профайл пользовательского триггера не совпадает с профайлом текущего пользовательского тригера,
                    //то во-первых нужно сгенирировать новый ID,
                    //так как это будет <<почти>> новый триггер,
                    //а во-вторых сохранить его
                    _id = Guid.NewGuid();
                    parameters = new SQLiteParameter[] {
                        new SQLiteParameter("@id", _id),
                        new SQLiteParameter("@profileId", _prof.ID),
                        new SQLiteParameter("@name", _name),
                        new SQLiteParameter("@data", serializeData(_data)),
                        new SQLiteParameter("@action",ActionList.Serialize(_action))
                    };
                    // The copy is written under the current profile, and the row with the old id
                    // stays with its original profile.
                    BLManager.DBM.ExecuteNonQuery(
                        @"
                    insert into
                        CustomTriggers
                            (id, ProfileID, Name, Data, Action)
                        values
                            (@id, @profileId, @name, @data, @action)"
                        , parameters);
                }
                else
                {
                    // No profile parameter is bound because the update keeps the row's existing
                    // ProfileID, which already equals the current profile's.
                    parameters = new SQLiteParameter[] {
                        new SQLiteParameter("@id", _id),
                        new SQLiteParameter("@name", _name),
                        new SQLiteParameter("@data", serializeData(_data)),
                        new SQLiteParameter("@action",ActionList.Serialize(_action))
                    };
                    BLManager.DBM.ExecuteNonQuery(
                        @"
                    update
                        CustomTriggers
                    set
                        Name = @name,
                        Data = @data,
                        Action = @action
                    where
                        id = @id"
                        , parameters);
                }
            }
            else
            {
                parameters = new SQLiteParameter[] {
                    new SQLiteParameter("@id", _id),
                    new SQLiteParameter("@profileId", _prof.ID),
                    new SQLiteParameter("@name", _name),
                    new SQLiteParameter("@data", serializeData(_data)),
                    new SQLiteParameter("@action",ActionList.Serialize(_action))
                };

                BLManager.DBM.ExecuteNonQuery(
                    @"
                insert into
                    CustomTriggers
                        (id, ProfileID, Name, Data, Action)
                    values
                        (@id, @profileId, @name, @data, @action)"
                    , parameters);
            }
            // Set only after the write call returns, so an exception from the database leaves the
            // flag unchanged.
            _isSaved = true;
        }

        internal void loadFromDataReader(DbDataReader rdr)
        {
            // The id is overwritten as well, so the instance takes on the identity of whichever
            // row the reader is positioned on.
            _id = (Guid)rdr["id"];
            _name = (string)rdr["Name"];
            // The column is read as byte[] before the plugin sees it; a null Data value is
            // passed on as null.
            _data = deserializeData(rdr["Data"] as byte[]);
            // Action is cast directly, unlike Data, so a DBNull Action value throws
            // InvalidCastException instead of becoming null.
            _action = ActionList.Deserialize((byte[])rdr["Action"]);
            _isSaved = true;
        }

        /// <summary>
        /// With no plugin registered for the device, this returns null and the Data column is
        /// written with null.
        /// </summary>
        private byte[] serializeData(object obj)
        {
            ISSPlugin.ISSPlugin pl;
            BLManager.Plugins.TryGetValue(_prof.Device.PhysicalID, out pl);
            if (pl != null)
                return pl.Serialize(obj);
            else
                return null;
        }

        /// <summary>
        /// Plugin errors are logged and turned into null, so loading a row does not throw on bad
        /// data, and a missing plugin also yields null.
        /// </summary>
        private object deserializeData(byte[] data)
        {
            ISSPlugin.ISSPlugin pl;
            BLManager.Plugins.TryGetValue(_prof.Device.PhysicalID, out pl);
            if (pl != null)
                try
                {
                    return pl.Deserialize(data);
                }
                catch (Exception ex)
                {
                    LogWriter.LogSystem(ex.ToString());
                    return null;
                }
            else
                return null;
        }

        /// <summary>
        /// A saved trigger reloads name, data, action and id from its row, and its fields stay as
        /// they are if no row is read; an unsaved trigger clears those three fields but keeps its
        /// id and profile.
        /// </summary>
        public void ResetCustomTrigger()
        {
            if (_isSaved)
            {
                SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@id", _id) };
                DbDataReader rdr = BLManager.DBM.ExecuteReader(
                    @"
                            select * from 
                                 CustomTriggers
                            where 
                                id = @id", parameters) as DbDataReader;
                if (rdr.Read())
                {
                    this.loadFromDataReader(rdr);
                }
            }
            else
            {
                _name = null;   
                _data = null;
                _action = null;
            }
        }
    }
}
