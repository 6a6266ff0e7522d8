using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// A web page in a window.
    /// </summary>
    internal class FBrowser : Form
    {
        public FBrowser(System.Uri url)
        {
            Text = url.ToString();
            ClientSize = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            Controls.Add(browser);
            Shown += (s, e) => browser.Navigate(url);
        }
    }
}
