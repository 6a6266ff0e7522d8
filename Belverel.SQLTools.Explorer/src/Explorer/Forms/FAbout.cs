using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// About box: program name and version.
    /// </summary>
    public class FAbout : Form
    {
        public FAbout()
        {
            Text = "About " + Global.ApplicationName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 130);

            Label label = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(296, 70),
                Text = string.Format("{0}\r\nVersion {1}", Global.ApplicationName, Assembly.GetExecutingAssembly().GetName().Version)
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(233, 95) };
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
