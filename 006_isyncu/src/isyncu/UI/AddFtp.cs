using synclib;

namespace isyncu.UI
{
    /// <summary>
    /// Add or edit an FTP folder: the WebDAV dialog with an ftp:// URL.
    /// </summary>
    public class AddFtp : AddWebdav
    {
        public AddFtp(Folder f) : base(f, false)
        {
            kind("FTP Folder", "FTP URL", true);
        }
    }
}
