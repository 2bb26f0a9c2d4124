/*
 * Statistics stands for one recorded statistics session: an id, a collection time and a list of
 * StatisticsEvent objects. GetAllStatistics builds sessions from the Statistics table with only
 * the id and date filled in. The Data getter then loads a session's events from StatisticsEvents
 * the first time it finds the list empty. Save writes the header row and every event in _data
 * inside one transaction, and DeleteStatistics removes both in the same way. The count methods
 * scan Data, while the static methods pass recording control through to BLManager.ComsManager.
 */
using System.Collections.Generic;
using IxreRia.BLManager;
using System.Data.SQLite;
using System.Data;
using System.Data.Common;
using LogWriter = Utilities.LogWriter;
using System;
using Microsoft.Win32;
using System.Linq;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Statistic container block.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Value holders.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        /// <summary>
        /// Defaults to the time the object is built; GetAllStatistics overwrites it with the stored
        /// value.
        /// </summary>
        private DateTime _collectionDate = DateTime.Now;
        /// <summary>
        /// Starts empty rather than null, so the first read of Data queries the database for rows
        /// saved under _id.
        /// </summary>
        private List<StatisticsEvent> _data = new List<StatisticsEvent>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public Statistics()
        {
        }

        /// <summary>
        /// Timer interval.
        /// </summary>
        public static TimeSpan GetStatTimeSpan()
        {
            return BLManager.ComsManager.GetStatisticsTimeSpan();
        }

        /// <summary>
        /// Recording mode check.
        /// </summary>
        public static bool CheckIsRecordingState()
        {
            return BLManager.ComsManager.StatisticsModeOn;
        }

        /// <summary>
        /// ID.
        /// </summary>
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Timestamp.
        /// </summary>
        public DateTime ColectionDate
        {
            get { return _collectionDate; }
            set { _collectionDate = value; }
        }

        /// <summary>
        /// Events list.
        /// </summary>
        public List<StatisticsEvent> Data
        {
            get
            {
                // A list set to null is returned as is, and no load is attempted.
                if (_data == null)
                {
                    return null;
                }
                // An empty list counts as not loaded, so every read re-queries while a session has
                // no events. A new in-memory instance also reads any rows already saved under its
                // id.
                if (_data.Count == 0)
                {
                    loadData();
                }
                return _data;
            }
            set { _data = value; }
        }

        /// <summary>
        /// Custom trigger activation count.
        /// </summary>
        /// <param name="customTriggerID">Custom trigge ID.</param>
        /// <returns>Count.</returns>
        public int GetActivationCount(Guid customTriggerID)
        {
            int count = 0;
            // Goes through Data, so the first count may load events from the database.
            foreach (StatisticsEvent ev in Data)
            {
                // Non-custom events keep Guid.Empty here, so passing Guid.Empty counts every
                // non-custom event.
                if (ev.CustomTriggerID == customTriggerID)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Control activation count.
        /// </summary>
        /// <param name="deviceHardwareId">Device's hardware ID.</param>
        /// <param name="HID">Control ID.</param>
        /// <param name="Page">Page ID.</param>
        /// <returns>Count.</returns>
        public int GetActivationCount(string deviceHardwareId, int[] HID, int Page)
        {
            int count = 0;
            foreach (StatisticsEvent ev in Data)
            {
                // Custom-trigger events are skipped. HID matches any listed id: with HID {1, 2},
                // events with HID 1 or 2 on that device and page count. The hardware id comparison
                // with == is case-sensitive.
                if (ev.CustomTriggerID != Guid.Empty)
                {
                    // skip custome triggers
                    continue;
                }
                else if (ev.HardwareID == deviceHardwareId && HID.Contains(ev.HID) && ev.Page == Page)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Mouse statistic for mouse life time.
        /// </summary>
        /// <param name="deviceHardwareId">Hardware ID.</param>
        /// <param name="HID">Control ID.</param>
        /// <param name="Page">Page ID.</param>
        /// <returns>Int.</returns>
        public int GetD3MLifeActivationCount(string deviceHardwareId, int[] HID, int Page)
        {
            // Only one fixed hardware id, compared ignoring case, together with page 9 gives a
            // nonzero result; every other device or page returns 0.
            if (!deviceHardwareId.Equals("VID_1038&PID_1362", StringComparison.InvariantCultureIgnoreCase)) return 0;
            if (Page != 9) return 0;
            uint LeftClick, RightClick, MiddleCock, NickWheelUp, NickWheelDown, DPIDown, DPIUp;
            // These counts come from BLManager, not from the recorded events in Data.
            BLManager.GetD3MouseLifetimeClicks(out LeftClick, out RightClick, out MiddleCock, out NickWheelUp, out NickWheelDown, out DPIDown, out DPIUp);
            // The first element from 1 to 7 decides the result: HID {0, 2, 1} skips 0 and returns
            // the right-click count.
            foreach (int i in HID)
            {
                switch (i)
                {
                    case 1:
                        return (int)LeftClick;
                    case 2:
                        return (int)RightClick;
                    case 3:
                        return (int)MiddleCock;
                    case 4:
                        return (int)NickWheelUp;
                    case 5:
                        return (int)NickWheelDown;
                    case 6:
                        return (int)DPIDown;
                    case 7:
                        return (int)DPIUp;

                }
            }
            // Reached when HID is empty or holds no value from 1 to 7.
            return 0;
        }

        /// <summary>
        /// Saves to db.
        /// </summary>
        public void Save()
        {
            // Both inserts share one transaction, so a failure anywhere rolls back the header and
            // all of its events together.
            BLManager.DBM.BeginTransaction();
            try
            {
                SQLiteParameter[] prms = new[] 
                    {
                        new SQLiteParameter("@id", _id), 
                        new SQLiteParameter("@collectionDate", _collectionDate)
                    };
                // The header row goes first; each event row then refers to it through @statId.
                BLManager.DBM.ExecuteNonQuery(
                    @"
                        insert into 
                            [Statistics]
                                (id, CollectionDate)
                        Values 
                                (@id, @collectionDate)",
                    prms);
                // Reads _data directly instead of Data, so saving never triggers a load.
                foreach (StatisticsEvent ev in _data)
                {
                    prms = new[]
                    {
                        new SQLiteParameter("@statId", _id),
                        new SQLiteParameter("@timestamp", ev.TimeStamp),
                        new SQLiteParameter("@hid", ev.HID),
                        new SQLiteParameter("@page", ev.Page),
                        new SQLiteParameter("@genericName", ev.GenericName),
                        new SQLiteParameter("@triggerName", ev.CustomTriggerName),
                        new SQLiteParameter("@hardwareId", ev.HardwareID),
                        new SQLiteParameter("@triggerId", ev.CustomTriggerID)
                    };
                    // A HID or Page of zero or less is stored as NULL, and loadData reads NULL
                    // back as 0. For example, Page -1 is saved as NULL and comes back as 0. DbType
                    // is set again after Value is replaced.
                    if (ev.HID > 0)
                        prms[2].Value = ev.HID;
                    else
                        prms[2].Value = DBNull.Value;
                    prms[2].DbType = DbType.Int32;

                    if (ev.Page > 0)
                        prms[3].Value = ev.Page;
                    else
                        prms[3].Value = DBNull.Value;
                    prms[3].DbType = DbType.Int32;

                    // Null strings are stored as NULL, and loadData turns them back into null.
                    if (ev.GenericName != null)
                        prms[4].Value = ev.GenericName;
                    else
                        prms[4].Value = DBNull.Value;
                    prms[4].DbType = DbType.String;

                    if (ev.CustomTriggerName != null)
                        prms[5].Value = ev.CustomTriggerName;
                    else
                        prms[5].Value = DBNull.Value;
                    prms[5].DbType = DbType.String;

                    if (ev.HardwareID != null)
                        prms[6].Value = ev.HardwareID;
                    else
                        prms[6].Value = DBNull.Value;
                    prms[6].DbType = DbType.String;

                    // Only a custom trigger event stores its trigger ID; loadData makes one again
                    // from a row that has it.
                    if (!ev.IsCustomTrigger)
                        prms[7].Value = DBNull.Value;

                    // IsPress has no column, so a reloaded event always has IsPress false.
                    BLManager.DBM.ExecuteNonQuery(
                        @"
                        insert into 
                            StatisticsEvents
                                (StatisticsID, Timestamp, HID, Page, GenericName, CustomTriggerName, HardwareID, CustomTriggerID)
                        Values 
                                (@statId, @timestamp, @hid, @page, @genericName, @triggerName, @hardwareId, @triggerId)",
                        prms);
                }
                // Commit happens only after every event insert has succeeded.
                BLManager.DBM.CommitTransaction();
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so a caller of Save cannot tell that
                // nothing was stored.
                LogWriter.LogSystem(e.ToString());
                BLManager.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Deletes from db.
        /// </summary>
        /// <param name="id">ID.</param>
        public static void DeleteStatistics(Guid id)
        {
            // Both deletes run in one transaction, so the header and its events disappear together
            // or not at all.
            BLManager.DBM.BeginTransaction();
            try
            {
                SQLiteParameter[] prms = new[] 
                    { 
                        new SQLiteParameter("@id", id)
                    };
                BLManager.DBM.ExecuteNonQuery(
                    @"
                        delete from 
                            [Statistics]
                        where
                            id = @id",
                    prms);
                prms = new[] 
                    { 
                        new SQLiteParameter("@id", id)
                    };
                // Removes every event row tied to the session id. An id with no rows deletes
                // nothing and still commits.
                BLManager.DBM.ExecuteNonQuery(
                    @"
                        delete from 
                            StatisticsEvents
                        where
                            StatisticsID = @id",
                    prms);
                BLManager.DBM.CommitTransaction();
            }
            catch (Exception e)
            {
                // As in Save, failures are only logged and rolled back.
                LogWriter.LogSystem(e.ToString());
                BLManager.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Gets a sorted dictionary containing recordings.
        /// </summary>
        /// <returns>Sorted dietionary.</returns>
        public static SortedList<DateTime, Statistics> GetAllStatistics()
        {
            // Keyed by collection date, so sessions come out oldest first.
            SortedList<DateTime, Statistics> ret = new SortedList<DateTime, Statistics>();
            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                        select * from
                            [Statistics]") as DbDataReader;
            while (rdr.Read())
            {
                Statistics st = new Statistics();
                // Only the header columns are read here; events arrive later through Data.
                st.ID = (Guid)rdr["id"];
                st.ColectionDate = (DateTime)rdr["CollectionDate"];
                // SortedList.Add throws ArgumentException on a duplicate key, so two sessions with
                // the same date make this call throw.
                ret.Add(st.ColectionDate, st);
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Loads events from DB.
        /// </summary>
        private void loadData()
        {
            // Replaces the list object, so a reference taken from Data before this call does not
            // see the loaded rows.
            _data = new List<StatisticsEvent>();
            SQLiteParameter[] prms = new[] 
                    { 
                        new SQLiteParameter("@id", _id)
                    };
            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                        select * from
                            StatisticsEvents
                        where StatisticsID = @id", prms) as DbDataReader;
            while (rdr.Read())
            {
                object value = rdr["CustomTriggerID"];
                // A non-NULL CustomTriggerID selects the custom-trigger constructor, the only way
                // to set IsCustomTrigger and the id, because neither has a setter. Other fields
                // are assigned afterwards.
                StatisticsEvent ev = value != DBNull.Value ? new StatisticsEvent(null, 0, null, (Guid)value) : new StatisticsEvent();
                // The direct casts assume the reader returns Int32 and string for these columns.
                ev.TimeStamp = (int)rdr["Timestamp"];
                value = rdr["HardwareID"];
                ev.HardwareID = value != DBNull.Value ? (string)value : null;
                value = rdr["HID"];
                // NULL becomes 0, mirroring how Save stores values of zero or less.
                ev.HID = value != DBNull.Value ? (int)value : 0;
                value = rdr["Page"];
                ev.Page = value != DBNull.Value ? (int)value : 0;
                value = rdr["GenericName"];
                ev.GenericName = value != DBNull.Value ? (string)value : null;
                value = rdr["CustomTriggerName"];
                ev.CustomTriggerName = value != DBNull.Value ? (string)value : null;
                _data.Add(ev);
            }
            rdr.Close();
        }

        /// <summary>
        /// Starts recording statistics.
        /// </summary>
        public static void StartStatistics()
        {
            // This fixed value is passed to ComsManager as is. GetStatTimeSpan reads the current
            // interval back from ComsManager.
            const int timespan = 600000;
            BLManager.ComsManager.StartStatisticsRecording(timespan);
        }

        /// <summary>
        /// Stops recording statistics.
        /// </summary>
        public static void FinishStatistics()
        {
            // Stopping is delegated entirely to ComsManager; no Statistics object is saved here.
            BLManager.ComsManager.StopRecordingStatistics();
        }
    }
}
