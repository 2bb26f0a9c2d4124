using System;
using System.Windows.Forms;
using FenneRo;
using synclib;

namespace isyncu.UI
{
    /// <summary>
    /// Add or edit a WebDAV folder; AddFtp and AddLocal reuse it. Test checks the connection with
    /// Sync.run_test and fills the remote folder list with Sync.list_folders; Save copies the
    /// fields into f and returns OK.
    /// </summary>
    public partial class AddWebdav : Form
    {
        public Folder f;

        public AddWebdav(Folder f, bool isNew)
        {
            this.f = f;
            InitializeComponent();
            t_url.Text = f.rem_url;
            t_user.Text = f.user;
            t_pass.Text = f.pass;
            c_rem_path.Text = f.rem_path;
            // A new folder starts from the server and login of the folders already listed.
            string s, p;
            if (isNew && Sync.get_url(out s)) t_url.Text = s;
            if (isNew && Sync.get_userpass(out s, out p))
            {
                t_user.Text = s;
                t_pass.Text = p;
            }
            t_lclpath.Text = f.lclpath;
            t_exclude.Text = f.exclude;
            c_send_only.Checked = f.send_only;
            c_backintime.Checked = f.is_backintime;
        }

        /// <summary>
        /// Used by AddFtp and AddLocal: the title, the label of the URL field, and whether a login
        /// and a remote folder apply.
        /// </summary>
        protected void kind(string title, string url_label, bool login)
        {
            Text = title;
            l_url.Text = url_label;
            t_user.Enabled = t_pass.Enabled = c_rem_path.Enabled = login;
            b_browse_url.Visible = !login;
        }

        void fill(Folder x)
        {
            x.rem_url = t_url.Text.Trim();
            x.user = t_user.Text;
            x.pass = t_pass.Text;
            x.rem_path = c_rem_path.Text.Trim();
            x.lclpath = t_lclpath.Text.Trim();
            x.exclude = t_exclude.Text;
            x.send_only = c_send_only.Checked;
            x.is_backintime = c_backintime.Checked;
        }

        private void test_Click(object sender, EventArgs e)
        {
            Folder t = new Folder();
            fill(t);
            string reason;
            string[] folders;
            if (!Sync.run_test(t, out reason))
            {
                l_status.Text = "Connection failed: " + reason;
                return;
            }
            // list_folders scans rem_path below url, which already holds rem_path, so the listing
            // starts at the server's root.
            t.rem_path = "/";
            if (!Sync.list_folders(t, out reason, out folders))
            {
                l_status.Text = "Connection ok, listing the folders failed " + reason;
                return;
            }
            c_rem_path.Items.Clear();
            c_rem_path.Items.AddRange(folders);
            l_status.Text = String.Format("Connection ok, {0} folders found", folders.Length);
        }

        private void save_Click(object sender, EventArgs e)
        {
            if (t_lclpath.Text.Trim().Length == 0)
            {
                l_status.Text = "Choose the local folder to sync";
                return;
            }
            fill(f);
            clib.imsg("Folder saved {0} {1}", f.lclpath, f.url);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void browse_Click(object sender, EventArgs e)
        {
            TextBox t = sender == b_browse_url ? t_url : t_lclpath;
            folddlg.SelectedPath = t.Text;
            if (folddlg.ShowDialog() == DialogResult.OK)
                t.Text = folddlg.SelectedPath;
        }
    }
}
