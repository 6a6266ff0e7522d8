using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Start-up splash: shows the application name and version, then closes itself.
    /// </summary>
    class FSplash : Form
    {
        private readonly Timer timer;

        public FSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = SystemColors.Window;
            Size = new Size(400, 160);

            Label title = new Label();
            title.Text = Resources.ApplicationName;
            title.Font = new Font(SystemFonts.DialogFont.FontFamily, 16F, FontStyle.Bold);
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.Dock = DockStyle.Fill;

            Label version = new Label();
            version.Text = "Version " + GetType().Assembly.GetName().Version;
            version.TextAlign = ContentAlignment.MiddleCenter;
            version.Dock = DockStyle.Bottom;
            version.Height = 30;

            Controls.Add(title);
            Controls.Add(version);

            timer = new Timer();
            timer.Interval = 1500;
            timer.Tick += delegate { timer.Stop(); Close(); };
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
