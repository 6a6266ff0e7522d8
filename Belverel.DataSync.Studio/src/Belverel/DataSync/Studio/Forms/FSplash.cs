using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Start-up splash window. It runs its own modal loop on a worker thread and closes itself
    /// once the wait handle is set (when the main window has been built).
    /// </summary>
    internal class FSplash : Form
    {
        private readonly EventWaitHandle handle;
        private readonly System.Windows.Forms.Timer timer;

        public FSplash(EventWaitHandle handle)
        {
            this.handle = handle;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(480, 200);
            BackColor = Color.FromArgb(0, 114, 198);
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.White,
                Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 16f),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = $"Data Synchronisation Studio\r\n\r\nVersion {typeof(FSplash).Assembly.GetName().Version}\r\nLoading..."
            });

            timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (handle.WaitOne(0))
                {
                    timer.Stop();
                    Close();
                }
            };
            Shown += (s, e) => timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
