/*
 * Shows a given crash text in a multiline box with an Ok button.
 */
using System.Windows.Forms;

namespace isyncu.UI
{
    public partial class CrashLog : Form
    {
        public CrashLog(string x)
        {
            InitializeComponent();
            text.Text = x;

        }
    }
}
