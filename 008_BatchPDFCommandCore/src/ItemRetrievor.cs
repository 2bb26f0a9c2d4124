using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;

namespace BatchPDFCommand.Core
{
    /// <summary>
    /// Allows an efficient retrieval of files of different formats in directories and sub-directories.
    /// </summary>
    /// <remarks>
    /// In the previous version, this class was iterating the directory with specific search patterns for each of the
    /// supported file 
    /// file extension
    /// </remarks>
    public class ItemRetrievor
    {
        public delegate void FoundItem(string item, string rootDirectory);

        private List<FileFormat> _formats;
        private readonly FoundItem _onItemFound;
        private SearchOption _searchOption;
        private int _filesIncludedCount;
        private int _filesExcludedCount;
        private int _totalFilesCount;

        private readonly Queue<string> _directoryQueue = new Queue<string>();

        private string _currentDirectory = string.Empty;

        public ItemRetrievor(FileFormat fmt, FoundItem onItemFound)
            : this(new[] { fmt }, onItemFound)
        {
        }

        public ItemRetrievor(IEnumerable<FileFormat> fmts, FoundItem onItemFound)
        {
            _formats = new List<FileFormat>();
            _formats.AddRange(fmts);

            _onItemFound = onItemFound;
        }

        public List<FileFormat> Formats
        {
            get { return _formats; }
            set { _formats = value; }
        }

        /// <summary>
        /// A NLog logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Finds the files in the given directory and, when all directories are searched, in its sub-directories.
        /// </summary>
        /// <param name="dirInfo">The directory to search</param>
        private void FindFilesInDirectory(DirectoryInfo dirInfo)
        {

            // Subfolders are searched before the folder's own files, depth first; a failure while
            // listing subfolders is logged and the folder's own files are still processed.
            if (_searchOption == SearchOption.AllDirectories)
            {
                try
                {
                    var di = dirInfo.GetDirectories();

                    foreach (var directoryInfo in di)
                    {
                        FindFilesInDirectory(directoryInfo);
                    }
                }
                catch(Exception ex)
                {
                    Logger.ErrorException("Error finding sub directories of " + dirInfo.FullName, ex);
                }
            }


            // We need to cache the list of extensions
            // to avoid duplicate calls to PDF format
            List<string> extensions = new List<string>();
            // The extension list is deduplicated so a file is not reported twice when formats
            // share an extension.
            foreach (var format in _formats)
            {
                foreach (var extension in format.Extensions)
                    if (!extensions.Contains(extension))
                        extensions.Add(extension);
            }

            List<FileInfo> fileInfos;
            try
            {
                fileInfos = dirInfo.GetFiles().ToList(); // Get all the files in the directory
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error searching files in the directory " + dirInfo.FullName, ex);
                return;
            }
            // These counters are shared across the recursive calls and sum all folders under one
            // root.
            _totalFilesCount += fileInfos.Count;

            if (fileInfos.Count == 0)
                return;

            foreach (var extension in extensions)
            {
                try
                {
                    var ext = extension.ToLower();

                    // We may want to remove the found elements from the list of infos
                    // so that the remaining elements can be search for other extensions
                    List<FileInfo> foundInfos = new List<FileInfo>();
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        // A case-insensitive suffix match on the full path, so ".PDF" matches
                        // ".pdf".
                        if (!fileInfo.FullName.ToLower().EndsWith(ext))
                        {
                            // The file does not match the required extension, skip it
                            continue;
                        }

                        // A file is marked as found before the attribute filter, so an excluded
                        // file is also removed and not counted again below.
                        foundInfos.Add(fileInfo);


                        // Filtering out the files not to include for processing
                        var attributes = fileInfo.Attributes;
                        // Files with any of these attributes are counted as excluded and are not
                        // reported to the callback.
                        if ((attributes & FileAttributes.Compressed) != 0
                            || (attributes & FileAttributes.Device) != 0
                            || (attributes & FileAttributes.Encrypted) != 0
                            || (attributes & FileAttributes.Offline) != 0
                            || (attributes & FileAttributes.SparseFile) != 0
                            || (attributes & FileAttributes.System) != 0
                            || (attributes & FileAttributes.Temporary) != 0)
                        {
                            _filesExcludedCount++;
                            Logger.Trace("File with the path {0} is not included", fileInfo.FullName);
                            continue;
                        }
                        
                        // Include the file in the list
                        if (_onItemFound != null)
                        {
                            // A file counts as included only when a callback is set.
                            _filesIncludedCount++;
                            _onItemFound(fileInfo.FullName, _currentDirectory);
                        }
                    }

                    // Exclude the elements found in the list of file infos
                    foreach (var foundInfo in foundInfos)
                    {
                        // Removing matched files means that files left at the end matched no
                        // extension.
                        fileInfos.Remove(foundInfo);
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Error searching files in the directory " + dirInfo.FullName, ex);
                }
            }

            // Files that matched no extension add to the excluded count.
            _filesExcludedCount += fileInfos.Count;
        }

        /// <summary>
        /// Finds the files in a directory. This is preliminary function that takes
        /// the directory as its single parameter.
        /// </summary>
        /// <param name="directory">The directory</param>
        private void FindInDirectory(string directory)
        {
            // The root is kept so that every file found under it, at any depth, is reported with
            // the same root directory.
            _currentDirectory = directory;
            DirectoryInfo di = new DirectoryInfo(_currentDirectory);

            Logger.Trace("Search folder {0}", _currentDirectory);
            FindFilesInDirectory(di);
        }

        private void ResetCounters()
        {
            _filesIncludedCount = 0;
            _filesExcludedCount = 0;
            _totalFilesCount = 0;
        }

        /// <summary>
        /// Retrieves the files in the specified directories and their sub-directories.
        /// </summary>
        /// <param name="directories">Directories to search</param>
        public Task RetrieveFilesInDirectories(params string[] directories)
        {
            return RetrieveFilesInDirectories(SearchOption.AllDirectories, directories);
        }

        /// <summary>
        /// Retrieves the files in the specified directories and their sub-directories.
        /// </summary>
        /// <param name="searchOption">Search options</param>
        /// <param name="directories">Directories to search</param>
        public Task RetrieveFilesInDirectories(SearchOption searchOption, params string[] directories)
        {
            return Task.Factory.StartNew(() =>
                {
                    lock (_directoryQueue)
                    {
                    foreach (var directory in directories)
                    {
                        // The queue is filled and drained under the lock, so each call's
                        // directories are searched with its own search option.
                        _directoryQueue.Enqueue(directory);
                    }

                    _searchOption = searchOption;

                    while (_directoryQueue.Count > 0)
                    {
                        // The counters are reset for each root, so the summary reflects only the
                        // last directory searched.
                        ResetCounters();
                        FindInDirectory(_directoryQueue.Dequeue());
                    }

                    // Logged once after the queue is empty.
                    var format = "{0} file(s) found." + Environment.NewLine + "{1} file(s) eligible for processing." +
                                 Environment.NewLine + "{2} file(s) not eligible";
                    Logger.Trace(format,
                        _totalFilesCount, _filesIncludedCount, _filesExcludedCount);
                    }
                });
        }
    }
}
