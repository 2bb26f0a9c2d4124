using System;
using System.Threading;
using FenneRo;
using synclib;

namespace isyncu
{
	/// <summary>
	/// Checks a folder's server login off the main thread: a test upload, then the list of the
	/// server's folders. The events are raised from tick_tock, which the editor's timer calls on
	/// the main thread.
	/// </summary>
	public class CloudConnectVerify
	{
		Folder f;
		volatile bool done;
		string progress_shown = "";

		public event EventHandler VerifyStarted;
		public event EventHandler Progress;
		public event EventHandler VerifyComplete;

		public string progress = "";
		public string error = null;
		public string error_type = "";
		public string[] proposed_folders = new string[0];
		public volatile bool end_now = false;
		public volatile bool noevent = false;

		public CloudConnectVerify (Folder f)
		{
			this.f = f;
		}

		/// <summary>
		/// A folder already given a local destination (a path but no server) is checked there;
		/// otherwise the login typed in applies.
		/// </summary>
		public void verify_run (string url, string user, string pass)
		{
			if (f.rem_url.Length > 0 || f.rem_path.Length == 0) {
				f.rem_url = url;
				f.user = user;
				f.pass = pass;
			}
			if (VerifyStarted != null)
				VerifyStarted (this, EventArgs.Empty);
			new Thread (verify_thread).Start ();
		}

		/// <summary>
		/// The test upload goes to the root of the remote, so it runs for servers only; a local
		/// destination is checked by listing it.
		/// </summary>
		void verify_thread ()
		{
			string reason;
			try {
				if (f.rem_url.Length > 0) {
					progress = "Connecting";
					if (!Sync.run_test (f, out reason)) {
						fail ("Connection failed:", reason);
						return;
					}
				}
				if (end_now) {
					fail ("Cancelled", "");
					return;
				}
				progress = "Listing folders";
				string[] folders;
				if (!Sync.list_folders (f, out reason, out folders)) {
					fail ("Listing folders failed:", reason);
					return;
				}
				proposed_folders = folders;
				progress = "";
			} catch (Exception e) {
				fail ("Error:", e.Message);
				return;
			}
			done = true;
		}

		void fail (string type, string reason)
		{
			clib.imsg ("verify {0} {1} {2}", f.url, type, reason);
			error_type = type;
			error = reason;
			done = true;
		}

		/// <summary>
		/// Raises Progress when the progress text changed and VerifyComplete once, when the check
		/// ended; nothing after noevent is set.
		/// </summary>
		public void tick_tock ()
		{
			if (noevent)
				return;
			bool ended = done;
			if (progress != progress_shown) {
				progress_shown = progress;
				if (Progress != null)
					Progress (this, EventArgs.Empty);
			}
			if (!ended)
				return;
			noevent = true;
			if (VerifyComplete != null)
				VerifyComplete (this, EventArgs.Empty);
		}
	}
}
