/*
 * Brings a SQLite database's schema up to the newest version recorded in its DBInfo table, and
 * defines a small serializable record pairing an item type with a version and an id.
 * CheckAndUpdateDB reads the stored version from DBInfo and passes it to updateDB, which runs
 * every upgrade step from that version onward on the caller's connection. Each step probes for a
 * column or table with a query, adds it only when the probe throws, and then writes its new
 * version number to DBInfo. ItemVersion is separate from that path and only holds three values set
 * once in its constructor.
 */
using System;
using System.Data.SQLite;

namespace IxreRia.DBUtils
{
    /// <summary>
    /// Every member that does work is static, and the constructor holds no state.
    /// </summary>
    public class DBVersioning
    {
        public DBVersioning()
        {
        }

        /// <summary>
        /// Returns true when all steps from the stored version on succeed, and false when any step
        /// throws. The out value is the version read before upgrading, not the version reached. The
        /// connection must already be open, since commands are created and run on it directly.
        /// </summary>
        public static bool CheckAndUpdateDB(SQLiteConnection sqlConn, out int dbVersion)
        {
            // -1 marks a database with no readable version, and updateDB treats it as needing
            // every step, including creating DBInfo.
            dbVersion = -1;
            var cmd1 = sqlConn.CreateCommand();
            cmd1.CommandText = "select Version from DBInfo";
            try
            {
                // If this throws, for example because DBInfo does not exist yet, the error is only
                // logged and dbVersion stays -1.
                dbVersion = (int)cmd1.ExecuteScalar();
            }
            catch (Exception e1)
            {
                Utilities.LogWriter.LogSystem(e1.ToString());
            }
            try
            {
                // A step that throws stops the chain, but each earlier step has already written
                // its own version, so DBInfo is left at the last completed step.
                updateDB(dbVersion, sqlConn);
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exceptions from the probe queries are caught here, but those from the create, alter and
        /// update statements are not, and they reach CheckAndUpdateDB.
        /// </summary>
        private static void updateDB(int version, SQLiteConnection sqlConn)
        {
            // Each case passes on to the next with goto, so a database at version N runs every
            // later step in order up to 5. A new schema step needs its own case, its own version
            // update and a goto from the step before it. A version outside -1..5 matches no case
            // and is left as it is.
            switch (version)
            {
                case -1:
                    {
                        var cmd1 = sqlConn.CreateCommand();
                        // Creates the version table and seeds it with 0. Case 0 then raises it to
                        // 1, so a fresh database does not stay at 0 once the chain finishes.
                        cmd1.CommandText = "create table DBInfo(Version int NOT NULL DEFAULT 0)";
                        cmd1.ExecuteNonQuery();
                        cmd1 = sqlConn.CreateCommand();
                        cmd1.CommandText = "insert into DBInfo(Version) values(0)";
                        cmd1.ExecuteNonQuery();

                        //newer version of file. Update for version 0
                        var cmd = sqlConn.CreateCommand();
                        // This is the probe: selecting a missing column throws and the catch adds
                        // it, while an existing column leaves the schema unchanged and the reader
                        // is closed at once. Every later step repeats this probe-then-add pattern.
                        cmd.CommandText = "select Version from Devices";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch(Exception e1)
                        {
                            Utilities.LogWriter.LogSystem(e1.ToString());
                            cmd = sqlConn.CreateCommand();
                            cmd.CommandText = "alter table Devices add column Version int NOT NULL DEFAULT 0";
                            cmd.ExecuteNonQuery();
                        }

                        cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "select Version from Profiles";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch (Exception e2)
                        {
                            Utilities.LogWriter.LogSystem(e2.ToString());
                            cmd = sqlConn.CreateCommand();
                            cmd.CommandText = "alter table Profiles add column Version int NOT NULL DEFAULT 0";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // The version is still 0 at this point, and case 0 writes the next value.
                    goto case 0;
                case 0:
                    {
                        //newer version of file. Update for version 1
                        var cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "select IsLeftHanded from Profiles";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch (Exception e1)
                        {
                            Utilities.LogWriter.LogSystem(e1.ToString());
                            cmd = sqlConn.CreateCommand();
                            // The NOT NULL column needs its default so that profile rows already
                            // in the table get 0.
                            cmd.CommandText = "alter table Profiles add column IsLeftHanded bit NOT NULL DEFAULT 0";
                            cmd.ExecuteNonQuery();
                        }

                        cmd = sqlConn.CreateCommand();
                        // Written after the column change, so DBInfo advances only once this
                        // step's schema work has succeeded.
                        cmd.CommandText = "update DBInfo set Version = 1";
                        cmd.ExecuteNonQuery();
                    }
                    goto case 1;
                case 1:
                    {
                        var cmd = sqlConn.CreateCommand();
                        // Selecting all columns only checks that the table exists, and an empty
                        // table still reads without error.
                        cmd.CommandText = "select * from CustomDeviceData";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch (Exception e1)
                        {
                            Utilities.LogWriter.LogSystem(e1.ToString());
                            cmd = sqlConn.CreateCommand();
                            cmd.CommandText = "create table CustomDeviceData(id uniqueidentifier PRIMARY KEY  NOT NULL, DeviceID uniqueidentifier NOT NULL, DataType int NOT NULL, DataObject image NOT NULL)";
                            cmd.ExecuteNonQuery();
                        }

                        cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "update DBInfo set Version = 2";
                        cmd.ExecuteNonQuery();
                    }
                    goto case 2;
                case 2:
                    {
                        //game mode for profiles!
                        var cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "select IsInGameMode from Profiles";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch (Exception e1)
                        {
                            Utilities.LogWriter.LogSystem(e1.ToString());
                            cmd = sqlConn.CreateCommand();
                            cmd.CommandText = "alter table Profiles add column IsInGameMode bit NOT NULL DEFAULT 0";
                            cmd.ExecuteNonQuery();
                        }

                        cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "update DBInfo set Version = 3";
                        cmd.ExecuteNonQuery();
                    }
                    goto case 3;
                case 3:
                    {
                        //hotspot types
                        var cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "select HotspotType from DeviceHotspots";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch (Exception e1)
                        {
                            Utilities.LogWriter.LogSystem(e1.ToString());
                            cmd = sqlConn.CreateCommand();
                            // Existing hotspot rows get type 0 from the default.
                            cmd.CommandText = "alter table DeviceHotspots add column HotspotType int NOT NULL DEFAULT 0";
                            cmd.ExecuteNonQuery();
                        }

                        cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "update DBInfo set Version = 4";
                        cmd.ExecuteNonQuery();
                    }
                    goto case 4;
                case 4:
                    {
                        //statistics events keep their device and custom trigger
                        var cmd = sqlConn.CreateCommand();
                        // One probe covers both columns, so both are added together when this
                        // select fails.
                        cmd.CommandText = "select HardwareID, CustomTriggerID from StatisticsEvents";
                        try
                        {
                            var drRead = cmd.ExecuteReader();
                            drRead.Close();
                        }
                        catch (Exception e1)
                        {
                            Utilities.LogWriter.LogSystem(e1.ToString());
                            cmd = sqlConn.CreateCommand();
                            // Both new columns are nullable with no default, so existing events
                            // get NULL in each.
                            cmd.CommandText = "alter table StatisticsEvents add column HardwareID text";
                            cmd.ExecuteNonQuery();
                            cmd = sqlConn.CreateCommand();
                            cmd.CommandText = "alter table StatisticsEvents add column CustomTriggerID uniqueidentifier";
                            cmd.ExecuteNonQuery();
                        }

                        cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "update DBInfo set Version = 5";
                        cmd.ExecuteNonQuery();
                    }
                    goto case 5;
                // 5 is the newest schema version, so there is nothing more to apply.
                case 5:
                    break;
            }
        }
    }

    /// <summary>
    /// The three values are set only in the constructor and exposed through read-only properties,
    /// so an instance cannot change after it is built.
    /// </summary>
    [Serializable]
    public class ItemVersion
    {
        public enum ItemType
        {
            Driver,
            Profile,
            MasterProfile
        }

        readonly int _version;
        readonly ItemType _type;
        readonly Guid _id;

        public ItemVersion(int version, ItemType type, Guid id)
        {
            _version = version;
            _type = type;
            _id = id;
        }

        public int Version { get { return _version; } }
        public ItemType Item { get { return _type; } }
        public Guid Id { get { return _id; } }

        public override string ToString()
        {
            // For example, ItemType.Profile with version 3 gives "Profile 3 " followed by the Guid
            // in its default hyphenated form.
            return String.Format("{0} {1} {2}", _type, _version, Id);
        }
    }


}
