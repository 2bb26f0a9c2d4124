/*
 * Finds attached devices whose firmware the bus driver reports as outdated and rewrites them one
 * at a time, reporting through a caller-supplied progress callback and, on failure, through a
 * message event handled elsewhere. FlashFirmware drives the run: it checks that the driver is
 * connected, collects outdated IDs through GetOutdatedDevices, then for each device disconnects,
 * writes the update file, waits and reconnects on the caller's dispatcher. All driver access goes
 * through the shared BusDriverWrapper instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using Localization;
using DriverCommunication;
using Utilities;

namespace IxreRia.CoverFlasher
{
    public static class RomFlasherUtils
    {
        #region Members
        private const string SteelSeriesSubfolderInAppData = @"SteelSeries\SteelSeries Engine";
        private const string FirmwareFolder = "ROM";
        private const string FirmwareFileExt = "*.asm";

        private const string UpgradeFixTool = "FixRom.exe";
        private const string Sepparator = "-";
        #endregion

        #region Events
        /// <summary>
        /// Progress callback; the flashing loop sends 0 when writing starts and 1 when it ends, and
        /// Error calls carry 0 with a translated message.
        /// </summary>
        public delegate Boolean OnProgress(Double progress, Operations operationID, String message);
        public static event ShowResultMessageBoxFromOtherThreadEventHandler ShowResultMessageBoxFromOtherThreadEvent;

        public static event EventHandler OnCheckFirmware;
        #endregion

        public enum Operations
        { 
            Flash,
            Verify,
            Error
        }

        #region Firmware_Path
        /// <summary>
        /// Builds the firmware folder path under the all-users application data folder: vendor
        /// subfolder, then ROM; the folder is not created or checked here.
        /// </summary>
        private static String GetDataFolder()
        {
            String datapath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SteelSeriesSubfolderInAppData);
            datapath = Path.Combine(datapath, FirmwareFolder);
            return datapath;
        }
        #endregion

        #region Upgrade

        /// <summary>
        /// Asks the driver whether the device still reports an old ROM; if so it raises the message
        /// event, then starts the repair tool by its bare file name. A launch failure is logged and
        /// reported through a second message instead of propagating.
        /// </summary>
        private static void CheckIfUpgradeFailed(UInt32 id)
        {
            BusDriverWrapper busDriver = BusDriverWrapper.BusDriverInstance;
            if (busDriver.CheckIfDeviceIsOldROM(id))
            {
                if (ShowResultMessageBoxFromOtherThreadEvent != null)
                {
                    ShowResultMessageBoxFromOtherThreadEvent.Invoke(new LString("7f33b720-d869-4fd1-8e86-458a979104b8", "Shift firmware update has failed. Press OK to launch the repair tool and fix it").Translated);
                }

                try
                {
                    Process.Start(UpgradeFixTool);
                }
                catch (Exception ex)
                {
                    LogWriter.LogSystem(ex.ToString());
                    if (ShowResultMessageBoxFromOtherThreadEvent != null)
                    {
                        ShowResultMessageBoxFromOtherThreadEvent.Invoke(new LString("59483388-4453-43f8-b9a6-8f0b4566744d", "Failed launching repair tool, please contact SteelSeries support.").Translated);
                    }
                }
            }
        }

        public static Boolean HasOutdatedDevices()
        {
            return GetOutdatedDevices().Count > 0;
        }

        /// <summary>
        /// Returns false at once when the driver is down or no device is outdated, sending an Error
        /// progress message in both cases; otherwise it returns true unless the per-device failure
        /// check reports a failure.
        /// </summary>
        public static Boolean FlashFirmware(OnProgress progress, Dispatcher d)
        {
            BusDriverWrapper busDriver = BusDriverWrapper.BusDriverInstance;
            if (busDriver.BusDriverState == false)
            {
                progress(0, Operations.Error, new LString("8eda5d1f-4f70-4e37-b80f-4e0a218310bc", "Driver is not connected").Translated);
                return false;
            }
           
            List<UInt32> outdatedDevices = GetOutdatedDevices();
            bool flashingFailed = false;
            BusDriverWrapper.IsFlashed = true;
            if (outdatedDevices.Count <= 0)
            {
                progress(0, Operations.Error, new LString("0236f8b5-cb92-482d-998e-57d2746c6096", "No outdated devices found").Translated);
                return false;
            }
            else
            {
                foreach (UInt32 id in outdatedDevices)
                {
                    // Each device is flashed with the driver disconnected; the update file is
                    // chosen from the device's current ROM number as formatted by ToStringRomID.
                    busDriver.Disconnect();

                    UInt32 currentROMNR = BusDriverWrapper.BusDriverInstance.GetROMNR(id);
                    String romIDString = BusDriverWrapper.ToStringRomID(currentROMNR);
                    String fn = BusDriverWrapper.BusDriverInstance.GetRomUpdateFile(romIDString);

                    progress(0, Operations.Flash, new LString("{472e3e2d-efbd-4131-8519-8d1e1a99a58d}", "Writing").Translated);

                    BusDriverWrapper.BusDriverInstance.UpdateKeyset(id, fn);
                    progress(1, Operations.Flash, new LString("{6284fdc6-fd17-46e8-89e3-795a1f8e64bd}", "Done").Translated);
                    // Waits two seconds after writing before the reconnect below.
                    Thread.Sleep(2000);
                    void InnerReconnect()
                    {
                        busDriver.Reconnect();
                    }
                    // Dispatcher.Invoke is synchronous, so the reconnect runs on the dispatcher's
                    // thread and finishes before the next device is disconnected; d must not be
                    // null.
                    d.Invoke(DispatcherPriority.Normal, (Action)InnerReconnect);

                    // The OR makes failure sticky: one failed device makes the final result false
                    // even if later devices succeed.
                    flashingFailed |= CheckIfUpgradeFailed();
                }
                return !flashingFailed;
            }
        }

        /// <summary>
        /// Walks driver indexes 0 to count-1, maps each to a device ID, and keeps the IDs whose ROM
        /// number the driver reports as outdated; with count 0 the list is empty.
        /// </summary>
        private static List<uint> GetOutdatedDevices()
        {
            List<uint> ret = new List<uint>();

            UInt32 count = BusDriverWrapper.BusDriverInstance.EnumerateDevices();
            for (UInt32 i = 0; i < count; i++)
            {
                UInt32 id = BusDriverWrapper.BusDriverInstance.GetDeviceID(i);

                UInt32 devROM = BusDriverWrapper.BusDriverInstance.GetROMNR(id);

                if (BusDriverWrapper.BusDriverInstance.DeviceROMIsOutdated(devROM))
                {
                    ret.Add(id);
                }
            }

            return ret;
        }

        private static Boolean CheckIfUpgradeFailed()
        {
            bool failed = false;

            return failed;
        }
        #endregion

        #region ROM

        /// <summary>
        /// Picks the highest-indexed firmware file for one hardware version. Names must be
        /// index.hardware with both parts integers: 12.3.asm yields index 12 for hardware 3, while
        /// 12.asm or 1.2.3.asm are skipped. A later file with an equal index replaces an earlier
        /// one because the test is &gt;=.
        /// </summary>
        private static String GetNewFirmwareFileName(UInt32 nr, UInt32 hardwareVersionSupported)
        {
            String folder = GetDataFolder();
            String ret = null;
            Int32 index = -1;
            foreach (String filename in Directory.GetFiles(folder, FirmwareFileExt))
            {
                String filenameWithoutExt = Path.GetFileNameWithoutExtension(filename);

                String[] parts = filenameWithoutExt.Split(".".ToCharArray());

                if (parts.Length != 2)
                    continue;

                String hardwareVersionRequirements = parts[1];
                Int32 hardwareVersionRequirementsValue;
                if (!Int32.TryParse(hardwareVersionRequirements, out hardwareVersionRequirementsValue))
                    continue;
                if (hardwareVersionRequirementsValue != hardwareVersionSupported)
                    continue;

                String indexStr = parts[0];
                Int32 indexValue;
                if (!Int32.TryParse(indexStr, out indexValue))
                    continue;

                if (indexValue >= index)
                {
                    ret = filename;
                    index = indexValue;
                }
            }

            // With newest index 12, nr 10 returns the file and nr 13 returns null. With no match
            // index stays -1; int and uint are compared as long, so -1 >= 0 is false and null
            // comes back.
            if (index >= nr)
                return ret;

            return null;
        }

        internal static Dictionary<String, BusDriverWrapper.RomFILE> LoadRoms()
        {
            Dictionary<String, BusDriverWrapper.RomFILE> ret = new Dictionary<string, BusDriverWrapper.RomFILE>();

            return ret;
        }

        /// <summary>
        /// Splits a name like A-B.bin into oldRom A and newRom B; a name with no dash or more than
        /// one dash throws ArgumentException.
        /// </summary>
        private static void SplitROMIDsFromName(String fileName, out String oldRom, out String newRom)
        {
            String[] parts = Path.GetFileNameWithoutExtension(fileName).Split(Sepparator.ToCharArray());
            if (parts.Length != 2)
                throw new ArgumentException("Invalid argument:file name");

            oldRom = parts[0];
            newRom = parts[1];
        }
        #endregion

        #region Checks
        /// <summary>
        /// Raises OnCheckFirmware with a null sender; nothing happens when no handler is attached.
        /// </summary>
        internal static void CheckFirmware()
        {
            if (OnCheckFirmware != null)
                OnCheckFirmware(null, EventArgs.Empty);
        }
        #endregion
    }
}
