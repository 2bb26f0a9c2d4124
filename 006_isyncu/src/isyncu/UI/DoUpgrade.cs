/*
 * Downloads the installer package from the update server on a background worker and starts it. A
 * UI timer reports progress, then either begins shutdown or shows the error and closes the form.
 * The worker and the timer share state only through the gotbytes, phase, do_shutdown and failed
 * fields: the worker writes them and each timer tick reads them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using FenneRo;

using Mylib;
using synclib;

namespace isyncu.UI
{
    public partial class DoUpgrade : Form
    {
        int gotbytes;
        string phase = "Downloading";
        public DoUpgrade()
        {
            InitializeComponent();

            gotbytes = 0;
            // The worker starts as soon as the form is constructed, before it is shown, so the
            // download runs even if Load does nothing.
            bg.RunWorkerAsync();

        }
        bool do_shutdown;
        string failed;
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            do_shutdown = false;
            failed = null;

            clib.imsg("upgrade_dowork, step1");
            string err;
            // get_file returns the byte count through gotbytes and an error text through err. On
            // success, Process.Start hands the downloaded .msi to its registered handler.
            if (WebHelpers.get_file(Sync.update_server + "/ftp/isyncu/setup_isyncu.msi", clib.work("setup_isyncu.msi"), out gotbytes, out err))
            {
                clib.imsg("upgrade_dowork, step2");
                phase = "Installing";

                Process.Start(clib.work("setup_isyncu.msi"));

               
                clib.imsg("upgrade_dowork, step3");
                do_shutdown = true;

            }
            else
            {
                failed = err;
                clib.imsg("upgrade_dowork, get_File failed, do some thing here!!!");

            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Progress is gotbytes measured against a fixed 1,600,000 bytes, so 800000 bytes shows
            // as clib.percent(0.5).
            info.Text = string.Format("{0} {1}", phase, clib.percent(gotbytes / 1600000.0));           

            if (do_shutdown)
            {
                clib.imsg("timer_tick: do_shutdown is set, yay");
                clib.start_shutdown();

                Close();
            }

            if (failed != null)
            {
                string message = failed;
                // failed is cleared before the modal MessageBox, because the timer keeps ticking
                // while the box is open and would otherwise show the message again.
                failed = null;

                MessageBox.Show(message);
                Close();

            }
        }

        private void DoUpgrade_Load(object sender, EventArgs e)
        {

        }

        private void info_Click(object sender, EventArgs e)
        {

        }
    }
}
