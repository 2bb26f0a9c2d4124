/*
 * Declares the shared vocabulary of a sync library: enumerations for modes, file states and
 * setting kinds, and an interface of remote file operations. Most operations return a bool for
 * success and pass a message back through an out string, so callers check both.
 */
namespace synclib {
    using System;
    using FenneRo;

    public enum En {
        autosync_off,
        bad_modified,
        automodify,
        paused,
        /// <summary>
        /// Its value, 4, equals the count of members before it.
        /// </summary>
        last // must be last
    }

    public enum FState {
        unknown,
        good,
        bad,
        updating
    }

    public enum Etype {
        BOOL,
        Int,
        STRING,
        COMMENT
    }

    public interface Iface {
        int max_qued ();
        string get_locktoken ();

        bool upload (string lclpath, string rmtpath, out string reason, WebDavRequest.Progress prog);

        bool download (string rmtpath, string lclpath, out string reason, Folder f, WebDavRequest.Progress prog, long sizewanted);
        bool delete (string rmtpath, out string result);
        bool MakeDirectory (string rmtpath, out string result);
        bool rmdir (string rmtpath, out string result);
        bool unlock (string rmtpath, out string result);
        bool lock_exclusive (out string result);
        long get_total_in ();
        long get_total_out ();
        bool rename (string rmtpath, string newpath, out string result);
        /// <summary>
        /// Success is reported through scanok rather than the return value.
        /// </summary>
        Tree Scan (string path, out bool scanok, bool deeper, bool list_folders);

        bool set_date (string rmtpath, DateTime dt, out string reason);

        void cleanup ();
    }
}
