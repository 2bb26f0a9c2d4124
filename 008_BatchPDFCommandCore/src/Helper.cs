using CommandLine;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace BatchPDFCommand.Core
{
    /// <summary>
    /// Helper class serving BPC.  
    /// Methods are all static.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Fallback font size; it is not read by any code in this class.
        /// </summary>
        private const int defaultFontSize = 10;
        /// <summary>
        /// Shared lock so that the probe-and-reserve loop in VerifyItem runs one caller at a time
        /// in this process.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Registry reads in ReadCurrentUser always start from the current user hive.
        /// </summary>
        private static Microsoft.Win32.RegistryKey baseRegistryKey = Registry.CurrentUser;

        #region FileSystem Helper

        /// <summary>
        /// Get the temporary directory
        /// </summary>
        private static string TemporaryDir
        {
            get { return System.IO.Path.GetTempPath(); }
        }

        /// <summary>
        /// Get the Directory separator
        /// </summary>
        public static string DirectorySeparator
        {
            get { return string.Empty + System.IO.Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Get the alternative directory separator
        /// </summary>
        public static string AltDirectorySeparator
        {
            get { return string.Empty + System.IO.Path.AltDirectorySeparatorChar; }
        }

        /// <summary>
        /// Gets the time stamp (current DateTime) in the format
        /// year.month.date.hours.minutes.seconds
        /// </summary>
        public static string TimeStamp
        {
            get
            {
                // "D2" pads single digits with a leading zero, so 5 becomes "05" and every field
                // after the year has two digits.
                string format = "D2";

                DateTime currentDateTime = DateTime.Now;
                string separator = ".";
                // The builder starts with the separator, so the result begins with a dot, e.g.
                // ".2024.03.07.09.05.02", ready to append to a name.
                StringBuilder sb = new StringBuilder(separator);
                sb.Append(currentDateTime.Year);
                sb.Append(separator);
                sb.Append(currentDateTime.Month.ToString(format));
                sb.Append(separator);
                sb.Append(currentDateTime.Day.ToString(format));
                sb.Append(separator);
                sb.Append(currentDateTime.Hour.ToString(format));
                sb.Append(separator);
                sb.Append(currentDateTime.Minute.ToString(format));
                sb.Append(separator);
                sb.Append(currentDateTime.Second.ToString(format));

                return sb.ToString();
            }
        }

        /// <summary>
        /// Removes the file extension
        /// </summary>
        /// <param name="fileName">the file name</param>
        /// <returns></returns>
        public static string RemoveFileExt(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            try
            {
                string ext = Path.GetExtension(fileName);
                // Only the extension is removed, directory parts are kept; a name with no
                // extension returns null, not the input.
                return string.IsNullOrEmpty(ext) ? null : fileName.Substring(0, fileName.Length - ext.Length);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified file is in use by another process.
        /// http://stackoverflow.com/questions/876473/is-there-a-way-to-check-if-a-file-is-in-use
        /// </summary>
        /// <param name="file">File path</param>
        /// <returns>true is file is being used by another process and false otherwise</returns>
        private static bool IsFileInUse(string file)
        {
            // Any failure to open the file for reading, including a missing file or denied access,
            // counts as "in use".
            bool result = false;

            try
            {
                if (!File.Exists(file))
                    throw new FileNotFoundException(file + " could not be found!");

                using (File.OpenRead(file))
                {
                    // Do Nothing
                }
            }
            catch (Exception ex)
            {
                result = true;
            }

            return result;
        }

        private static string RegularizeDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                return string.Empty;

            // Separators are normalised first so the trailing-separator check and the later prefix
            // length stay consistent.
            directory = directory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            if (!directory.EndsWith(DirectorySeparator))
                directory += DirectorySeparator;

            return directory;
        }

        /// <summary>
        /// Generates a GUID
        /// </summary>
        public static string GenerateGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets a randomly created temporary file with the specified extension.
        /// </summary>
        /// <param name="ext">File extension</param>
        /// <returns>The full path of the temporary file</returns>
        public static string GetTemporaryFile(string ext)
        {
            string fileName = string.Empty;

            // A null or empty extension gives a bare GUID name; "pdf" and ".pdf" both give the
            // same ".pdf" ending.
            if (string.IsNullOrEmpty(ext))
                ext = string.Empty;
            else if (!ext.StartsWith("."))
                ext = "." + ext;

            // The temp path already ends with a separator, so plain concatenation is enough here.
            fileName = TemporaryDir + GenerateGuid() + ext;

            return fileName;
        }

        /// <summary>
        /// Starts the file with the default associated application
        /// </summary>
        /// <param name="fileName">The file name with absolute path</param>
        /// <returns></returns>
        public static bool StartFile(string fileName)
        {
            try
            {
                // The in-use probe opens and closes the file, so it can change state between the
                // check and the start.
                if (File.Exists(fileName) && !IsFileInUse(fileName))
                {
                    Process.Start(fileName);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public static bool StartFileWithArguments(string fileName, string arguments)
        {
            try
            {
                if (File.Exists(fileName) && !IsFileInUse(fileName))
                {
                    Process.Start(fileName, arguments);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Opens the directory
        /// </summary>
        /// <param name="dir">The directory path</param>
        public static void OpenDirectory(string dir)
        {
            if (Directory.Exists(dir))
                Process.Start(QuoteString(dir));
        }

        /// <summary>
        /// Puts the given string in quotes so that they may be used as one single argument
        /// when calling another application. The converted string is returned and will 
        /// need to be assigned to its previous version.
        /// </summary>
        /// <param name="str">String To Convert</param>
        /// <returns>The converted (or not depending on whether it was already quoted) string</returns>
        public static string QuoteString(string str)
        {
            // Quotes are always added, even when the input is already quoted; null is returned as
            // null.
            if (str != null) str = "\"" + str + "\"";

            return str;
        }

        /// <summary>
        /// Checks whether the file exists and whether it is being used by another process.
        /// </summary>
        /// <param name="fileName">File path</param>
        /// <returns>Returns a FileStatus enumeration</returns>
        public static FileStatus CheckFileStatus(string fileName)
        {
            // Missing is checked before in-use because the in-use probe also reports missing files
            // as in use.
            return File.Exists(fileName) ? (IsFileInUse(fileName) ? FileStatus.InUse : FileStatus.Normal) : FileStatus.NotExist;
        }

        private static bool CheckExistsAndAccessible(string fileName)
        {
            return CheckFileStatus(fileName) == FileStatus.Normal;
        }

        /// <summary>
        /// Deletes the file if found.
        /// </summary>
        /// <param name="path">Path of the file</param>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Verifies whether the file with the specified path exists and whether the file
        /// is being used by another process. If there is some error, an exception will be
        /// thrown
        /// </summary>
        /// <param name="filePath">The path of the file</param>
        public static void VerifyFile(string filePath)
        {
            if (!CheckExistsAndAccessible(filePath))
                throw new IOException(filePath);
        }

        /// <summary>
        /// Verifies the destination item: changes the destination file name so that it doesn't clash
        /// with an already existing file.
        /// </summary>
        /// <param name="source">Source file name</param>
        /// <param name="destination">The destination file name in the form of X - 01, X - 02 etc</param>
        public static void VerifyItem(string source, ref string destination)
        {
            // Throws an IOException when the source is missing or cannot be opened, before any
            // destination work starts.
            VerifyFile(source);

            if (string.IsNullOrEmpty(destination))
                return;

            int counter = 1;
            string directory = Path.GetDirectoryName(destination);
            string filename = Path.GetFileNameWithoutExtension(destination);
            // Kept with its directory so the counter names below are full paths, e.g. "C:\out\X"
            // gives "C:\out\X - 01.pdf".
            string filenameWOExt = RemoveFileExt(destination);
            string filenameExt = Path.GetExtension(destination);
            string filenameWithCounter = filename + filenameExt;
            // Rebuilding from parts produces a path that is equivalent to the input.
            destination = Path.Combine(directory, filenameWithCounter);

            // Creating a directory that already exists is a no-op, so this does not race with
            // other callers.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            lock (locker)
            {
                // In overwrite mode the destination is kept as is and no placeholder file is
                // created.
                if (BaseOptions.CurrentOptions.OverwriteExistingFile)
                    return;

                // Counters start at 01 and go up until a free name is found, e.g. "X - 01.pdf", "X
                // - 02.pdf".
                while (File.Exists(destination))
                {
                    string secondHalf = string.Format("{0:00}", counter);
                    destination = filenameWOExt + " - " + secondHalf + filenameExt;
                    counter++;
                }

                // An empty file reserves the chosen name, so a second caller under the lock sees
                // it and picks the next number.
                File.Create(destination).Close();
            }
        }

        /// <summary>
        /// Finds the files in directory.
        /// </summary>
        /// <param name="dir">The directory</param>
        /// <param name="fmt">The file format</param>
        /// <returns>Found files</returns>
        public static IEnumerable<FileInfo> FindFilesInDirectory(string dir, FileFormat fmt)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                throw new ArgumentException("Invalid directory specified");

            var wildcards = new Collection<string>();

            // With no format, every file in the top directory matches; subdirectories are not
            // searched.
            if (fmt == null)
                wildcards.Add("*.*");
            else
                wildcards = fmt.Wildcards;

            List<FileInfo> fileinfos = new List<FileInfo>();
            DirectoryInfo dirinfo = new DirectoryInfo(dir);

            // A file matching more than one wildcard is added once for each match.
            foreach (var wildcard in wildcards)
            {
                fileinfos.AddRange(dirinfo.GetFiles(wildcard));
            }

            return fileinfos.ToArray();
        }

        #endregion

        #region Unit Helper

        /// <summary>
        /// Converts value from radians to degrees
        /// </summary>
        /// <param name="radians">Radians</param>
        /// <returns>Degrees</returns>
        public static double RadiansToDegrees(double radians)
        {
            // This is 180 divided by pi, so pi radians gives 180 degrees.
            return radians * 57.29577951308232;
        }

        #endregion

        #region Image Helper

        /// <summary>
        /// Returns the resolution of the given image. This is a string in the form 
        /// width x height ([width]x[height])
        /// </summary>
        /// <param name="img">The image</param>
        /// <returns>Formatted string as mentioned above</returns>
        public static string GetImageInfo(Image img)
        {
            return img.Size.ToString();
        }

        private static string ByteToHexString(uint b)
        {
            // "{0,2:X}" right-aligns in two characters, and the space becomes '0', so 10 gives
            // "0A" and 255 gives "FF". Values above 255 give more digits.
            return (string.Format("{0, 2:X}", b)).Replace(" ", "0");
        }

        private static byte HexStringToByte(string byteStr)
        {
            return Byte.Parse(byteStr, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Converts a string of hexadecimal numbers to a byte array.
        /// </summary>
        /// <param name="hex">Hex string</param>
        /// <returns>Byte array</returns>
        public static Byte[] StringToByteArray(String hex)
        {
            // The string is read in pairs, so "0AFF" gives {0x0A, 0xFF}. An odd length throws at
            // the last single character.
            return Enumerable.Range(0, hex.Length)
                 .Where(x => x % 2 == 0)
                 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                 .ToArray();
        }

        /// <summary>
        /// Converts a color to its string representation using the RRGGBB format
        /// </summary>
        /// <param name="color">The color</param>
        /// <returns>#RRGGBB</returns>
        public static string ColorToString(Color color)
        {
            return RGBToString(color.R, color.G, color.B);
        }

        /// <summary>
        /// Returns a color string in the form #RRGGBB where R, G and B stand
        /// for the red, green and blue color components in the hexadecimal 
        /// representation. The numeric base value is 16.
        /// </summary>
        /// <param name="r">Red, between 0 to 255</param>
        /// <param name="g">Green, between 0 to 255</param>
        /// <param name="b">Blue, between 0 to 255</param>
        /// <returns>#RRGGBB</returns>
        public static string RGBToString(uint r, uint g, uint b)
        {
            string str;

            str = "#";
            str += ByteToHexString(r);
            str += ByteToHexString(g);
            str += ByteToHexString(b);

            return str;
        }

        /// <summary>
        /// Converts a color string in the form #RRGGBB to corresponding color.
        /// </summary>
        /// <param name="colorString">Color string</param>
        /// <returns>Color</returns>
        public static Color StringToColor(string colorString)
        {
            colorString = colorString.Trim();
            int length = colorString.Length;
            // Only "#RGB" (4 chars) or "#RRGGBB" (7 chars) are accepted; the first character is
            // skipped, not checked.
            if (length != 4 && length != 7)
                throw new Exception("Invalid color");

            // The section length is 1 for the short form and 2 for the long form. A short digit is
            // read as one value, so "#F00" gives red 15, not 255.
            int index = 1, sectionLength = (colorString.Length - 1) / 3;

            string redString = colorString.Substring(index, sectionLength);
            int red = HexStringToByte(redString);

            index += sectionLength;
            string greenString = colorString.Substring(index, sectionLength);
            int green = HexStringToByte(greenString);

            index += sectionLength;
            string blueString = colorString.Substring(index, sectionLength);
            int blue = HexStringToByte(blueString);

            int alpha = 255; // Not being parsed right now

            return Color.FromArgb(alpha, red, green, blue);
        }

        #endregion

        #region Option Helper

        /// <summary>
        /// Converts a length in inch to points equivalent
        /// </summary>
        /// <param name="inch">Length in inch</param>
        /// <returns>Equivlent length in points</returns>
        public static float InchToPoints(float inch)
        {
            // There are 72 PDF points per inch, so 0.5 inch is 36 points.
            return 72 * inch;
        }

        /// <summary>
        /// Creates an image from the filename
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <returns></returns>
        public static Image ImageFromFile(string fileName)
        {
            // The stream stays open; a GDI+ image made from a stream needs that stream for as long
            // as the image is used.
            var astream = File.OpenRead(fileName);
            return Image.FromStream(astream);
        }

        /// <summary>
        /// Verifies whether the given input is a valid filename
        /// </summary>
        /// <param name="fileName">The input file name</param>
        /// <returns>True if the given input is a file name and false otherwise</returns>
        public static bool IsValidFilename(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            // Trimming means leading or trailing spaces do not affect the result.
            fileName = fileName.Trim();

            var invalidChars = Path.GetInvalidFileNameChars();

            return (fileName.IndexOfAny(invalidChars) == -1);
        }

        #endregion

        /// <summary>
        /// Performs different type of check on the given parameter and throws
        /// an exception if the parameter does not validate against these checks.
        /// 
        /// This method is used in the PdfStamper class for error checking but can be
        /// used anywhere else.
        /// </summary>
        /// <typeparam name="T">Type of the parameter</typeparam>
        /// <param name="para">The parameter</param>
        public static void CheckParameterNotNull<T>(T para)
        {
            if (para == null)
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Reads a value from the current user hive.
        /// </summary>
        /// <param name="subKey">Subkey</param>
        /// <param name="endKeyName">End key name</param>
        /// <returns>The string value or null if not found or error</returns>
        public static string ReadCurrentUser(string subKey, string endKeyName)
        {
            RegistryKey rk = baseRegistryKey;
            RegistryKey sk1 = rk.OpenSubKey(subKey);
            if (sk1 == null)
                return null;

            try
            {
                // The value name is upper-cased before lookup. A non-string value fails the cast
                // and returns null.
                return (string)sk1.GetValue(endKeyName.ToUpper());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Verifies whether the given file name is valid
        /// </summary>
        /// <param name="fileName">Full path of the file</param>
        /// <returns>True if the file name is valid and false otherwise</returns>
        public static bool IsValidFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            try
            {
                FileInfo fi = new FileInfo(fileName);
                // This only checks the path's shape; it does not check whether the file exists.
                if (fi == null || fi.Directory == null || string.IsNullOrEmpty(fi.Name))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a copy of the given string with the first letter
        /// converted to upper case. If the input string is null or empty,
        /// the input string is returned as is.
        /// </summary>
        /// <param name="str">The string</param>
        /// <returns>A partial copy of the given string with first letter capitalized</returns>
        public static string UppercaseFirstLetter(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            
            return char.ToUpper(str[0]) + str.Substring(1);
        }

        /// <summary>
        /// Gets the output directory given the original file path.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="rootDirectory">The root directory</param>
        /// <returns>Full path of the output directory</returns>
        public static string GetOutputDirectory(string filePath, string rootDirectory)
        {
            var outputFolder = BaseOptions.CurrentOptions.OutputFolder;

            outputFolder = RegularizeDirectory(outputFolder);

            if (BaseOptions.CurrentOptions.MirrorSourceFolderStructure
                && !string.IsNullOrEmpty(rootDirectory))
            {
                var directory = Path.GetDirectoryName(filePath);
                directory = RegularizeDirectory(directory);
                rootDirectory = RegularizeDirectory(Path.GetFullPath(rootDirectory));

                // This assumes the file lies under rootDirectory; the part after the root becomes
                // the relative subfolder, e.g. root "C:\in\" and file "C:\in\a\b\f.pdf" give
                // "a\b\".
                var extraDirectory = directory.Substring(rootDirectory.Length);
                if (!string.IsNullOrEmpty(extraDirectory))
                {
                    extraDirectory = RegularizeDirectory(extraDirectory);
                    outputFolder = Path.Combine(outputFolder, extraDirectory);

                    if (!Directory.Exists(outputFolder))
                        Directory.CreateDirectory(outputFolder);
                }
            }

            return outputFolder;
        }

        /// <summary>
        /// Gets the output file name for the given source path.
        /// </summary>
        /// <param name="source">Source file name</param>
        /// <param name="rootDirectory">The root directory</param>
        /// <returns>The output file name</returns>
        public static string GetDestination(string source, string rootDirectory)
        {
            string directory = GetOutputDirectory(source, rootDirectory);
            string nameWOExt = Path.GetFileNameWithoutExtension(source);
            string newNameWOExt = BaseOptions.CurrentOptions.OutputFileNamePrefix + nameWOExt +
                BaseOptions.CurrentOptions.OutputFileNameSuffix;
            string newName = newNameWOExt + ".pdf";
            string destination = Path.Combine(directory, newName);

            // Clash names add the number directly after the suffix, starting at 2, e.g. "Doc.pdf"
            // then "Doc2.pdf", "Doc3.pdf".
            if (!BaseOptions.CurrentOptions.OverwriteExistingFile)
            {
                int number = 2;

                while (File.Exists(destination))
                {
                    destination = Path.Combine(directory, newNameWOExt + number + ".pdf");
                    number++;
                }
            }

            return destination;
        }

        /// <summary>
        /// Gets the type of work item. The specified type parameter must be an object
        /// that either directly inherited the SimpleActor class or indirectly inherit this
        /// class. SimpleActor is a generic class, which takes as its type parameter
        /// another object that must must be an ActionItem as well to qualify for being a
        /// SimpleActor. The generic type parameter is called as work item type.
        /// This function iterates through the inheritance of hierarchy of the
        /// specified type in search for the work item type.
        /// </summary>
        /// <param name="actorType">Simple actor type to acquire work item type from</param>
        /// <returns>Work item type</returns>
        public static Type GetItemType(Type actorType)
        {
            // Walks up the base types and returns the first generic argument that is an ActionItem
            // or derives from one; null if none is found.
            for (Type type = actorType; type != null; type = type.BaseType)
            {
                // Only the first generic argument of each level is checked.
                var itemType = type.GetGenericArguments().FirstOrDefault();
                if (itemType != null)
                {
                    if (itemType == typeof(ActionItem) || itemType.IsSubclassOf(typeof(ActionItem)))
                        return itemType;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a font style that is available for the specified font.
        /// That font style may be Regular, Bold, Italic, Strikeout or Underline.
        /// The regular font style is first checked for availability and then 
        /// each style is checked for availability.
        /// </summary>
        /// <param name="fontName">The name of the font family</param>
        /// <returns>An available font style or an exception</returns>
        public static FontStyle GetAvailableFontStyle(string fontName)
        {
            FontFamily family = new FontFamily(fontName);
            
            // Styles are tried in a fixed order and the first available one wins; throws if the
            // family supports none of them.
            if (family.IsStyleAvailable(FontStyle.Regular))
                return FontStyle.Regular;
            
            if (family.IsStyleAvailable(FontStyle.Bold))
                return FontStyle.Bold;
            
            if (family.IsStyleAvailable(FontStyle.Italic))
                return FontStyle.Italic;
            
            if (family.IsStyleAvailable(FontStyle.Strikeout))
                return FontStyle.Strikeout;
            
            if (family.IsStyleAvailable(FontStyle.Underline))
                return FontStyle.Underline;

            throw new ArgumentException();
        }

        /// <summary>
        /// Manually collects garbage and wait for collection to complete. 
        /// </summary>
        public static void CollectGarbage()
        {
            GC.Collect();
            // Waiting for finalizers lets finalizer-released handles, such as file locks, be freed
            // before the method returns.
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Splits the given text into lines using various line splitting rules.
        /// </summary>
        /// <param name="text">The text to split</param>
        /// <param name="options">Split options</param>
        /// <returns>Lines</returns>
        public static string[] SplitTextIntoLines(string text, StringSplitOptions options)
        {
            // Both "\n" and "\r\n" are separators, so Unix and Windows line endings split the same
            // way.
            return text.Split(new string[] { "\n", "\r\n" }, options);
        }

        /// <summary>
        /// Writes error to the standard error with a red color.
        /// </summary>
        /// <param name="errorMessage">The error message to write</param>
        public static void WriteErrorToConsole(string errorMessage)
        {
            WriteToConsoleErrorWithColor(errorMessage, ConsoleColor.Red);
        }

        /// <summary>
        /// Writes warning to the standard error with a yellow color.
        /// </summary>
        /// <param name="warningMessage">The warning message to write</param>
        public static void WriteWarningToConsole(string warningMessage)
        {
            WriteToConsoleErrorWithColor(warningMessage, ConsoleColor.Yellow);
        }

        /// <summary>
        /// Writes a message to the standard error using the specified color
        /// </summary>
        /// <param name="message">The message to write</param>
        /// <param name="color">Color of the message</param>
        public static void WriteToConsoleErrorWithColor(string message, ConsoleColor color)
        {
            ConsoleColor currentColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.Error.WriteLine(message);
            // The previous colour is restored so later console output is not tinted.
            Console.ForegroundColor = currentColor;
        }
    }
}
