using System;
using System.Drawing;
using System.Windows.Forms;
using FenneRo;

namespace isyncu.UI
{
    /// <summary>
    /// Live view of the debug log: every tick shows its last 25000 characters again when they
    /// changed.
    /// </summary>
    public partial class Log : Form
    {
        public Log()
        {
            Font = SystemFonts.MessageBoxFont;
            InitializeComponent();
            timer_Tick(null, null);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            clib.imsg_flush();
            string s = clib.tail(clib.imsg_fname(), 25000);
            if (s == tlog.Text) return;
            tlog.Text = s;
            tlog.SelectionStart = s.Length;
            tlog.ScrollToCaret();
        }
    }
}
