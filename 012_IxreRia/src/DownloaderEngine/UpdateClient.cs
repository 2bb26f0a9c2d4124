/*
 * Checks a remote server for a newer version number and offers helpers to download and unpack
 * update archives while reporting progress. GetLatestUpdateVersion downloads a small versions file
 * to a random temp path and reads its first line as dot-separated integers. NewUpdateAvailable
 * compares that result with the version given to SetCurrentVersion and records it in
 * lastUpdateChecked when it is newer. DownloadFile streams an HTTP response to disk, and
 * ExtractFile walks a zip archive into a folder; both report fractions through an OnProgress
 * callback tagged with an Operations value. Version state lives in static fields, so
 * SetCurrentVersion should run before a check, and download failures are logged rather than
 * thrown.
 */
using System;
using System.IO;
using System.Net;
using Utilities;

namespace IxreRia.DownloaderEngine
{
    public static class UpdateClient
    {
        /// <summary>
        /// Receives a fraction of work done and the stage reporting it; no caller in this class
        /// reads the returned Boolean.
        /// </summary>
        public delegate Boolean OnProgress(Double progress, Operations operationID);

        public enum Operations
        {
            Download,
            Extract,
            ApplyUpdate
        }

        /// <summary>
        /// address where versions file is stored
        /// </summary>
        private const string address = "http://updates.example/EngineUpdates/";
        /// <summary>
        /// Used unless test mode is on, in which case test_versions.txt is fetched instead.
        /// </summary>
        private const string versionsFileName = "versions.txt";
        private const string updaterExeName = "JalroVex.exe";

        private const string x64_ext = "x64";
        private const string x32_ext = "x86";

        /// <summary>
        /// Returned when the versions file cannot be fetched or parsed, so a failed check never
        /// compares as newer than the local version.
        /// </summary>
        private static readonly int[] defaultVersionValue = new int[] { 0, 0, 0 };

        /// <summary>
        /// Stays 0.0.0 until SetCurrentVersion runs, so any published version with a nonzero part
        /// counts as newer.
        /// </summary>
        static int[] currentVersion = new int[] { 0, 0, 0 };
        static int[] lastUpdateChecked = new int[] { 0, 0, 0 };

        public static void SetCurrentVersion(int[] version)
        {
            // Keeps the caller's array reference; compareVersions reads indexes 0 to 2.
            currentVersion = version;
        }

        /// <returns>return the latest version if any</returns>
        public static int[] GetLatestUpdateVersion()
        {
            string fn = GetTempFile();
            return DownloadVersionFile(fn);
        }

        private static int[] DownloadVersionFile(string versionFile)
        {
            try
            {
                // download version file into the temporary folder
                WebClient webClient = new WebClient();

                string versionFileName;
                // Test mode swaps in a separate versions file on the same server.
                if (BLManager.BLManager.TestModeEnabled)
                {
                    versionFileName = "test_versions.txt";
                }
                else
                {
                    versionFileName = versionsFileName;
                }
                string fullFileName = CombineUrl(address, versionFileName);

                // create anti-caching file name
                fullFileName = fullFileName + "?a=" + new Random().Next().ToString();
                
                webClient.DownloadFile(fullFileName, versionFile);

                // Parse errors also land in the catch below.
                return ParseVersionFile(versionFile);
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                // missing file / no response / invalid characters
                return defaultVersionValue; 
            }
        }


        /// <summary>
        /// Reads only the first line and splits it on dots, so "2.10.3" gives {2, 10, 3}. A
        /// non-numeric part makes int.Parse throw, and an empty file gives a null line that fails
        /// at Split; DownloadVersionFile catches both.
        /// </summary>
        private static int[] ParseVersionFile(string versionFile)
        {
            StreamReader stream = new StreamReader(new FileStream(versionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            string data = stream.ReadLine();
            string[] split = data.Split(new char[] { '.' });

            // Length follows the number of parts, which need not be three.
            int[] version = new int[split.Length];

            for (int i = 0; i < split.Length; i++)
            {
                version[i] = int.Parse(split[i]);
            }

            return version;
        }

        private static string CombineUrl(string address, string versionsFileName)
        {
            if (!address.EndsWith("/"))
            {
                address += "/";
            }

            return address + versionsFileName;
        }

        public static int[] GetLocalUpdateVersion()
        {
            return currentVersion;
        }

        public static bool? NewUpdateAvailable(bool manual)
        {
            // download version file
            // and test
            int[] latestVersion = GetLatestUpdateVersion();
            // True only when the server version is strictly greater; equal, older or failed checks
            // return false.
            if (compareVersions(latestVersion, GetLocalUpdateVersion()) > 0)
            {
                lastUpdateChecked = latestVersion;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Compares the first three parts in order, so earlier parts outrank later ones: {1,2,0}
        /// against {1,1,9} returns 1 at index 1. Parts past the third are ignored.
        /// </summary>
        private static int compareVersions(int[] v1, int[] v2)
        {
            for (int i = 0; i < 3; i++)
            {
                if (v1[i] > v2[i])
                {
                    return 1;
                }
                else if (v1[i] < v2[i])
                {
                    return -1;
                }
            }
            return 0; //only if they are the same version
        }

        /// <returns>a file name to be used for temporary access</returns>
        public static string GetTempFile()
        {
            // Only builds a name; nothing is created on disk, unlike GetTempDirectory.
            string tempFileName = Path.GetRandomFileName();
            return Path.Combine(Path.GetTempPath(), tempFileName);
        }

        public static string GetTempDirectory()
        {
            string tempFileName = Path.GetRandomFileName();
            tempFileName = Path.Combine(Path.GetTempPath(), tempFileName);
            Directory.CreateDirectory(tempFileName);
            return tempFileName;
        }

        /// <summary>
        /// Streams remoteFilename into localFilename and returns true only when the bytes written
        /// equal the server's Content-Length. Errors are logged and printed, and all three streams
        /// are closed in finally however the copy ends.
        /// </summary>
        private static bool DownloadFile(OnProgress onProgress, string remoteFilename, string localFilename)
        {
            int totalSize = 0;
            Stream stream = null;
            Stream outStream = null;
            WebResponse response = null;
            int totalFileSize = -1;
            try
            {
                WebRequest webRequest = WebRequest.Create(remoteFilename);
                if (webRequest != null)
                {
                    response = webRequest.GetResponse();
                    if (response != null)
                    {
                        stream = response.GetResponseStream();

                        // ContentLength is -1 when the server sends no length; totalSize starts at
                        // 0 and only grows, so the final comparison is then false.
                        totalFileSize = (int) response.ContentLength;

                        outStream = File.Create(localFilename);

                        byte[] buffer = new byte[10240];

                        int size;
                        do
                        {
                            size = stream.Read(buffer, 0, buffer.Length);

                            outStream.Write(buffer, 0, size);
                            // Reported before totalSize grows, so each call covers bytes written
                            // before this chunk. With a 25600-byte file and full reads the calls
                            // show 0, 0.4, 0.8, then 1.0 on the closing empty read.
                            onProgress((double)totalSize / totalFileSize, Operations.Download);

                            totalSize += size;
                        } 
                        while (size > 0);
                    }
                }
                
            }
            catch(Exception ex)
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

            return totalSize == totalFileSize;
        }

        /// <summary>
        /// Unzips into updateDir, or the current directory when it is null or empty, reporting
        /// progress as uncompressed bytes written divided by the archive file's length.
        /// </summary>
        private static void ExtractFile(string localFileName, string updateDir, OnProgress onProgress)
        {
            using (FileStream fsIn = File.OpenRead(localFileName))
            {
                long totalSize = fsIn.Length;

                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(updateDir) ? "." : updateDir);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }

                var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fsIn);

                ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
                long done = 0;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    //replace zip entry path format to windows format
                    string currentPath = Path.GetFullPath(Path.Combine(baseDir, entry.Name.Replace("/", "\\")));

                    // Appending a separator lets an entry resolving to baseDir itself pass; any
                    // entry resolving outside stops extraction with an exception, leaving files
                    // already written in place.
                    if (!(currentPath + Path.DirectorySeparatorChar).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Zip entry is outside of the update folder: " + entry.Name);
                    }

                    if (entry.IsDirectory)
                    {
                        if (!Directory.Exists(currentPath))
                        {
                            Directory.CreateDirectory(currentPath);    
                        }
                        continue;
                    }

                    // File.Create overwrites an existing file but does not create missing parent
                    // folders.
                    using (FileStream fsOut = File.Create(currentPath))
                    {
                        // The zip stream yields only the current entry's data, so the copy ends at
                        // that entry's end.
                        CopyStream(zipStream, fsOut, onProgress, totalSize, done, entry.Size);
                    }

                    // entry.Size is the entry's uncompressed size.
                    done += entry.Size;

                    onProgress((double)done / totalSize, Operations.Extract);
                }
            }
        }

        /// <summary>
        /// Copies in 32 KB blocks until a read returns 0 and reports after each block. The share of
        /// input read is scaled to entrySize and added to done: with done 1000, entrySize 400,
        /// input length 800 and 400 bytes read, the value is 1000 + 0.5 * 400 = 1200, reported as
        /// 0.6 of a totalSize of 2000.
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
    }
}
