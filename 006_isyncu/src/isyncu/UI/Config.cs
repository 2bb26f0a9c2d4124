using System;
using System.Windows.Forms;
using synclib;

namespace isyncu.UI
{
    /// <summary>
    /// Settings dialog: one check box per Ini flag; pausing has its own button on the main form.
    /// Save writes the flags to the settings file and returns OK.
    /// </summary>
    public partial class Config : Form
    {
        public Config()
        {
            InitializeComponent();
            c_autosync_off.Checked = Ini.istrue(En.autosync_off);
            c_automodify.Checked = Ini.istrue(En.automodify);
            c_bad_modified.Checked = Ini.istrue(En.bad_modified);
        }

        private void save_Click(object sender, EventArgs e)
        {
            Ini.do_set(En.autosync_off, c_autosync_off.Checked);
            Ini.do_set(En.automodify, c_automodify.Checked);
            Ini.do_set(En.bad_modified, c_bad_modified.Checked);
            Ini.save();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
