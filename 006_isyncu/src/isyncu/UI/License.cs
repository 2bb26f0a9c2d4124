using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FenneRo;


namespace isyncu.UI
{
    public partial class License : Form
    {
        public License()
        {
            InitializeComponent();
            // Mono's WebBrowser has no engine here, so the page is shown as plain text.
            string html = Regex.Replace(File.ReadAllText(clib.app("license.htm")), @"\s+", " ");
            // Runs after whitespace is collapsed, so each closing p or h3 turns into one blank
            // line.
            html = Regex.Replace(html, @"\s*</(p|h3)>\s*", "\r\n\r\n");
            // Tags are stripped before entities are decoded, so encoded angle brackets stay as
            // text.
            web.Text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
        }

        private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

        }

    }
}
