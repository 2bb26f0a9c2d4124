/*
 * Puts a trace log around each driver call of DraneFen.NoLog.BelneNorLinkMacNativeWrapper. Each
 * public method writes its own name and arguments through Log, passes the same arguments to the
 * NoLog method of the same name, writes the returned value as "rez=...", and hands that value back
 * unchanged. The runtime runs the static constructor once, before any member is used. It checks
 * for the log folder under the user's personal folder; if the folder exists, it opens a single
 * text file named after the start time and saves the start tick. Log reads the shared isLogEnabled
 * flag and writer on every call. When the folder is missing, every call still reaches the driver
 * and only the file writes are skipped.
 */
using DraneFen.NoLog;
using System;
using System.Text;

namespace DraneFen.WithLog
{   
    /// <summary>
    /// Logging facade over DraneFen.NoLog.BelneNorLinkMacNativeWrapper. Each method keeps the
    /// signature of the NoLog method it forwards to and adds log lines around the call. Whether
    /// logging happens is decided once, in the static constructor, and never changes afterwards.
    /// </summary>
    public static class BelneNorLinkMacNativeWrapper
    {
        /// <summary>
        /// Relative path of the log folder; GetLogDirectory joins it to the personal folder with
        /// Path.Combine. It uses '/' as the separator and is compared as is against the file
        /// system, so the folder's name and letter case must match exactly for logging to turn on.
        /// </summary>
        const String subFolder = "SteelSeriesSystemLog/Driver";
        /// <summary>
        /// Writer for the one log file of the process. It stays null when logging is off, which is
        /// why Log checks isLogEnabled before touching it.
        /// </summary>
        static System.IO.StreamWriter log;
        /// <summary>
        /// Value of DateTime.Now.Ticks when the log was opened. GetTimeString subtracts it, so
        /// every log line carries ticks elapsed since startup. A tick is 100 ns, so 10,000,000 is
        /// one second.
        /// </summary>
        static long tickCount;
        /// <summary>
        /// Only the static constructor writes this flag. It starts false, so Log writes nothing
        /// unless the constructor found the folder.
        /// </summary>
        private static bool isLogEnabled = false;
        static long last = 0;
        /// <summary>
        /// Decides once whether to log and, if so, opens the file. Nothing here creates the folder:
        /// logging is turned on by creating it by hand and turned off by removing it, and the
        /// choice takes effect at the next start.
        /// </summary>
        static BelneNorLinkMacNativeWrapper()
        {
            // GetLogDirectory is called again for the message below, so both calls yield the same
            // path built from the personal folder.
            if (System.IO.Directory.Exists(GetLogDirectory()))
                isLogEnabled = true;
            else
                Utilities.SystemOutput.WriteLine("Log disabled, directory not found : {0}", GetLogDirectory());
            // When logging is off, the method returns here, leaving log null and tickCount at 0.
            // That is harmless because Log and GetTimeString are never reached in that state.
            if (!isLogEnabled)
                return;

            // File.OpenWrite opens the file for writing and creates it if it is absent. If this
            // throws (for example, when access is denied), the exception escapes the static
            // constructor. The runtime then raises TypeInitializationException on every later use
            // of the class, so none of the wrapper methods can run.
            log = new System.IO.StreamWriter(System.IO.File.OpenWrite(GetFileWithPath("NativeWrapperLog")));
            // Each WriteLine is pushed to the file at once. The class never closes the writer, so
            // this keeps the file current while the process runs and if it stops abruptly.
            log.AutoFlush = true;
            // The start tick is taken after the file is opened, so the first log line shows a
            // small delta from near zero.
            tickCount = DateTime.Now.Ticks;
            last      = tickCount;
        }

        /// <summary>
        /// Typical form of the forwarding methods: log the call, forward it, log the result, return
        /// it. The returned bool and any ref or StringBuilder outputs come straight from the NoLog
        /// call.
        /// </summary>
        public static bool EnableFree(int driver_handle, uint deviceID, bool b)
        {
            // Arguments are joined with tab characters so the line splits into columns. A bool
            // prints as True or False, and an int or uint prints in decimal.
            Log("EnableFree(driver_handle=" + driver_handle + "\tdeviceID=" + deviceID + "\tb=" + b + ")");
            // If the NoLog call throws, the "rez=" line is never written. The last line in the
            // file then shows which call failed, and the exception reaches the caller unchanged.
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.EnableFree(driver_handle, deviceID, b);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// iD is passed on to the driver but left out of the log line, so the log shows only the
        /// handle, the joystick index and the radius.
        /// </summary>
        public static Boolean DefineDeadzone(Int32 driver_handle, uint iD, ZaltaLia.JoystickIndex index, int radius)
        {
            // index is an enum and prints through its ToString: its member name, or its number
            // when the value has no named member.
            Log("DefineDeadzone(driver_handle=" + driver_handle + "\tindex=" + index + "\tradius=" + radius + ")");

            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DefineDeadzone(driver_handle, iD, index, radius);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The caller passes only the two-dimensional table; its size is found here and sent as two
        /// separate counts.
        /// </summary>
        public static Boolean SetJoystick2DMouseMovementArray(Int32 driver_handle, uint deviceID, ZaltaLia.JoystickIndex joystick, ZaltaLia.MouseSpeedDef[,] mouseTable)
        {
            // mouseTable is concatenated as an object, so the log shows the array's type name
            // rather than its cells.
            Log("SetJoystick2DMouseMovementArray(driver_handle=" + driver_handle + "\tjoystick=" + joystick + "\tmouseTable=" + mouseTable + ")");

            // GetLength(0) gives the row count and GetLength(1) the column count. A table created
            // as new MouseSpeedDef[3, 5] is sent as 3 and 5 followed by the array. A null table
            // passes the log line but throws NullReferenceException here, before the driver is
            // called.
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetJoystick2DMouseMovementArray(driver_handle, deviceID, joystick, mouseTable.GetLength(0), mouseTable.GetLength(1), mouseTable);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Forwards the handle and device id unchanged and returns the driver's answer.
        /// </summary>
        public static Boolean SetNullMapping(Int32 driver_handle, uint deviceID)
        {
            Log("SetNullMapping(driver_handle=" + driver_handle + "\tdeviceID=" + deviceID + ")");

            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetNullMapping(driver_handle, deviceID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// isInGameMode is logged as True or False before it reaches the driver.
        /// </summary>
        public static Boolean SetListenMode(Int32 driver_handle, uint deviceID, Boolean isInGameMode)
        {
            Log("SetListenMode(driver_handle=" + driver_handle + "\tdeviceID=" + deviceID + "\tisInGameMode=" + isInGameMode + ")");

            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetListenMode(driver_handle, deviceID, isInGameMode);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// InterfaceID is filled by the driver through ref. Only the input arguments and the bool
        /// result are logged, not the returned id.
        /// </summary>
        public static Boolean GetInterfaceID(Int32 driver_handle, uint ID, ref uint InterfaceID)
        {
            Log("GetInterfaceID(driver_handle=" + driver_handle + "\tID=" + ID + ")");

            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetInterfaceID(driver_handle, ID, ref InterfaceID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Unlike most wrappers here, this one also logs the error code the driver returned through
        /// ref, on a line before the result.
        /// </summary>
        public static Boolean ResumeUSBDevice(Int32 driver_handle, uint ID, ref uint ErrorCode)
        {
            Log("ResumeUSBDevice(driver_handle=" + driver_handle + "\tID=" + ID + ")");


            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ResumeUSBDevice(driver_handle, ID, ref ErrorCode);
            // Logged after the call, so this line shows the driver's output value, not the
            // caller's initial value.
            Log("ErrorCode=" + ErrorCode);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// This driver family takes an Int64 handle, while the other driver calls take Int32.
        /// Handles from CreateD3HeadsetDriver are long for that reason.
        /// </summary>
        public static Boolean D3HGetFirmwareVersion(Int64 driver_handle, ref uint version)
        {
            // version is logged before the call, so the value shown is whatever the caller passed
            // in. The firmware version read by the driver does not appear in the log.
            Log("D3HGetFirmwareVersion(driver_handle=" + driver_handle + "\tversion=" + version + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDResolutionLevel(" + driver_handle + "," + version + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HGetFirmwareVersion(driver_handle, ref version);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Only start and end markers are logged: no arguments, no ref outputs and no result. The
        /// difference between the two timestamps shows how long the driver call took.
        /// </summary>
        public static Boolean DiabloGetDeviceParametersEx(Int32 driver_handle, uint deviceID, ref uint button3L, ref uint button4L, ref uint button5L, ref uint button6L, ref uint button7L)
        {
            Log("DiabloGetDeviceParametersEx start");

            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloGetDeviceParametersEx(driver_handle, deviceID, ref button3L, ref button4L, ref button5L, ref button6L, ref button7L);
            Log("DiabloGetDeviceParametersEx end");

            return result;
        }

        /// <summary>
        /// GetUnusedFileName already returns a rooted path. Path.Combine returns its second
        /// argument as is when that argument is rooted, so the result here equals
        /// GetUnusedFileName's result.
        /// </summary>
        private static String GetFileWithPath(String stringBase)
        {
            return System.IO.Path.Combine(GetLogDirectory(), GetUnusedFileName(stringBase));
        }

        /// <summary>
        /// Public, and rebuilt on each call from the personal folder and subFolder. The static
        /// constructor calls it both for the existence check and for the disabled message.
        /// </summary>
        public static String GetLogDirectory()
        {
            String s = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            s = System.IO.Path.Combine(s, subFolder);
            return s;
        }

        /// <summary>
        /// Builds the full path of the log file from a base word and the current local time to the
        /// second. The result is "&lt;base&gt; &lt;stamp&gt;.txt" inside the log folder, where the
        /// stamp is year, month, day, hour, minute and second joined by underscores. Two starts
        /// within the same second produce the same name.
        /// </summary>
        private static String GetUnusedFileName(String stringBase)
        {
            String s = GetLogDirectory();
            DateTime datetime = DateTime.Now;
            // The custom format yields digits and underscores only; the String.Format wrapper with
            // "{0}" returns that string unchanged.
            String stringDate = String.Format("{0}", datetime.ToString("yyyy_MM_dd_HH_mm_ss"));
            // Every character in Path.InvalidPathChars that occurs in the stamp is replaced with
            // '.'.
            foreach (char c in System.IO.Path.InvalidPathChars)
                stringDate = stringDate.Replace(c, '.');
            // ':' is handled separately because it is not among the characters in
            // Path.InvalidPathChars.
            stringDate = stringDate.Replace(":", ".");
            // A single space separates the base word from the stamp, and ".txt" is appended after
            // the stamp.
            String filename = String.Format("{0} {1}.txt", stringBase, stringDate);
            String fullname = System.IO.Path.Combine(s, filename);
            return fullname;
        }

        /// <summary>
        /// Returns the elapsed ticks since the log was opened as a plain decimal string. For
        /// example, 25,000,000 ticks after startup gives "25000000", which is 2.5 seconds. It is
        /// only reached through Log when logging is enabled.
        /// </summary>
        private static String GetTimeString()
        {
            long delta = DateTime.Now.Ticks - tickCount;
            return delta.ToString();

        }

        private static void Record(String p)
        {
        }
        /// <summary>
        /// Public entry point that writes one line. Other code may call it directly, and it is safe
        /// to call when logging is off because the flag is checked before log is used.
        /// </summary>
        public static void Log(String p)
        {
            if (!isLogEnabled)
                return; 
            // Line format is the tick delta, a tab, then the message. Because AutoFlush is set,
            // each call also reaches the file immediately.
            log.WriteLine("{0}\t{1}",GetTimeString(), p);
        }



        /// <summary>
        /// pVal is printed before the call, so the log holds the caller's input value. The level
        /// the driver wrote back is returned through ref but not logged.
        /// </summary>
        public static Boolean get_KKDResolutionLevel(Int32 driver_handle, uint ID, ref uint pVal)
        {
            Log("get_KKDResolutionLevel(driver_handle=" + driver_handle + "\tID=" + ID + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDResolutionLevel(" + driver_handle + "," + ID + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDResolutionLevel(driver_handle, ID, ref pVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Setter counterpart of get_KKDResolutionLevel: newVal is passed by value, and the log
        /// shows exactly what was sent.
        /// </summary>
        public static Boolean put_KKDResolutionLevel(Int32 driver_handle, uint ID, uint newVal)
        {
            Log("put_KKDResolutionLevel(driver_handle=" + driver_handle + "\tID=" + ID + "\tnewVal=" + newVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDResolutionLevel(" + driver_handle + "," + ID + "," + newVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDResolutionLevel(driver_handle, ID, newVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Forwards only the handle and device id; the bool result tells the caller whether the
        /// driver accepted the request.
        /// </summary>
        public static Boolean KKDSaveProfileSetting(Int32 driver_handle, uint ID)
        {
            Log("KKDSaveProfileSetting(driver_handle=" + driver_handle + "\tID=" + ID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.KKDSaveProfileSetting(" + driver_handle + "," + ID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.KKDSaveProfileSetting(driver_handle, ID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Index picks which item to read; all four arguments are logged, with pVal at its pre-call
        /// value.
        /// </summary>
        public static Boolean get_DiabloLedPulsationSpeed(Int32 driver_handle, uint ID, uint Index, ref uint pVal)
        {
            Log("get_DiabloLedPulsationSpeed(driver_handle=" + driver_handle + "\tID=" + ID + "\tIndex=" + Index + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_DiabloLedPulsationSpeed(" + driver_handle + "," + ID + "," + Index + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_DiabloLedPulsationSpeed(driver_handle, ID, Index, ref pVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Same arguments as the getter, but the value is sent by value, so the logged newVal
        /// matches what the driver receives.
        /// </summary>
        public static Boolean put_DiabloLedPulsationSpeed(Int32 driver_handle, uint ID, uint Index, uint newVal)
        {
            Log("put_DiabloLedPulsationSpeed(driver_handle=" + driver_handle + "\tID=" + ID + "\tIndex=" + Index + "\tnewVal=" + newVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(" + driver_handle + "," + ID + "," + Index + "," + newVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_DiabloLedPulsationSpeed(driver_handle, ID, Index, newVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the handle and device id; the log line and result follow the usual pattern.
        /// </summary>
        public static Boolean DiabloSaveClickTrackingCount(Int32 driver_handle, uint ID)
        {
            Log("DiabloSaveClickTrackingCount(driver_handle=" + driver_handle + "\tID=" + ID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloSaveClickTrackingCount(" + driver_handle + "," + ID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloSaveClickTrackingCount(driver_handle, ID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The distance the driver writes back through pVal is returned to the caller but not
        /// logged.
        /// </summary>
        public static Boolean get_DiabloMouseLiftoffDistance(Int32 driver_handle, uint ID, ref uint pVal)
        {
            Log("get_DiabloMouseLiftoffDistance(driver_handle=" + driver_handle + "\tID=" + ID + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_DiabloMouseLiftoffDistance(" + driver_handle + "," + ID + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_DiabloMouseLiftoffDistance(driver_handle, ID, ref pVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// newVal is logged before the call, so a failed call still leaves the attempted value in
        /// the log.
        /// </summary>
        public static Boolean put_DiabloMouseLiftoffDistance(Int32 driver_handle, uint ID, uint newVal)
        {
            Log("put_DiabloMouseLiftoffDistance(driver_handle=" + driver_handle + "\tID=" + ID + "\tnewVal=" + newVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_DiabloMouseLiftoffDistance(" + driver_handle + "," + ID + "," + newVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_DiabloMouseLiftoffDistance(driver_handle, ID, newVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Unlike most device calls, this one takes no device id: the button index, function id and
        /// two key codes go straight to the driver with the handle.
        /// </summary>
        public static Boolean DiabloMapButton(Int32 driver_handle, uint ButtonIndex, uint FunctionID, uint KeyCode1, uint KeyCode2)
        {
            Log("DiabloMapButton(driver_handle=" + driver_handle + "\tButtonIndex=" + ButtonIndex + "\tFunctionID=" + FunctionID + "\tKeyCode1=" + KeyCode1 + "\tKeyCode2=" + KeyCode2 + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloMapButton(" + driver_handle + "," + ButtonIndex + "," + FunctionID + "," + KeyCode1 + "," + KeyCode2 + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloMapButton(driver_handle, ButtonIndex, FunctionID, KeyCode1, KeyCode2);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the driver handle; the result is logged and returned unchanged.
        /// </summary>
        public static Boolean DiabloClearMappingTable(Int32 driver_handle)
        {
            Log("DiabloClearMappingTable(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloClearMappingTable(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloClearMappingTable(driver_handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes a device id in addition to the handle, unlike DiabloMapButton and
        /// DiabloClearMappingTable.
        /// </summary>
        public static Boolean DiabloWriteMappingTable(Int32 driver_handle, uint ID)
        {
            Log("DiabloWriteMappingTable(driver_handle=" + driver_handle + "\tID=" + ID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloWriteMappingTable(" + driver_handle + "," + ID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloWriteMappingTable(driver_handle, ID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// One of two overloads with this name. The compiler picks this one for an IntPtr argument
        /// and the long overload below for a long, so the argument's type at the call site decides
        /// which NoLog method runs. IntPtr prints as its numeric value.
        /// </summary>
        public static void ReleaseD3HeadsetDriver(IntPtr addr)
        {
            Log("ReleaseD3HeadsetDriver(addr=" + addr + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ReleaseD3HeadsetDriver(" + addr + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ReleaseD3HeadsetDriver(addr);

        }

        /// <summary>
        /// Uses the Int64 handle of the D3H family; the bool result is logged and returned.
        /// </summary>
        public static Boolean D3HOpen(Int64 driver_handle)
        {
            Log("D3HOpen(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HOpen(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HOpen(driver_handle);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Returns nothing, so only the call line is written and no "rez=" line follows.
        /// </summary>
        public static void D3HClose(Int64 driver_handle)
        {
            Log("D3HClose(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HClose(" + driver_handle + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HClose(driver_handle);

        }

        /// <summary>
        /// Delay and DutyCyclePercent are passed through unchecked; any range limits belong to the
        /// driver.
        /// </summary>
        public static Boolean D3HSetLedBlinkingDelay(Int64 driver_handle, uint ID, uint Delay, uint DutyCyclePercent)
        {
            Log("D3HSetLedBlinkingDelay(driver_handle=" + driver_handle + "\tID=" + ID + "\tDelay=" + Delay + "\tDutyCyclePercent=" + DutyCyclePercent + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedBlinkingDelay(" + driver_handle + "," + ID + "," + Delay + "," + DutyCyclePercent + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedBlinkingDelay(driver_handle, ID, Delay, DutyCyclePercent);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The three colour parts are separate uint values, logged and forwarded in red, green,
        /// blue order.
        /// </summary>
        public static Boolean D3HSetLedColor(Int64 driver_handle, uint Red, uint Green, uint Blue)
        {
            Log("D3HSetLedColor(driver_handle=" + driver_handle + "\tRed=" + Red + "\tGreen=" + Green + "\tBlue=" + Blue + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedColor(" + driver_handle + "," + Red + "," + Green + "," + Blue + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedColor(driver_handle, Red, Green, Blue);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// IsShowAudio is forwarded as is and prints as True or False.
        /// </summary>
        public static Boolean D3HSetLedMode(Int64 driver_handle, Boolean IsShowAudio)
        {
            Log("D3HSetLedMode(driver_handle=" + driver_handle + "\tIsShowAudio=" + IsShowAudio + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedMode(" + driver_handle + "," + IsShowAudio + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedMode(driver_handle, IsShowAudio);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the handle; the log shows the call and its result.
        /// </summary>
        public static Boolean D3HSendEqualizerToDevice(Int64 driver_handle)
        {
            Log("D3HSendEqualizerToDevice(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSendEqualizerToDevice(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSendEqualizerToDevice(driver_handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Mode is an enum and is logged through its ToString, so a value with no named member
        /// prints as its number.
        /// </summary>
        public static Boolean KKDSetMode(Int32 driver_handle, uint ID, KKDModes Mode)
        {
            Log("KKDSetMode(driver_handle=" + driver_handle + "\tID=" + ID + "\tMode=" + Mode + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.KKDSetMode(" + driver_handle + "," + ID + "," + Mode + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.KKDSetMode(driver_handle, ID, Mode);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Power is the only signed value here, so negative values pass through unchanged and print
        /// with a minus sign.
        /// </summary>
        public static Boolean D3HSetEqualizer(Int64 driver_handle, uint BandIndex, uint Frequency, Int32 Power)
        {
            Log("D3HSetEqualizer(driver_handle=" + driver_handle + "\tBandIndex=" + BandIndex + "\tFrequency=" + Frequency + "\tPower=" + Power + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetEqualizer(" + driver_handle + "," + BandIndex + "," + Frequency + "," + Power + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetEqualizer(driver_handle, BandIndex, Frequency, Power);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Takes only the handle; the log shows the call and its result.
        /// </summary>
        public static Boolean D3HResetEqualizer(Int64 driver_handle)
        {
            Log("D3HResetEqualizer(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HResetEqualizer(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HResetEqualizer(driver_handle);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// The delegate prints as its type name, not as a method name. This class passes it on
        /// without keeping its own reference.
        /// </summary>
        public static void D3HSetConnectCallback(Int64 driver_handle, DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HeasetConnectCallbackFnc fnc)
        {
            Log("D3HSetConnectCallback(driver_handle=" + driver_handle + "\tfnc=" + fnc + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetConnectCallback(" + driver_handle + "," + fnc + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetConnectCallback(driver_handle, fnc);
        }

        /// <summary>
        /// FadeMode prints by enum name; the result is logged and returned.
        /// </summary>
        public static Boolean D3HSetLedFadeMode(Int64 driver_handle, FadeModes FadeMode)
        {
            Log("D3HSetLedFadeMode(driver_handle=" + driver_handle + "\tFadeMode=" + FadeMode + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedFadeMode(" + driver_handle + "," + FadeMode + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.D3HSetLedFadeMode(driver_handle, FadeMode);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// driver_handle is logged before the call, so the log shows the caller's initial value,
        /// not the handle the driver writes back. No line records the new handle.
        /// </summary>
        public static void CreateD3HeadsetDriver(ref long driver_handle)
        {
            Log("CreateD3HeadsetDriver(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.CreateD3HeadsetDriver(ref " + driver_handle + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.CreateD3HeadsetDriver(ref driver_handle);

        }

        /// <summary>
        /// The long overload, chosen for a long argument such as the handle filled in by
        /// CreateD3HeadsetDriver.
        /// </summary>
        public static void ReleaseD3HeadsetDriver(long driver_handle)
        {
            Log("ReleaseD3HeadsetDriver(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ReleaseD3HeadsetDriver(" + driver_handle + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ReleaseD3HeadsetDriver(driver_handle);

        }

        /// <summary>
        /// MoveValue is signed, so movement in either direction along MoveAxis is forwarded
        /// unchanged.
        /// </summary>
        public static Boolean ActionListAddMouseMovment(Int32 driver_handle, uint MoveAxis, Int32 MoveValue, Boolean LinkWithNext)
        {
            Log("ActionListAddMouseMovment(driver_handle=" + driver_handle + "\tMoveAxis=" + MoveAxis + "\tMoveValue=" + MoveValue + "\tLinkWithNext=" + LinkWithNext + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddMouseMovment(" + driver_handle + "," + MoveAxis + "," + MoveValue + "," + LinkWithNext + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddMouseMovment(driver_handle, MoveAxis, MoveValue, LinkWithNext);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Seven arguments are logged in the order they are passed, with tabs between them.
        /// </summary>
        public static Boolean SetDeviceEntry(Int32 driver_handle, uint ID, uint Layer, uint UsagePage, uint UsageID, Boolean IsPress, uint Handle)
        {
            Log("SetDeviceEntry(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tIsPress=" + IsPress + "\tHandle=" + Handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntry(" + driver_handle + "," + ID + "," + Layer + "," + UsagePage + "," + UsageID + "," + IsPress + "," + Handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntry(driver_handle, ID, Layer, UsagePage, UsageID, IsPress, Handle);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Logs both the source key (UsagePage, UsageID, IsPress) and the target key, nine values
        /// in all, before forwarding them in the same order.
        /// </summary>
        public static Boolean SetDeviceEntryDirect(Int32 driver_handle, uint ID, uint Layer, uint UsagePage, uint UsageID, Boolean IsPress, uint TargetUsagePage, uint TargetUsageID, Boolean TargetIsPress)
        {
            Log("SetDeviceEntryDirect(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tIsPress=" + IsPress + "\tTargetUsagePage=" + TargetUsagePage + "\tTargetUsageID=" + TargetUsageID + "\tTargetIsPress=" + TargetIsPress + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntryDirect(" + driver_handle + "," + ID + "," + Layer + "," + UsagePage + "," + UsageID + "," + IsPress + "," + TargetUsagePage + "," + TargetUsageID + "," + TargetIsPress + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntryDirect(driver_handle, ID, Layer, UsagePage, UsageID, IsPress, TargetUsagePage, TargetUsageID, TargetIsPress);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// TargetLayer follows the same source key fields as SetDeviceEntry; all values are logged
        /// in order.
        /// </summary>
        public static Boolean SetDeviceEntrySetLayer(Int32 driver_handle, uint ID, uint Layer, uint UsagePage, uint UsageID, Boolean IsPress, uint TargetLayer)
        {
            Log("SetDeviceEntrySetLayer(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tIsPress=" + IsPress + "\tTargetLayer=" + TargetLayer + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntrySetLayer(" + driver_handle + "," + ID + "," + Layer + "," + UsagePage + "," + UsageID + "," + IsPress + "," + TargetLayer + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntrySetLayer(driver_handle, ID, Layer, UsagePage, UsageID, IsPress, TargetLayer);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The two LED values are uint and print in decimal in the log.
        /// </summary>
        public static Boolean SetDeviceEntrySetLayerWithLed(Int32 driver_handle, uint ID, uint Layer, uint UsagePage, uint UsageID, Boolean IsPress, uint TargetLayer, uint LedBitmapOn, uint LedBitmapOff)
        {
            Log("SetDeviceEntrySetLayerWithLed(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tIsPress=" + IsPress + "\tTargetLayer=" + TargetLayer + "\tLedBitmapOn=" + LedBitmapOn + "\tLedBitmapOff=" + LedBitmapOff + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntrySetLayerWithLed(" + driver_handle + "," + ID + "," + Layer + "," + UsagePage + "," + UsageID + "," + IsPress + "," + TargetLayer + "," + LedBitmapOn + "," + LedBitmapOff + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeviceEntrySetLayerWithLed(driver_handle, ID, Layer, UsagePage, UsageID, IsPress, TargetLayer, LedBitmapOn, LedBitmapOff);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes the same key fields as SetDeviceEntry, without any target values.
        /// </summary>
        public static Boolean ClearDeviceEntry(Int32 driver_handle, uint ID, uint Layer, uint UsagePage, uint UsageID, Boolean IsPress)
        {
            Log("ClearDeviceEntry(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tIsPress=" + IsPress + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ClearDeviceEntry(" + driver_handle + "," + ID + "," + Layer + "," + UsagePage + "," + UsageID + "," + IsPress + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ClearDeviceEntry(driver_handle, ID, Layer, UsagePage, UsageID, IsPress);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// IsRecordMode is forwarded as is; the log shows True or False.
        /// </summary>
        public static Boolean SetRecordMode(Int32 driver_handle, uint ID, Boolean IsRecordMode)
        {
            Log("SetRecordMode(driver_handle=" + driver_handle + "\tID=" + ID + "\tIsRecordMode=" + IsRecordMode + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetRecordMode(" + driver_handle + "," + ID + "," + IsRecordMode + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetRecordMode(driver_handle, ID, IsRecordMode);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The bool IsOn is logged and forwarded as is.
        /// </summary>
        public static Boolean SetMesureMode(Int32 driver_handle, uint ID, Boolean IsOn)
        {
            Log("SetMesureMode(driver_handle=" + driver_handle + "\tID=" + ID + "\tIsOn=" + IsOn + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetMesureMode(" + driver_handle + "," + ID + "," + IsOn + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetMesureMode(driver_handle, ID, IsOn);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Layer is printed before the call, so the log holds the caller's value, not the layer the
        /// driver returns through ref.
        /// </summary>
        public static Boolean GetCurrentLayer(Int32 driver_handle, uint ID, ref uint Layer)
        {
            Log("GetCurrentLayer(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetCurrentLayer(" + driver_handle + "," + ID + ",ref " + Layer + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetCurrentLayer(driver_handle, ID, ref Layer);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Setter counterpart of GetCurrentLayer, with Layer passed by value.
        /// </summary>
        public static Boolean SetCurrentLayer(Int32 driver_handle, uint ID, uint Layer)
        {
            Log("SetCurrentLayer(driver_handle=" + driver_handle + "\tID=" + ID + "\tLayer=" + Layer + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetCurrentLayer(" + driver_handle + "," + ID + "," + Layer + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetCurrentLayer(driver_handle, ID, Layer);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// The delegate is logged by its type name and handed on without being stored here.
        /// </summary>
        public static void SetRecordKeyCallbackFnc(Int32 driver_handle, DraneFen.NoLog.BelneNorLinkMacNativeWrapper.RecordKeyCallbackFnc fnc)
        {
            Log("SetRecordKeyCallbackFnc(driver_handle=" + driver_handle + "\tfnc=" + fnc + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetRecordKeyCallbackFnc(" + driver_handle + "," + fnc + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetRecordKeyCallbackFnc(driver_handle, fnc);
        }
        /// <summary>
        /// Same handling as SetRecordKeyCallbackFnc, with the delegate type from NoLog.
        /// </summary>
        public static void SetMesureKeyCallbackFnc(Int32 driver_handle, DraneFen.NoLog.BelneNorLinkMacNativeWrapper.MesureKeyCallbackFnc fnc)
        {
            Log("SetMesureKeyCallbackFnc(driver_handle=" + driver_handle + "\tfnc=" + fnc + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetMesureKeyCallbackFnc(" + driver_handle + "," + fnc + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetMesureKeyCallbackFnc(driver_handle, fnc);
        }
        /// <summary>
        /// Same handling as the other callback setters; returns nothing, so no result line is
        /// written.
        /// </summary>
        public static void SetActionEventCallbackFnc(Int32 driver_handle, DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionEventCallbackFnc fnc)
        {
            Log("SetActionEventCallbackFnc(driver_handle=" + driver_handle + "\tfnc=" + fnc + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetActionEventCallbackFnc(" + driver_handle + "," + fnc + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetActionEventCallbackFnc(driver_handle, fnc);
        }

        /// <summary>
        /// RootDeviceID is a ulong filled through ref; only its pre-call value appears in the log.
        /// </summary>
        public static Boolean GetRootDeviceID(Int32 driver_handle, uint ID, ref ulong RootDeviceID)
        {
            Log("GetRootDeviceID(driver_handle=" + driver_handle + "\tID=" + ID + "\tRootDeviceID=" + RootDeviceID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetRootDeviceID(" + driver_handle + "," + ID + ",ref " + RootDeviceID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetRootDeviceID(driver_handle, ID, ref RootDeviceID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Looks up by indexPosition rather than by device id; type is logged at its input value.
        /// </summary>
        public static Boolean GetHIDDeviceType(Int32 driver_handle, uint indexPosition, ref uint type)
        {
            Log("GetHIDDeviceType(driver_handle=" + driver_handle + "\tindexPosition=" + indexPosition + "\ttype=" + type + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceType(" + driver_handle + "," + indexPosition + ",ref " + type + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceType(driver_handle, indexPosition, ref type);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// All nine ref values are logged before the call, so the log shows what the caller passed.
        /// The parameters the driver fills in are returned through ref but not logged.
        /// </summary>
        public static Boolean DiabloGetDeviceParameters(Int32 driver_handle, uint ID, ref uint PoolingRate, ref uint CurrentResolution, ref uint ResolutionLevel1, ref uint ResolutionLevel2, ref uint Led1PulsationMode, ref uint Led1Brightness, ref uint LiftDistance, ref uint LeftClickCount, ref uint RightClickCount)
        {
            Log("DiabloGetDeviceParameters(driver_handle=" + driver_handle + "\tID=" + ID + "\tPoolingRate=" + PoolingRate + "\tCurrentResolution=" + CurrentResolution + "\tResolutionLevel1=" + ResolutionLevel1 + "\tResolutionLevel2=" + ResolutionLevel2 + "\tLed1PulsationMode=" + Led1PulsationMode + "\tLed1Brightness=" + Led1Brightness + "\tLiftDistance=" + LiftDistance + "\tLeftClickCount=" + LeftClickCount + "\tRightClickCount=" + RightClickCount + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloGetDeviceParameters(" + driver_handle + "," + ID + ",ref " + PoolingRate + ",ref " + CurrentResolution + ",ref " + ResolutionLevel1 + ",ref " + ResolutionLevel2 + ",ref " + Led1PulsationMode + ",ref " + Led1Brightness + ",ref " + LiftDistance + ",ref " + LeftClickCount + ",ref " + RightClickCount + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.DiabloGetDeviceParameters(driver_handle, ID, ref PoolingRate, ref CurrentResolution, ref ResolutionLevel1, ref ResolutionLevel2, ref Led1PulsationMode, ref Led1Brightness, ref LiftDistance, ref LeftClickCount, ref RightClickCount);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Forwards only the handle and device id; the result is logged and returned.
        /// </summary>
        public static Boolean KKDResetDevice(Int32 driver_handle, uint ID)
        {
            Log("KKDResetDevice(driver_handle=" + driver_handle + "\tID=" + ID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.KKDResetDevice(" + driver_handle + "," + ID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.KKDResetDevice(driver_handle, ID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The driver reports a USB error code through ref. This wrapper keeps that code in a
        /// local, logs it and discards it, so callers get only the bool.
        /// </summary>
        public static Boolean ClearPipeStall(Int32 driver_handle, uint ID)
        {
            // The local starts at 0 so the ref argument holds a defined value before the driver
            // writes it.
            UInt32 usbError = 0;
            Log("ClearPipeStall(driver_handle=" + driver_handle + "\tID=" + ID + ")");
            Record("ClearPipeStall(" + driver_handle + "," + ID + ",);");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ClearPipeStall(driver_handle, ID, ref usbError);
            Log("usbError=" + usbError);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The native method returns a USB error code in usbError. This wrapper keeps it local and
        /// only logs it; callers receive pVal alone.
        /// </summary>
        public static Boolean get_KKDFirmwareVersion2(Int32 driver_handle, uint ID, ref uint pVal)
        {
            // Starts at 0 so the ref argument has a defined value; the driver overwrites it.
            UInt32 usbError = 0;
            Log("get_KKDFirmwareVersion2(driver_handle=" + driver_handle + "\tID=" + ID + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDFirmwareVersion2(" + driver_handle + "," + ID + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDFirmwareVersion2(driver_handle, ID, ref pVal,ref usbError);
            // Logged after the call, so together with the line above the log holds both the input
            // and the output of pVal. The next line prints usbError under the label "pVal2".
            Log("pVal=" + pVal);
            Log("pVal2=" + usbError);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Unlike the other KKD getters, this one also logs pVal after the call, so the firmware
        /// version read from the device appears in the log.
        /// </summary>
        public static Boolean get_KKDFirmwareVersion(Int32 driver_handle, uint ID, ref uint pVal)
        {
            Log("get_KKDFirmwareVersion(driver_handle=" + driver_handle + "\tID=" + ID + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDFirmwareVersion(" + driver_handle + "," + ID + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDFirmwareVersion(driver_handle, ID, ref pVal);
            Log("pVal=" + pVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The model number is returned through pVal but not logged.
        /// </summary>
        public static Boolean get_KKDModelNumber(Int32 driver_handle, uint ID, ref uint pVal)
        {
            Log("get_KKDModelNumber(driver_handle=" + driver_handle + "\tID=" + ID + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDModelNumber(" + driver_handle + "," + ID + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDModelNumber(driver_handle, ID, ref pVal);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Level selects which stored resolution is read; the returned value is not logged.
        /// </summary>
        public static Boolean get_KKDMouseResolution(Int32 driver_handle, uint ID, uint Level, ref uint pVal)
        {
            Log("get_KKDMouseResolution(driver_handle=" + driver_handle + "\tID=" + ID + "\tLevel=" + Level + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDMouseResolution(" + driver_handle + "," + ID + "," + Level + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDMouseResolution(driver_handle, ID, Level, ref pVal);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Level and newVal together say which resolution to write and its value; both are logged
        /// before forwarding.
        /// </summary>
        public static Boolean put_KKDMouseResolution(Int32 driver_handle, uint ID, uint Level, uint newVal)
        {
            Log("put_KKDMouseResolution(driver_handle=" + driver_handle + "\tID=" + ID + "\tLevel=" + Level + "\tnewVal=" + newVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(" + driver_handle + "," + ID + "," + Level + "," + newVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDMouseResolution(driver_handle, ID, Level, newVal);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// The rate comes back through pVal; only its pre-call value is logged.
        /// </summary>
        public static Boolean get_KKDUsbPoolingRate(Int32 driver_handle, uint ID, ref uint pVal)
        {
            Log("get_KKDUsbPoolingRate(driver_handle=" + driver_handle + "\tID=" + ID + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDUsbPoolingRate(" + driver_handle + "," + ID + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDUsbPoolingRate(driver_handle, ID, ref pVal);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// newVal is sent by value, so the log shows the rate exactly as requested.
        /// </summary>
        public static Boolean put_KKDUsbPoolingRate(Int32 driver_handle, uint ID, uint newVal)
        {
            Log("put_KKDUsbPoolingRate(driver_handle=" + driver_handle + "\tID=" + ID + "\tnewVal=" + newVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDUsbPoolingRate(" + driver_handle + "," + ID + "," + newVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDUsbPoolingRate(driver_handle, ID, newVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Index selects the LED; its brightness comes back through pVal and is not logged.
        /// </summary>
        public static Boolean get_KKDLedBrightness(Int32 driver_handle, uint ID, uint Index, ref uint pVal)
        {
            Log("get_KKDLedBrightness(driver_handle=" + driver_handle + "\tID=" + ID + "\tIndex=" + Index + "\tpVal=" + pVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDLedBrightness(" + driver_handle + "," + ID + "," + Index + ",ref " + pVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.get_KKDLedBrightness(driver_handle, ID, Index, ref pVal);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// Index selects which LED's brightness newVal sets.
        /// </summary>
        public static Boolean put_KKDLedBrightness(Int32 driver_handle, uint ID, uint Index, uint newVal)
        {
            Log("put_KKDLedBrightness(driver_handle=" + driver_handle + "\tID=" + ID + "\tIndex=" + Index + "\tnewVal=" + newVal + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(" + driver_handle + "," + ID + "," + Index + "," + newVal + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.put_KKDLedBrightness(driver_handle, ID, Index, newVal);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// count is logged before the call, so the log shows the caller's value rather than the
        /// number of devices the driver found.
        /// </summary>
        public static Boolean EnumerateHIDDevices(Int32 param, ref Int32 count)
        {
            Log("EnumerateHIDDevices(param=" + param + "\tcount=" + count + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.EnumerateHIDDevices(" + param + ",ref " + count + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.EnumerateHIDDevices(param, ref count);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// deviceName is printed through ToString before the call, so the log shows its contents on
        /// entry, not the name the driver writes. bufSize is forwarded as given.
        /// </summary>
        public static Boolean GetHIDDeviceName(Int32 param, Int32 index, StringBuilder deviceName, Int32 bufSize)
        {
            Log("GetHIDDeviceName(param=" + param + "\tindex=" + index + "\tdeviceName=" + deviceName + "\tbufSize=" + bufSize + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceName(" + param + "," + index + "," + deviceName + "," + bufSize + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceName(param, index, deviceName, bufSize);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Unlike the driver calls above, the first argument here is named handle; the ID the
        /// driver returns through ref is not logged.
        /// </summary>
        public static Boolean GetHIDDeviceID(Int32 handle, Int32 index, ref uint ID)
        {
            Log("GetHIDDeviceID(handle=" + handle + "\tindex=" + index + "\tID=" + ID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceID(" + handle + "," + index + ",ref " + ID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHIDDeviceID(handle, index, ref ID);
            Log("rez=" + result);
            return result;
        }


        /// <summary>
        /// func is printed as its delegate type name and then handed to NoLog.
        /// </summary>
        public static void CallMe(DraneFen.NoLog.BelneNorLinkMacNativeWrapper.NotifyFunc func)
        {
            Log("CallMe(func=" + func + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.CallMe(" + func + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.CallMe(func);
        }

        

        /// <summary>
        /// addr is passed by ref; the log shows only the value before the call, not the handle the
        /// driver creates.
        /// </summary>
        public static void CreateDriver(ref Int32 addr)
        {
            Log("CreateDriver(addr=" + addr + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.CreateDriver(ref " + addr + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.CreateDriver(ref addr);
        }

        /// <summary>
        /// Takes the handle by value and returns nothing, so only the call line is logged.
        /// </summary>
        public static void ReleaseDriver(Int32 addr)
        {
            Log("ReleaseDriver(addr=" + addr + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ReleaseDriver(" + addr + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ReleaseDriver(addr);
        }

        /// <summary>
        /// The bool result is logged and returned unchanged.
        /// </summary>
        public static Boolean Open(Int32 driver_handle)
        {
            Log("Open(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.Open(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.Open(driver_handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Same shape as EnumerateHIDDevices: count is logged at its input value.
        /// </summary>
        public static bool EnumerateDevices(Int32 param, ref Int32 count)
        {
            Log("EnumerateDevices(param=" + param + "\tcount=" + count + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.EnumerateDevices(" + param + ",ref " + count + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.EnumerateDevices(param, ref count);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Same shape as GetHIDDeviceName: the StringBuilder's contents are logged on entry, before
        /// the driver fills it.
        /// </summary>
        public static bool GetDeviceName(Int32 param, Int32 index, StringBuilder deviceName, Int32 bufSize)
        {
            Log("GetDeviceName(param=" + param + "\tindex=" + index + "\tdeviceName=" + deviceName + "\tbufSize=" + bufSize + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetDeviceName(" + param + "," + index + "," + deviceName + "," + bufSize + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetDeviceName(param, index, deviceName, bufSize);
            Log("rez=" + result);
            return result;
        }



        /// <summary>
        /// The ID written by the driver through ref is returned but not logged.
        /// </summary>
        public static Boolean GetDeviceID(Int32 handle, Int32 index, ref uint ID)
        {
            Log("GetDeviceID(handle=" + handle + "\tindex=" + index + "\tID=" + ID + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetDeviceID(" + handle + "," + index + ",ref " + ID + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetDeviceID(handle, index, ref ID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// hardID is logged twice: before the call with its contents on entry, and after the result
        /// line with the text the driver wrote into it.
        /// </summary>
        public static Boolean GetHardwareID(Int32 handle, uint ID, StringBuilder hardID, Int32 len)
        {
            Log("GetHardwareID(handle=" + handle + "\tID=" + ID + "\thardID=" + hardID + "\tlen=" + len + ")");

            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHardwareID(" + handle + "," + ID + "," + hardID + "," + len + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetHardwareID(handle, ID, hardID, len);
            Log("rez=" + result);
            // Written after "rez=", so the text read from the driver appears on the last line for
            // this call.
            Log("hardID=" + hardID);
            return result;
        }

        /// <summary>
        /// The callback is logged as its delegate type name and forwarded unchanged.
        /// </summary>
        public static void SetConnectCallbackFnc(
        Int32 handle,
        DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ConnectCallbackFnc fnc)
        {
            Log("SetConnectCallbackFnc(handle=" + handle + "\tfnc=" + fnc + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetConnectCallbackFnc(" + handle + "," + fnc + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetConnectCallbackFnc(
        handle,
        fnc);
        }

        /// <summary>
        /// Returns nothing, so only the call line appears in the log.
        /// </summary>
        public static void Close(Int32 driver_handle)
        {
            Log("Close(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.Close(" + driver_handle + ");");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.Close(driver_handle);
        }

        /// <summary>
        /// The ActionList methods that build a list take only the driver handle. A uint handle
        /// first appears as the ref output of ActionListClose, and ActionListDelete and
        /// ActionListExecute take one as input.
        /// </summary>
        public static Boolean ActionListCreate(Int32 driver_handle)
        {
            Log("ActionListCreate(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListCreate(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListCreate(driver_handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// UsagePage and UsageID are logged and forwarded together with LinkWithNext.
        /// </summary>
        public static Boolean ActionListAddPress(Int32 driver_handle, uint UsagePage, uint UsageID, Boolean LinkWithNext)
        {
            Log("ActionListAddPress(driver_handle=" + driver_handle + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tLinkWithNext=" + LinkWithNext + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddPress(" + driver_handle + "," + UsagePage + "," + UsageID + "," + LinkWithNext + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddPress(driver_handle, UsagePage, UsageID, LinkWithNext);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Same arguments as ActionListAddPress, forwarded to the release counterpart.
        /// </summary>
        public static Boolean ActionListAddRelease(Int32 driver_handle, uint UsagePage, uint UsageID, Boolean LinkWithNext)
        {
            Log("ActionListAddRelease(driver_handle=" + driver_handle + "\tUsagePage=" + UsagePage + "\tUsageID=" + UsageID + "\tLinkWithNext=" + LinkWithNext + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddRelease(" + driver_handle + "," + UsagePage + "," + UsageID + "," + LinkWithNext + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddRelease(driver_handle, UsagePage, UsageID, LinkWithNext);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Handle is logged at its input value; the handle the driver returns through ref is not
        /// logged.
        /// </summary>
        public static Boolean ActionListClose(Int32 driver_handle, ref uint Handle)
        {
            Log("ActionListClose(driver_handle=" + driver_handle + "\tHandle=" + Handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListClose(" + driver_handle + ",ref " + Handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListClose(driver_handle, ref Handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Handle is passed by value; the log shows exactly the handle being deleted.
        /// </summary>
        public static Boolean ActionListDelete(Int32 driver_handle, uint Handle)
        {
            Log("ActionListDelete(driver_handle=" + driver_handle + "\tHandle=" + Handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListDelete(" + driver_handle + "," + Handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListDelete(driver_handle, Handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Handle is passed by value and logged before the call, so the log ties each run to its
        /// handle.
        /// </summary>
        public static Boolean ActionListExecute(Int32 driver_handle, uint Handle)
        {
            Log("ActionListExecute(driver_handle=" + driver_handle + "\tHandle=" + Handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListExecute(" + driver_handle + "," + Handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListExecute(driver_handle,Handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Delay is forwarded as a uint, so it cannot be negative.
        /// </summary>
        public static Boolean ActionListAddDelay(Int32 driver_handle, uint Delay)
        {
            Log("ActionListAddDelay(driver_handle=" + driver_handle + "\tDelay=" + Delay + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddDelay(" + driver_handle + "," + Delay + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddDelay(driver_handle, Delay);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// EventCode and LinkWithNext are forwarded unchanged.
        /// </summary>
        public static Boolean ActionListAddEvent(Int32 driver_handle, uint EventCode, Boolean LinkWithNext)
        {
            Log("ActionListAddEvent(driver_handle=" + driver_handle + "\tEventCode=" + EventCode + "\tLinkWithNext=" + LinkWithNext + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddEvent(" + driver_handle + "," + EventCode + "," + LinkWithNext + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddEvent(driver_handle, EventCode, LinkWithNext);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the driver handle, like ActionListCreate and ActionListReset.
        /// </summary>
        public static Boolean ActionListAddRepeat(Int32 driver_handle)
        {
            Log("ActionListAddRepeat(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddRepeat(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddRepeat(driver_handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the driver handle; the result is logged and returned.
        /// </summary>
        public static Boolean ActionListAddStopRepeat(Int32 driver_handle)
        {
            Log("ActionListAddStopRepeat(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddStopRepeat(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddStopRepeat(driver_handle);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// SpecialID, ValueA and ValueB are forwarded as they stand; their meaning belongs to the
        /// driver.
        /// </summary>
        public static Boolean ActionListAddSpecial(Int32 driver_handle, uint SpecialID, uint ValueA, uint ValueB)
        {
            Log("ActionListAddSpecial(driver_handle=" + driver_handle + "\tSpecialID=" + SpecialID + "\tValueA=" + ValueA + "\tValueB=" + ValueB + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddSpecial(" + driver_handle + "," + SpecialID + "," + ValueA + "," + ValueB + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListAddSpecial(driver_handle, SpecialID, ValueA, ValueB);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the driver handle; the result is logged and returned.
        /// </summary>
        public static Boolean ActionListReset(Int32 driver_handle)
        {
            Log("ActionListReset(driver_handle=" + driver_handle + ")");
            Record("DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListReset(" + driver_handle + ");");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ActionListReset(driver_handle);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// From here on, the log lines join fields without tab separators, so a line reads like
        /// "driver_handle=5ID=2charggingMode=0batteryStatus=0". The two ref values are logged
        /// before the driver fills them.
        /// </summary>
        public static Boolean PollChargerStatus(Int32 driver_handle, uint ID, ref uint charggingMode, ref uint batteryStatus)
        {
            Log("PollChargerStatus(driver_handle=" + driver_handle + "ID=" + ID + "charggingMode=" + charggingMode + "batteryStatus=" + batteryStatus + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.PollChargerStatus(driver_handle, ID, ref charggingMode, ref batteryStatus);
            Log("rez=" + result);
            return result;
        }
        /// <summary>
        /// mode and status are logged at their input values; the driver's outputs reach the caller
        /// through ref only.
        /// </summary>
        public static Boolean PollRFStatus(Int32 driver_handle, uint ID, ref uint mode, ref uint status)
        {
            Log("PollRFStatus(driver_handle=" + driver_handle + "ID=" + ID + "mode=" + mode + "status=" + status + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.PollRFStatus(driver_handle, ID, ref mode, ref status);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// axe is an enum and prints by name. value and the three speeds are signed Int32 and pass
        /// through unchanged.
        /// </summary>
        public static Boolean SetJoystickEntryMouseMovement(Int32 driver_handle, uint ID, JoystickAxe axe, Int32 value, Int32 speedX, Int32 speedY, Int32 speedW)
        {
            Log("SetJoystickEntryMouseMovement(driver_handle=" + driver_handle + "ID=" + ID + "axe=" + axe  + "value=" + value + "speedX=" + speedX + "speedY=" + speedY + "speedW=" + speedW + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetJoystickEntryMouseMovement(driver_handle, ID, axe, value, speedX,speedY,speedW);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// x and y are signed, so negative coordinates pass through unchanged; usageId follows
        /// them.
        /// </summary>
        public static Boolean RegisterHotSpot(Int32 driver_handle, uint ID, ZaltaLia.JoystickIndex index, Int32 x, Int32 y, uint usageId )
        {
            Log("RegisterHotSpot(driver_handle=" + driver_handle + "ID=" + ID + "index=" + index  + "x=" + x + "y=" + y + "usageId=" + usageId + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.RegisterHotSpot(driver_handle, ID, index, x, y, usageId);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// The four edges are logged in the order left, top, bottom, right, the same order in which
        /// they are forwarded.
        /// </summary>
        public static Boolean SetDeadZone(Int32 driver_handle, uint ID, ZaltaLia.JoystickIndex index, Int32 left, Int32 top, Int32 bottom, Int32 right)
        {
            Log("SetDeadZone(driver_handle=" + driver_handle + "ID=" + ID + "index=" + index + "left=" + left + "top=" + top + "bottom=" + bottom + "right=" + right + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetDeadZone(driver_handle, ID, index, left, top, bottom, right);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Takes only the handle and device id; the result is logged and returned.
        /// </summary>
        public static Boolean ClearHotspots(Int32 driver_handle, uint ID)
        {
            Log("ClearHotspots(driver_handle=" + driver_handle + "ID=" + ID + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.ClearHotspots(driver_handle, ID);
            Log("rez=" + result);
            return result;
        }

        /// <summary>
        /// Only the handle is logged; the delegate is forwarded without appearing in the log.
        /// </summary>
        public static void SetMesureMouseCallbackFnc(Int32 driver_handle, DraneFen.NoLog.BelneNorLinkMacNativeWrapper.MesureMouseCallbackFnc fnc)
        {
            Log("SetMesureMouseCallbackFnc(driver_handle=" + driver_handle + ")");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetMesureMouseCallbackFnc(driver_handle, fnc);
        }
        /// <summary>
        /// Same handling as SetMesureMouseCallbackFnc: only the handle is logged.
        /// </summary>
        public static void SetMesureFreeCallbackFnc(Int32 driver_handle, DraneFen.NoLog.BelneNorLinkMacNativeWrapper.MesureFreeCallbackFnc fnc)
        {
            Log("SetMesureFreeCallbackFnc(driver_handle=" + driver_handle + ")");
            DraneFen.NoLog.BelneNorLinkMacNativeWrapper.SetMesureFreeCallbackFnc(driver_handle, fnc);
        }

        /// <summary>
        /// Only the handle is logged. ID and the version text the driver writes into the
        /// StringBuilder are passed on or returned, but do not appear in the log.
        /// </summary>
        public static Boolean GetFreeControllerFirmwareVersion(Int32 driver_handle, uint ID, StringBuilder version)
        {
            Log("GetFreeControllerFirmwareVersion(driver_handle=" + driver_handle + ")");
            var result = DraneFen.NoLog.BelneNorLinkMacNativeWrapper.GetFreeControllerFirmwareVersion(driver_handle, ID, version);
            Log("rez=" + result);
            return result;
        }
    }
}
