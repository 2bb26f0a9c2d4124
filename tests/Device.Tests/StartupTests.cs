using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DriverCommunication;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using IxreRia.DBUtils;
using Mono.Data.Sqlite;
using Xunit;
using static Device.Tests.Sim;
using DBManager = IxreRia.DBUtils.DBManager;

namespace Device.Tests
{
    /// <summary>
    /// Starts the device core once per test run, as the app does, with the user's config folder
    /// (where the user's database lives) in a temporary folder. Tests that need the started core
    /// or the database call Start first.
    /// </summary>
    public static class DeviceCore
    {
        static readonly Lazy<string> userDb = new Lazy<string>(() =>
        {
            string config = Path.Combine(Path.GetTempPath(), "device-core-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            BLManager.InitCore(true);
            return DBManager.getDatabaseFile();
        });

        /// <summary>Returns the user's database file.</summary>
        public static string Start()
        {
            return userDb.Value;
        }
    }

    /// <summary>
    /// Start-up of the device core: the base database SS.db beside the program, the user's copy
    /// (synced and upgraded), plugins and the master profile fed to the simulated devices.
    /// </summary>
    [Collection("Device driver")]
    public class StartupTests
    {
        static readonly string BaseDb = Path.Combine(Path.GetDirectoryName(typeof(BLManager).Assembly.Location), "SS.db");

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "device-startup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs SQL on a file without the schema check the DB managers do on open.</summary>
        static object Sql(string file, string sql)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source = " + file + ";"))
            {
                c.Open();
                object ret = null;
                foreach (string s in sql.Split(';').Where(s => s.Trim() != ""))
                {
                    var cmd = c.CreateCommand();
                    cmd.CommandText = s;
                    ret = cmd.ExecuteScalar();
                }
                return ret;
            }
        }

        /// <summary>Key entry the driver holds for a device, once it is there.</summary>
        static long[] Entry(string hwid, uint page, uint usage)
        {
            BusDriverWrapper d = BusDriverWrapper.BusDriverInstance;
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                for (uint i = 0; i < d.EnumerateDevices(); i++)
                {
                    uint id = d.GetDeviceID(i);
                    ulong key = SimEntryKey(0, page, usage, true);
                    long kind, a, b;
                    if (d.GetHardwareID(id).Contains(hwid) && SimGet(id, "entry.kind", key, out kind)
                        && SimGet(id, "entry.a", key, out a) && SimGet(id, "entry.b", key, out b))
                        return new[] { kind, a, b };
                }
                Thread.Sleep(50);
            }
            throw new Exception("no key entry on " + hwid);
        }

        /// <summary>Events up to and including the first one equal to last.</summary>
        static List<string> Take(BlockingCollection<string> events, string last)
        {
            var seen = new List<string>();
            string e;
            while (events.TryTake(out e, 10000))
            {
                seen.Add(e);
                if (e == last)
                    return seen;
            }
            throw new Exception("no " + last + " event after: " + string.Join(", ", seen));
        }

        [Fact]
        public void InitCoreConnectsTheSimulatedDevicesAndFeedsThemTheMasterProfile()
        {
            string userDb = DeviceCore.Start();

            // The plugins named in Devices.PluginDLL, loaded from the DLLs beside the program,
            // share the bus driver.
            Assert.Equal(new[] { "VID_1038&PID_1311", "VID_1038&PID_1362", "VID_1038&PID_8888" }, BLManager.Plugins.Keys.OrderBy(k => k));
            Assert.All(BLManager.Plugins.Values, p => Assert.Same(BusDriverWrapper.BusDriverInstance, p.DriverInstance));

            // The master profile's mappings reach the devices: the mouse keeps its buttons, the
            // FREE controller's button A sends Escape (page 7, usage 0x29) as its defaults say.
            Assert.Equal(new long[] { 2, 9, 2 }, Entry("PID_1362", 9, 2));
            Assert.Equal(new long[] { 2, 7, 0x29 }, Entry("PID_1412", 9, 1));
            Assert.Equal("Default", BLManager.DriverProfile.Name);
            Assert.Contains(BLManager.ConnectedDevices, d => d.PhysicalID == "VID_1038&PID_1412");

            // One database file: the copy start-up prepared from SS.db is the one the core writes to.
            Assert.Equal((long)1, Sql(userDb, "select count(*) from UserSettings where Key = 'LastDevice'"));
        }

        [Fact]
        public void ADeviceConnectingLaterGetsTheProfileAndTheListsAreReloaded()
        {
            DeviceCore.Start();
            var events = new BlockingCollection<string>();
            ReloadDeviceListEventHandler onList = () => events.Add("devices");
            OnTrayNotificationChangedHandler onTray = (message, status) => events.Add("tray " + status);
            BLManager.OnReloadDeviceListEvent += onList;
            BLManager.OnTrayNotificationChanged += onTray;
            string hwid = "USB\\VID_1038&PID_1311&MI_02";
            try
            {
                // The tray is told, then the device list is reloaded, on connect and disconnect.
                SimConnect(hwid, true);
                Assert.Equal(new long[] { 2, 9, 3 }, Entry(hwid, 9, 3));
                Assert.Contains(Take(events, "devices"), e => e.StartsWith("tray"));

                SimConnect(hwid, false);
                Take(events, "devices");
                Assert.NotNull(BLManager.DriverProfile);

                // When the last known device goes, the active profile is cleared; a device coming
                // back gets it again.
                BusDriverWrapper d = BusDriverWrapper.BusDriverInstance;
                var known = new List<string>();
                for (uint i = 0; i < d.EnumerateDevices(); i++)
                {
                    string hw = d.GetHardwareID(d.GetDeviceID(i));
                    if (BLManager.AvailableDevices.Any(a => a.PhysicalID == new DeviceHID(hw).MakeHardwareSID()))
                        known.Add(hw);
                }
                known.ForEach(hw => SimConnect(hw, false));
                SimHeadset(false);
                Until(() => BLManager.DriverProfile == null);
                known.ForEach(hw => SimConnect(hw, true));
                SimHeadset(true);
                Until(() => BLManager.DriverProfile != null);
            }
            finally
            {
                BLManager.OnReloadDeviceListEvent -= onList;
                BLManager.OnTrayNotificationChanged -= onTray;
            }
        }

        [Fact]
        public void MasterProfilesAreSavedCopiedFoundByApplicationAndDeleted()
        {
            DeviceCore.Start();
            Guid mouse = BLManager.AvailableDevices.First(d => d.PhysicalID == "VID_1038&PID_1362").ID;
            MasterProfile mp = MasterProfile.CreateMasterProfile(mouse);
            mp.Name = "Game";
            mp.State = ProfileStateEnum.User;
            mp.ActivationApps.Add("My Game.app");
            Assert.True(mp.Save());

            Assert.Equal(mp.ID, MasterProfile.GetMasterProfileByAppName("my game.app").ID);
            Assert.Equal(mp.ID, MasterProfile.GetMasterProfileByAppNameRemoveSpaces("MyGame.app", mouse).ID);
            Assert.Contains(MasterProfile.GetMasterProfilesForConnectedDevices(), p => p.ID == mp.ID);

            // A copy gets a new id, a unique name and a profile of its own.
            MasterProfile copy = new MasterProfile(mp.ID, mouse);
            Assert.True(copy.CreateCopy());
            Assert.Equal("Game (1)", copy.Name);
            Assert.NotEqual(mp.Profile.ID, new MasterProfile(copy.ID, mouse).Profile.ID);

            // The base master profile stays; the user's go with their profiles and applications.
            Assert.False(MasterProfile.Delete(MasterProfile.GetMasterProfiles().First(p => p.Name == "Default").ID));
            Assert.True(MasterProfile.Delete(copy.ID));
            Assert.True(MasterProfile.Delete(mp.ID));
            Assert.Null(MasterProfile.GetMasterProfileByAppName("My Game.app"));
            Assert.DoesNotContain(MasterProfile.GetMasterProfiles(), p => p.Name.StartsWith("Game"));
            string profileId = BitConverter.ToString(mp.Profile.ID.ToByteArray()).Replace("-", "");
            Assert.Equal((long)0, Sql(DeviceCore.Start(), "select count(*) from Profiles where id = X'" + profileId + "'"));
        }

        [Fact]
        public void ADeviceThatCannotBeStoredAgainIsReportedAndStaysAsItWas()
        {
            DeviceCore.Start();
            Guid mouse = BLManager.AvailableDevices.First(d => d.PhysicalID == "VID_1038&PID_1362").ID;
            // The Devices table needs a name.
            var device = new IxreRia.BLManager.Entities.Device(mouse) { Name = null };
            Assert.False(device.Modify());
            Assert.Equal("D3 Mouse", new IxreRia.BLManager.Entities.Device(mouse).Name);
        }

        [Fact]
        public void BaseSyncImportsNewAndNewerItemsAndKeepsTheUsers()
        {
            string user = Path.Combine(TempDir(), "SS.db");
            File.Copy(BaseDb, user);
            // An older user copy: the headset is missing, the mouse is an older version, the
            // base master profile was deleted, and the user made a master profile of their own.
            Sql(user, @"delete from Devices where PhysID = 'VID_1038&PID_8888';
                update Devices set Name = 'old', Version = 0 where PhysID = 'VID_1038&PID_1362';
                delete from MasterProfiles; delete from MasterProfileProfiles;
                insert into MasterProfiles(id, Name, State, Version) values(X'01000000000000000000000000000001', 'Mine', 2, 0)");

            DBUtils.UpdateUserDatabase(BaseDb, user);

            Assert.Equal((long)1, Sql(user, "select count(*) from Devices where PhysID = 'VID_1038&PID_8888'"));
            Assert.Equal("D3 Mouse", Sql(user, "select Name from Devices where PhysID = 'VID_1038&PID_1362'"));
            Assert.Equal("Default", Sql(user, "select Name from MasterProfiles where State = 1"));
            Assert.Equal("Mine", Sql(user, "select Name from MasterProfiles where State = 2"));
            string links = "select count(*) from MasterProfileProfiles";
            Assert.Equal(Sql(BaseDb, links), Sql(user, links));
        }

        [Fact]
        public void BaseSyncReadsFractionsAsWrittenUnderACommaDecimalCulture()
        {
            string baseDb = Path.Combine(TempDir(), "SS.db");
            File.Copy(BaseDb, baseDb);
            Sql(baseDb, "update DeviceActions set FontSize = 10.5; update Devices set Version = 2 where PhysID = 'VID_1038&PID_1362'");
            string user = Path.Combine(TempDir(), "SS.db");
            File.Copy(BaseDb, user);

            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                DBUtils.UpdateUserDatabase(baseDb, user);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(10.5, Sql(user, "select min(FontSize) from DeviceActions a join Devices d on d.id = a.DeviceID where d.PhysID = 'VID_1038&PID_1362'"));
        }

        [Fact]
        public void AnOlderUserDatabaseIsUpgradedBeforeItIsSynced()
        {
            string user = Path.Combine(TempDir(), "SS.db");
            File.Copy(BaseDb, user);
            // Back to the schema before DBInfo existed.
            Sql(user, @"drop table DBInfo; drop table CustomDeviceData;
                alter table Devices drop column Version; alter table DeviceHotspots drop column HotspotType;
                alter table Profiles drop column Version; alter table Profiles drop column IsLeftHanded;
                alter table Profiles drop column IsInGameMode; alter table StatisticsEvents drop column HardwareID;
                alter table StatisticsEvents drop column CustomTriggerID");

            DBUtils.UpdateUserDatabase(BaseDb, user);

            Assert.Equal(5, new DBUtils().GetDBVersion2(user));
            // The added columns start at their defaults, so the base's newer items replace the old.
            Assert.Equal((long)16, Sql(user, "select count(*) from DeviceHotspots where HotspotType > 0"));
            Assert.Equal((long)1, Sql(user, "select min(Version) from Profiles"));

            // A file without the device tables cannot be brought up to date.
            string empty = Path.Combine(TempDir(), "SS.db");
            Assert.Throws<ApplicationException>(() => new DBManager(empty));
        }
    }
}
