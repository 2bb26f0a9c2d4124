using synclib;

namespace isyncu
{
	public static class GuiCommon
	{
		/// <summary>
		/// A new folder starts from the server (of the same protocol) and the login of the folders
		/// already listed.
		/// </summary>
		public static void guess_credentials (Folder f, string proto)
		{
			string s, p;
			if (Sync.get_url (out s) && s.ToLower ().StartsWith ("ftp:") == (proto == "ftp"))
				f.rem_url = s;
			if (Sync.get_userpass (out s, out p)) {
				f.user = s;
				f.pass = p;
			}
		}
	}
}
