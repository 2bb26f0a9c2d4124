/*
 * Drives keyboard firmware updates through the shared BusDriverWrapper.BusDriverInstance, either
 * for a keyboard already in boot mode or for the first outdated keyboard found among the
 * enumerated devices. Both flash paths choose the newest matching .bin file in the firmware data
 * folder through GetNewFirmwareFileName. They then subscribe a handler to OnBurnProgress that
 * forwards percentages to the caller's OnProgress and sets a local done flag, call UpdateFlash,
 * and poll that flag with sleeps. Afterwards CheckIfUpgradeFailed looks for a device still in boot
 * mode and, if it finds one, reports through ShowResultMessageBoxFromOtherThreadEvent and starts
 * the repair tool. Both paths set BusDriverWrapper.IsFlashed and block the calling thread for many
 * seconds.
 */
using DriverCommunication;
using Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Utilities;

namespace IxreRia.FirmwareFlasher
{
    public static class FlasherUtils
    {
        #region Events

        /// <summary>
        /// Raised by CheckFirmware with a null sender and EventArgs.Empty; nothing happens when no
        /// handler is attached.
        /// </summary>
        public static event EventHandler OnCheckFirmware;

        /// <summary>
        /// Receives the failure texts from CheckIfUpgradeFailed and is null-checked before every
        /// raise, so having no subscriber only drops the message.
        /// </summary>
        public static event ShowResultMessageBoxFromOtherThreadEventHandler ShowResultMessageBoxFromOtherThreadEvent;

        #endregion

        #region Properities and Constants
        /// <summary>
        /// During Flash, progress runs from 0 to 1; every Error report passes 0 together with the
        /// message to show.
        /// </summary>
        public delegate bool OnProgress(double progress, Operations operationID, String message);

        public enum Operations { Flash = 0, Verify, Error };

        const String SteelSeriesSubfolderInAppData = @"SteelSeries\SteelSeries Engine";
        const String FirmwareFolder = @"Firmware";
        /// <summary>
        /// Search pattern for candidate files, which GetNewFirmwareFileName only accepts when they
        /// are named "&lt;firmware&gt;.&lt;hardware&gt;.bin".
        /// </summary>
        const String FirmwareFileExt = @"*.bin";
        /// <summary>
        /// Started by bare file name, so whether it is found depends on the process's working
        /// directory and search path.
        /// </summary>
        const String UpgradeFixTool = "SSEFix.exe";
        #endregion

        /// <summary>
        /// Builds "&lt;CommonApplicationData&gt;\&lt;SteelSeriesSubfolderInAppData&gt;\Firmware";
        /// Directory.GetFiles in GetNewFirmwareFileName throws if this folder does not exist.
        /// </summary>
        private static String GetDataFolder()
        {
            String allSetupsFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SteelSeriesSubfolderInAppData);

            return Path.Combine(allSetupsFolder, FirmwareFolder);
        }

        /// <summary>
        /// Flash firmware to all devices that are in bootmode
        /// </summary>
        public static bool FlashFirmwareBootMode(OnProgress progress, Dispatcher d)
        {
            var busDriver = BusDriverWrapper.BusDriverInstance;

            if (busDriver.KeyboardInBootMode == false)
            {
                progress(0, Operations.Error, new LString("58ae4fbe-33d8-46b0-a82b-2fc82c0fb5ce", "Keyboard is not in boot mode").Translated);
                return false;
            }

            // Set before the firmware file lookup, so it is true even when the method then fails
            // because no file is found.
            BusDriverWrapper.IsFlashed = true;

            // Get firmware version & file name
            UInt32 hardwareVersionSupported = 102;

            // A keyboard in boot mode is not queried for its version, so hardware version 102 is
            // fixed here and the file must carry firmware version 115 or higher.
            var firmwareFileName = GetNewFirmwareFileName(115, hardwareVersionSupported);
            if (firmwareFileName == null)
            {
                progress(0, Operations.Error, new LString("7a80fb2d-3117-4560-862d-5c3bad86c946", "New firmware file not found").Translated);
                return false;
            }

            // Begin burning the new firmware
            bool burnError = false;
            bool done = false;
            // The handler is added to the shared OnBurnProgress event and captures burnError and
            // done. A nonzero Status ends the wait as a failure, and Percent 100 ends it as a
            // success; for example, Percent 40 reports 0.4.
            busDriver.OnBurnProgress += (Percent, Status) =>
            {
                if (Status != 0)
                {
                    progress(0, Operations.Error, new LString("3ed65770-102c-4f1d-b861-9a13e723d49d", "Burning process failed").Translated);
                    burnError = true;
                    done = true;
                }
                else
                {
                    progress((float)Percent / 100, Operations.Flash, String.Empty);
                    if (Percent == 100)
                    {
                        progress(1, Operations.Flash, new LString("1416d6df-461c-450f-a02d-82d0aab7c297", " done").Translated);
                        done = true;
                    }
                }
            };

            // Wait for keyboard to reboot
            Thread.Sleep(11000);

            // Actually flash the keyboard's firmware
            busDriver.UpdateFlash(firmwareFileName);

            // Wait fot the flashing to be done
            while (!done)
            {
                // The loop ends only once the progress handler has set done, so UpdateFlash must
                // lead to a callback with Percent 100 or a nonzero Status.
                Thread.Sleep(1000);
            }

            Thread.Sleep(2000);
            busDriver.CMP_WaitNoPendingInstallEvents();
            // Together with the earlier 11 s wait, this adds at least 23 s of blocking on top of
            // the time spent burning.
            Thread.Sleep(10000);

            // Runs whether or not the burn reported an error, so a keyboard left in boot mode
            // still triggers the repair prompt.
            CheckIfUpgradeFailed();

            return !burnError;
        }

        private static void CheckIfUpgradeFailed()
        {
            var busDriver = BusDriverWrapper.BusDriverInstance;
            // Check here is a keyboard in boot mode. Upgrade is failed when keyboard is still in boot mode.
            if (busDriver.CheckIfBootmodeDeviceExists())
            {
                if (ShowResultMessageBoxFromOtherThreadEvent != null)
                    ShowResultMessageBoxFromOtherThreadEvent(new LString("7f33b720-d869-4fd1-8e86-458a979104b8", "Shift firmware update has failed. Press OK to launch the repair tool and fix it").Translated);

                try
                {
                    // If Process.Start throws, for example because the tool cannot be found, the
                    // exception is logged and a second message is raised instead of the tool
                    // starting.
                    Process.Start(UpgradeFixTool);
                }
                catch (Exception ex)
                {
                    LogWriter.LogSystem(ex.ToString());
                    if (ShowResultMessageBoxFromOtherThreadEvent != null)
                        ShowResultMessageBoxFromOtherThreadEvent(new LString("59483388-4453-43f8-b9a6-8f0b4566744d", "Failed launching repair tool, please contact SteelSeries support.").Translated);
                }
                    
            }
        }

        /// <summary>
        /// Flashes the first outdated keyboard found
        /// and clears the macros afterwards
        /// </summary>
        public static bool FlashFirmware(OnProgress progress, Dispatcher d)
        {
            var busDriver = BusDriverWrapper.BusDriverInstance;
            // Stops before any enumeration when BusDriverState is false, reporting the driver as
            // not connected.
            if (busDriver.BusDriverState == false)
            {
                progress(0, Operations.Error, new LString("8eda5d1f-4f70-4e37-b80f-4e0a218310bc", "Driver is not connected").Translated);
                return false; 
            }

            // Search for all keyboards what are running, but not in bootloader mode and check firmware version
            List<uint> deviceIDList = new List<uint>();
            bool needUpdate = false;

            // EnumerateDevices returns a count, and each index from 0 to count-1 is turned into a
            // device ID through GetDeviceID.
            uint count = busDriver.EnumerateDevices();
            // This is only a default; GetVersion replaces it with the version the outdated device
            // reports as supported.
            UInt32 hardwareVersionSupported = 102;
            for (uint i = 0; i < count; i++)
            {
                uint deviceId = busDriver.GetDeviceID(i);
                string hardwareId = busDriver.GetHardwareID(deviceId);
                DeviceHID device = new DeviceHID(hardwareId);
                if (BusDriverWrapper.DeviceIsZboardV2(device) == true)
                {
                    UInt32 hardwareVersion;

                    // Only an explicit false marks a device as outdated; a true or null result
                    // leaves it alone.
                    Boolean? isUpToDate = busDriver.V2IsUptoDate(deviceId);

                    if (isUpToDate == false)
                    {
                        busDriver.GetVersion(deviceId, out hardwareVersion, out hardwareVersionSupported);
                        needUpdate = true;
                        deviceIDList.Add(deviceId);
                        // Stops at the first outdated device, so deviceIDList never holds more
                        // than one ID.
                        break;
                    }
                }
            }

            // Set even when no outdated device is found and the method returns false.
            BusDriverWrapper.IsFlashed = true;

            if (needUpdate == false)
            {
                progress(0, Operations.Error, new LString("0236f8b5-cb92-482d-998e-57d2746c6096", "No outdated devices found").Translated);
                return false;
            }

            // Get firmware version & file name
            var firmwareFileName = GetNewFirmwareFileName(115, hardwareVersionSupported);
            if (firmwareFileName == null)
            {
                progress(0, Operations.Error, new LString("7a80fb2d-3117-4560-862d-5c3bad86c946", "New firmware file not found").Translated);
                return false;
            }

            // Put device(s) in boot mode, begin burning the new firmware
            bool burnError = false;
            bool done = false;
            busDriver.OnBurnProgress += (Percent, Status) =>
            {
                if (Status != 0)
                {
                    progress(0, Operations.Error, new LString("3ed65770-102c-4f1d-b861-9a13e723d49d", "Burning process failed").Translated);
                    burnError = true;
                    done = true;
                }
                else
                {
                    progress((float)Percent / 100, Operations.Flash, String.Empty);
                    if (Percent == 100)
                    {
                        progress(1, Operations.Flash, new LString("1416d6df-461c-450f-a02d-82d0aab7c297", " done").Translated);
                        done = true;
                    }
                }
            };

            // With at most one ID in the list and the break at the end, this body runs at most
            // once.
            foreach (uint id in deviceIDList)
            {
                // The driver is disconnected before the reboot into boot mode and reconnected
                // after the install events settle.
                busDriver.Disconnect();

                // Actually reboot in boot mode
                busDriver.RebootZBoardIntoBootMode(id);

                // Wait for keyboard to reboot
                Thread.Sleep(11000);

                // Actually flash the keyboard's firmware
                busDriver.UpdateFlash(firmwareFileName);

                // Wait fot the flashing to be done
                while (!done)
                {
                    Thread.Sleep(1000);
                }

                // Finish the flash process
                Thread.Sleep(2000);
                busDriver.CMP_WaitNoPendingInstallEvents();

                // Driver requires us to reconnect it by this point
                d.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    busDriver.Reconnect();
                }));
                CheckIfUpgradeFailed();

                // Clear all macros
                BusDriverWrapper.DeviceAction clearMacros = (hardwareID, deviceID) =>
                {
                    DeviceHID device = new DeviceHID(hardwareID);
                    if (BusDriverWrapper.DeviceIsZboardV1(device) == true)
                        busDriver.ClearAllMacros(deviceID);
                };
                busDriver.RunAction(clearMacros);
                break;
            }
            return !burnError;
        }

        /// <summary>
        /// Returns firmware file full complete path
        /// </summary>
        private static string GetNewFirmwareFileName(uint nr, uint hardwareVersionSupported)
        {
            var folder = GetDataFolder();

            string firmwareFileName = null;

            int maxVersion = -1;

            // Checking for same version of firmware, we will pick highest version number
            foreach (var fileName in Directory.GetFiles(folder, FirmwareFileExt))
            {
                var fileNameNoExt = Path.GetFileNameWithoutExtension(fileName);
                string[] parts = fileNameNoExt.Split(".".ToCharArray());
                // Names with any other number of dots are skipped, such as "120.bin" or
                // "1.2.102.bin".
                if (parts.Length != 2)
                {
                    continue;
                }

                var hardwareVersionPart = parts[1];
                int hardwareVersion;
                if (!int.TryParse(hardwareVersionPart, out hardwareVersion))
                {
                    continue;
                }
                if (hardwareVersion != hardwareVersionSupported)
                {
                    continue;
                }
                var firmwareVersion = parts[0];
                //parse the version
                int iFirmware;
                if (!int.TryParse(firmwareVersion, out iFirmware))
                {
                    continue;
                }
                //check if its newer
                if (iFirmware >= maxVersion)
                {
                    firmwareFileName = fileName;
                    maxVersion = iFirmware;
                }
            }

            // The int and uint are compared as long values, so maxVersion -1 (nothing matched)
            // never passes; a best match of 114 against nr 115 also returns null.
            if (maxVersion >= nr)
            {
                return firmwareFileName;
            }
            return null;
        }

        internal static void CheckFirmware()
        {
            if (OnCheckFirmware != null)
            {
                OnCheckFirmware(null, EventArgs.Empty);
            }
        }
    }
}
