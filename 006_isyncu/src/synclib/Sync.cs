/*
 * Keeps a shared list of Folder records, each pairing a local directory with a remote store (HTTP
 * or HTTPS WebDAV, FTP, or another path), saves that list one line per folder, and runs a
 * background loop that decides when each folder needs a sync. load fills the list and records the
 * file that save later rewrites; start_sync_thread starts sync_idle, which calls sync_do once a
 * second to mark folders due, drop removed ones and pass due ones to sync_folder. sync_folder runs
 * sync_folder_thread on the thread pool, and that thread calls sync_folder_scan. sync_folder_scan
 * compares the local scan, the remote scan and the two saved indexes (oldlcl, oldrmt), then runs
 * the mkdir, rename, upload, download and delete steps; file transfers go to further pool threads
 * through shared per-folder counters. The static fields link the UI, the idle loop and the
 * workers, and list is guarded by lock(list).
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;

using FenneRo;
using Mylib;


namespace synclib
{
    /// <summary>
    /// Every member is static, so one process holds a single set of folders, one scheduler and one
    /// set of online and pause flags.
    /// </summary>
    public class Sync
    {
        /// <summary>
        /// sync_idle sets this when it starts, and sync_do uses it to choose a 1-minute re-sync
        /// interval during the first hour and 5 minutes after that; while it is still MinValue, the
        /// time since startup is huge, so the 5-minute rule applies.
        /// </summary>
        static DateTime startup_time = DateTime.MinValue;
        public static string gui_alert = "";
        /// <summary>
        /// Counter appended as "_N" to a trash file name in local_delete_safe_unusednow when a file
        /// of that name is already in the trash, so older copies become name_1, name_2 and so on.
        /// </summary>
        static int del_version = 0;
        /// <summary>
        /// Shared by the UI, the idle loop and sync workers; every iteration in this class takes
        /// lock(list). Entries with remove set stay here until sync_do deletes them.
        /// </summary>
        public static List<Folder> list = new List<Folder>();
        /// <summary>
        /// Global pause: while set, sync_do starts no folder, but syncs already running carry on;
        /// each folder also has its own is_pause, which sync_do checks as well.
        /// </summary>
        public static void set_pause(bool x) {

            is_pause = x;
            
        }
        public static bool get_is_pause()
        {
            return is_pause;
        }
        /// <summary>
        /// Polls every 100 ms until no sync_folder_thread is running (nbusy is 0) or the time runs
        /// out; on timeout it returns quietly, so wait(5) returns after about 5 seconds even if a
        /// sync is still in progress.
        /// </summary>
        public static void wait(int seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (nbusy > 0 && DateTime.Now < until)
            {
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Set after the first attempt in check_version_now, including a failed fetch, so the
        /// version server is asked at most once per process.
        /// </summary>
        static bool done_check_version = false;
        static bool do_test = false;

        /// <summary>
        /// Time of the last remote scan attempt; while is_online is false, sync_folder_thread skips
        /// any run started within 2 minutes of this. start_all and start_all_fast move it 4 days
        /// back to lift that wait.
        /// </summary>
        static DateTime last_online_check = DateTime.MinValue;
        /// <summary>
        /// Path that load received; save writes to this name plus ".new" and then swaps the file
        /// in, so load has to run before save.
        /// </summary>
        static string save_fname = null;
        /// <summary>
        /// Set by sync_do when it removes a folder, and cleared by fix_gui, which reports it to the
        /// UI once.
        /// </summary>
        static bool do_gui = false;
        /// <summary>
        /// Set to false when either remote scan in sync_folder_scan fails, and to true only after a
        /// full remote scan succeeds.
        /// </summary>
        public static bool is_online = true;

        /// <summary>
        /// Number of sync_folder_thread runs in progress; it changes only under nbusy_lock and is
        /// read by wait.
        /// </summary>
        static int nbusy = 0;
   
        static bool is_pause = false;
        /// <summary>
        /// Turned on by check_version_now when the server's version number is greater than the
        /// running one.
        /// </summary>
        public static bool enable_upgrade = false;
        // version check and upgrade download server, set from the program's settings
        public static string update_server = "http://127.0.0.1";

        /// <summary>
        /// Posts a multipart form to a fixed CGI address with a command name, placeholder email and
        /// host values, and the build number, then logs the response body; a failed post is logged
        /// rather than thrown.
        /// </summary>
        public static void notify_solvofen(string email)
        {
            string host = "keys.example";
            string res = "";
            string url = String.Format("http://{0}/cgi-bin/keycgi.exe", host);
            Dictionary<string, Object> args = new Dictionary<string, Object>();
            args.Add("cmd", "isyncu_install");
            args.Add("email", "anonymous");
            args.Add("host", "unknown");
            args.Add("build", clib.VersionBuild());
            args.Add("dummy", "test");
            try
            {
                string fname = "isyncu";
                // The response stream is read to the end before Close, because the body is only
                // wanted for the log.
                HttpWebResponse httpres = WebHelpers.MultipartFormDataPost( url, fname, args, "", "");
                StreamReader resStm = new StreamReader(httpres.GetResponseStream());
                res = resStm.ReadToEnd();
                httpres.Close();
                clib.imsg("keycgi install response cmd=ftpdav_install {0}", res);
            }
            catch (Exception z)
            {
                clib.imsg("keycgi wizard install failed {0}", z.ToString());
            }
        }
        /// <summary>
        /// Writes every folder's tofile() line to a ".new" file first, then deletes the old file
        /// and moves the new one into place, so a failure while writing leaves the previous file as
        /// it was.
        /// </summary>
        public static void save()
        {

            string saveto = save_fname + ".new";

            try
            {

                TextWriter fd = new StreamWriter(saveto);

                // The lock covers the whole write loop, so no folder is added or removed partway
                // through the file.
                lock (list)
                foreach (Folder info in list)
                {
                    fd.Write(info.tofile()+"\n");
                }

                fd.Close();

                // File.Delete does not throw when the file is missing, so the first save, with no
                // earlier file, still reaches the Move.
                File.Delete(save_fname);
                File.Move(saveto, save_fname);

            }
            catch (Exception e)
            {
                clib.imsg("Sync.save() Writing to file {0} failed", saveto, e.Message);
            }
        }

        /// <summary>
        /// Fetches {update_server}/app/version.dat and returns the body untouched; any error during
        /// the fetch is logged and gives "".
        /// </summary>
        public static string get_version() {
            string url = String.Format("{0}/app/version.dat", update_server);
            
            WebRequest fw = WebRequest.Create(url);
            try { 
            WebResponse resp = fw.GetResponse();
            StreamReader rs = new StreamReader(resp.GetResponseStream());
            string body = rs.ReadToEnd();
            resp.Close();

            return body;
            } catch (Exception e) {

                clib.imsg("Could not get version file {0}", e.ToString());
                return "";
            }
        }
        public static bool check_version_now()
        {
            
           if (done_check_version) return true;
           
            try
            {
                string version = get_version();
                done_check_version = true;
                clib.imsg("Version: {0} {1} \n", version, clib.Version());
                if (Convert.ToDouble(version) > Convert.ToDouble(clib.Version()))
                {
                    clib.imsg("Enable version update button");
                    enable_upgrade = true;
                }
            } catch {
            }
                return true;
        }
        
        /// <summary>
        /// Records fname for save, then passes each line to addstring; lines that Folder.fromstring
        /// rejects are dropped. A read error partway through keeps the folders read so far, and a
        /// missing file is only logged. The list is not cleared first, so a second load appends.
        /// </summary>
        public static void load(string fname)
        {
            
            save_fname = fname;

            try
            {
                clib.imsg("Reading {0}", fname);
                StreamReader fd = new StreamReader(fname); 
                try
                { 
                    while (true)
                    {
                        string bf = fd.ReadLine();
                        if (bf == null) break;
                        clib.imsg("reading {0}", bf);
                        addstring(bf);
                    }
                }
                catch (Exception ex)
                {
                    clib.imsg("load faileda {0}", ex.ToString());
                }
                fd.Close();
            }
            catch (Exception e)
            {
                clib.imsg("load failedb {0} {1}", fname, e.Message);
            }
        }
        /// <summary>
        /// Builds fresh index objects for the local and remote sides, keyed by url, side and user,
        /// and erases both; sync_folder_thread opens indexes with the same keys, so the next sync
        /// reads whatever erase leaves behind.
        /// </summary>
        public static void clean(Folder f)
        {
            f.oldlcl = new OldIdx(f.url, "lcl", f.user);
            f.oldrmt = new OldIdx(f.url, "rmt", f.user);
            f.oldlcl.erase();
            f.oldrmt.erase();
        }
        public static void add(Folder f)
        {
            lock (list) list.Add(f);
        }
        /// <summary>
        /// Returns a new list of the folders not marked for removal, sorted by display_order, so
        /// the caller can iterate without holding the lock; List.Sort is not stable, so folders
        /// with the same display_order may come back in any order.
        /// </summary>
        public static List<Folder> display_list()
        {
            List<Folder> newlist = new List<Folder>();

            lock (list)
            foreach (Folder f in list)
            {
                if (f.remove)
                {
                }
                else newlist.Add(f);
            }
            newlist.Sort((f1, f2) => f1.display_order.CompareTo(f2.display_order));
            return newlist;
        }

        /// <summary>
        /// Takes the credentials of the first folder, in list order, whose user is non-empty; if
        /// there is none, it returns false with both outputs set to "".
        /// </summary>
        public static bool get_userpass(out string user, out string pass)
        {
            user = pass = "";
            lock (list)
            {
                foreach (Folder f in list)
                {
                    if (f.user.Length > 0)
                    {
                        user = f.user;
                        pass = f.pass;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same search as get_userpass, but for the first folder with a non-empty rem_url.
        /// </summary>
        public static bool get_url(out string defaulturl)
        {
            defaulturl = "";
            lock (list)
            {
                foreach (Folder f in list)
                {
                    if (f.rem_url.Length > 0)
                    {
                        defaulturl = f.rem_url;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike add, this does not take lock(list); a line that does not parse into a Folder is
        /// skipped.
        /// </summary>
        public static void addstring(string bf)
        {
            Folder f = Folder.fromstring(bf);
            if (f != null) list.Add(f);
        }
        /// <summary>
        /// Remote.init runs before the loop starts. A new Thread is a foreground thread by default,
        /// so it keeps the process alive until sync_idle sees clib.is_exit.
        /// </summary>
        public static void start_sync_thread()
        {
            Remote.init();
            Thread t1 = new Thread(new ThreadStart(Sync.sync_idle));
            t1.Start();
        }
        /// <summary>
        /// Supplies the 0 to 8999 number placed in temporary upload names in pool_updown_thread.
        /// </summary>
        static Random random = new Random();
        /// <summary>
        /// Sleeps before each pass, so the first sync_do runs about a second after start; the loop
        /// ends only when clib.is_exit returns true.
        /// </summary>
        public static void sync_idle()
        {
            clib.imsg("sync_idle started");
            startup_time = DateTime.Now;
            while (!clib.is_exit())
            {
                Thread.Sleep(1000);
                sync_do();
                clib.log_idle();
            }

        }
        public static void sync_test() {
            do_test = true;
        }
        /// <summary>
        /// Makes one pass over the list under lock(list), and for each folder decides whether it is
        /// due, whether a remote scan is forced, whether it should be removed, and whether purge
        /// still has to run once.
        /// </summary>
        public static void sync_do()
        {
            if (do_test) {
                do_test = false;
            }
            // the UI adds folders, and holds the list while it shows a dialog
            lock (list)
            foreach (Folder f in list)
            {

                // All timer-based marking is skipped while the autosync_off setting is true;
                // folders can then be started only by start_all or start_all_fast.
                if (!Ini.istrue(En.autosync_off))
                {
                    TimeSpan tjs = DateTime.Now.Subtract(f.last_sync);
                    TimeSpan tjs_startup = DateTime.Now.Subtract(startup_time);
                    // A pending retry delay takes effect once, when it has passed since last_sync,
                    // and is then reset to 0.
                    if (f.retry_seconds > 0)
                    {
                        if (tjs.TotalSeconds > f.retry_seconds)
                        {
                            f.needsync = true;
                            f.retry_seconds = 0;
                        }
                    }
                    // Example: 30 minutes after startup, a folder last synced 90 seconds ago is
                    // due (more than 1 minute); 2 hours after startup the same folder waits until
                    // 5 minutes have passed.
                    if (tjs_startup.TotalMinutes < 60)
                    {
                        if (tjs.TotalMinutes > 1) f.needsync = true;
                    }
                    else
                    {
                        if (tjs.TotalMinutes > 5) f.needsync = true;

                    }
                    // A full remote scan is forced when the last one is more than an hour old,
                    // even if the change-marker check would not ask for one.
                    tjs = DateTime.Now.Subtract(f.last_remote);
                    if (tjs.TotalMinutes > 60.0)
                    {
                        f.check_remote = true;
                    }

                }

                // A removed folder is skipped while its sync is running and checked again on the
                // next pass. Otherwise it loses its local files (only if local_only) and both
                // indexes, leaves the list, and the list is saved. The break is needed because
                // changing a List during foreach makes the next step of the loop throw, so only
                // one folder is removed per pass.
                if (f.remove)
                {

                    if (f.busy)
                    {
                        //wait
                    }
                    else
                    {
                        check_delete_files(f);
                        OldIdx.remove(f.url, "lcl", f.user);
                        OldIdx.remove(f.url, "rmt", f.user);
                        list.Remove(f);
                        save();
                        do_gui = true;
                        break;
                    }

                }

                // needsync is cleared before sync_folder; if the folder is still busy, sync_folder
                // returns without queuing anything, and the request waits until the timer marks
                // the folder again.
                if (f.needsync && !f.is_pause && !is_pause)
                {
                    f.needsync = false;
                    clib.imsg("sync_do starting folder {0}", f.lclpath);
                    sync_folder(f);
                }
                // done_purge is never reset in this class, so purge runs once per folder for the
                // life of the process.
                if (!f.done_purge)
                {
                    f.done_purge = true;
                    f.purge();
                }
            }

        }

        /// <summary>
        /// Acts only on folders marked both remove and local_only, and deletes the whole local
        /// directory tree; a failure is logged and sync_do still removes the folder from the list.
        /// </summary>
        private static void check_delete_files(Folder f)
        {
            if (!f.remove || !f.local_only) return;
            clib.imsg("sync_do DELETING ALL FILES in {0} START", clib.fileonly(f.lclpath));
            try
            {
                Directory.Delete(f.lclpath, true);
            }
            catch (Exception e)
            {
                clib.imsg("sync_do DELETING ALL FILES in {0} EXCEPTION {1}", clib.fileonly(f.lclpath), e.Message);
            }
            clib.imsg("sync_do DELETING ALL FILES in {0} COMPLETE", clib.fileonly(f.lclpath));
            return;
        }
        /// <summary>
        /// Counts refresh signals handed out by fix_gui: one for each flagged folder and one for a
        /// removal.
        /// </summary>
        public static int fix_count = 0;
        /// <summary>
        /// Returns true if any folder asked for a refresh or a folder was removed since the last
        /// call, and clears those flags so each signal is reported once.
        /// </summary>
        public static bool fix_gui() {
            bool x = false;
            
            lock (list)
            foreach (Folder f in list)
            {
                if (f.fix_gui)
                {
                    x = true;
                    fix_count++;
                    f.fix_gui = false;
                }
            }
            if (do_gui)
            {
                x = true;
                fix_count++;
                do_gui = false;
            }
            return x;
        }
        /// <summary>
        /// Marks every folder for a sync and a full remote scan; backdating last_online_check stops
        /// the 2-minute offline wait in sync_folder_thread from skipping the run. The runs start on
        /// the next sync_do pass, about a second later.
        /// </summary>
        public static void start_all()
        {
            
            last_online_check = DateTime.Now.Subtract(TimeSpan.FromDays(4));
            clib.imsg("sync_start event");
            lock (list)
            foreach (Folder f in list)
            {
                f.needsync = true;
                f.check_remote = true;
                clib.imsg("start_all check_remote set to true");
            }
        }
        /// <summary>
        /// Like start_all, but check_remote is left as it is, so sync_folder_scan can stop after
        /// the local comparison when nothing changed locally and the server's change marker gives
        /// no reason to scan.
        /// </summary>
        public static void start_all_fast()
        {
            last_online_check = DateTime.Now.Subtract(TimeSpan.FromDays(4));
            clib.imsg("sync_start event (fast)");
            lock (list)
            foreach (Folder f in list)
            {
                f.needsync = true;
                clib.imsg("start_all check_remote NOT set");
                
            }
        }

        // remove dir remote index
        public static bool webdav_rmdir(Iface myrmt, Folder f, Tree stuff)
        {
            // A single remote rmdir failure does not make this false; webdav_rmdir_one counts it
            // in f.nbad. Only exit, stop, the global paused setting, or the folder being removed
            // or local_only end the loop with false.
            bool ok = true;

            foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
            {
                Finfo finfo = kvp.Value;
                if (clib.is_exit() || f.stop_sync || Ini.istrue(En.paused))
                {
                    ok = false; break;
                }

                if (f.remove || f.local_only)
                {
                    ok = false; break;
                }
                webdav_rmdir_one(myrmt, finfo, f);
            }
            return ok;
        }

        // remove local dirs
        public static bool local_rmdir(Iface myrmt, Folder f, Tree stuff)
        {
            bool ok = true;
            long startup_time = clib.time();

            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    if (clib.is_exit() || f.stop_sync) return false;

                    string svrpath = f.svrpath_none().path_add(kvp.Value.relname);
                    string lclpath = f.lclpath.path_add(kvp.Value.relname);
                    try
                    {
                        f.oldlcl.delete(kvp.Key);
                        f.oldrmt.delete(kvp.Key);
                        clib.imsg("Deleting local directory {0}", lclpath);
                        f.log("Deleting local directory {0}", lclpath);
                        if (Directory.Exists(lclpath)) Directory.Delete(lclpath);

                    }
                    catch (Exception m)
                    {
                        f.log("Local Delete directory failed {0} {1}", lclpath, m.Message);
                        ok = false;
                    }

                }
            }
            return ok;
        }
        // create local dir index
        public static bool local_mkdir(Iface myrmt, Folder f, Tree stuff)
        {
            bool ok = true;
            long startup_time = clib.time();

            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    if (clib.is_exit() || f.stop_sync) return false;

                    string svrpath = f.svrpath_none().path_add(kvp.Value.relname);
                    string lclpath = f.lclpath.path_add(kvp.Value.relname);
                    if (!inside_folder(f.lclpath, lclpath))
                    {
                        f.log("Local create directory skipped, outside local folder {0}", lclpath);
                        ok = false;
                        continue;
                    }
                    try
                    {
                        f.log("mkdir  local directory {0}", lclpath);
                        if (!Directory.Exists(lclpath)) Directory.CreateDirectory(lclpath);
                        f.oldlcl.add(kvp.Value);
                        f.oldrmt.add(kvp.Value);
                    }
                    catch (Exception m)
                    {
                        f.log("Local create directory failed {0} {1}", lclpath, m.Message);
                        ok = false;
                    }

                }
            }
            return ok;
        }
        // create dir remote
        public static bool webdav_mkdir(Iface myrmt, Folder f, Tree stuff)
        {
            bool ok = true;

            foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
            {
                Finfo finfo = kvp.Value;
                if (clib.is_exit() || f.stop_sync || Ini.istrue(En.paused))
                {
                    ok = false;
                    break;
                }

                if (f.remove || f.local_only)
                {
                    ok = false;
                    break;
                }
                webdav_mkdir_one(myrmt, finfo, f);
            }
            return ok;
        }
        /// <summary>
        /// On success the directory goes into both indexes, so the next sync treats it as present
        /// on both sides.
        /// </summary>
        public static bool webdav_mkdir_one(Iface myrmt, Finfo finfo, Folder f)
        {
            string reason;
            if (!myrmt.MakeDirectory(finfo.relname, out reason))
            {
                f.log("remote:mkdir failed {0} {1}", finfo.relname, reason);
                f.nbad++;
                return false;
            }

            f.oldlcl.add(finfo);
            f.oldrmt.add(finfo);
            f.log("remote: created folder {0}", finfo.relname);
            return true;
        }
        /// <summary>
        /// Both index entries are dropped whether or not the remote rmdir worked, so a directory
        /// that failed to delete is no longer treated as synced before.
        /// </summary>
        public static bool webdav_rmdir_one(Iface myrmt, Finfo finfo, Folder f)
        {
            string reason;
            if (!myrmt.rmdir(finfo.relname, out reason))
            {
                f.log("remote:rmdir failed {0} {1}", finfo.relname, reason);
                f.nbad++;
                f.oldlcl.delete(finfo.relname);
                f.oldrmt.delete(finfo.relname);
                return false;
            }

            f.oldlcl.delete(finfo.relname);
            f.oldrmt.delete(finfo.relname);
            f.log("remote: rmdir folder {0}", finfo.relname);
            return true;
        }
      

        // remote delete
        public static bool webdav_delete(Iface myrmt, Folder f, Tree stuff)
        {
            return webdav_updown_pool(myrmt, f, stuff, false, true,true);
        }
        /// <summary>
        /// isdown true sends each file down the download branch and counts it in npooldown.
        /// </summary>
        public static bool webdav_download(Iface myrmt, Folder f, Tree stuff)
        {
            return webdav_updown_pool(myrmt, f, stuff, true, false, false);
        }
        /// <summary>
        /// domove becomes ThreadInfo's exists flag: when it is true and the folder keeps backintime
        /// copies, the server file being overwritten is moved aside first. sync_folder_scan passes
        /// false for new files and true for changed ones.
        /// </summary>
        public static bool webdav_upload(Iface myrmt, Folder f, Tree stuff, bool domove)
        {
            return webdav_updown_pool(myrmt, f, stuff, false, false,domove);
        }

        /// <summary>
        /// Queues one pool work item per file and shows progress such as "Put 3/10". After the
        /// loop, including an early break, it waits until both pool counters reach zero, so it
        /// returns only when every queued transfer has ended. It returns false if interrupted or if
        /// f.nbad is above zero; nbad counts the whole sync, so one earlier failure makes every
        /// later call return false.
        /// </summary>
        public static bool webdav_updown_pool(Iface myrmt, Folder f, Tree stuff, bool isdown, bool isdelete, bool domove)
        {
            bool ok = true;

            long startup_time = clib.time();

            clib.imsg("updown: starting {0} {1}", f.npoolup,f.npooldown);
            int total_count = stuff.tree.Count();
            int current = 0;
            WebDavRequest.Progress progressfunc = new WebDavRequest.Progress(f.progress);
            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    Finfo finfo = kvp.Value;
                    if (finfo.isfolder) continue; // should never happen
                    if (clib.is_exit() || f.stop_sync || Ini.istrue(En.paused))
                    {
                        ok = false;
                        break;
                    }

                    if (f.remove || f.local_only)
                    {
                        ok = false;
                        break;
                    }
                    // The same relname serves as the local and remote name here;
                    // pool_updown_thread joins it to f.lclpath and, URL-encoded, to the server
                    // path.
                    string lclpath = kvp.Value.relname;
                    if (isdown) f.set_state(string.Format("Get {0}/{1}", ++current, total_count));
                    else if (isdelete) f.set_state(string.Format("Del {0}/{1}", ++current, total_count));
                    else f.set_state(string.Format("Put {0}/{1}", ++current, total_count));

                    clib.imsg("updown: local name {0} remote name {1}", lclpath, kvp.Value.relname);

                    // The test is greater-than, so with max_qued() returning 4, a fifth item is
                    // queued when nqued is 4, and the loop waits once nqued reaches 5; at most
                    // max_qued()+1 transfers are outstanding.
                    while (f.nqued > myrmt.max_qued())
                    {
                        Thread.Sleep(100);
                    }
                    pool_updown(myrmt, lclpath, kvp.Value.relname, f, isdown, kvp.Value, isdelete, domove);
                }
            }
            while ((f.npoolup > 0) || (f.npooldown > 0))
            {
                Thread.Sleep(1000);
                clib.imsg("upload: Waiting for uploads to finish {0} {1}", f.npoolup, f.npooldown);
            }
            clib.imsg("upload: Uploads finished");
            if (f.nbad > 0) ok = false;
            return ok;
        }


        /// <summary>
        /// nqued and the per-direction counter are raised under lock(f) before the work item is
        /// queued, so the wait loop in webdav_updown_pool cannot see zero before the thread has
        /// run. The last parameter is stored as exists.
        /// </summary>
        private static void pool_updown(Iface myrmt, string lclpath, string rmtpath, Folder f, bool isdown, Finfo finfo, bool isdelete, bool exists)
        {
            lock (f)
            {
                f.nqued++;
            }

            ThreadInfo info = new ThreadInfo(myrmt, lclpath, rmtpath, f, isdown, finfo, isdelete, exists);
            lock (info.f)
            {
                if (isdown) f.npooldown++;
                else f.npoolup++;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(pool_updown_thread), info);
        }

        // true when path resolves to basepath or somewhere below it
        private static bool inside_folder(string basepath, string path)
        {
            try
            {
                char[] seps = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                string root = Path.GetFullPath(string.IsNullOrEmpty(basepath) ? "." : basepath).TrimEnd(seps) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(seps) + Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // move to backintime folder if not already there
        static bool move_backintime(Folder f, string lclpath)
        {
            clib.imsg("move_backintime: lcl: {0}", lclpath);
            if (File.Exists(lclpath))
            {
                if (lclpath.Contains(".backintime"))
                {
                    clib.imsg("move_backintime: skipping file in backintime folder :-) {0}", lclpath);
                    return true;
                }
                try
                {
                    string dest = clib.backintime(lclpath, f.lclpath);
                    if (dest == null) clib.imsg("backintime: null path {0} {1} ", lclpath, f.lclpath);
                    if (dest != null)
                    {
                        if (!Directory.Exists(dest.path_only())) Directory.CreateDirectory(dest.path_only());
                        clib.imsg("move_backintime: Moving {0} to {1}", lclpath, dest);
                        f.log("local:backintime moving {0} to {1}", lclpath, dest);
                        File.Move(lclpath, dest);
                    }
                }
                catch (Exception e)
                {
                    clib.imsg("Unable to move {0} {1}", lclpath, e.Message);
                    f.log("local:backintime FAILED moving {0} {1} ", lclpath, e.Message);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false with back null for paths already inside .backintime; otherwise back is the
        /// backup path that clib.backintime computes against "/". Callers test back, not the return
        /// value.
        /// </summary>
        static bool remote_backintime(ThreadInfo ti, string rmtpath, out string back)
        {
            back = null;
            clib.imsg("remote_backintime {0}", rmtpath);

            if (rmtpath.Contains(".backintime"))
            {
                clib.imsg("move_backintime: skipping remote file in backintime folder :-) {0}", rmtpath);
                return false;
            }
            clib.imsg("remote_backintime {0} {1} {2}", rmtpath, ti.f.rem_path, ti.f.rem_url);
            back = clib.backintime(rmtpath, "/");
            return true;
        }

        /// <summary>
        /// Runs on a pool thread for one file. The server path is the URL-encoded rmtpath joined to
        /// svrpath_none(), and the local path is joined to f.lclpath. Whatever happens in the three
        /// branches, the counters are lowered at the end, which is what webdav_updown_pool waits
        /// on.
        /// </summary>
        private static void pool_updown_thread(Object obj)
        {
            ThreadInfo ti = obj as ThreadInfo;
            string reason;

            Folder f = ti.f;
            clib.imsg("upload: pool thread doing an {0} {1}", ti.isdown ? "download" : "upload", ti.lclpath);
            WebDavRequest.Progress progressfunc = new WebDavRequest.Progress(ti.f.progress);

            string svr_path = f.svrpath_none().path_add(clib.myurl_encode(ti.rmtpath));
            string lcl_path = f.lclpath.path_add(ti.lclpath);

            try
            {
                ti.f.update_stats(ti.myrmt);
                // With backintime on, the server file is first renamed to its backup path and then
                // deleted. A reason containing "(404)" counts as already gone: the indexes are
                // cleared and nbad is left alone. Any other failure raises nbad and keeps the
                // index entries.
                if (ti.isdelete)
                {
                    clib.imsg("pool_updown: doing delete {0}", svr_path);
                    f.nrmtdel++;
                    // intro backintime move the file
                    if (f.is_backintime)
                    {
                        string back;
                        remote_backintime(ti, svr_path, out back);
                        if (back != null)
                        {
                            ti.myrmt.rename(svr_path, back, out reason);
                            f.log("remote: backintime: Moved file {0} {1}", back, reason);
                        }
                    }

                    if (!ti.myrmt.delete(svr_path, out reason))
                    {
                        if (!reason.Contains("(404)"))
                        {
                            f.log("remote: Delete failed {0} {1}", svr_path, reason);
                            ti.f.nbad += 1;
                        }
                        else
                        {
                            f.log("remote: Delete fail but didn't exist, so probably ok.  {0} {1}", svr_path, reason);
                            f.oldlcl.delete(ti.lclpath);
                            f.oldrmt.delete(ti.lclpath);
                        }
                    }
                    else
                    {
                        f.oldlcl.delete(ti.lclpath);
                        f.oldrmt.delete(ti.lclpath);
                        f.log("remote: Deleted {0}", svr_path);
                    }
                }
                else if (ti.isdown)
                {

                    #region isdown
                    // Downloads to a ".down_tmp" sibling and only replaces the real file after
                    // success, so a broken transfer never replaces the existing local copy.
                    string lcl_tmp = lcl_path + ".down_tmp";
                    clib.imsg("pool_updown: doing download {0}", svr_path);
                    if (File.Exists(lcl_tmp))
                    {
                        clib.imsg("File EXISTS: {0}", lcl_tmp);
                    }
                    // A server name that resolves outside the local folder is refused and counted
                    // as a failure, before anything is written.
                    if (!inside_folder(f.lclpath, lcl_path))
                    {
                        ti.f.log("remote:download skipped, outside local folder {0}", svr_path);
                        ti.f.nbad += 1;
                    }
                    else if (!ti.myrmt.download(svr_path, lcl_tmp, out reason, ti.f, progressfunc, ti.finfo.size))
                    {
                        ti.f.log("remote:download failed {0} {1}", svr_path, reason);
                        ti.f.nbad += 1;
                    }
                    else
                    {
                        // success, copy into the real file now.
                        if (f.is_backintime)
                        {
                            move_backintime(ti.f, lcl_path);
                        }
                        try
                        {
                            // A failed swap is only logged; the size check below then decides what
                            // happens to whatever file is at lcl_path.
                            if (File.Exists(lcl_path)) File.Delete(lcl_path);
                            File.Move(lcl_tmp, lcl_path);
                        }
                        catch (Exception e)
                        {
                            f.log("Rename failed {0} {1}", lcl_tmp, e.Message);
                        }
                        // Example: the server listed 2048 bytes but 1500 arrived, so the file is
                        // deleted and dropped from both indexes, and it is treated as not yet
                        // synced on the next run.
                        if (clib.file_size(lcl_path) != ti.finfo.size)
                        {
                            f.log("remote: Downloaded file is the wrong size {0} instead of {1} so deleting it", clib.file_size(lcl_path), ti.finfo.size);
                            File.Delete(lcl_path);
                            f.oldlcl.delete(ti.lclpath);
                            f.oldrmt.delete(ti.lclpath);
                        }
                        else
                        {
                            // The local copy takes the server's modification time before both
                            // indexes record the server's Finfo.
                            File.SetLastWriteTime(lcl_path, ti.finfo.modified);
                            f.oldrmt.add(ti.finfo);
                            f.oldlcl.add(ti.finfo);
                            clib.imsg("remote: Downloaded {0}", lcl_path);
                            f.log("remote: Downloaded {0}", lcl_path);
                            f.oldlcl.test("TESTING STEP1");
                        }
                        ti.f.update_stats(ti.myrmt);
                        ti.f.ndownloaded++;

                    }
                    #endregion

                }
                else
                {
                    // Uploads to svr_path plus a number from 0 to 8999 plus the isyncu_temp
                    // suffix, for example "/a/b.txt" followed by "4711" and the suffix. Both scans
                    // exclude "*" plus that suffix, so leftover temporary files are never synced
                    // back.
                    string rmtmove = null;

                    clib.imsg("pool_updown: doing upload {0} {1}", svr_path, ti.exists);

                    //////////////////
                    // Upload
                    //////////////////
                    // if its overwriting a file, backup first.
                    if (f.is_backintime && ti.exists)
                    {
                        // The backup path is only worked out here; the rename to it happens after
                        // the upload succeeds, so a failed upload leaves the old server file where
                        // it was.
                        remote_backintime(ti, svr_path, out rmtmove);
                    }
                    {
                        string svr_tmp = svr_path + String.Format("{0}", random.Next(0, 9000)) + clib.isyncu_temp();
                        if (!ti.myrmt.upload(lcl_path, svr_tmp, out reason, progressfunc))
                        {
                            clib.imsg("myrmt.upload failed ");
                            ti.f.log("remote:upload failed {0} {1}", svr_path, reason);
                            ti.f.nbad += 1;
                        }
                        else
                        {
                            if (rmtmove != null)
                            {
                                ti.myrmt.rename(svr_path, rmtmove, out reason);
                                f.log("remote: backintime Moved file {0} {1}", rmtmove, reason);
                            }
                            // Old file moved aside first, then the temporary file renamed over the
                            // real name; if this rename fails, it is only logged, the indexes and
                            // nuploaded stay unchanged, and the temporary file stays on the
                            // server.
                            if (!ti.myrmt.rename(svr_tmp, svr_path, out reason))
                            {
                                clib.imsg("myrmt.upload/rename failed {0} {1}", svr_path, reason);
                            }
                            else
                            {
                                // A failed set_date is logged but does not stop the file being
                                // recorded as uploaded.
                                if (!ti.myrmt.set_date(svr_path, ti.finfo.modified, out reason))
                                {
                                    clib.imsg("myrmt.set_date {0} {1}", svr_path, reason);
                                }

                                ti.f.update_stats(ti.myrmt);
                                clib.imsg("myrmt.upload worked ");
                                clib.imsg("ti upload worked {0}", ti.lclpath);
                                f.oldlcl.add(ti.finfo);
                                f.oldlcl.test("TESTING STEP2");
                                f.oldrmt.add(ti.finfo);
                                ti.f.nuploaded++;
                                f.log("remote: Uploaded {0}", lcl_path);

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // a throw here would skip the counts below, and the updown loop waits on them
                f.log("remote: transfer failed {0} {1}", lcl_path, e.Message);
                ti.f.nbad += 1;
            }
            lock (ti.f)
            {
                ti.f.nqued--;
                if (ti.isdown)
                {
                    ti.f.npooldown--;
                }
                else
                {
                    ti.f.npoolup--;
                }
            }
            clib.imsg("upload: pool thread done {0} - completed", ti.lclpath);
        }


        /// <summary>
        /// Renames server files from relname to newname, which remote_merge set, for files changed
        /// on both sides where the local copy is newer. The first failure returns false, and
        /// sync_folder_scan then skips every upload and download in this run.
        /// </summary>
        public static bool webdav_rename(Iface myrmt, Folder f, Tree stuff)
        {
            long startup_time = clib.time();

            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    if (clib.is_exit() || f.stop_sync) return false;

                    string from = f.svrpath_none().path_add(clib.myurl_encode(kvp.Value.relname));
                    string to = f.svrpath_none().path_add(clib.myurl_encode(kvp.Value.newname));
                    string reason;
                    if (!myrmt.rename(from, to, out reason))
                    {
                        f.log("Rename failed {0} {1}", from, reason);
                        return false;
                    }
                    else
                    {
                        f.log("Renamed {0} {1}", from, to);
                    }
                    clib.imsg("Renamed {0} to {1}", from, to);
                    f.nrmtrename++;
                    f.oldlcl.add(kvp.Value);
                    f.oldrmt.add(kvp.Value);
                    f.oldlcl.test("TESTING STEP3");
                }
            }
            return true;
        }
        /// <summary>
        /// Moves a local file into an isyncu_trash directory one level above f.lclpath, keeping the
        /// file's path with any "X:" drive prefix removed. An earlier trash copy of the same name
        /// is renamed with a _N suffix, and the moved file's time is set to now; errors are only
        /// logged.
        /// </summary>
        public static void local_delete_safe_unusednow(Folder f, string fname)
        {

            string device = "";
            string from = fname;

            int colon = fname.IndexOf(":");
            if (colon > 0)
            {
                from = fname.Substring(colon + 1);
                device = fname.Substring(0, colon + 1);

            }

            try
            {

                from = f.lclpath.path_add("../isyncu_trash" + from);
                clib.imsg("local_delete_safe {0} {1}", fname, from);
                string path = Path.GetDirectoryName(from);
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                if (File.Exists(from))
                {
                    File.Move(from, from + "_" + (++del_version));
                }

                File.Move(fname, from);
                f.log("local: Deleted {0} {1}", fname, from);
                File.SetLastWriteTime(from, DateTime.Now);

            }
            catch (Exception x)
            {
                clib.imsg("local_delete_safe failed {0} {1}", from, x.Message);
            }
        }

        /// <summary>
        /// Deletes local files that were removed on the server, first moving them to backintime if
        /// that is on, and removes each from the locals tree and both indexes. Paths outside the
        /// folder and failed deletes make the result false, but the loop continues.
        /// </summary>
        public static bool local_delete(Folder f, Tree stuff, Tree lcl)
        {
            long nsofar = 0;
            bool ok = true;
            long startup_time = clib.time();
            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    if (clib.is_exit() || f.stop_sync) return false;
                    string svr_path = f.svrpath_none().path_add(kvp.Value.relname);
                    string lcl_path = f.lclpath.path_add(kvp.Value.relname);
                    if (!inside_folder(f.lclpath, lcl_path))
                    {
                        f.log("Local Delete skipped, outside local folder {0}", lcl_path);
                        ok = false;
                        continue;
                    }
                    try
                    {
                        if (f.is_backintime)
                        {
                            move_backintime(f, lcl_path);
                        }
                        if (File.Exists(lcl_path)) File.Delete(lcl_path);
                        lcl.delete(kvp.Key);
                        f.oldlcl.delete(kvp.Key);
                        f.oldrmt.delete(kvp.Key);
                        nsofar += kvp.Value.size;
                        // The +1 keeps the rate calculation from dividing by zero; for example,
                        // 500000 bytes with diff 5 logs 100 k/s.
                        long diff = clib.time() - startup_time + 1;
                        clib.imsg("LOCAL Deleted {0} in {1} {2}k/s", nsofar, diff, ((double)nsofar / diff) / 1000);
                        f.nlcldel++;
                    }

                    catch (Exception m)
                    {
                        f.log("Local Delete failed {0} {1}", lcl_path, m.Message);
                        ok = false;

                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// For files changed on both sides where the server copy is newer, renames the local copy
        /// to relname + "_ISYNC_LCL_" + its modified time (year, month abbreviation, day, hour,
        /// minute) and adds it to tosend, so it uploads as a new file. The original name is taken
        /// out of changed, so the server version is downloaded into that name instead of being
        /// overwritten.
        /// </summary>
        public static bool local_merge(Folder f, Tree stuff, Tree changed, Tree tosend)
        {
            bool ok = true;
            long startup_time = clib.time();
            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    Finfo lcl_file = kvp.Value;
                    if (clib.is_exit() || f.stop_sync) return false;

                    if (lcl_file.isfolder) continue;

                    string svr_path = f.svrpath_none().path_add(kvp.Value.relname);
                    string lcl_path = f.lclpath.path_add(kvp.Value.relname);


                    string new_name = kvp.Value.relname + "_ISYNC_LCL_" + kvp.Value.modified.ToString("yyyy_MMM_dd_hh_mm");
                    string new_path = f.lclpath.path_add(new_name);

                    if (!inside_folder(f.lclpath, lcl_path) || !inside_folder(f.lclpath, new_path))
                    {
                        f.log("Local conflict rename skipped, outside local folder {0}", lcl_path);
                        ok = false;
                        continue;
                    }

                    // The entry leaves changed before the rename is tried, so even if the rename
                    // fails, the older local content is not uploaded over the server copy.
                    lock (changed.tree)
                    {
                        changed.tree.Remove(kvp.Key);
                    }
                    try
                    {
                        f.log("Conflict: local file rename {0} to {1}", lcl_path, new_path);
                        File.Move(lcl_path, new_path);
                        Finfo f2 = new Finfo(new_name, kvp.Value.modified, kvp.Value.size, false);
                        lock (tosend.tree)
                        {
                            tosend.tree.Add(f2.relname, f2);
                        }
                    }

                    catch (Exception m)
                    {
                        f.log("Local conflict rename  failed {0} {1}", new_path, m.Message);
                        ok = false;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// For files where the local copy is newer, sets newname to relname + "_ISYNC_RMT_" + the
        /// entry's modified time, and swaps the download entry to that new name with the server's
        /// date and size. webdav_rename later moves the server copy there, so it downloads
        /// alongside, and the local version uploads under the original name.
        /// </summary>
        public static bool remote_merge(Folder f, Tree stuff, Tree changed)
        {
            bool ok = true;
            long startup_time = clib.time();
            lock (stuff.tree)
            {
                foreach (KeyValuePair<string, Finfo> kvp in stuff.tree)
                {
                    Finfo info = kvp.Value;
                    kvp.Value.newname = kvp.Value.relname + "_ISYNC_RMT_" + kvp.Value.modified.ToString("yyyy_MMM_dd_hh_mm");
                    if (info.isfolder) continue;
                    // the renamed server copy is fetched with the server's date and size
                    Finfo rmt = changed.tree[kvp.Value.relname];
                    Finfo newinfo = new Finfo(kvp.Value.newname, rmt.modified, rmt.size,false);
                    changed.tree.Remove(kvp.Value.relname);
                    changed.tree.Add(newinfo.relname, newinfo);

                }
            }
            return ok;
        }




        public static void sync_folder_x(Folder f)
        {
        }
        /// <summary>
        /// busy is tested and set under lock(f), so each folder has at most one sync thread. The
        /// local function captures f for the pool callback, and sync_folder_thread clears busy when
        /// it finishes or skips.
        /// </summary>
        public static void sync_folder(Folder f)
        {
            lock (f)
            {
                if (f.busy) return;
                f.busy = true;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(worker));
            void worker(Object obj) { sync_folder_thread(f); }
        }
        // can't be in local because of ftp link requirements
        static Iface remote_choose(Folder f)
        {

            string url = f.url.ToLower();
            if (url.StartsWith("http:")) return new Remote(f); else if (url.StartsWith("https:")) return new Remote(f); else if (url.StartsWith("ftp:")) return new FtpRmt(f); else return new RLocal(f);
        }
       /// <summary>
       /// Writes a small file to the work area, uploads it as /test_upload.delete_me and deletes it
       /// again; the first failure returns false with the remote's reason, and if only the delete
       /// fails, the test file stays on the remote.
       /// </summary>
       public static bool run_test(Folder f, out string reason)
        {
            string rmtname = "/test_upload.delete_me";
            File.WriteAllText(clib.work("test.upload"), "test file\r\n");
            clib.imsg("run-test running");
            Iface myrmt = remote_choose(f);
            if (!myrmt.upload(clib.work("test.upload"), rmtname, out reason, null))
            {
                clib.imsg("run_test: reason1 is {0}", reason);
                return false;
            }

            if (!myrmt.delete(rmtname, out reason))
            {
                clib.imsg("run_test: reason2 is {0}", reason);
                return false;

            }
            clib.imsg("run-test running - completed ok");
            return true;

        }
        /// <summary>
        /// Scans rem_path and returns every folder name except the empty or root name and names
        /// containing "/.", which are hidden directories such as "/.Trash". If the scan fails, it
        /// returns false with reason "" and folders null.
        /// </summary>
        public static bool list_folders(Folder f, out string reason, out string [] folders)
        {
            clib.imsg("run-test-folders running");
            
            Iface myrmt = remote_choose(f);
            reason = "";
            folders = null;
            bool ok;
            Tree me = myrmt.Scan(f.rem_path, out ok, true,true);
            if (!ok) 
            {
                clib.imsg("run_test: reason2 is {0}", reason);
                return false;

            }
            List<string> folder_list = new List<string>();
            foreach (KeyValuePair<string,Finfo> kvp in me.tree) {
                Finfo finfo = kvp.Value;
                if (!finfo.isfolder) continue;
                string folder = finfo.relname;
                if (folder.Length == 0||folder == "/") continue; //watch out for root
                if (folder.Contains("/.")) continue;             // macos
                folder_list.Add(folder);
            }
            folders = folder_list.ToArray();
            clib.imsg("run-test-folders running - completed ok");
            return true;
            
        }
        /// <summary>
        /// Opens fresh index objects for every run. If the last scan failed less than 2 minutes
        /// ago, it clears busy and returns before nbusy is raised. Otherwise it resets the per-run
        /// counters, runs sync_folder_scan, saves the indexes when that returns true, releases any
        /// remote lock, and clears busy.
        /// </summary>
        public static void sync_folder_thread(Folder f)
        {
            string reason;
            Iface myrmt = remote_choose(f);
            f.oldlcl = new OldIdx(f.url, "lcl", f.user); // last lcl file sync
            f.oldrmt = new OldIdx(f.url, "rmt", f.user); // last svr file sync
            f.uploading = new OldIdx(f.url, "up", f.user); // "up" index: loaded, not read by the sync
            f.downloading = new OldIdx(f.url, "down", f.user); // "down" index: loaded, not read by the sync

            // Set at the start as well as the end, so sync_do's interval counts from when a run
            // began, even a skipped or failed one.
            f.last_sync = DateTime.Now;
            if (!is_online)
            {
                TimeSpan tspan = DateTime.Now.Subtract(last_online_check);
                if (tspan.TotalMinutes < 2)
                {
                    clib.imsg("sync skipped as connection failed {0} seconds ago", tspan.TotalSeconds);
                    f.set_state("WaitRetry");
                    lock (f)
                    {
                        f.busy = false;
                    }
                    return;
                }
            }
            f.fstate = FState.updating;

            f.fix_gui = true;
            f.fix_count++;
            lock (nbusy_lock)
            {
                nbusy++;
            }

            clib.imsg("Sync starting for folder {0}", f.lclpath);
            // These are per-run counts; webdav_updown_pool checks nbad, so a failure anywhere in
            // this run turns later transfer steps false.
            f.nbad = f.nrmtdel = f.nlcldel = f.ndownloaded = f.nuploaded = 0;
            f.set_state("Scanning Local"); 
            f.log("Sync starting {0}", f.lclpath);
            if (!Directory.Exists(f.lclpath))
            {
                f.path_missing = true;
                f.log("Local path missing");
                f.set_state("Path Missing?");
            }
            else
            {
                Tree oldtolcl;
                Tree oldreftp;
                // true can also come after the change-marker scan fails; oldreftp is then null, so
                // only the local index gains entries, and both indexes are still saved.
                if (sync_folder_scan(f, myrmt, out oldtolcl, out oldreftp))
                {
                    clib.imsg("Saving oldlcl and oldrmt states =================");
                    f.oldlcl.test("before addmissing");
                    f.oldlcl.addmissing(oldtolcl); // and locally deleted.
                    f.oldlcl.test("after add missing");
                    f.oldlcl.save();

                    f.oldrmt.test("step3");
                    if (oldreftp != null) f.oldrmt.addmissing(oldreftp);
                    f.oldrmt.test("step4");
                    f.oldrmt.save();
                    f.last_sync = DateTime.Now;
                }
            }

            clib.imsg("done2: ... +++++++++++++++++++++");
            // Later assignments win, so a folder that is both stopped and paused shows "Paused".
            if (f.stop_sync) f.set_state("Stopped");
            if (f.local_only) f.set_state("Done");
            if (Ini.istrue(En.paused)) f.set_state("Paused");
            // The index objects are released after each run; the next run opens them again from
            // storage.
            f.oldlcl = f.oldrmt = null;

            clib.imsg("Total sync by the end {0} \n", f.tosync);
            // A lock token on the remote means "/" was locked during the run; unlock is tried
            // twice, and failures are only logged.
            if (myrmt.get_locktoken().Length > 0)
            {
                if (!myrmt.unlock("/", out reason))
                {
                    clib.imsg("Unlock failed, retrying... {0}", reason);
                    if (!myrmt.unlock("/", out reason))
                    {
                        clib.imsg("Unlock failed again... {0}", reason);
                    }
                    else
                    {
                        clib.imsg("Unlock second attempt worked {0}", reason);

                    }
                }
                else
                {
                    clib.imsg("Unlock worked {0}", reason);

                }
            }
            f.update_stats(myrmt);
            f.last_sync = DateTime.Now;

            // busy is cleared before cleanup and before nbusy is lowered, so sync_do may queue the
            // next run for this folder while this thread is still releasing its own remote object.
            lock (f)
            {
                f.busy = false;
            }
            myrmt.cleanup();
            clib.imsg("SYNC FUNCTION FINISHED");
            lock (nbusy_lock)
            {
                nbusy--;
            }
        }

        // scans local and remote trees and transfers the differences,
        // returns true when the old indexes should be saved
        static bool sync_folder_scan(Folder f, Iface myrmt, out Tree oldtolcl, out Tree oldreftp)
        {
            Tree svrfiles;
            bool ok;
            // The change-marker check is always on, and send_changed turns true only when this run
            // has uploads.
            bool get_isyncu_changed = true;
            bool send_changed = false;
            string reason;
            string isyncu_changed = "/.isyncu_changed";
            oldtolcl = null;
            oldreftp = null;

            // The local tree drops the folder's exclude patterns and leftover temporary upload
            // names before any comparison.
            Tree locals = Local.scan(f, f.lclpath);
            locals.show("Local scan");
            locals = locals.exclude(f.exclude);
            locals = locals.exclude("*" + clib.isyncu_temp());

            f.set_totals(locals);
            f.log("Found nfiles={0} size={1} ",f.nfiles, clib.nice_n(f.size));

            if (clib.is_exit() || f.stop_sync)
            {
                return false;
            }
            // A local_only folder stops after the local scan and totals; returning false means the
            // indexes are not saved.
            if (f.local_only)
            {
                return false;
            }

            if (Ini.istrue(En.paused))
            {
                return false;
            }
            if (f.stop_sync)
            {
                return false;
            }
            f.set_state("Scanning Old");
            // oldtosvr is the local index (local state after the last sync) and oldftlcl is the
            // remote index (server state after the last sync).
            Tree oldtosvr = f.oldlcl.scan();
            Tree oldftlcl = f.oldrmt.scan();
            if (clib.is_exit() || f.stop_sync) return false;

            // Local entries that the local index lacks; the caller adds them with addmissing once
            // this method returns true.
            oldtolcl = locals.not_in(f.oldlcl.Items);
            clib.imsg("addold: found {0} to add to oldlcl", oldtolcl.count());



            f.set_state("Upload Newer");
            clib.imsg("Find Local message not in old (toupload)");
            // Local entries missing from either index; for example, a file created locally since
            // the last sync is in neither, so it becomes an upload candidate.
            Tree ltosvr = locals.not_in(oldftlcl);
            Tree ltosvr2 = locals.not_in(oldtosvr);
            ltosvr.add_tree(ltosvr2);

            clib.imsg("Find old messages not in local (todelete)");
            // In the local index but gone from disk, so deleted locally and a candidate for remote
            // delete.
            Tree todelete_step1 = oldtosvr.not_in(locals);

            todelete_step1.show("todelete_step1");

            clib.imsg("Find lcl messages newer than old message (changed_upload) or older, so different!!!");
            // Local files whose entry differs from the local index, whether newer or older, become
            // changed uploads; folders and backintime paths are removed.
            Tree changed_upload = locals.changed(oldtosvr,false);
            changed_upload = changed_upload.exclude_folders();
            changed_upload = changed_upload.exclude("*.backintime");
            changed_upload.show("changed_upload");
            f.set_state("Checking Remote");
            // now ready for a remote update
            last_online_check = DateTime.Now;
            f.last_sync = DateTime.Now;
            clib.imsg("SCANNING REMOTE SERVER =========");
            if (get_isyncu_changed)
            {
                // Scans only the "/.isyncu_changed" marker; a null or failed result sets is_online
                // false and returns true, so the indexes are saved with local additions only.
                svrfiles = myrmt.Scan(isyncu_changed, out ok, false, false);
                if ( (svrfiles == null) || (!ok))
                {
                    f.log("Aborting sync as remote scan returned null, check user/password and url, ports, firewall etc");
                    f.set_state("Failed Scan");
                    
                    is_online = false;
                    return true;
                }
                if (svrfiles != null && svrfiles.tree.Count() > 0)
                {
                    try
                    {

                        // The "this" entry holds the server marker's date, which is compared with
                        // the local work copy's date. If the local copy is less than 3 seconds
                        // older, nothing is done; otherwise the local copy takes the server time
                        // and a full scan is forced. Example: local 10:00:00 and server 10:00:02
                        // gives -2, skip; server 10:00:10 gives -10, scan.
                        Finfo f1 = svrfiles.tree["this"];
                        if (f1 == null) clib.imsg("isycu_changed: tree entry is null");
                        else
                        {

                            clib.imsg("isycu_changed: tree entry is {0}", f1.modified);
                            DateTime myfiledate = clib.get_date_normal(clib.work(isyncu_changed));
                            TimeSpan difference = myfiledate.Subtract(f1.modified);
                            clib.imsg("Myfiledate={0} diff={1} serverdate={2}", myfiledate, difference, f1.modified);
                            if (difference.TotalSeconds > -3)
                            {
                                clib.imsg("isycnu_changed: more than 3 - SKIP SYNC FRom remote server");
                            }
                            else
                            {
                                clib.imsg("isycnu_changed: less than or zero - updating last access time... and doing a sync...");
                                Directory.SetLastWriteTime(clib.work(isyncu_changed), f1.modified);
                                DateTime mydate2 = clib.get_date_normal(clib.work(isyncu_changed));
                                clib.imsg("my date2 is myfiledate={0} whatIgotfromserver={1}", mydate2, f1.modified);
                                f.check_remote = true;
                                clib.imsg("isyncu_changed check_remote set to true");
                            }

                        }
                        
                    } catch (Exception e) {
                        clib.imsg("ignore exception {0}", e.Message);
                    }
                }
                else
                {
                    clib.imsg("isyncu_changed file not found - not critical...");
                }
            }

            // With nothing changed locally and no forced scan, the run counts as a success without
            // touching the server; returning false keeps the indexes as they were.
            if ( (!f.check_remote) && (changed_upload.count() == 0) && (todelete_step1.count() == 0) && (ltosvr.count() == 0))
            {
                clib.imsg("Nothing changed locally, and not force, so stopping");
                f.set_state("Done");
                f.log("Nothing locally changed, and no changes detected on server, so not scanning server");
                f.fstate = FState.good;
                f.last_success = DateTime.Now;
                return false;
            }

            f.set_state("Scanning Remote");
            clib.imsg("SCANNING REMOTE SERVER check_remote={0} last={1} ", f.check_remote, f.last_remote);
            f.last_remote = DateTime.Now;
            f.log("Scanning remote server this time");
            f.check_remote = false;
            // A failure of the full scan returns false, unlike a failure of the marker scan, so
            // the indexes are not saved.
            svrfiles = myrmt.Scan("/", out ok, true, false);
            if (svrfiles != null) svrfiles.show("RemoteTree");
            clib.imsg("SCANNING REMOTE SERVER =========done");
            if (!ok)
            {
                f.log("Aborting sync as remote scan failed");
                f.set_state("Failed");
                is_online = false;
                return false;
            }
            // The server tree is filtered like the local one, and additionally loses the marker
            // file and names that valid_names rejects.
            svrfiles =  svrfiles.exclude(f.exclude); // from folder settings

            svrfiles = svrfiles.exclude( "*" + clib.isyncu_temp()); // from upload pool
            svrfiles = svrfiles.exclude(isyncu_changed);
            svrfiles = svrfiles.valid_names(); // remove invalid names
            if (svrfiles.count() == 0)
            {
                f.log("Warning no files found on remote server");
            }

            // Server entries that the remote index lacks; the caller adds them to oldrmt after the
            // run.
            oldreftp = svrfiles.not_in(f.oldrmt.Items);
            clib.imsg("addoldrmt: found {0} to add", oldreftp.count());

            // Only a successful full scan puts the folder back online for the offline wait.
            is_online = true;
            if (clib.is_exit() || f.stop_sync)
            {
                return true;
            }

            ltosvr = ltosvr.newer(svrfiles, true);

            clib.imsg("Find remote messages not in local (todownload)");

            // A file on the server but missing locally is downloaded only if the local index never
            // had it; if the index had it, it was deleted locally and is handled as a remote
            // delete instead.
            Tree todownload = svrfiles.not_in(locals);
            todownload = todownload.not_in(oldtosvr);
            if (f.send_only) todownload = new Tree();

            clib.imsg("Find remote messages newer than saved remote");

            // Server entries newer than the remote index are changed downloads, without folders or
            // backintime paths.
            Tree changed_download = svrfiles.newer(oldftlcl, false);
            changed_download = changed_download.exclude_folders();
            changed_download = changed_download.exclude("*.backintime");
            changed_download.show("ChangedDownload");
            // changed remote file
            Tree changed_remote_file = changed_download.newer(changed_upload, false); // changed remote.
            Tree changed_local_file = changed_upload.newer(changed_download, false);
            changed_remote_file.show("clashlcl");
            changed_local_file.show("clashrmt");

            local_merge(f, changed_remote_file, changed_upload, ltosvr);
            remote_merge(f, changed_local_file, changed_download);
            
            clib.imsg("Find local messages in oldsvr but not in remote (to delete locally)");

            // local in oldftl, but not in server  - deleted on server
            Tree todelete_from_lcl = locals.is_in(oldftlcl).not_in(svrfiles);
            // send_only clears every download and delete list, so nothing local is removed or
            // overwritten.
            if (f.send_only)
            {
                todelete_from_lcl = new Tree(); // no files deleted
                todelete_step1 = todelete_from_lcl;
                todownload = todelete_from_lcl;
                changed_download = todelete_from_lcl;
            }
            // remove excludes

            ltosvr = ltosvr.exclude(f.exclude);
            changed_upload = changed_upload.exclude(f.exclude);

            todownload = todownload.exclude(f.exclude);
            changed_download = changed_download.exclude(f.exclude);

            todelete_step1 = todelete_step1.exclude(f.exclude);
            todelete_from_lcl = todelete_from_lcl.exclude(f.exclude);

            todelete_step1.show("todelete_step2");

            changed_download = changed_download.exclude_folders();
            changed_upload = changed_upload.exclude_folders();
            // A file changed locally is kept even if the server deleted it, and a file changed on
            // the server is not deleted there even if it was deleted locally.
            todelete_from_lcl = todelete_from_lcl.not_in(changed_upload);
            todelete_from_lcl.show("lcldelete_later");
            todelete_step1 = todelete_step1.not_in(changed_download);
          
            // Folder entries are split off to drive the mkdir and rmdir steps; the file lists that
            // remain drive the pool transfers.
            Tree folder_tocreate = ltosvr.exclude_files();
            Tree folder_todelete = todelete_step1.exclude_files();
            Tree folder_lcldelete = todelete_from_lcl.exclude_files();
            Tree folder_lcladd = todownload.exclude_files();
            changed_download = changed_download.exclude_folders();
            changed_upload = changed_upload.exclude_folders();
            todownload = todownload.exclude_folders();
            ltosvr = ltosvr.exclude_folders();
            todelete_from_lcl = todelete_from_lcl.exclude_folders();
            todelete_step1 = todelete_step1.exclude_folders();

            changed_upload.show("UploadChanged");
            ltosvr.show("Upload");
            todelete_step1.show("Delete");
            todownload.show("Download");
            changed_download.show("ChangedDownload2");
            todelete_from_lcl.show("lcldelete");
            folder_tocreate.show("folder_tocreate");
            folder_todelete.show("folder_todelete");
            folder_lcldelete.show("folder_lcldelete");
            folder_lcladd.show("folder_lcladd");

            todownload.show("download with no folders");

            // tosync is the total size in bytes. send_changed is set only when this client has
            // uploads, so downloads alone never touch the server marker. f.size and f.nfiles grow
            // by the pending downloads, because the totals came from the local scan.
            f.tosync = ltosvr.total_size();
            f.tosync += changed_upload.total_size();
            if (f.tosync > 0)
            {
                // files to sync, so signal to others afterwards.
                send_changed = true;
            }
            f.tosync += changed_download.total_size();
            f.tosync += todownload.total_size();
            f.size += todownload.total_size();
            f.nfiles += todownload.count();
            // total comes from local

            clib.imsg("Total sync {0} upload {1} download {2} \n", f.tosync, ltosvr.total_size(), todownload.total_size());
            f.fix_gui = true;


            // When automodify is off and local deletes are pending, the thread waits for the UI's
            // answer: retry puts those files back into the upload list, ok keeps the deletes, and
            // any other answer, including none after exit or stop, cancels them.
            if (!Ini.istrue(En.automodify))
            {
                if (todelete_from_lcl.total_size() > 0)
                {
                    // The main form's timer shows the Changes dialog for ask_delete and holds
                    // Sync.list locked until ask_result is set.
                    f.ask_result = Folder.AskResult.none;
                    f.ask_delete = todelete_from_lcl;
                    f.set_state("Confirm deletes");
                    while (f.ask_delete != null && !clib.is_exit() && !f.stop_sync) Thread.Sleep(100);
                    // Taking and releasing the lock waits until the UI thread lets go of
                    // Sync.list, so ask_result is read only after the dialog has finished.
                    lock (list) { }
                    if (f.ask_result == Folder.AskResult.retry)
                    {
                        ltosvr.add_tree(todelete_from_lcl);
                        f.tosync += todelete_from_lcl.total_size();
                    }
                    if (f.ask_result != Folder.AskResult.ok)
                        todelete_from_lcl = new Tree();
                }
                else
                {
                    clib.imsg("lcldelete size is ZERO so not asking if we should do it");
                }
            }

            f.was = f.tosync;
            f.start = DateTime.Now;

            // Each step runs only if the one before it succeeded: local mkdir, conflict renames,
            // new uploads, changed uploads, both downloads, remote deletes, then directory
            // removals. The server renames must come before changed_upload writes the original
            // names, and directories are removed after their files because the local
            // Directory.Delete is non-recursive.
            bool transferred = false;
            webdav_mkdir(myrmt, f, folder_tocreate);
            if (local_mkdir(myrmt, f, folder_lcladd) && webdav_rename(myrmt, f, changed_local_file))
            {
                // ok, dir now created - now send.
                f.set_state("Send new");
                ltosvr.set_isupstream(svrfiles); // whats missing at the remote server
                if (webdav_upload(myrmt, f, ltosvr, false))
                {
                    f.set_state("Send changed");

                    if (webdav_upload(myrmt, f, changed_upload, true)
                        && webdav_download(myrmt, f, todownload)
                        && webdav_download(myrmt, f, changed_download)
                        && webdav_delete(myrmt, f, todelete_step1))
                    {
                        Tree svrrm = svrfiles.not_in(todelete_step1);
                        if (webdav_rmdir(myrmt, f, folder_todelete) && local_rmdir(myrmt, f, folder_lcldelete))
                        {
                            clib.imsg("Total sync after download  {0} \n", f.tosync);
                            if (send_changed)
                            {
                                clib.imsg("Uploading isyncu_changed filed to notify other clients...");
                                // Writes "now" to the work copy of the marker and uploads it,
                                // changing the server marker's date that other clients compare in
                                // their marker check.
                                File.WriteAllText(clib.work(isyncu_changed), "now");
                                if (!myrmt.upload(clib.work(isyncu_changed), isyncu_changed, out reason, null))
                                {
                                    clib.imsg("upload of .changed file failed {0}", reason);
                                }
                                else
                                {
                                    clib.imsg("upload of .changed file WORKED ");
                                    f.last_success = DateTime.Now;
                                }
                            }
                            if (!f.send_only)
                            {
                                f.set_state("Del local");
                                // Local deletes run last, after every transfer has succeeded, and
                                // never for send_only folders.
                                local_delete(f, todelete_from_lcl, locals);
                            }
                            f.update_stats(myrmt);
                            f.set_state("Done");

                            locals.not_in(todelete_from_lcl);
                            clib.imsg("SYNC COMPLETED OK, {0} uploaded, {1} downloaded, {2} deleted locally, {3} deleted remotely, {4} failures", f.nuploaded, f.ndownloaded, f.nlcldel, f.nrmtdel, f.nbad);
                            f.log("Sync Completed {0} uploaded, {1} downloaded, {2} deleted locally, {3} deleted remotely, {4} failures", f.nuploaded, f.ndownloaded, f.nlcldel, f.nrmtdel, f.nbad);
                            f.fstate = FState.good;
                            f.last_success = DateTime.Now;
                            f.last_sync = DateTime.Now;
                            transferred = true;
                        }
                    }
                }
            }
            if (!transferred)
            {
                f.fstate = FState.bad;
                f.set_state("Failed");
                clib.imsg("Failed I think");
            }
            // true even after a failed transfer, so the caller saves the indexes with whatever was
            // recorded during the partial run.
            return true;
        }
        /// <summary>
        /// Lock object for nbusy, used in sync_folder_thread around the increment and the
        /// decrement.
        /// </summary>
        static string nbusy_lock = "test";
    }


}
