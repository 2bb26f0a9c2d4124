using synclib;

namespace isyncu.UI
{
    /// <summary>
    /// Add or edit a folder synced to another local folder or mapped drive: the URL field holds
    /// the target folder, with no login or remote folder.
    /// </summary>
    public class AddLocal : AddWebdav
    {
        public AddLocal(Folder f) : base(f, false)
        {
            kind("Local Folder", "Target folder", false);
        }
    }
}
