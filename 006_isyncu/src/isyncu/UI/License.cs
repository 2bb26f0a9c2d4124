using System.ComponentModel;
using System.Windows.Forms;
using FenneRo;


namespace isyncu.UI
{
    public partial class License : Form
    {
        public License()
        {
            InitializeComponent();
            web.Navigate(clib.app("license.htm"));
        }

        private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

        }

    }
}
