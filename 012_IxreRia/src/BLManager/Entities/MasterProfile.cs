/*
 * MasterProfile links a named row in the MasterProfiles table to one Profile per device and to a
 * list of activation application names. It moves that data between objects, SQLite rows, the
 * driver feed and an encrypted XML export. The loading constructor reads the master row and the
 * profile linked for one device; if none is linked, it creates a fresh profile, then loads the
 * activation apps. Save writes the profile first, then inserts or updates the master row under a
 * unique name, rewrites the activation apps and links the profile, all in one transaction unless
 * the caller already holds one. SetActive builds one mapping feed per connected device and hands
 * them to the communications manager, while copy, delete, lookup by application name, export and
 * import all go through BLManager.DBM statements and transactions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using System.IO;

using System.Xml;

using System.Data.SQLite;
using System.Data.Common;

using IxreRia.Utils;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Possibly unnecessary wrapper around one profile and zero or more associated application names
    /// </summary>
    public class MasterProfile : IDisposable
    {
        /// <summary>
        /// Backing store for Profile. Read it through the Profile property when the profile's
        /// Parent must point back to this object, because only that getter sets the link.
        /// </summary>
        private Profile _profile;

        /// <summary>
        /// Unique identifier for this profile
        /// </summary>
        private Guid _id = Guid.NewGuid();

        /// <summary>
        /// Name for this profile
        /// Not necassarily unique
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// Defaults to User. The loading constructor switches a master profile whose row is missing
        /// to Default, and createCopy forces a copy back to User.
        /// </summary>
        private ProfileStateEnum _state = ProfileStateEnum.User;

        /// <summary>
        /// List of process names that will trigger this profile to become active
        /// </summary>
        private List<string> _activationApps = new List<string>();

        /// <summary>
        /// Leaves every field at its initializer: a random id, an empty name, User state, no
        /// profile and an empty activation list. It is reached only through the parameterless
        /// CreateMasterProfile.
        /// </summary>
        private MasterProfile()
        {
        }

        /// <summary>
        /// Loads master profile id as it looks from device deviceID. The master row supplies id,
        /// name, state and version, and the scalar subquery supplies the id of the linked profile
        /// that sits on that device, or NULL when none does. The constructor then always finishes
        /// by loading activation apps for _id.
        /// </summary>
        public MasterProfile(Guid id, Guid deviceID)
        {
            SQLiteParameter[] parms = new SQLiteParameter[] { 
                new SQLiteParameter("@mpID", id),
                new SQLiteParameter("@deviceID", deviceID) 
            };

            // The inner join restricts the subquery to profiles whose DeviceID equals @deviceID,
            // so a master linked to profiles on other devices still returns NULL in ProfileID
            // here.
            string statement = @"
                select distinct 
                    mp.id, mp.Name,mp.State, mp.Version,
                    (
                    select p.id from MasterProfileProfiles mpp
                    inner join Profiles p on mpp.ProfileID = p.id 
                        and p.DeviceID = @deviceID 
                    where mpp.MasterProfileID = mp.id
                    ) as ProfileID
                from 
                    MasterProfiles mp
                where 
                    mp.id = @mpID
                order by mp.Name";
            var reader = BLManager.DBM.ExecuteReader(statement, parms) as DbDataReader;

            // The filter is on the primary id, so only the first row is read. A missing row takes
            // the else branch further down.
            if (reader.Read())
            {
                _id = (Guid)reader["id"];
                _name = (string)reader["Name"];

                // State is stored as an integer, turned into its decimal text and parsed back. For
                // example, a stored 1 becomes the ProfileStateEnum member whose value is 1, and a
                // number with no named member still parses to that numeric value.
                _state = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)reader["State"]).ToString());
                // Version is only read here and in createCopy. Save neither inserts nor updates
                // it.
                Version = (int)reader["Version"];

                object value = reader["ProfileID"];
                // A master with no profile on this device gets a new, unsaved profile from that
                // device, named after the master. It reaches the database only when Save runs.
                if (value == DBNull.Value)
                {
                    Device d = new Device(deviceID);
                    Profile = d.CreateProfile();
                    Profile.Name = _name;
                }
                else
                {
                    // The linked profile is loaded from its own row by id.
                    Profile = new Profile((Guid)value);
                }
            }
            else
            {
                // No master row matched. The object becomes a Default-state master with an empty
                // name (_name is still empty at this point) and a fresh device profile, and _id
                // keeps its generated value.
                Device d = new Device(deviceID);
                Profile = d.CreateProfile();
                Profile.Name = _name;
                State = ProfileStateEnum.Default;
            }

            // The reader is closed before loadActivationApplications opens its own query through
            // the same DBM.
            reader.Close();

            // Runs on both branches. For a missing row it searches under the generated id, which
            // normally finds nothing and leaves an empty list.
            loadActivationApplications();
        }

        /// <summary>
        /// Runs the loading constructor with a random id, which finds no row and so yields a
        /// Default-state object with an empty name. It then replaces the profile that constructor
        /// made with another fresh one from the same device. Nothing is written until Save.
        /// </summary>
        public static MasterProfile CreateMasterProfile(System.Guid deviceId)
        {
            MasterProfile mp = new MasterProfile(Guid.NewGuid(), deviceId);
            mp.Profile = new Device(deviceId).CreateProfile();
            return mp;
        }

        /// <summary>
        /// Returns an object holding only field defaults and no profile. Saving it writes the
        /// master row alone, because every profile step in Save is skipped when _profile is null.
        /// </summary>
        public static MasterProfile CreateMasterProfile()
        {
            MasterProfile mp = new MasterProfile();
            return mp;
        }

        /// <summary>
        /// Changing ID redirects later Save, loadActivationApplications and createCopy calls to
        /// another row key. createCopy depends on this to move the object onto the copy's new id.
        /// </summary>
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Save and createCopy may replace this value with a unique variant from
        /// BLManager.GetUniqueMasterProfileName, so read it back after either one.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Stored as an integer column. Delete refuses Default-state rows unless deleteIfDefault is
        /// true.
        /// </summary>
        public ProfileStateEnum State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Filled by the loading constructor from the MasterProfiles row and carried into the
        /// copy's row by createCopy.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// The getter sets the profile's Parent to this object the first time it is read without a
        /// Parent. The setter stores the value without touching Parent, so the link appears only on
        /// a later read through this property.
        /// </summary>
        public Profile Profile
        {
            get
            {
                //This is a weak check...
                if (_profile != null && _profile.Parent == null)
                {
                    _profile.Parent = this;
                }
                return _profile;
            }
            set { _profile = value; }
        }

        /// <summary>
        /// Save deletes every stored app row for this id and re-inserts this list, so the list
        /// replaces what is in the database rather than adding to it. The setter swaps in the
        /// caller's list instance itself.
        /// </summary>
        public List<string> ActivationApps
        {
            get { return _activationApps; }
            set { _activationApps = value; }
        }

        /// <summary>
        /// Returns id, name and state for every master profile in the table, sorted by name, with
        /// no device filter. An empty table gives an empty list.
        /// </summary>
        public static List<ProfileInfoStruct> GetMasterProfiles()
        {
            List<ProfileInfoStruct> infoList = new List<ProfileInfoStruct>();

            string statement = @"
                select distinct 
                    mp.id, mp.Name,mp.State
                from 
                    MasterProfiles mp
                order by mp.Name";

            var reader = BLManager.DBM.ExecuteReader(statement) as DbDataReader;

            while (reader.Read())
            {
                ProfileInfoStruct info = new ProfileInfoStruct();

                info.ID = (Guid)reader["id"];
                info.Name = (string)reader["Name"];
                info.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)reader["State"]).ToString());

                infoList.Add(info);
            }

            reader.Close();

            return infoList;
        }

        /// <summary>
        /// Lists only master profiles linked to at least one profile on deviceID. The distinct
        /// collapses a master linked to several such profiles into one entry.
        /// </summary>
        public static List<ProfileInfoStruct> GetMasterProfiles(Guid deviceID)
        {
            List<ProfileInfoStruct> infoList = new List<ProfileInfoStruct>();

            SQLiteParameter[] parms = new SQLiteParameter[] { new SQLiteParameter("@deviceID", deviceID) };
            string statement = @"
                select distinct 
                    mp.id, mp.Name,mp.State
                from 
                    MasterProfiles mp
                inner join 
                    MasterProfileProfiles mpp on mpp.MasterProfileID = mp.id
                inner join 
                    Profiles p on mpp.ProfileID = p.id and p.DeviceID = @deviceID
                order by mp.Name";
            var reader = BLManager.DBM.ExecuteReader(statement, parms) as DbDataReader;

            while (reader.Read())
            {
                ProfileInfoStruct info = new ProfileInfoStruct();

                info.ID = (Guid)reader["id"];
                info.Name = (string)reader["Name"];
                info.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)reader["State"]).ToString());

                infoList.Add(info);
            }

            reader.Close();

            return infoList;
        }

        /// <summary>
        /// Get the master profiles for all connected devices
        /// </summary>
        public static List<ProfileInfoStruct> GetMasterProfilesForConnectedDevices()
        {
            List<ProfileInfoStruct> infoList = new List<ProfileInfoStruct>();

            // With no connected devices the method returns the empty list before building any SQL.
            if (BLManager.ConnectedDevices.Count <= 0)
            {
                return infoList;
            }

            List<SQLiteParameter> parms = new List<SQLiteParameter>();

            string deviceSection = string.Empty;

            foreach (DeviceInfoStruct dev in BLManager.ConnectedDevices)
            {
                // The index is the count of parameters already added, so devices get @dev0, @dev1
                // and so on in order. Each placeholder is paired with its own parameter, and
                // device ids never enter the SQL text.
                string devIdx = parms.Count.ToString();

                parms.Add(new SQLiteParameter("@dev" + devIdx, dev.ID));
                // For two devices the text becomes " (p.DeviceID = @dev0) or  (p.DeviceID = @dev1)
                // or ". The Substring below removes the final three characters, "or ".
                deviceSection += " (p.DeviceID = @dev" + devIdx + ") or ";
            }

            // Returns the empty list when no clause was built, so the Substring below is never
            // asked for a negative length.
            if (deviceSection.Length < 3 || deviceSection == string.Empty)
            {
                return infoList;
            }

            //Strip off the last or
            deviceSection = deviceSection.Substring(0, deviceSection.Length - 3);


            // The device clause sits inside the profile join. A row whose mp.State is 2 also
            // satisfies the join condition whatever the profile's device, and distinct keeps one
            // entry per master profile.
            string statement = @"
                select distinct 
                    mp.id, mp.Name, mp.State
                from 
                    MasterProfiles mp
                inner join 
                    MasterProfileProfiles mpp on mpp.MasterProfileID = mp.id
                inner join 
                    Profiles p on (mpp.ProfileID = p.id and (" + deviceSection + @")) or mp.State = 2
            order by mp.Name";


            // The parameter list becomes an array in the same order the placeholders were written.
            var reader = BLManager.DBM.ExecuteReader(statement, parms.ToArray()) as DbDataReader;

            while (reader.Read())
            {
                ProfileInfoStruct info = new ProfileInfoStruct();

                info.ID = (Guid)reader["id"];
                info.Name = (string)reader["Name"];
                info.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)reader["State"]).ToString());

                infoList.Add(info);
            }

            reader.Close();

            return infoList;
        }

        /// <summary>
        /// Replaces _activationApps with a new list of the App values stored under this object's
        /// _id. In ActivationApplications the ProfileID column holds the master profile id, as Save
        /// and Delete also use it. An empty result gives an empty list, never null.
        /// </summary>
        internal void loadActivationApplications()
        {
            SQLiteParameter[] parms = new SQLiteParameter[] { 
                new SQLiteParameter("@profileId", _id) 
            };

            var reader = BLManager.DBM.ExecuteReader(@"
                select App from 
                    ActivationApplications
                where 
                    ProfileID = @profileId", parms) as DbDataReader;

            List<string> aa = new List<string>();
            while (reader.Read())
            {
                aa.Add((string)reader["App"]);
            }

            reader.Close();

            // The list is swapped in only after the reader closes, so an exception during the read
            // leaves the previous list in place.
            _activationApps = aa;
        }

        /// <summary>
        /// Determine if Left-Click is mapped somewhere to Page 9, HID 1.
        /// This is restricted to Mouse ONLY.  OUR OTHER DEVCIES IGNORE THIS
        /// </summary>
        public bool IsLeftClickPresentInMapping
        {
            get
            {
                // With no profile the check answers true.
                if (_profile == null)
                {
                    return true;
                }

                // Any device type other than Mouse answers true without inspecting its mappings.
                if (_profile.Device.DeviceType != DeviceType.Mouse)
                {
                    return true;
                }

                // Only layer 0 is searched, so matching mappings on other alternator layers are
                // not found.
                Mappings mappings = _profile.Layers[0];

                foreach (Mapping m in mappings)
                {
                    // A mapping counts only when both its press list and its release list hold
                    // exactly one action, each a KeyboardAction with HidPage 9 and HidId 1. A
                    // press list with two actions, or a null release list, does not match.
                    if (m.Action.ActionLists.press != null 
                        && m.Action.ActionLists.press.Count == 1 
                        && m.Action.ActionLists.press[0] as IxreRia.Actions.KeyboardAction != null
                        && ((IxreRia.Actions.KeyboardAction)m.Action.ActionLists.press[0]).HidPage == 9
                        && ((IxreRia.Actions.KeyboardAction)m.Action.ActionLists.press[0]).HidId == 1
                        && m.Action.ActionLists.release != null
                        && m.Action.ActionLists.release.Count == 1
                        && m.Action.ActionLists.release[0] as IxreRia.Actions.KeyboardAction != null
                        && ((IxreRia.Actions.KeyboardAction)m.Action.ActionLists.release[0]).HidPage == 9
                        && ((IxreRia.Actions.KeyboardAction)m.Action.ActionLists.release[0]).HidId == 1)
                    {
                        return true;
                    }
                }

                // Reached when no layer-0 mapping matched.
                return false;
            }
        }

        public bool Save(bool alreadyInTransaction)
        {
            // Keeps one-argument callers on the behaviour where a default profile is never
            // overwritten.
            return Save(alreadyInTransaction, false);
        }

        /// <summary>
        /// I had to create a new method signature to allow for the overwriting of a default profile
        /// (It has to be called internally--so doing a signature change would break things and would make it harder to merge updates
        /// Going forward, no default profiles will be overwritten, but I don't want to break versions of the driver with XML import
        /// that does not include the new value
        /// </summary>
        public bool Save(bool alreadyInTransaction, bool overwriteDefaultProfile)
        {
            // When the caller already holds a transaction, this method neither begins, commits nor
            // rolls back; the caller handles all of that. Failure is reported only through the
            // return value.
            if (!alreadyInTransaction)
            {
                BLManager.DBM.BeginTransaction();
            }

            try
            {
                if (_profile != null)
                {
                    // The profile is saved first, in the same transaction, and told it is already
                    // inside one. A null profile skips this step and the link step further down.
                    Profile.Save(true, overwriteDefaultProfile);
                }

                SQLiteParameter[] parms;
                string statement;


                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@mpID", _id) 
                };

                statement = @"
                    select
                        id
                    from
                        MasterProfiles
                    where
                        id = @mpID";
                // ExecuteScalar yields null when no row matches, and that is what marks this
                // master profile as new.
                object ID = BLManager.DBM.ExecuteScalar(statement, parms);

                if (ID == null) //New Profile
                {
                    // New rows take their name from GetUniqueMasterProfileName, called with 100. A
                    // null result aborts the save and rolls back only a transaction this call
                    // opened.
                    string uniqueName = BLManager.GetUniqueMasterProfileName(_name, 100);
                    if (uniqueName == null)
                    {
                        if (!alreadyInTransaction)
                        {
                            BLManager.DBM.RollbackTransaction();
                        }
                        return false;
                    }
                    _name = uniqueName;

                    // Only id, name and state are inserted. Version is not among the inserted
                    // columns.
                    parms = new SQLiteParameter[] { 
                        new SQLiteParameter("@id", _id),
                        new SQLiteParameter("@name", _name),
                        new SQLiteParameter("@state", _state)
                    };

                    statement = @"
                        insert into MasterProfiles
                            (id, Name, State)
                        values
                            (@id, @name, @state)";
                    BLManager.DBM.ExecuteNonQuery(statement, parms);
                }
                else
                {
                    // ID here equals _id, read back from the existing row.
                    parms = new SQLiteParameter[] { 
                            new SQLiteParameter("@id", (Guid)ID) 
                        };

                    statement = @"
                            select
                                Name
                            from
                                MasterProfiles
                            where
                                id = @id";
                    // Reads the stored name so the uniqueness pass below runs only when the name
                    // differs from what the row already has.
                    object otherName = BLManager.DBM.ExecuteScalar(statement, parms);

                    // We're only going to run this logic if the name has changed.  It's possible to copy a profile, and then save the copy on top of the orginal
                    // In that case, this logic will report the original name back, and generate "Copy (x)"
                    // Solution, don't run this logic if the name is the same.  We can explicitly check for name in (Copy %,Copy) prior to this

                    if (((string)otherName).ToLowerInvariant() != _name.ToLowerInvariant())
                    {
                        // The comparison ignores case, so changing only the case of a name, such
                        // as "Race" to "race", keeps it without a uniqueness pass.
                        string uniqueName = BLManager.GetUniqueMasterProfileName(_name, 100);
                        if (uniqueName == null)
                        {
                            if (!alreadyInTransaction)
                            {
                                BLManager.DBM.RollbackTransaction();
                            }
                            return false;
                        }
                        _name = uniqueName;
                    }



                    // The update writes Name and State only. The id and Version columns are left
                    // as they were.
                    parms = new SQLiteParameter[]{
                        new SQLiteParameter("@id", _id),
                        new SQLiteParameter("@name", _name),
                        new SQLiteParameter("@state", _state)
                    };

                    statement = @"
                        update MasterProfiles
                        set
                            Name = @name,
                            State = @state
                        where
                            id = @id";
                    BLManager.DBM.ExecuteNonQuery(statement, parms);
                }

                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@id", _id) 
                };
                // Activation apps are replaced wholesale: every stored row for this id is deleted,
                // then saveActivationApplications inserts the current list. An empty list
                // therefore leaves no rows.
                BLManager.DBM.ExecuteNonQuery(@"
                    delete from 
                        ActivationApplications
                    where 
                        ProfileID = @id", parms);

                saveActivationApplications(_id);

                if (_profile != null)
                {
                    parms = new SQLiteParameter[]{
                        new SQLiteParameter("@mpid", _id),
                        new SQLiteParameter("@pid", Profile.ID)
                    };
                    statement = @"
                        select ProfileID from
                            MasterProfileProfiles
                        where 
                            ProfileID = @pid and MasterProfileID = @mpid";
                    // A link row is inserted only when this exact master–profile pair is missing,
                    // so saving twice adds no duplicate. Links to other profiles of the same
                    // master are left alone.
                    ID = BLManager.DBM.ExecuteScalar(statement, parms);

                    if (ID == null) //New Profile
                    {
                        parms = new SQLiteParameter[]{
                            new SQLiteParameter("@mpid", _id),
                            new SQLiteParameter("@pid", Profile.ID)
                        };
                        statement = @"
                        insert into
                            MasterProfileProfiles
                            (ProfileID, MasterProfileID)
                        values
                            (@pid, @mpid)";
                        BLManager.DBM.ExecuteNonQuery(statement, parms);
                    }
                }

                if (!alreadyInTransaction)
                {
                    // The commit happens only after every step succeeded and only when this call
                    // opened the transaction.
                    BLManager.DBM.CommitTransaction();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged, a transaction this call opened is
                // rolled back, and false is returned. A caller-owned transaction is left open for
                // the caller to decide on.
                Utilities.LogWriter.LogSystem(ex.ToString());

                if (!alreadyInTransaction)
                {
                    BLManager.DBM.RollbackTransaction();
                }

                return false;
            }
        }

        public bool Save()
        {
            // Runs in its own transaction and never overwrites a default profile.
            return Save(false);
        }

        /// <summary>
        /// Inserts one row per list entry under profId without deleting anything first; Save clears
        /// the old rows before calling it. Duplicate names in the list become duplicate rows.
        /// </summary>
        void saveActivationApplications(Guid profId)
        {
            foreach (string app in _activationApps)
            {
                SQLiteParameter[] parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@app", app), 
                    new SQLiteParameter("@p", profId) 
                };
                BLManager.DBM.ExecuteNonQuery(@"
                    insert into  
                        ActivationApplications
                        (App, ProfileID)
                    values
                        (@app, @p)", parms);
            }
        }

        /// <summary>
        /// This is the method to call to make this Create Command line activate a profile
        /// 1.  Load the right alternators from the DB ONLY
        /// 2.  Set Mouse Device to left handed, if applicable (Mouse only)
        /// 3.  Enable Free Auto Corners (Free Controller Only)
        /// </summary>
        public void SetActive()
        {
            // Activates without recording this id as the last selected profile in user settings.
            SetActive(false);
        }

        /// <summary>
        /// SetActive - 
        /// Things this method does for you
        /// 1.  Load the right alternators from the DB ONLY
        /// 2.  Set Mouse Device to left handed, if applicable (Mouse only)
        /// 3.  Enable Free Auto Corners (Free Controller Only)
        /// </summary>
        public void SetActive(bool userInteraction)
        {
            // One DataFeeed per connected device is collected here and sent in a single
            // FeedMapping call after the loop.
            List<CommunicationsManager.ExtendedTrigger.DataFeeed> lData = new List<CommunicationsManager.ExtendedTrigger.DataFeeed>();

            foreach (DeviceInfoStruct dev in BLManager.ConnectedDevices)
            {
                // Each connected device loads its own MasterProfile for this id, so each device is
                // fed the profile linked for it. A device with no linked profile gets a new
                // unsaved one. The profile held by this object is not used for the feeds.
                Profile p = new MasterProfile(_id, dev.ID).Profile;

                Mappings mps = new Mappings();
                //Modify the mappings to include the correct alternator for feeding the driver

                #region Collect the Mappings for each layer

                foreach (KeyValuePair<int, string> layer in p.Alternators)
                {
                    List<Mapping> list = p.GetMappings(layer.Key);

                    foreach (Mapping m in list)
                    {
                        // Each mapping is cloned before its Alternator is set to the layer key, so
                        // the profile's own mapping objects stay unchanged. mps collects the
                        // clones from every layer in one flat collection.
                        ProfileMapping newMapping = (ProfileMapping)m.Clone();
                        newMapping.Alternator = layer.Key;
                        mps.Add(newMapping);
                    }
                }
                #endregion

                if (p.IsLeftHanded)
                {
                    // For a left-handed profile, MirrorButtons rewrites the collected clones for
                    // the device's physical id before the steps below read them.
                    Profile.MirrorButtons(p.Device.PhysicalID, mps);
                }

                // The extra mappings and corner merges below apply only when the device's HID
                // equals BusDriverWrapper.zFREEPID.
                if (new DriverCommunication.DeviceHID(p.Device.PhysicalID).Equals(DriverCommunication.BusDriverWrapper.zFREEPID))
                {
                    //Implement combined Vert/Horz DPad mappings.
                    Devices.FREESettings settings = p.Settings as Devices.FREESettings;

                    // Each added mapping sits on alternator 0 and page 9 with a single HID, and
                    // carries the merged action lists of two D-pad directions: HID 9 merges Up and
                    // Right, 15 merges Up and Left, 13 merges Down and Left, and 11 merges Down
                    // and Right.
                    ProfileMapping vphDPad = new ProfileMapping();
                    vphDPad.Alternator = 0;
                    vphDPad.Page = 9;
                    vphDPad.HID = new int[] { 9 };
                    vphDPad.Action = new ProfileAction();
                    // The merges read the D-pad mappings that the layer loop already put into mps,
                    // addressed by their FreeConstants keys.
                    vphDPad.Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_DPad_Up].Action.ActionLists, mps[Devices.FreeConstants.HS_DPad_Right].Action.ActionLists);
                    mps.Add(vphDPad);

                    ProfileMapping vpDPad = new ProfileMapping();
                    vpDPad.Alternator = 0;
                    vpDPad.Page = 9;
                    vpDPad.HID = new int[] { 15 };
                    vpDPad.Action = new ProfileAction();
                    vpDPad.Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_DPad_Up].Action.ActionLists, mps[Devices.FreeConstants.HS_DPad_Left].Action.ActionLists);
                    mps.Add(vpDPad);


                    ProfileMapping vmDPad = new ProfileMapping();
                    vmDPad.Alternator = 0;
                    vmDPad.Page = 9;
                    vmDPad.HID = new int[] { 13 };
                    vmDPad.Action = new ProfileAction();
                    vmDPad.Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_DPad_Down].Action.ActionLists, mps[Devices.FreeConstants.HS_DPad_Left].Action.ActionLists);
                    mps.Add(vmDPad);

                    ProfileMapping vnDPad = new ProfileMapping();
                    vnDPad.Alternator = 0;
                    vnDPad.Page = 9;
                    vnDPad.HID = new int[] { 11 };
                    vnDPad.Action = new ProfileAction();
                    vnDPad.Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_DPad_Down].Action.ActionLists, mps[Devices.FreeConstants.HS_DPad_Right].Action.ActionLists);
                    mps.Add(vnDPad);


                    //Change the mapping to be the sum of the two mappings
                    //Left Joystick Upper_Right
                    if (settings.LeftJoystickAutoCorners)
                    {
                        // With auto corners on, each left-stick corner mapping's action lists are
                        // replaced by a merge of its two neighbouring directions; for example,
                        // upper right becomes Up merged with Right. The corner's own action lists
                        // are discarded.
                        mps[Devices.FreeConstants.HS_LJ_UpperRight].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_LJ_Up].Action.ActionLists, mps[Devices.FreeConstants.HS_LJ_Right].Action.ActionLists);
                        mps[Devices.FreeConstants.HS_LJ_UpperLeft].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_LJ_Up].Action.ActionLists, mps[Devices.FreeConstants.HS_LJ_Left].Action.ActionLists);
                        mps[Devices.FreeConstants.HS_LJ_LowerLeft].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_LJ_Down].Action.ActionLists, mps[Devices.FreeConstants.HS_LJ_Left].Action.ActionLists);
                        mps[Devices.FreeConstants.HS_LJ_LowerRight].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_LJ_Down].Action.ActionLists, mps[Devices.FreeConstants.HS_LJ_Right].Action.ActionLists);
                    }
                    if (settings.RightJoystickAutoCorners)
                    {
                        // The same corner merging as for the left stick, applied to the right
                        // stick's four corners when its own setting is on.
                        mps[Devices.FreeConstants.HS_RJ_UpperRight].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_RJ_Up].Action.ActionLists, mps[Devices.FreeConstants.HS_RJ_Right].Action.ActionLists);
                        mps[Devices.FreeConstants.HS_RJ_UpperLeft].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_RJ_Up].Action.ActionLists, mps[Devices.FreeConstants.HS_RJ_Left].Action.ActionLists);
                        mps[Devices.FreeConstants.HS_RJ_LowerLeft].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_RJ_Down].Action.ActionLists, mps[Devices.FreeConstants.HS_RJ_Left].Action.ActionLists);
                        mps[Devices.FreeConstants.HS_RJ_LowerRight].Action.ActionLists = Actions.ActionListCollection.Merge(mps[Devices.FreeConstants.HS_RJ_Down].Action.ActionLists, mps[Devices.FreeConstants.HS_RJ_Right].Action.ActionLists);
                    }
                }
                // Pairs hotkey mappings with a macro id. It stays empty for any device whose
                // physical id fails the prefix test below, and it is passed to the feed either
                // way.
                Dictionary<Mapping, Guid> hotkeyMacroIds = new Dictionary<Mapping, Guid>();

                // The prefix test ignores case, so a lower-case physical id with the same prefix
                // also matches.
                if (dev.PhysicalID.StartsWith("VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                {
                    #region Collect the HKs for each layer

                    foreach (KeyValuePair<int, string> layer in p.GetHotKeyAlternators())
                    {
                        // Alternators with no entry in HotKeyLayers are skipped.
                        if (!p.HotKeyLayers.Keys.Contains(layer.Key))
                        {
                            continue;
                        }

                        foreach (Mapping m in p.HotKeyLayers[layer.Key])
                        {
                            // A hotkey that matched no hotspot has no HID and is left out.
                            if (m.HID == null) continue;
                            // The first HID is turned into a position through
                            // BLManager.HIDToPosition and looked up together with the mapping's
                            // alternator. getHotKeyMacroID returning Guid.Empty means no macro is
                            // linked.
                            Guid macroId = p.getHotKeyMacroID(BLManager.HIDToPosition[m.HID[0]], m.Alternator);

                            if (macroId != Guid.Empty)
                            {
                                // The keys are the mapping objects themselves, each paired with
                                // either its macro id or the fixed all-f Guid below.
                                hotkeyMacroIds.Add(m, macroId);
                            }
                            else
                            {
                                // No macro to link, create a dummy entry
                                hotkeyMacroIds.Add(m, new Guid("ffffffffffffffffffffffffffffffff"));
                            }
                        }
                    }
                    #endregion
                }

                // The feed carries the device's physical id, its startup action, a new list copied
                // from the custom triggers, the built mappings, the hotkey macro ids, the settings
                // and the game-mode flag.
                lData.Add(new CommunicationsManager.ExtendedTrigger.DataFeeed(
                    p.Device.PhysicalID,
                    p.StartupAction,
                    new List<CustomTrigger>(p.CustomTriggers),
                    mps,
                    hotkeyMacroIds,
                    p.Settings,
                    p.IsInGameMode));
            }

            // FeedMapping receives the whole list at once. With no connected devices the list is
            // empty.
            BLManager.ComsManager.FeedMapping(lData);

            // Only after the feed is this object recorded as BLManager.DriverProfile.
            BLManager.DriverProfile = this;

            // LastSelectedDevice is taken from this object's own Profile, read through the getter,
            // not from the per-device profiles loaded above.
            IxreRia.Utils.UserSettings.LastSelectedDevice = Profile.Device.ID;

            if (userInteraction)
            {
                // Only a user-driven activation stores this id as the last selected profile.
                IxreRia.Utils.UserSettings.LastSelectedProfile = ID;
            }

            // The tooltip shows this object's name as it is held in memory.
            BLManager.UpdateNotificationToolTip(_name); //Update Notification Icon

            // Reloaded last, after the driver profile and settings above are set.
            BLManager.LoadSenseiProfileNames();
        }

        /// <summary>
        /// Create a copy of this Master Profile, returning true if successful, false otherwise
        /// </summary>
        public bool CreateCopy()
        {
            // Copies this object onto a new id inside its own transaction. On success this object
            // itself now carries the copy's id, its unique name and User state.
            return createCopy(this);
        }

        /// <summary>
        /// Create a copy of this Master Profile, return the newly created ID (or Guid.Empty if unsuccessful)
        /// </summary>
        public static Guid CreateCopy(Guid id, Guid deviceID, ref string name)
        {
            // Loads the source as seen from deviceID, gives it the requested name and copies it.
            // On success, name is sent back as the copy finally stored it, which the uniqueness
            // pass may have changed.
            MasterProfile mp = new MasterProfile(id, deviceID);
            mp.Name = name;

            if (mp.CreateCopy())
            {
                name = mp.Name;
                return mp.ID;
            }

            // Guid.Empty signals failure, and name is left as it was passed in.
            return Guid.Empty;
        }

        private bool createCopy(MasterProfile mp)
        {
            // This method opens its own transaction and either commits or rolls it back.
            BLManager.DBM.BeginTransaction();
            try
            {
                // The old master id and the id of the profile now held are kept. The second pass
                // uses them to find the other linked profiles and to skip the one copied first.
                Guid oldMPID = mp.ID;
                Guid newMPID = Guid.NewGuid();
                Guid oldPID = _profile.ID;
                //Copy the Master Profile
                mp.ID = newMPID;
                mp.Name = BLManager.GetUniqueMasterProfileName(mp.Name, 100);
                // Changing ID, Name and State on the object happens before the insert, so the
                // inserted row uses the new values.
                mp.State = ProfileStateEnum.User; //Always set the user to user state

                // Unlike Save, this insert writes Version and passes State as an int.
                string statement = @"
                            insert into MasterProfiles
                                (id, Name, State, Version)
                            values
                                (@newId, @name, @state, @version)";

                SQLiteParameter[] parms = new SQLiteParameter[]{
                    new SQLiteParameter("@newId", mp.ID),
                    new SQLiteParameter("@state", (int)mp.State),
                    new SQLiteParameter("@name", mp.Name),
                    new SQLiteParameter("@version", mp.Version)
                };
                BLManager.DBM.ExecuteNonQuery(statement, parms);

                // Apps come from the in-memory list, not from a fresh read of the database.
                foreach (string app in mp.ActivationApps)
                {
                    parms = new SQLiteParameter[]{ 
                        new SQLiteParameter("@newProfileId", mp.ID), 
                        new SQLiteParameter("@app", app) 
                    };

                    statement = @"
                        insert into ActivationApplications
                            (App, ProfileID)
                        values
                            (@app, @newProfileId)";
                    BLManager.DBM.ExecuteNonQuery(statement, parms);
                }

                // Maps each action's old id to its new id, so mappings that point at those actions
                // can be re-pointed.
                Dictionary<Guid, Guid> actionReplacementTable = new Dictionary<Guid, Guid>(); //Holds the oldGuid-NewGuid for all the actions we just create

                // Before the held profile is saved, it gets a new id, and each of its actions and
                // its mappings on every alternator layer gets a new id, is reparented to it and is
                // marked IsDirty.
                mp.Profile.ID = System.Guid.NewGuid();
                foreach (Action a in mp.Profile.Actions)
                {
                    actionReplacementTable.Add(a.ID, Guid.NewGuid());
                    a.ID = actionReplacementTable[a.ID];
                    a.Parent = mp.Profile;
                    a.IsDirty = true;
                }

                foreach (KeyValuePair<int, string> layer in mp.Profile.Alternators)
                {
                    foreach (Mapping m in mp.Profile.Layers[layer.Key])
                    {
                        m.ID = System.Guid.NewGuid();
                        // Action ids found in the table are swapped for their new ids, and an id
                        // not in the table is kept as it is. For example, with old A mapped to new
                        // B, a mapping that pointed at A now points at B.
                        m.Action.ID = !actionReplacementTable.ContainsKey(m.Action.ID) ? m.Action.ID : actionReplacementTable[m.Action.ID];
                        m.DefaultAction.ID = !actionReplacementTable.ContainsKey(m.DefaultAction.ID) ? m.DefaultAction.ID : actionReplacementTable[m.DefaultAction.ID];
                        m.Parent = mp.Profile;
                        m.IsDirty = true;
                    }
                }
                // The profile copy is saved with true to say it is already inside the transaction
                // opened above.
                mp.Profile.State = ProfileStateEnum.User; //Set the profile to user, in case this is a default
                mp.Profile.Save(true);

                parms = new SQLiteParameter[]{
                new SQLiteParameter("@mpId", mp.ID),
                new SQLiteParameter("@pId", mp.Profile.ID)};
                statement = @"
                        insert into MasterProfileProfiles
                            (MasterProfileID, ProfileID)
                        values
                            (@mpId, @pId)";
                // Links the copied profile to the new master id.
                BLManager.DBM.ExecuteNonQuery(statement, parms);

                //Copy the profiles 1 by 1.
                //Necassary changes: 
                //mp: New ID's, new Guid's for the action, new name, new version...
                //p : Only change is new ID
                //ac (copy does not own the id used for the icon, this stays the same)

                statement = @"
                    select ProfileID from MasterProfileProfiles
                    where
                        MasterProfileID = @mpid and ProfileID <> @pid";
                // The second pass selects every other profile linked to the old master id, leaving
                // out the one already copied. Each is loaded fresh from the database by its id.
                parms = new SQLiteParameter[]{
                    new SQLiteParameter("@mpid", oldMPID),
                    new SQLiteParameter("@pid", oldPID)
                };

                var reader = BLManager.DBM.ExecuteReader(statement, parms) as DbDataReader;

                while (reader.Read())
                {
                    Guid id = (Guid)reader["ProfileID"];

                    Profile p = new Profile(id);

                    // A new replacement table is started for each profile, so action ids are
                    // swapped only within the profile that owns them.
                    actionReplacementTable = new Dictionary<Guid, Guid>();

                    p.ID = System.Guid.NewGuid();
                    foreach (Action a in p.Actions)
                    {
                        actionReplacementTable.Add(a.ID, Guid.NewGuid());
                        a.ID = actionReplacementTable[a.ID];
                        a.Parent = p;
                        a.IsDirty = true;
                    }

                    foreach (KeyValuePair<int, string> layer in p.Alternators)
                    {
                        foreach (Mapping m in p.Layers[layer.Key])
                        {
                            m.ID = System.Guid.NewGuid();
                            m.Action.ID = !actionReplacementTable.ContainsKey(m.Action.ID) ? m.Action.ID : actionReplacementTable[m.Action.ID];
                            m.DefaultAction.ID = !actionReplacementTable.ContainsKey(m.DefaultAction.ID) ? m.DefaultAction.ID : actionReplacementTable[m.DefaultAction.ID];
                            m.Parent = p;
                            m.IsDirty = true;
                        }
                    }
                    p.State = ProfileStateEnum.User; //Set the profile to user, in case this is a default
                    // Saved with the same re-keying and User state as the first profile.
                    p.Save(true);

                    parms = new SQLiteParameter[]{
                        new SQLiteParameter("@mpId", mp.ID),
                        new SQLiteParameter("@pId", p.ID)};
                    statement = @"
                        insert into MasterProfileProfiles
                            (MasterProfileID, ProfileID)
                        values
                            (@mpId, @pId)";
                    // Each copied profile gets its own link row to the new master id.
                    BLManager.DBM.ExecuteNonQuery(statement, parms);
                }
                reader.Close();


                // The commit comes only after every profile has been copied and linked.
                BLManager.DBM.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged, the whole copy is rolled back and false is returned.
                // The in-memory object keeps whatever id and name it was given before the failure.
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        public static bool Delete(Guid masterProfileId)
        {
            // Refuses to delete Default-state master profiles.
            return Delete(masterProfileId, false);
        }
        public static bool Delete(Guid masterProfileId, bool deleteIfDefault)
        {
            SQLiteParameter[] parms = new SQLiteParameter[] { new SQLiteParameter("@id", masterProfileId) };
            string statement = @"
                    select 
                        State
                    from 
                        MasterProfiles 
                    where 
                        id = @id";
            // A missing row or a NULL state returns false before any transaction opens.
            object o = BLManager.DBM.ExecuteScalar(statement, parms);

            if (o == null || o == DBNull.Value)
            {
                return false;
            }

            if (!deleteIfDefault)
            {
                // The stored integer is compared with ProfileStateEnum.Default cast to int.
                if ((int)o == (int)(ProfileStateEnum.Default))
                {
                    return false;
                }
            }

            BLManager.DBM.BeginTransaction();
            try
            {
                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@id", masterProfileId) 
                };
                statement = @"
                    select
                        ProfileID as id
                    from
                        MasterProfileProfiles
                    where 
                        MasterProfileID = @id";
                // Linked profile ids are collected and the reader is closed before any delete
                // runs.
                var reader = BLManager.DBM.ExecuteReader(statement, parms) as DbDataReader;

                List<Guid> profileIDs = new List<Guid>();
                while (reader.Read())
                {
                    profileIDs.Add((Guid)reader["id"]);
                }
                reader.Close();

                foreach (Guid profileID in profileIDs)
                {
                    // Each linked profile is deleted with Profile.Delete, passing true, inside
                    // this transaction.
                    Profile.Delete(profileID, true);
                }


                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@id", masterProfileId) 
                };
                statement = @"
                    delete from
                        ActivationApplications
                    where 
                        ProfileID = @id";
                // Activation apps are keyed by the master id, the same key Save writes them under.
                BLManager.DBM.ExecuteNonQuery(statement, parms);

                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@id", masterProfileId) 
                };
                statement = @"
                    delete from
                        MasterProfiles
                    where 
                        id = @id";
                // The master row goes last, after its profiles and apps.
                BLManager.DBM.ExecuteNonQuery(statement, parms);

                BLManager.DBM.CommitTransaction();

                // BLManager.PreviousProfile is cleared after the commit, and only when it points
                // at the deleted id.
                if (BLManager.PreviousProfile != null)
                {
                    if (BLManager.PreviousProfile.ID == masterProfileId)
                    {
                        BLManager.PreviousProfile = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged, everything in the transaction is rolled back and false
                // is returned.
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        //Backwards Compatible
        public static MasterProfile GetMasterProfileByAppName(string applicationName)
        {
            // Passes Guid.Empty as the device, which the overload replaces with the first
            // connected device when loading.
            return GetMasterProfileByAppName(applicationName, System.Guid.Empty);
        }

        /// <summary>
        /// Works like GetMasterProfileByAppName, but both the stored App and the argument are
        /// lower-cased with spaces removed before comparing, so "My Game" matches "mygame". It
        /// returns null when no device is connected or nothing matches.
        /// </summary>
        public static MasterProfile GetMasterProfileByAppNameRemoveSpaces(string applicationName, Guid deviceID)
        {
            if (BLManager.ConnectedDevices.Count == 0)
            {
                return null;
            }

            ArrayList paramlist = new ArrayList();
            paramlist.Add(new SQLiteParameter("@appName", applicationName));

            string devicestatement = string.Empty;
            // Placeholders start at @devId1, so two devices give @devId1 and @devId2.
            int idx = 1;
            foreach (DeviceInfoStruct dev in BLManager.ConnectedDevices)
            {
                paramlist.Add(new SQLiteParameter("@devId" + idx.ToString(), dev.ID));
                devicestatement = devicestatement + " p.DeviceID = @devId" + idx.ToString() + " or ";
                idx++;
            }
            //Strip off last or
            devicestatement = devicestatement.Substring(0, devicestatement.Length - 4);

            // Length minus 4 removes the trailing " or "; for example, " p.DeviceID = @devId1 or "
            // becomes " p.DeviceID = @devId1". ActivationApplications.ProfileID is joined to the
            // master id, so only masters linked to a profile on a connected device qualify.
            string statement = @"select
                    distinct aa.ProfileID
                from 
                    ActivationApplications aa
                inner join MasterProfileProfiles mpp on mpp.MasterProfileID = aa.ProfileID
                inner join MasterProfiles mp on mp.id = aa.ProfileID
                inner join Profiles p on p.id = mpp.ProfileID and (" + devicestatement + @")
                where 
                    REPLACE(LOWER(App),' ','') = REPLACE(LOWER(@appName),' ','')
                order by mp.State desc, mp.Name asc";

            SQLiteParameter[] parms = (SQLiteParameter[])paramlist.ToArray(typeof(SQLiteParameter));
            // The order puts higher State values first, then names alphabetically, and
            // ExecuteScalar takes the id from the first row.
            object ID = BLManager.DBM.ExecuteScalar(statement, parms);

            if (ID != null)
            {
                if (deviceID != System.Guid.Empty)
                {
                    // The match is loaded as seen from the requested device.
                    return new MasterProfile((Guid)ID, deviceID);
                }
                else
                {
                    // Without a device id, the match is loaded as seen from the first connected
                    // device.
                    return new MasterProfile((Guid)ID, BLManager.ConnectedDevices[0].ID);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// LOWER on both sides makes the comparison case-insensitive, but spaces must match
        /// exactly. It returns null when no device is connected or nothing matches.
        /// </summary>
        public static MasterProfile GetMasterProfileByAppName(string applicationName, Guid deviceID)
        {
            if (BLManager.ConnectedDevices.Count == 0)
            {
                return null;
            }

            ArrayList paramlist = new ArrayList();
            paramlist.Add(new SQLiteParameter("@appName", applicationName));

            string devicestatement = string.Empty;
            int idx = 1;
            foreach (DeviceInfoStruct dev in BLManager.ConnectedDevices)
            {
                paramlist.Add(new SQLiteParameter("@devId" + idx.ToString(), dev.ID));
                devicestatement = devicestatement + " p.DeviceID = @devId" + idx.ToString() + " or ";
                idx++;
            }
            //Strip off last or
            devicestatement = devicestatement.Substring(0, devicestatement.Length - 4);

            string statement = @"select
                    distinct aa.ProfileID
                from 
                    ActivationApplications aa
                inner join MasterProfileProfiles mpp on mpp.MasterProfileID = aa.ProfileID
                inner join MasterProfiles mp on mp.id = aa.ProfileID
                inner join Profiles p on p.id = mpp.ProfileID and (" + devicestatement + @")
                where 
                    LOWER(App) = LOWER(@appName)
                order by mp.State desc, mp.Name asc";

            SQLiteParameter[] parms = (SQLiteParameter[])paramlist.ToArray(typeof(SQLiteParameter));
            object ID = BLManager.DBM.ExecuteScalar(statement, parms);

            if (ID != null)
            {
                if (deviceID != System.Guid.Empty)
                {
                    return new MasterProfile((Guid)ID, deviceID);
                }
                else
                {
                    return new MasterProfile((Guid)ID, BLManager.ConnectedDevices[0].ID);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the master row and its activation apps as XML under an EXPORT root. For each
        /// linked profile it adds the profile row plus its alternator, trigger, mapping and action
        /// rows. The bytes are then encrypted with Crypto.Encrypt_Aes; Import reads the same
        /// element paths back.
        /// </summary>
        public static byte[] Export(Guid masterProfileId)
        {
            MemoryStream memStream = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();

            // Set XmlWriter to use indenting, line-breaks, and omit XML declaration.
            settings.Indent = true;
            // No XML declaration is written, and the UTF8 setting governs how the text becomes
            // bytes.
            settings.OmitXmlDeclaration = true;
            settings.NewLineOnAttributes = false;
            settings.Encoding = System.Text.Encoding.UTF8;

            // Write the XML data to the stream.
            XmlWriter writer = XmlWriter.Create(memStream, settings);

            writer.WriteStartElement("EXPORT");

            writer.WriteStartElement("MasterProfiles");
            var parms = new SQLiteParameter[] { 
                new SQLiteParameter("@mpId", masterProfileId)
                           };
            var reader = BLManager.DBM.ExecuteReader(@"select * from MasterProfiles where id = @mpId", parms) as DbDataReader;
            // GetTableXML writes the reader's rows inside the current element, and Import looks
            // for them as r children.
            Utils.GetTableXML(ref writer, reader);
            reader.Close();
            writer.WriteEndElement();


            writer.WriteStartElement("ActivationApplications");
            parms = new SQLiteParameter[] { 
                new SQLiteParameter("@mpId", masterProfileId)
                           };
            // Apps are selected by the master id, which is how ActivationApplications stores them.
            reader = BLManager.DBM.ExecuteReader(@"select * from ActivationApplications where ProfileID = @mpId", parms) as DbDataReader;
            Utils.GetTableXML(ref writer, reader);
            reader.Close();
            writer.WriteEndElement();

            List<Guid> profileIDS = new List<Guid>();

            parms = new SQLiteParameter[] { 
                new SQLiteParameter("@mpId", masterProfileId)
                           };
            // Profile ids are gathered and the reader closed before the per-profile queries reuse
            // the reader variable.
            reader = BLManager.DBM.ExecuteReader(@"select ProfileID from MasterProfileProfiles where MasterProfileID = @mpId", parms) as DbDataReader;
            while (reader.Read())
            {
                profileIDS.Add((Guid)reader[0]);
            }
            reader.Close();

            foreach (Guid profileId in profileIDS)
            {
                // Each profile becomes one Profile element. Its own row sits directly inside it,
                // followed by one child element per related table.
                writer.WriteStartElement("Profile");


                parms = new SQLiteParameter[] { 
                new SQLiteParameter("@pId", profileId)
                           };
                reader = BLManager.DBM.ExecuteReader(@"select * from  Profiles where id = @pid", parms) as DbDataReader;
                Utils.GetTableXML(ref writer, reader);
                reader.Close();


                writer.WriteStartElement("ProfileAlternators");
                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@pId", profileId)
                           };
                reader = BLManager.DBM.ExecuteReader(@"select * from  ProfileAlternators where ProfileID = @pid", parms) as DbDataReader;
                Utils.GetTableXML(ref writer, reader);
                reader.Close();
                writer.WriteEndElement();

                writer.WriteStartElement("CustomTriggers");
                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@pId", profileId)
                           };
                reader = BLManager.DBM.ExecuteReader(@"select * from  CustomTriggers where ProfileID = @pid", parms) as DbDataReader;
                Utils.GetTableXML(ref writer, reader);
                reader.Close();
                writer.WriteEndElement();





                writer.WriteStartElement("ProfileMappings");
                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@pId", profileId)
                           };
                reader = BLManager.DBM.ExecuteReader(@"select * from  ProfileMappings where ProfileID = @pid", parms) as DbDataReader;
                Utils.GetTableXML(ref writer, reader);
                reader.Close();
                writer.WriteEndElement();


                writer.WriteStartElement("ProfileActions");
                parms = new SQLiteParameter[] { 
                    new SQLiteParameter("@pId", profileId)
                           };
                reader = BLManager.DBM.ExecuteReader(@"select * from  ProfileActions  where ProfileID = @pid", parms) as DbDataReader;
                Utils.GetTableXML(ref writer, reader);
                reader.Close();
                writer.WriteEndElement();

                // Closes the Profile element opened at the top of this loop pass.
                writer.WriteEndElement();
            }

            // Closes the EXPORT root.
            writer.WriteEndElement();

            // Flush pushes buffered XML into memStream before its bytes are read. The writer is
            // not closed here.
            writer.Flush();

            memStream.Seek(0, SeekOrigin.Begin);
            Crypto crypto = new Crypto();
            // ToArray copies the whole stream, and only the encrypted bytes leave this method.
            return crypto.Encrypt_Aes(memStream.ToArray());
        }

        /// <summary>
        /// masterProfileId is set to a fresh Guid before anything else, so it is assigned on
        /// failure too. Every imported master, profile, trigger, action and mapping row gets a new
        /// id, keeping the import apart from the data it came from.
        /// </summary>
        public static bool Import(byte[] data, out Guid masterProfileId)
        {
            masterProfileId = System.Guid.NewGuid();
            try
            {
                Dictionary<Guid, Guid> actionReplacementTable = new Dictionary<Guid, Guid>();

                Crypto crypto = new Crypto();
                // Decrypt_Aes reverses Export's Encrypt_Aes.
                byte[] aesDecrypted = crypto.Decrypt_Aes(data);

                XmlDocument doc = new XmlDocument();
                // With XmlResolver null, the document resolves no external resources while
                // loading.
                doc.XmlResolver = null;
                doc.Load(new MemoryStream(aesDecrypted));

                // The transaction starts only after decryption and parsing have succeeded.
                BLManager.DBM.BeginTransaction();

                //MasterProfile information
                XmlNode node = doc.SelectSingleNode("/EXPORT/MasterProfiles/r");

                List<SQLiteParameter> parmsList = new List<SQLiteParameter>();
                // GetInsertStatement builds an insert for the named table from the node's data and
                // fills parmsList. Name and id are then overwritten in that list before the insert
                // runs.
                string statement = Utils.GetInsertStatement(ref parmsList, "MasterProfiles", node);

                //Check if Name is unique in the Set
                string name = Utils.GetParamValue(ref parmsList, "Name") as string;
                // The exported name is made unique against existing master profiles, using the
                // same call with 100 that Save uses.
                name = BLManager.GetUniqueMasterProfileName(name, 100);

                Utils.ReplaceParamValue(ref parmsList, "Name", name);

                Utils.ReplaceParamValue(ref parmsList, "id", masterProfileId);

                BLManager.DBM.ExecuteNonQuery(statement, parmsList.ToArray());


                //Copy Application Names
                XmlNodeList assocApps = doc.SelectNodes("/EXPORT/ActivationApplications/r");

                foreach (XmlNode n in assocApps)
                {
                    List<SQLiteParameter> parmsList1 = new List<SQLiteParameter>();
                    string sndstatement = Utils.GetInsertStatement(ref parmsList1, "ActivationApplications", n);

                    // Each app row is re-keyed to the new master id.
                    Utils.ReplaceParamValue(ref parmsList1, "ProfileID", masterProfileId);

                    BLManager.DBM.ExecuteNonQuery(sndstatement, parmsList1.ToArray());
                }



                //Profiles, copy each one over seperately
                XmlNodeList profNodes = doc.SelectNodes("/EXPORT/Profile");
                foreach (XmlNode n in profNodes)
                {
                    //Profile Infromation
                    node = n.SelectSingleNode("r");

                    List<SQLiteParameter> parmsList1 = new List<SQLiteParameter>();
                    statement = Utils.GetInsertStatement(ref parmsList1, "Profiles", node);

                    // Each profile gets a new id, while its DeviceID stays as exported.
                    Guid profId = Guid.NewGuid();

                    Utils.ReplaceParamValue(ref parmsList1, "id", profId);

                    Guid devId = (Guid)Utils.GetParamValue(ref parmsList1, "DeviceID");
                    Device device = new Device(devId);


                    BLManager.DBM.ExecuteNonQuery(statement, parmsList1.ToArray());


                    //Profile alternators
                    XmlNodeList alternators = n.SelectNodes("ProfileAlternators/r");
                    foreach (XmlNode a in alternators)
                    {
                        parmsList1 = new List<SQLiteParameter>();
                        statement = Utils.GetInsertStatement(ref parmsList1, "ProfileAlternators", a);

                        // Alternator rows keep their other values; only ProfileID is moved to the
                        // new profile id.
                        Utils.ReplaceParamValue(ref parmsList1, "ProfileID", profId);

                        BLManager.DBM.ExecuteNonQuery(statement, parmsList1.ToArray());
                    }

                    //Profile Custom Triggers
                    XmlNodeList triggers = n.SelectNodes("CustomTriggers/r");
                    foreach (XmlNode t in triggers)
                    {
                        parmsList1 = new List<SQLiteParameter>();
                        statement = Utils.GetInsertStatement(ref parmsList1, "CustomTriggers", t);

                        // Each trigger row gets a new id and the new profile id.
                        Utils.ReplaceParamValue(ref parmsList1, "id", Guid.NewGuid());
                        Utils.ReplaceParamValue(ref parmsList1, "ProfileID", profId);

                        BLManager.DBM.ExecuteNonQuery(statement, parmsList1.ToArray());
                    }

                    //Profile Actions
                    XmlNodeList acts = n.SelectNodes("ProfileActions/r");
                    // Actions are inserted before mappings so the replacement table is complete
                    // when mappings are re-pointed. The table spans every profile in this import,
                    // and a repeated old id keeps the first new id it was given.
                    foreach (XmlNode a in acts)
                    {
                        parmsList1 = new List<SQLiteParameter>();
                        statement = Utils.GetInsertStatement(ref parmsList1, "ProfileActions", a);

                        Guid id = Guid.NewGuid();
                        Guid oldId = (Guid)Utils.GetParamValue(ref parmsList1, "id");

                        if (!actionReplacementTable.ContainsKey(oldId))
                        {
                            actionReplacementTable.Add(oldId, id);
                        }

                        Utils.ReplaceParamValue(ref parmsList1, "id", id);
                        Utils.ReplaceParamValue(ref parmsList1, "ProfileID", profId);

                        BLManager.DBM.ExecuteNonQuery(statement, parmsList1.ToArray());
                    }

                    //Profile Mappings
                    XmlNodeList maps = n.SelectNodes("ProfileMappings/r");
                    foreach (XmlNode m in maps)
                    {
                        parmsList1 = new List<SQLiteParameter>();
                        statement = Utils.GetInsertStatement(ref parmsList1, "ProfileMappings", m);
                        // A mapping's Action or DefaultAction id is re-pointed when it appears in
                        // the table; for example, old A becomes new B. Ids not found are kept as
                        // exported.
                        Guid ActID = (Guid)Utils.GetParamValue(ref parmsList1, "Action");
                        Guid DefActID = (Guid)Utils.GetParamValue(ref parmsList1, "DefaultAction");

                        if (actionReplacementTable.ContainsKey(ActID))
                        {
                            Utils.ReplaceParamValue(ref parmsList1, "Action", actionReplacementTable[ActID]);
                        }

                        if (actionReplacementTable.ContainsKey(DefActID))
                        {
                            Utils.ReplaceParamValue(ref parmsList1, "DefaultAction", actionReplacementTable[DefActID]);
                        }

                        Utils.ReplaceParamValue(ref parmsList1, "id", Guid.NewGuid());
                        Utils.ReplaceParamValue(ref parmsList1, "ProfileID", profId);

                        BLManager.DBM.ExecuteNonQuery(statement, parmsList1.ToArray());
                    }

                    //Relate Master to Profile
                    statement = @"insert into MasterProfileProfiles(MasterProfileID, ProfileID) values(@MasterProfileID, @ProfileID)";
                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                    parameters.Add(new SQLiteParameter("@MasterProfileID", masterProfileId));
                    parameters.Add(new SQLiteParameter("@ProfileID", profId));
                    // Links the new profile to the new master id.
                    BLManager.DBM.ExecuteNonQuery(statement, parameters.ToArray());
                }

                // The commit happens only after every profile and its child rows are inserted.
                BLManager.DBM.CommitTransaction();

                return true;
            }
            catch
            {
                // Any exception rolls back and returns false. Unlike Save, nothing is logged here.
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Does nothing, so disposing leaves the held Profile untouched and still usable.
        /// </summary>
        public void Dispose()
        {
            // Profile is the only IDisposable object we create, and we don't own it!
            return;
        }

    }
}
