using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Browser window where the user signs in to the Ouvvi server a project is loaded from.
    /// </summary>
    internal class FOuvviSignIn : Form
    {
        public FOuvviSignIn()
        {
            Text = "Ouvvi Sign In";
            ClientSize = new Size(900, 650);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            Controls.Add(Browser);
        }

        public WebBrowser Browser { get; }
    }
}
