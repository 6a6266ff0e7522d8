using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Start-up splash screen: the splash image when it is installed, else the program name. It
    /// closes after a moment, or when the given wait handle is set.
    /// </summary>
    public class FSplash : Form
    {
        private readonly EventWaitHandle _handle;
        private readonly System.Windows.Forms.Timer timer;

        public FSplash() : this(null)
        {
        }

        public FSplash(EventWaitHandle handle)
        {
            _handle = handle;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 200);
            BackColor = Color.White;

            if (File.Exists(Global.SplashImage))
            {
                PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Image = Image.FromFile(Global.SplashImage) };
                Controls.Add(picture);
            }
            else
            {
                Label label = new Label { Dock = DockStyle.Fill, Text = Global.ApplicationName, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold) };
                Controls.Add(label);
            }

            timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += new EventHandler(timer_Tick);
        }

        private int ticks;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            ticks++;
            bool signalled = _handle != null && _handle.WaitOne(0);
            if (signalled || (_handle == null && ticks >= 15))
            {
                timer.Stop();
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
