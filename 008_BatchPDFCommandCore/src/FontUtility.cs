/*
 * Registers system font folders on macOS and Linux with iTextSharp's FontFactory so fonts there
 * can be found by name. A static flag makes the public entry run the registration at most once;
 * later calls return immediately.
 */
using System.IO;
using System.Linq;
using iTextSharp.text;


namespace BatchPDFCommand.Core
{
    public static class FontUtility
    {
        private static bool _isRegistered = false;

        private static readonly string[] FontDirectoriesOnMac =  {
            "/Library/Fonts/",
            System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Library/Fonts/"),
            "/System/Library/Fonts/",
            "/System Folder/Fonts/",
            "/Network/Library/Fonts/"
        };

        /// <summary>
        /// Font folders on Linux; their sub-folders are registered too.
        /// </summary>
        private static readonly string[] FontDirectoriesOnLinux =  {
            "/usr/share/fonts/",
            "/usr/local/share/fonts/"
        };

        public static void RegisterFontDirectory()
        {
            if (_isRegistered)
            {
                return;
            }
            // The flag is set before registering, so if registration throws, later calls still
            // return without retrying.
            _isRegistered = true;
            RegisterFontDirectories();   
        }

        private static void RegisterFontDirectories()
        {
            // Mac folders are passed with no existence check, while the Linux folders below are
            // first filtered with Directory.Exists.
            foreach (var fontDirectory in FontDirectoriesOnMac)
            {
                iTextSharp.text.FontFactory.RegisterDirectory(fontDirectory);
            }
            foreach (var fontDirectory in FontDirectoriesOnLinux.Where(Directory.Exists))
            {
                // The library's own sub-folder scan finds nothing, so each folder is registered.
                foreach (var directory in Directory.GetDirectories(fontDirectory, "*", SearchOption.AllDirectories).Concat(new[] { fontDirectory }))
                {
                    iTextSharp.text.FontFactory.RegisterDirectory(directory);
                }
            }
        }
    }
}
