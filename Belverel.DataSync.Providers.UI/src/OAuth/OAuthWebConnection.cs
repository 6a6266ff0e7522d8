using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.UI.OAuth
{
    /// <summary>
    /// Shows the authorisation page of an OAuth provider. The provider that opened it ends it
    /// with CloseMe once it has the code, or CancelMe.
    /// </summary>
    public class OAuthWebConnection : Form
    {
        private readonly WebBrowser webBrowser;

        public OAuthWebConnection(string url)
        {
            Text = "Authorise";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(800, 640);

            webBrowser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            Controls.Add(webBrowser);

            Load += (s, e) => webBrowser.Navigate(new Uri(url));
        }

        public void CloseMe()
        {
            Invoke(new Action(() =>
            {
                DialogResult = DialogResult.OK;
                Close();
            }));
        }

        public void CancelMe()
        {
            Invoke(new Action(() =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }));
        }
    }
}
