/*
 * Asks what to do when a folder's local path is missing: recreate it and fetch everything again,
 * recreate it and sync as it is, or start shutdown.
 */
using System;
using System.Windows.Forms;
using FenneRo;

using synclib;

namespace isyncu.UI
{
    public partial class Missing : Form
    {
        Folder f;
        public Missing(Folder f)
        {
            this.f = f;
            InitializeComponent();
            l_path.Text = f.lclpath;
        }

        private void redownload_Click(object sender, EventArgs e)
        {
            System.IO.Directory.CreateDirectory(f.lclpath);
            Sync.clean(f);
            f.needsync = true;
            f.check_remote = true;

            Close();
        }

        /// <summary>
        /// Unlike redownload, this does not call Sync.clean and does not set check_remote. It only
        /// recreates the directory and marks the folder for sync.
        /// </summary>
        private void erase_all_Click(object sender, EventArgs e)
        {

            System.IO.Directory.CreateDirectory(f.lclpath);
            f.needsync = true;

            Close();
        }

        private void shutdown_Click(object sender, EventArgs e)
        {
            clib.start_shutdown();
            Close();
        }
    }
}
