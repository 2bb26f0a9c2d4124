/*
 * Checks a remote update service for newer database item versions and writes the update into the
 * local database. A caller first supplies the local item list and database version through
 * SetCurrentVersions. NewUpdateAvailable downloads a JSON version list, compares it with that list
 * and keeps the newer remote list in static state. DownloadUpdate then fetches the version file
 * again and posts the local item ids to the update handler. It copies the downloaded payload to a
 * second file, splits it into three length-prefixed, checksummed blobs and stores them as devices,
 * profiles and master profiles, while progress and cancellation travel through the OnProgress
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Utilities;
using IxreRia.DBUtils;
using System.Runtime.Serialization.Json;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace IxreRia.DownloaderDB
{
    public class DBUpdateClient
    {
        /// <summary>
        /// Gets a progress value, which callers compute as work done divided by total work, and the
        /// current stage. DownloadUpdateForIDS stops and returns false when the callback returns
        /// false; the other callers discard its result.
        /// </summary>
        public delegate Boolean OnProgress(Double progress, Operations operationID);

        public enum Operations
        {
            Download,
            Extract,
            ApplyUpdate,
            Reading,
            Writing
        }

        /// <summary>
        /// Base URL for the update service; the handler and version-list names below are appended
        /// to it by CombineUrl or string.Format.
        /// </summary>
        private const string address = "http://updates.example/DBUpdates/";
        private const string updaterWebService = "DBHandler.ashx";
        private const string versionsFileName = "GetVersions.ashx";

        /// <summary>
        /// ReadUpdate expects this value as the first little-endian int32 of the payload and
        /// rejects any other.
        /// </summary>
        private const int headerSignature = 0x123;
        /// <summary>
        /// Payload format version, read as the second int32; any other value makes ReadUpdate fail.
        /// </summary>
        private const int versionCurrent = 1;

        // list with items
        private static List<ItemVersion> currentVersions = new List<ItemVersion>();
        /// <summary>
        /// Stays -1 until SetCurrentVersions runs, and is sent as the version field of every update
        /// request.
        /// </summary>
        private static int currentDbVersion = -1;
        /// <summary>
        /// Null until NewUpdateAvailable finds a newer item. Once it is set, automatic checks
        /// return false without comparing again.
        /// </summary>
        private static List<ItemVersion> lastUpdateChecked = null;

        /// <summary>
        /// Stores the caller's list by reference. It must run before any check, because the default
        /// empty list makes every remote item count as new.
        /// </summary>
        public static void SetCurrentVersions(List<ItemVersion> versions, int dbVersion)
        {
            currentVersions = versions;
            currentDbVersion = dbVersion;
        }

        /// <summary>
        /// Downloads into a new random temp path and returns the parsed metadata, or null when the
        /// download or parse fails.
        /// </summary>
        public static DBMetadata GetLatestUpdateVersions()
        {
            string fn = GetTempFile();
            return DownloadVersionFile(fn);
        }

        /// <summary>
        /// Any exception, whether network, file or JSON, is turned into a null result, so callers
        /// can only tell success from failure.
        /// </summary>
        private static DBMetadata DownloadVersionFile(string versionFile)
        {
            try
            {
                // download version file into the temporary folder
                WebClient webClient = new WebClient();

                string fullFileName = CombineUrl(address, versionsFileName);

                // create anti-caching file name
                fullFileName = fullFileName + "?a=" + new Random().Next().ToString();

                webClient.DownloadFile(fullFileName, versionFile);

                return ParseVersionFile(versionFile);
            }
            catch (Exception ex)
            {
                // missing file / no response / invalid characters
                return null; 
            }
        }


        /// <summary>
        /// The StreamReader detects the text encoding from a byte-order mark. The decoded text is
        /// then re-encoded as UTF-16 little-endian, which the JSON serializer reads. The "as" cast
        /// yields null if the result is not a DBMetadata.
        /// </summary>
        private static DBMetadata ParseVersionFile(string versionFile)
        {
            StreamReader stream = new StreamReader(new FileStream(versionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), true);
            string data = stream.ReadToEnd();

            MemoryStream st = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(data));

            var ser = new DataContractJsonSerializer(typeof(DBMetadata));
            DBMetadata info = ser.ReadObject(st) as DBMetadata;
            st.Close();
            return info;
        }

        /// <summary>
        /// Adds a slash only when one is missing, so "a" and "a/" combined with "b" both give
        /// "a/b".
        /// </summary>
        private static string CombineUrl(string address, string versionsFileName)
        {
            if (!address.EndsWith("/"))
            {
                address += "/";
            }

            return address + versionsFileName;
        }

        public static void Reboot()
        {
            BLManager.BLManager.Reboot();
        }

        /// <summary>
        /// Returns null when the version list cannot be fetched or the comparison throws. It
        /// returns false for an automatic check after an earlier hit, or when nothing is newer, and
        /// true when something is newer. The version file is downloaded even when the cached-hit
        /// rule then returns false.
        /// </summary>
        public static bool? NewUpdateAvailable(bool manual)
        {
            // download version file
            // and test

            DBMetadata latestVersion = GetLatestUpdateVersions();

            if (latestVersion == null)
            {
                return null;
            }

            // Manual checks skip this shortcut and always compare against the freshly downloaded
            // list.
            if (!manual && lastUpdateChecked != null)
            {
                return false;
            }

            try
            {
                if (HasNewVersions(latestVersion.Items, currentVersions))
                {
                    // Caching the remote list here is what DownloadUpdate and MakeUdateIdsList
                    // later read.
                    lastUpdateChecked = latestVersion.Items;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return null;
            }

            return false;
        }

        /// <summary>
        /// Stops at the first remote item that needs an update; an empty remote list gives false.
        /// </summary>
        public static bool HasNewVersions(List<ItemVersion> latest, List<ItemVersion> local)
        {
            foreach (ItemVersion latestItem in latest)
            {
                if (NeedsUpdate(latestItem, local))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every local entry with the same id. A matching entry with an equal or higher
        /// version returns false, and a matching id with a different item type throws. With no
        /// match, or only lower local versions, it returns true. For example, remote id 5 version 3
        /// against local id 5 version 2 falls through to true, while local version 3 gives false.
        /// </summary>
        private static bool NeedsUpdate(ItemVersion latestItem, List<ItemVersion> localItems)
        {
            foreach (ItemVersion local in localItems)
            {
                if (latestItem.Id == local.Id)
                {
                    // here the items are the same
                    if (latestItem.Item != local.Item)
                    {
                        throw new Exception("Error in database");
                    }
                    if (latestItem.Version <= local.Version)
                    {
                        return false;
                    }
                }
            }

            return true; // new item or update needed
        }

        /// <summary>
        /// GetRandomFileName only builds a name; the file itself is created later by
        /// WebClient.DownloadFile.
        /// </summary>
        public static string GetTempFile()
        {
            string tempFileName = Path.GetRandomFileName();
            return Path.Combine(Path.GetTempPath(), tempFileName);
        }

        /// <summary>
        /// The directory is created here, so the version file, the downloaded payload and the
        /// extracted payload can all be written into it.
        /// </summary>
        public static string GetTempDirectory()
        {
            string tempFileName = Path.GetRandomFileName();
            tempFileName = Path.Combine(Path.GetTempPath(), tempFileName);
            Directory.CreateDirectory(tempFileName);
            return tempFileName;
        }

        /// <summary>
        /// Runs the steps in a fixed order: version file into a fresh temp directory, payload
        /// download and extraction, parsing, then database writes. It returns false at the first
        /// step that fails.
        /// </summary>
        public static bool DownloadUpdate(OnProgress onProgress)
        {
            string tempDir = GetTempDirectory();
            string versionFile = Path.Combine(tempDir, versionsFileName);
            var metadata = DownloadVersionFile(versionFile);

            if (metadata == null)
            {
                return false;
            }

            // Built from the local list alone; GetUpdateUids does not read the cached remote list.
            string updateUIDs = GetUpdateUids(currentVersions, lastUpdateChecked);

            if (!DownloadUpdateForIDS(onProgress, tempDir, updateUIDs))
            {
                return false;
            }

            onProgress(0, Operations.Reading);

            byte[] updateContentsDevices = null;
            byte[] updateContentsProfiles = null;
            byte[] updateContentsMasterProfiles = null;

            // Reads from the path where DownloadUpdateForIDS wrote its extracted file, because
            // both get it from GetExtractedFN.
            string updateFrom = GetExtractedFN(tempDir);
            if (!ReadUpdate(updateFrom, out updateContentsDevices, out updateContentsProfiles, out updateContentsMasterProfiles))
            {
                return false;
            }

            onProgress(0, Operations.Writing);

            string updateTo = GetCurrentDBFileName();

            if (!WriteUpdate(onProgress, updateTo, updateContentsDevices, updateContentsProfiles, updateContentsMasterProfiles))
            {
                return false;
            }

            return true;
        }

        private static string GetCurrentDBFileName()
        {
            return IxreRia.DBUtils.DBManager.getWritableDatabaseFileAuto();
        }

        /// <summary>
        /// The layout is int32 signature, int32 format version and int32 item count, then for each
        /// item an int32 length, the bytes and an int64 checksum, all little-endian as BinaryReader
        /// reads them. Any error is logged, the out arrays stay null and the method returns false.
        /// </summary>
        private static bool ReadUpdate(string updateFrom, out byte[] updateContentsDevices, out byte[] updateContentsProfiles, out byte[] updateContentsMasterProfiles)
        {
            updateContentsDevices = null;
            updateContentsProfiles = null;
            updateContentsMasterProfiles = null;

            try
            {
                byte[] buffer = File.ReadAllBytes(updateFrom);
                MemoryStream stream = new MemoryStream(buffer);

                List<byte[]> items = new List<byte[]>();

                using (BinaryReader input = new BinaryReader(stream))
                {
                    int headerSignature = input.ReadInt32();

                    if (headerSignature != DBUpdateClient.headerSignature)
                    {
                        throw new Exception("Invalid header. Transmission was corrupted.");
                    }

                    int versionCurrent = input.ReadInt32();
                    if (versionCurrent != DBUpdateClient.versionCurrent)
                    {
                        throw new Exception("Unsupported data format verson.");
                    }

                    int dataLength = input.ReadInt32();
                    for (int i = 0; i < dataLength; i++)
                    {
                        int currentLength = input.ReadInt32();

                        // ReadBytes returns fewer bytes at the end of the stream, so a truncated
                        // item is caught by the checksum read that follows, which throws
                        // EndOfStreamException.
                        byte[] currentRead = input.ReadBytes(currentLength);
                        long storedCRC = input.ReadInt64();

                        long computedCRC = ComputeCRC(currentRead);

                        if (storedCRC != computedCRC)
                        {
                            throw new Exception("CRC has error. Transmission was corrupted.");
                        }

                        items.Add(currentRead);
                    }
                }

                // Exactly three blobs are accepted, and their order fixes their meaning: devices,
                // profiles, master profiles.
                if (items.Count != 3)
                {
                    throw new Exception("Invalid data items count. Transmission was corrupted or server error.");
                }

                updateContentsDevices = items[0];
                updateContentsProfiles = items[1];
                updateContentsMasterProfiles = items[2];
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Feeds each byte as its low nibble and then its high nibble. Each step shifts the running
        /// value right by 4 and XORs in the product of the poly constant and the low 4 bits of
        /// (value XOR nibble). The result stays below 65536, and an empty array gives 0. For the
        /// single byte 0x01, the first step gives 4225 and the second gives 264 XOR 4225 = 4489.
        /// </summary>
        private static long ComputeCRC(byte[] val)
        {
            long crc = 0;

            const UInt32 poly = 4225;

            foreach (byte b in val)
            {
                UInt32 shifted = (UInt32)(crc >> 4);

                UInt32 nibble = (UInt32)((crc ^ b) & 0x0f);
                crc = (shifted ^ (nibble * poly));

                shifted = (UInt32)(crc >> 4);

                nibble = (UInt32)((crc ^ (b >> 4)) & 0x0f);
                crc = (shifted ^ (nibble * poly));
            }

            return crc;
        }
        
        /// <summary>
        /// Opens DBUtils on the target file and stores the three blobs in order. It stops at the
        /// first store that returns false, so earlier stores stay written.
        /// </summary>
        private static bool WriteUpdate(OnProgress onProgress, string toDatabaseFile,
            byte[] updateContentsDevices, byte[] updateContentsProfiles, byte[] updateContentsMasterProfiles)
        {
            DBUtils.DBUtils dBUtils = new DBUtils.DBUtils(toDatabaseFile);

            UpdateProgressBar(onProgress, 100, 10, Operations.Writing);
            if (!dBUtils.StoreDevices(toDatabaseFile, updateContentsDevices))
            {
                return false;
            }

            UpdateProgressBar(onProgress, 100, 40, Operations.Writing);
            if (!dBUtils.StoreProfiles(toDatabaseFile, updateContentsProfiles))
            {
                return false;
            }

            UpdateProgressBar(onProgress, 100, 60, Operations.Writing);
            if (!dBUtils.StoreMasterProfiles(toDatabaseFile, updateContentsMasterProfiles))
            {
                return false;
            }

            UpdateProgressBar(onProgress, 100, 100, Operations.Writing);

            return true;
        }

        /// <summary>
        /// Reports now divided by max, for example 40 of 100 as 0.4, and discards the callback's
        /// result.
        /// </summary>
        private static void UpdateProgressBar(OnProgress onProgress, int max, int now, Operations operations)
        {
            double d = (double) now / max;
            onProgress(d, Operations.Reading);
        }

        /// <summary>
        /// Posts the id list to the handler and saves the response as DBUpdate.compressed. It then
        /// copies that file to the extracted path and checks the callback at the Extract and
        /// ApplyUpdate stages. Exceptions are logged and turned into false.
        /// </summary>
        public static bool DownloadUpdateForIDS(OnProgress onProgress, string updateDir, string updateUIDs)
        {
            string remoteFilename = string.Format("{0}{1}", address, updaterWebService);

            string localFileNameCompress = "DBUpdate.compressed";

            string localFileName = Path.Combine(updateDir, localFileNameCompress);

            string decompressFile = GetExtractedFN(updateDir);

            try
            {
                if (!DownloadFile(onProgress, remoteFilename, updateUIDs, localFileName))
                {
                    return false;
                }

                if (!onProgress(0, Operations.Extract))
                {
                    return false;
                }

                ExtractFile(localFileName, decompressFile, onProgress);

                if (!onProgress(1, Operations.Extract))
                {
                    return false;
                }

                if (Thread.CurrentThread.IsAlive && !onProgress(0, Operations.ApplyUpdate))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// The single source of the extracted file's path, so the writer and ReadUpdate agree on
        /// it.
        /// </summary>
        private static string GetExtractedFN(string updateDir)
        {
            string fn = "DBUpdate.decompressed";
            string decompressFile = Path.Combine(updateDir, fn);
            return decompressFile;
        }

        /// <summary>
        /// Formats every local item. The second argument is not read.
        /// </summary>
        private static string GetUpdateUids(List<ItemVersion> currentVersions, List<ItemVersion> lastUpdateChecked)
        {
            return IdsToString(currentVersions);
        }

        /// <summary>
        /// Keeps the remote items that NeedsUpdate flags against the local list. It needs a
        /// non-null remote list, which exists only after NewUpdateAvailable has returned true, and
        /// it throws on an item type mismatch.
        /// </summary>
        public static List<ItemVersion> MakeUdateIdsList(List<ItemVersion> currentVersions, List<ItemVersion> lastUpdateChecked)
        {
            List<ItemVersion> needsUpdate = new List<ItemVersion>();
            foreach (ItemVersion latestItem in lastUpdateChecked)
            {
                if (NeedsUpdate(latestItem, currentVersions))
                {
                    needsUpdate.Add(latestItem);
                }
            }
        
            return needsUpdate;
        }

        /// <summary>
        /// Joins the items with commas, so two items give, for example, "D|3|7,P|4|2", and an empty
        /// list gives an empty string.
        /// </summary>
        public static string IdsToString(List<ItemVersion> needsUpdate)
        {
            string ids = String.Empty;

            foreach(var item in needsUpdate)
            {
                if (ids != string.Empty)
                {
                    ids += ",";
                }
                ids += FormatID(item);
            }

            return ids;
        }

        /// <summary>
        /// Maps the item type to D, P or M; any other type throws. The initial "D" is overwritten
        /// on every path that returns.
        /// </summary>
        private static string FormatID(ItemVersion item)
        {
            string itemType = "D";
            if (item.Item == ItemVersion.ItemType.Driver)
            {
                itemType = "D";
            }
            else if (item.Item == ItemVersion.ItemType.Profile)
            {
                itemType = "P";
            }
            else if (item.Item == ItemVersion.ItemType.MasterProfile)
            {
                itemType = "M";
            }
            else
            {
                throw new Exception("Unknow item type");
            }

            return String.Format("{0}|{1}|{2}", itemType, item.Id.ToString(), item.Version.ToString());
        }

        private static bool DownloadFile(OnProgress onProgress, string remoteFilename, string updateUIDs, string localFilename)
        {
            int totalSize = 0;
            Stream stream = null;
            Stream outStream = null;
            WebResponse response = null;
            int totalFileSize = -1;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(remoteFilename);

                string proxyString = null;
                // The request body takes the form version=<currentDbVersion>&ids=<id list>.
                string postData = String.Format("version={1}&ids={0}", updateUIDs, currentDbVersion);

                byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(postData);

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = dataBuffer.Length;

                httpWebRequest.Proxy = new WebProxy(proxyString, true);
                httpWebRequest.CookieContainer = new CookieContainer();

                Stream postStream = httpWebRequest.GetRequestStream();
                postStream.Write(dataBuffer, 0, dataBuffer.Length);
                postStream.Flush();
                postStream.Close();

                if (httpWebRequest != null)
                {
                    response = httpWebRequest.GetResponse();
                    if (response != null)
                    {
                        stream = response.GetResponseStream();

                        totalFileSize = (int) response.ContentLength;

                        outStream = File.Create(localFilename);

                        byte[] buffer = new byte[10240];

                        int size;
                        // Reads in 10 KB chunks until Read returns 0. Progress is reported before
                        // the chunk is counted, so each report reflects the bytes received before
                        // that chunk.
                        do
                        {
                            size = stream.Read(buffer, 0, buffer.Length);

                            outStream.Write(buffer, 0, size);
                            onProgress((double) totalSize / totalFileSize, Operations.Download);

                            totalSize += size;
                        }
                        while (size > 0);
                    }
                }
            }

            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                SystemOutput.WriteLine(ex.Message);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (outStream != null)
                {
                    outStream.Close();
                }
            }

            // Success means the byte count equals ContentLength. A response without a length
            // reports -1, and an exception before the response leaves 0 against -1, so both return
            // false. For example, 25,000 bytes with a matching length returns true.
            return totalSize == totalFileSize;
        }

        /// <summary>
        /// Copies the downloaded bytes unchanged into decompressFile, which ReadUpdate then parses
        /// as the payload.
        /// </summary>
        private static void ExtractFile(string localFileName, string decompressFile, OnProgress onProgress)
        {
            byte[] bytes = File.ReadAllBytes(localFileName);

            using (FileStream fsOut = File.Create(decompressFile))
            {
                fsOut.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Turns each byte into the character with the same code, trims spaces and parses an int,
        /// so the bytes of "  42" give 42. Non-digit text makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        private static int ExtractNr(byte[] buf)
        {
            char[] chars = ByteToChar(buf);
            string s = new string(chars);

            string trim = s.Trim(" ".ToCharArray());

            return Convert.ToInt32(trim);
        }

        /// <summary>
        /// Each byte value from 0 to 255 becomes the character with the same code, with no text
        /// decoding.
        /// </summary>
        private static char[] ByteToChar(byte[] buf)
        {
            char[] chars = new char[buf.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                chars[i] = (char) buf[i];
            }

            return chars;
        }

        /// <summary>
        /// Copies in 32 KB chunks and reports overall progress as (done + share of this entry read
        /// × entrySize) / totalSize. For example, with done 200, entrySize 300, totalSize 1000 and
        /// half the input read, it reports 0.35. Reading input.Length requires a stream that
        /// supports seeking.
        /// </summary>
        public static void CopyStream(Stream input, Stream output, OnProgress onProgress, long totalSize, long done, long entrySize)
        {
            byte[] data = new byte[32768];
            long fileSize = input.Length;

            long entryRead = 0;

            while (true)
            {
                int size = input.Read(data, 0, data.Length);
                if (size <= 0)
                {
                    break;
                }

                output.Write(data, 0, size);

                entryRead += size;

                double currentRead = done + ((double) entryRead / fileSize * entrySize);

                onProgress(currentRead / totalSize, Operations.Extract);
            }
        }

        /// <summary>
        /// The serializer writes UTF-8 bytes, and those bytes are turned into text with
        /// Encoding.Default.
        /// </summary>
        public static string Serialize(List<ItemVersion> versions)
        {
            var ser = new DataContractJsonSerializer(versions.GetType());
            MemoryStream msOut = new MemoryStream();
            ser.WriteObject(msOut, versions);
            string strOut = Encoding.Default.GetString(msOut.ToArray());

            return strOut;
        }
    }
}
