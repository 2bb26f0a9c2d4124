/*
 * Shows the contents of a log file in a text box. The message-box font is set before the designer
 * controls are created.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FenneRo;
namespace isyncu.UI
{
    public partial class LogFile : Form
    {
        public LogFile(string fname)
        {
            Font = SystemFonts.MessageBoxFont;
            InitializeComponent();
            try
            {
                tlog.Text = File.ReadAllText(fname);
                // Selects a character ten before the end so the view scrolls to the latest lines.
                // Any read or select exception is swallowed and the form still opens.
                tlog.Select(tlog.Text.Length - 10, 1);
            }
            catch
            {

            }
        }

        private void tlog_TextChanged(object sender, EventArgs e)
        {

        }

        private void LogFile_Load(object sender, EventArgs e)
        {

        }
    }
}
