/*
 * Main window of a folder-sync tool. The constructor sets up the work folder and config, takes an
 * exclusive lock on main.lock so that only one copy runs, loads sync.dat into Sync.list, binds
 * that list to the owner-drawn list box and starts the sync thread. A 500 ms timer on the UI
 * thread drives everything after that: it handles deferred closing, refreshes the list, folds the
 * folder states into the tray icon and text, and shows dialogs that the sync side requests through
 * Folder fields. It also handles the first-run license prompt, alerts and version checks. A user
 * close only hides the window to the tray; a real shutdown goes through allow_close and do_close,
 * and FormClosing saves state and waits for the sync threads. Context-menu handlers act on the row
 * stored in myselect at right-click.
 */
using FenneRo;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Windows.Forms;
using synclib;


namespace isyncu.UI
{
    public partial class Mainform : Form
    {
        /// <summary>
        /// Used once by list_SelectedIndexChanged to call clear_sel on the first selection change,
        /// then cleared; it is static, so it is shared by every instance.
        /// </summary>
        private static bool first_time = true;
        /// <summary>
        /// Last aggregate state shown on the tray icon. The icon is swapped only when the state
        /// changes, so starting at bad means a first tick that is also bad keeps the designer icon.
        /// </summary>
        private synclib.FState barstate = synclib.FState.bad;

        /// <summary>
        /// The single Log window; see open_log_window.
        /// </summary>
        static Log log_window = null;
        /// <summary>
        /// Font is set before InitializeComponent, so controls created there take the message-box
        /// font as their ambient font. init_clib must run before Ini.init, because clib.work builds
        /// paths inside the folder that init_clib sets.
        /// </summary>
        public Mainform()
        {
            this.Font = SystemFonts.MessageBoxFont;
            InitializeComponent();
            init_clib();
            Ini.init(clib.work("config.dat"));
            // The ?? keeps the built-in Sync.update_server when the app config has no
            // update_server key.
            Sync.update_server = System.Configuration.ConfigurationManager.AppSettings["update_server"] ?? Sync.update_server;
            try
            {
                // FileShare.None keeps this handle exclusive within the process and the byte lock
                // between processes, so a second copy fails here and closes itself. iStream is
                // static and never disposed, which holds the lock until exit; it is set only once
                // the lock is held.
                FileStream lck = File.Open(clib.work("main.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                lck.Lock(0, 1);
                iStream = lck;
                clib.imsg("Got the exclusive lock on main.lock");
            }
            catch (Exception e)
            {
                // do_close makes the first timer tick close the form. Because iStream stays null,
                // FormClosing then skips saving, and the return skips loading sync.dat, so the
                // list stays unbound.
                clib.imsg("Unable to get main.lock - so exiting... {0}",e.Message);
                do_close = true;
                return;
            }
            // A missing sync.dat marks a first run. That registers startup and sets do_setup,
            // which keeps the window unminimized and triggers the license dialog on the first
            // tick.
            if (!File.Exists(clib.work("sync.dat")))
            {
                synclib.Misc.set_startup(true);
                do_setup = true;
            }
            // Folders are loaded before the list box is bound to Sync.list, and the sync thread
            // starts only after binding.
            Sync.load(clib.work("sync.dat"));
            list.DataSource = Sync.list;
            clear_sel();
            Sync.start_sync_thread();
            clear_sel();
            
            clib.imsg("Home path is {0}", clib.work(""));
            this.Text = string.Format("IsyncU {0}", clib.Version());
            if (!do_setup)
                WindowState = FormWindowState.Minimized;
            // Shows the paused flag persisted in the ini on the Pause button and the tray item.
            pause_set();
        }

        /// <summary>
        /// Makes record_crash report only the first crash, even if several exceptions arrive.
        /// </summary>
        static bool done_crash = false;

        /// <summary>
        /// Sync is paused first so no more file work runs, and the log is flushed so the tail read
        /// from imsg.log holds the latest lines. The text plus tail goes to crash_last.txt with a
        /// timestamp, to the clipboard without the timestamp, and into the CrashLog dialog. Setting
        /// do_close afterwards lets the next tick close the app without saving.
        /// </summary>
        public static void record_crash(string info)
        {
            if (done_crash) return;
            done_crash = true;
            Sync.set_pause(true);
            clib.imsg("Exception Occurred ***********");
            clib.log_flush();
            string tail = clib.tail(clib.log_file("imsg.log"), 3000);
            clib.imsg("Log exception Unhandled, please post to isyncu support page {0}",
                info);
            info += "\r\n\r\nTAIL of log file\r\n\r\n" + tail;
            File.WriteAllText(clib.work("crash_last.txt"), info + "\r\n\r\n" + DateTime.Now.ToString());
            CrashLog cl = new CrashLog(String.Format("Crash report, please post details to the support page, thanks\n{0}\n",info));
            Process.Start("http://support.example/post.htm");
            Clipboard.SetText(info);
            cl.ShowDialog();
            do_close = true;
        }

        /// <summary>
        /// There is only ever one Log window; log_window is never cleared, so later calls do nothing even
        /// after that window is closed.
        /// </summary>
        public static void open_log_window()
        {
            if (log_window == null)
            {
                log_window = new Log();
                log_window.Show();
            }
        }

        /// <summary>
        /// The work, log and temp folders all point to an isyncu folder under the user's
        /// ApplicationData. CreateDirectory does nothing if the folder already exists.
        /// </summary>
        private void init_clib()
        {
            string s = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            s += "\\isyncu";
            Directory.CreateDirectory(s);
            clib.set_work(s);
            clib.set_log(s);
            clib.set_tmp(s);
            clib.init_log_files();
        }

        private void configToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Config c = new Config();
            c.ShowDialog();
        }

        private void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void folddlg_HelpRequest(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Draws each Folder row as columns placed at the X positions of the header labels lfiles,
        /// ltosync, lstate, lfolder, lremote and lnetwork, so moving a label in the designer moves
        /// its column. An index below zero arrives when there is nothing to draw.
        /// </summary>
        private void list_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) return;
            Font f = this.Font;
            Folder item = (Folder)list.Items[e.Index];
            // For a selected row the event args are rebuilt with the Selected bit removed by XOR
            // (known to be set here) and a LightBlue back colour. DrawBackground then paints light
            // blue instead of the system highlight.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                e = new DrawItemEventArgs(e.Graphics,
                                          e.Font,
                                          e.Bounds,
                                          e.Index,
                                          e.State ^ DrawItemState.Selected,
                                          e.ForeColor,
                                          Color.LightBlue);

            e.DrawBackground();
            if (item != null)
            {
                Point p = e.Bounds.Location;
                Point p1 = p;
                p.Offset(lfiles.Location.X,0);
                // "#,##0." adds thousands separators, so 12345 files shows as 12,345 before the
                // size.
                e.Graphics.DrawString(item.nfiles.ToString("#,##0.")+"/"+clib.nice_n(item.size)+"b", f,System.Drawing.Brushes.Black, p);
                p = p1;
                p.Offset(ltosync.Location.X, 0);
                e.Graphics.DrawString(clib.nice_n(item.tosync) + "b", f, Brushes.Black, p);
                p = p1;
                p.Offset(lfolder.Location.X, 0);
                // The bar and state text are drawn only when size is above zero, which also keeps
                // the division off zero. n is the synced fraction: size 1000 and tosync 250 give n
                // 0.75 and dn 0.25. The bar runs from the folder column to the row's right edge,
                // and a paused folder's DarkOrange overrides the state colour.
                if (item.size > 0)
                {
                    double n, dn;
                    n = 1 - (double)item.tosync / item.size;
                    dn = 1 - n;
                    int wd = e.Bounds.Width - p.X;
                    Brush b = Brushes.LightGreen;
                    if (item.fstate == FState.bad)
                        b = Brushes.Red;
                    if (item.fstate == FState.unknown)
                        b = Brushes.LightGray;
                    if (item.fstate == FState.updating)
                        b = Brushes.Orange;
                    if (item.is_pause)
                        b = Brushes.DarkOrange;
                    e.Graphics.FillRectangle(b, p.X, p.Y, wd, e.Bounds.Height);
                    // While partly synced, the right-hand dn share of the bar is painted
                    // LightSteelBlue: with wd 400 and dn 0.25 that is the last 100 px.
                    if(n>0 && n<0.999)
                        e.Graphics.FillRectangle(Brushes.LightSteelBlue, p.X + wd - (int)(dn*wd), p.Y, (int)(dn*wd), e.Bounds.Height);


                    p = p1;
                    p.Offset(lstate.Location.X, 0);
                    string st = item.get_state();
                    if (n > 0 && n < 0.999)
                        st += ", " + clib.percent(n) + " " + item.speed() + "/s";
                    e.Graphics.DrawString(st, f, Brushes.Black, p);
                    p = p1;

                }

                // No wrap with an ellipsis clips the path and URL to their column, whose width is
                // the gap to the next header label.
                StringFormat sf = new StringFormat();
                sf.Trimming = StringTrimming.EllipsisCharacter;
                sf.FormatFlags = StringFormatFlags.NoWrap;

                p = p1;
                p.Offset(lfolder.Location.X, 0);
                RectangleF r = new RectangleF(p, new SizeF(lremote.Location.X - lfolder.Location.X, 20));
                // The local path is drawn over the state-coloured bar, which starts at the same
                // lfolder X.
                e.Graphics.DrawString(item.lclpath, f, Brushes.Black, r, sf);

                p = p1;
                p.Offset(lremote.Location.X, 0);
                r = new RectangleF(p, new SizeF(lnetwork.Location.X - lremote.Location.X, 20));
                e.Graphics.DrawString(item.url, f, Brushes.Black, r, sf);

                p = p1;
                p.Offset(lnetwork.Location.X, 0);
                e.Graphics.DrawString(String.Format("{0}/{1}",
                                     clib.nice_int(item.total_in),
                                     clib.nice_int(item.total_out)),
                                     f, Brushes.Black, p);


            }

        }

        private void list_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (first_time)
            {
                clear_sel();
                first_time = false;
            }
        }

        private void syncNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Sync.start_all();
        }

        /// <summary>
        /// WinForms calls this, and timer_Tick also calls it with e null, which skips the
        /// user-close check. Without allow_close a user close hides to the tray and cancels.
        /// Otherwise folders and ini are saved, exit is signalled and Sync.wait(10) waits for the
        /// sync threads. The final do_close makes the Close that follows return early here instead
        /// of saving twice.
        /// </summary>
        private void Mainform_FormClosing(object sender, FormClosingEventArgs e)
        {
            clib.imsg("mainform_closing event stepa");
            // When do_close is set, or main.lock was never obtained, the close goes ahead without
            // saving; this covers the lock failure and the crash path.
            if (do_close || iStream == null)
                return;
            clib.imsg("mainform_closing event stepb");

            if (e != null)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                    if (!allow_close)
                    {
                        clib.imsg("mainform_closing userclosing, so minimize instead..");
                        Visible = false;
                        e.Cancel = true;
                        return;
                    }
            }

            clib.imsg("mainform_closing sync.save");
            Sync.save();

            clib.imsg("mainform_closing Ini.save");
            Ini.save();
            clib.imsg("mainform_closing set_exit");
            clib.set_exit();
            clib.imsg("mainform_closing wait for sync threads to finish");
            Sync.wait(10);
            clib.imsg("mainform_closing all good, shutting down nicely now");
            do_close = true;

        }

        private void logbox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void Mainform_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When set, the next tick turns it into allow_close and calls Close, and FormClosing
        /// returns without saving.
        /// </summary>
        static bool do_close = false;

        private void clear_sel()
        {
        }

        /// <summary>
        /// Uses the row stored at right-click, not list.SelectedIndex, and only sets the folder's
        /// needsync flag.
        /// </summary>
        private void syncNowToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int i = myselect;
            if (i == -1)
            {
                return;
            }

            clib.imsg("Selected item {0}", list.Items[i]);
            Folder item = (Folder)list.Items[i];
            item.needsync = true;
            clear_sel();
        }

        /// <summary>
        /// Row index under the cursor at the last right mouse-down or double-click. It is -1 when
        /// no item was hit, starts at 0, and is set back to -1 after a removal.
        /// </summary>
        int myselect;

        /// <summary>
        /// Runs before the context menu opens: it selects the row under the cursor, records it for
        /// the menu handlers and labels pausethis as Pause or UnPause for that folder.
        /// </summary>
        private void list_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                list.SelectedIndex = list.IndexFromPoint(e.Location);
                myselect = list.IndexFromPoint(e.Location);
                int i = myselect;
                if (i == -1)
                {
                    return;
                }
                Folder item = (Folder)list.Items[i];
                if (item.is_pause)
                    pausethis.Text = "UnPause";
                else
                    pausethis.Text = "Pause";
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // allow_close stops FormClosing from turning this into hide-to-tray, so state is saved
            // and the app exits.
            allow_close = true;
            Close();
        }



        private void b_add_folder_Click(object sender, EventArgs e)
        {

        }

        private void b_sync_now_Click(object sender, EventArgs e)
        {
            Sync.start_all();
        }

        private void b_settings_Click(object sender, EventArgs e)
        {
            Config c = new Config();
            c.ShowDialog();
        }

        /// <summary>
        /// Only marks the folder with remove; it is not taken out of Sync.list here. Resetting
        /// myselect makes later menu actions do nothing until the next right-click.
        /// </summary>
        private void removeFromListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int i = myselect;
            if (i == -1)
            {
                return;
            }

            clib.imsg("Selected item {0}", list.Items[i]);
            Folder item = (Folder)list.Items[i];
            item.remove = true;
            clear_sel();
            myselect = -1;
        }

        /// <summary>
        /// While false, a user close (the title-bar X) hides the window instead of exiting.
        /// </summary>
        static bool allow_close = false;
        /// <summary>
        /// Deferred close is checked first, so nothing else runs on a tick that closes.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (do_close)
            {
                do_close = false;
                allow_close = true;
                Close();
                return;
            }

            if (Sync.fix_gui())
            {
                refresh();
            }

            // Starts as good and each non-good folder overwrites it, so the last non-good folder
            // in list order wins: bad then updating gives updating.
            FState fstate = FState.good;
            lock (Sync.list)
            {
                foreach (Folder f in Sync.list)
                {
                    if (f.fstate != FState.good)
                        fstate = f.fstate;
                    // ask_delete is cleared before the modal Changes dialog so later ticks do not
                    // reopen it. OK maps to ok, Retry to retry and anything else to none. The
                    // dialog is shown inside the lock, so other code that locks Sync.list waits
                    // until the user answers.
                    if (f.ask_delete != null)
                    {
                        clib.imsg("f.ask_delete is not null");
                        Changes c = new Changes(f.ask_delete);
                        clib.imsg("f.ask_delete so created 'changes' object");
                        f.ask_delete = null;
                        DialogResult dr = c.ShowDialog();
                        clib.imsg("f.ask_delete so created 'changes' object, got response...");
                        if (dr == DialogResult.OK)
                            f.ask_result = Folder.AskResult.ok;
                        else if (dr == DialogResult.Retry)
                            f.ask_result = Folder.AskResult.retry;
                        else
                            f.ask_result = Folder.AskResult.none;
                    }
                    // The flag is cleared first, so the Missing dialog appears once each time the
                    // sync side sets it.
                    if (f.path_missing)
                    {
                        f.path_missing = false;
                        Missing ms = new Missing(f);
                        ms.ShowDialog();
                    }
                }
            }

            if (fstate == FState.good)
                taskbar.Text = "All folders synced ok";
            else if (fstate == FState.bad)
                taskbar.Text = "One or more folders are NOT synced";
            else if (fstate == FState.updating)
                taskbar.Text = "Checking now...";
            else
                taskbar.Text = "Unknown state";
            // Unknown shares the red icon with bad, while the tooltip above still tells them
            // apart.
            if (barstate != fstate)
            {
                if (fstate == FState.good)
                {
                    taskbar.Icon = Properties.Resources.green;
                }
                else
                {
                    if (fstate == FState.updating)
                    {
                        taskbar.Icon = Properties.Resources.myicon;
                    }
                    else
                    {
                        taskbar.Icon = Properties.Resources.red;
                    }
                }
                barstate = fstate;
            }
            m_upgrade.Visible = Sync.enable_upgrade;
            // in_close lets this run once. FormClosing is called directly with null to save and
            // wait, and the Close that follows hits the early return because do_close is now true.
            if (clib.is_start_shutdown() && !in_close)
            {
                clib.imsg("tick: is_start_shutdown is true, and not in close");
                allow_close = true;
                in_close = true;
                Mainform_FormClosing(sender, null);
                Close();
                return;
            }

            // On first run, declining the license exits. Accepting it highlights Add Folder as the
            // next step.
            if (do_setup)
            {
                do_setup = false;

                License lc = new License();
                DialogResult dr = lc.ShowDialog();
                // Declining the license ends the app on first run without saving, so sync.dat
                // stays missing and the next start asks again; the sync thread still ends.
                if (dr != DialogResult.OK)
                {
                    allow_close = true;
                    do_close = true;
                    clib.set_exit();
                    Close();
                    return;
                }

                m_add_folder.BackColor = Color.LightGreen;
            }

            // The alert is cleared before the blocking MessageBox, so each alert shows once.
            if (Sync.gui_alert.Length > 0)
            {
                string s = Sync.gui_alert;
                Sync.gui_alert = "";
                MessageBox.Show(s);
            }
            if (Sync.is_online)
            {
                Sync.check_version_now();


            }

        }

        /// <summary>
        /// Refresh makes the bound list re-read Sync.list after folders are added or removed.
        /// Height only grows to fit the rows: 3 rows × 18 + 120 = 174.
        /// </summary>
        public void refresh()
        {
            ((CurrencyManager)list.BindingContext[Sync.list]).Refresh();
            clear_sel();
            int just_add = 120;
            int wanted = list.Items.Count * list.ItemHeight + just_add;
            if (this.Height < wanted)
                this.Height = wanted;
        }

        /// <summary>
        /// The FTP check comes before WebDAV, and anything else opens the local dialog. Sync.save
        /// runs only when the dialog returns OK.
        /// </summary>
        private void edit_folder(Folder f)
        {
            Form form = null;
            if (f.is_ftp())
                form = new AddFtp(f);
            else if (f.is_webdav())
                form = new AddWebdav(f,false);
            else
                form = new AddLocal(f);
            if (form.ShowDialog() == DialogResult.OK)
            {
                  Sync.save();
            }
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            {
                int i = myselect;
                if (i == -1)
                {
                    return;
                }
                clib.imsg("Selected item {0}", list.Items[i]);
                Folder item = (Folder)list.Items[i];
                edit_folder(item);
                clear_sel();
            }
        }

        /// <summary>
        /// Shows the selected folder's log file in a modal LogFile dialog.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            {
                int i = myselect;
                if (i == -1)
                {
                    return;
                }

                Folder item = (Folder)list.Items[i];
                LogFile lf = new LogFile(item.logfile());
                lf.ShowDialog();
                clear_sel();
            }
        }

        private void exploreFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            {
                int i = myselect;
                if (i == -1)
                {
                    return;
                }
                Folder item = (Folder)list.Items[i];
                try
                {
                    // Process.Start on a folder path opens it in the shell. A failure is reported
                    // in a message box rather than thrown.
                    Process.Start(item.lclpath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Sorry unable to open explorer on that path: " + item.lclpath + " " + ex.Message);
                }
                clear_sel();
            }

        }

        private void openISyncUToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Visible = true;
            Activate();
        }

        private void close_Click(object sender, EventArgs e)
        {
            allow_close = true;
            Close();
        }

        private void taskbar_DoubleClick(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Visible = true;
            Activate();
        }

        /// <summary>
        /// Click carries no button, so taskbar_MouseDown stores it in mouse_b. Only a left click
        /// restores the window, leaving the right button to the tray menu.
        /// </summary>
        private void taskbar_Click(object sender, EventArgs e)
        {
            if (mouse_b == MouseButtons.Left)
            {
                WindowState = FormWindowState.Normal;
                Visible = true;
                Activate();
            }
        }

        MouseButtons mouse_b;
        private void taskbar_MouseDown(object sender, MouseEventArgs e)
        {
            mouse_b = e.Button;
            if (e.Button == MouseButtons.Left)
            {
                Visible = true;
                Activate();
            }
        }

        private void lfolder_Click(object sender, EventArgs e)
        {

        }

        private void lremote_Click(object sender, EventArgs e)
        {

        }

        private void lfiles_Click(object sender, EventArgs e)
        {

        }

        private void upgrade_Click(object sender, EventArgs e)
        {
            DoUpgrade du = new DoUpgrade();
            du.ShowDialog();
        }

        private void list_MouseClick(object sender, MouseEventArgs e)
        {
            clear_sel();
        }

        private void m_addfolder_Click(object sender, EventArgs e)
        {

        }

        private void m_syncnow_Click(object sender, EventArgs e)
        {
            Sync.start_all();
        }

        private void m_settings_Click(object sender, EventArgs e)
        {
            Config c = new Config();
            c.ShowDialog();
        }

        private void m_shutdown_Click(object sender, EventArgs e)
        {
            allow_close = true;
            Close();
        }

        private void m_upgrade_Click(object sender, EventArgs e)
        {
            DoUpgrade du = new DoUpgrade();
            du.ShowDialog();
        }

        private void m_help_Click(object sender, EventArgs e)
        {
            Process.Start("http://product.example/help");
        }

        private void rmenu_Opening(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// The flush comes first so the opened file includes the latest messages; the file opens in
        /// its associated program.
        /// </summary>
        private void debugLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            clib.imsg_flush();
            Process.Start(clib.imsg_fname());
        }

        /// <summary>
        /// The orange colour is set only when paused; pause_Click resets it before calling here.
        /// </summary>
        private void pause_set()
        {
            if (Ini.istrue(En.paused))
            {
                pause.Text = "UnPause";
                pause.ForeColor = Color.Orange;
            }
            else
                pause.Text = "Pause";
            cpause.Text = pause.Text;
        }

        /// <summary>
        /// The button text decides the action: "Pause" means sync is running, so paused is set to
        /// true. The ini is saved at once, and the tray item cpause comes here through
        /// stopSyncingToolStripMenuItem_Click.
        /// </summary>
        private void pause_Click(object sender, EventArgs e)
        {
            pause.ForeColor = m_settings.ForeColor;
            if (pause.Text == "Pause")
                Ini.do_set(En.paused, true);
            else
                Ini.do_set(En.paused, false);
            Ini.save();
            pause_set();
        }

        private void rmenu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {

        }

        private void rmenu_Opened(object sender, EventArgs e)
        {
            
        }

        private void list_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            list.SelectedIndex = list.IndexFromPoint(e.Location);
            myselect = list.IndexFromPoint(e.Location);
            int i = myselect;
            if (i == -1)
            {
                return;
            }
            Folder item = (Folder)list.Items[i];
            try
            {
                Process.Start(item.lclpath);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Sorry unable to open explorer on that path: "+ item.lclpath + " "+ex.Message);
            }
            clear_sel();
        }

        private void taskbar_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void syncNowToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            Sync.start_all();
        }

        private void stopSyncingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            pause_Click(sender, e);
        }

        /// <summary>
        /// A new Folder is filled in by the dialog. On OK it is cleaned, added, saved and shown,
        /// and on cancel nothing is kept.
        /// </summary>
        private void addwebdav_Click(object sender, EventArgs e)
        {
            Folder f = new Folder();
            AddWebdav aw = new AddWebdav(f,true);
            DialogResult r = aw.ShowDialog();
            if (r == DialogResult.OK)
            {
                Sync.clean(aw.f);
                Sync.add(aw.f);
                Sync.save();
                refresh();
            }
        }

        private void addFolderToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
        }

        private void addftp_Click(object sender, EventArgs e)
        {
            Folder f = new Folder();
            AddFtp aw = new AddFtp(f);
            DialogResult r = aw.ShowDialog();
            if (r == DialogResult.OK)
            {
                Sync.clean(aw.f);
                Sync.add(aw.f);
                Sync.save();
                refresh();
            }
        }

        private void addlocal_Click(object sender, EventArgs e)
        {
            Folder f = new Folder();
            AddLocal aw = new AddLocal(f);
            DialogResult r = aw.ShowDialog();
            if (r == DialogResult.OK)
            {
                Sync.clean(aw.f);
                Sync.add(aw.f);
                Sync.save();
                refresh();
            }

        }

        /// <summary>
        /// Add Folder opens the m_add menu at the cursor to pick WebDAV, FTP or local.
        /// </summary>
        private void m_addfolder_Click_1(object sender, EventArgs e)
        {
            add_folder();
        }

        private void add_folder()
        {
            m_add.Show(Cursor.Position);
            m_add.Visible = true;

        }

        /// <summary>
        /// Reads the default value of HKCR\&lt;Extension&gt;, a type name such as txtfile for .txt,
        /// and opens that type's key writable. It writes MenuCommand to
        /// shell\&lt;MenuName&gt;\command and MenuDescription to shell\&lt;MenuName&gt;. The result
        /// is false if the extension key, its default value or the type key is missing, and true
        /// once the command key exists, even if the description is not written.
        /// </summary>
        public static bool AddContextMenuItem(string Extension, string MenuName, string MenuDescription, string MenuCommand)
        {
            bool bSuccess = false;

            Microsoft.Win32.RegistryKey keyHandle =
                Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Extension);

            if (keyHandle != null)
            {
                object extValue = keyHandle.GetValue("");
                string ExtKeyName = extValue == null ? null : extValue.ToString();
                keyHandle.Close();

                if (ExtKeyName != null)
                {
                    if (ExtKeyName.Length > 0)
                    {
                        keyHandle = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ExtKeyName, true);
                        if (keyHandle != null)
                        {
                            string itemKey = "shell\\" + MenuName + "\\command";

                            Microsoft.Win32.RegistryKey itemhandle = keyHandle.CreateSubKey(itemKey);
                            if (itemhandle != null)
                            {
                                itemhandle.SetValue("", MenuCommand);
                                itemhandle.Close();
                                itemhandle = keyHandle.OpenSubKey("shell\\" + MenuName, true);
                                if (itemhandle != null)
                                {
                                    itemhandle.SetValue("", MenuDescription);
                                    itemhandle.Close();
                                }
                                bSuccess = true;
                            }
                            keyHandle.Close();
                        }
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Toggles the per-folder pause and saves at once; the row's bar is drawn DarkOrange while
        /// paused.
        /// </summary>
        private void pausethis_Click(object sender, EventArgs e)
        {
            int i = myselect;
            if (i == -1)
            {
                return;
            }
            Folder item = (Folder)list.Items[i];
            item.is_pause = !item.is_pause;
            Sync.save();
        }

        /// <summary>
        /// Set by the constructor on first run and consumed by the first timer tick.
        /// </summary>
        static bool do_setup = false;

        /// <summary>
        /// Holds the locked main.lock handle for the process lifetime; null means the lock was
        /// never obtained.
        /// </summary>
        static Stream iStream = null;

        /// <summary>
        /// Makes the is_start_shutdown branch in timer_Tick run only once.
        /// </summary>
        static bool in_close = false;
    }
}
