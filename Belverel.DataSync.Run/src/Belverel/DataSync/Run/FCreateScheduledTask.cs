using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Run
{
    /// <summary>
    /// Tools.CreateScheduledTask: asks for the solution file, the days of the week and the repeat
    /// interval (minutes) of the scheduled run.
    /// </summary>
    public class FCreateScheduledTask : Form
    {
        private readonly TextBox textProjectFileName = new TextBox();
        private readonly CheckBox[] days = new CheckBox[7];
        private readonly NumericUpDown numericInterval = new NumericUpDown();

        public FCreateScheduledTask()
        {
            UIFontHelper.SetFont(this);

            Text = "Create Scheduled Task";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 190);

            Controls.Add(new Label { Text = "Solution:", Location = new Point(12, 15), AutoSize = true });
            textProjectFileName.Location = new Point(90, 12);
            textProjectFileName.Width = 320;
            Controls.Add(textProjectFileName);
            var browse = new Button { Text = "...", Location = new Point(415, 11), Width = 30 };
            browse.Click += new EventHandler(browse_Click);
            Controls.Add(browse);

            string[] names = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
            for (int i = 0; i < days.Length; i++)
            {
                days[i] = new CheckBox { Text = names[i], Location = new Point(12 + i * 62, 50), Width = 60, Checked = i < 5 };
                Controls.Add(days[i]);
            }

            Controls.Add(new Label { Text = "Repeat every (minutes):", Location = new Point(12, 92), AutoSize = true });
            numericInterval.Location = new Point(170, 90);
            numericInterval.Minimum = 1;
            numericInterval.Maximum = 1440;
            numericInterval.Value = 60;
            Controls.Add(numericInterval);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(290, 150) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(372, 150) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        void browse_Click(object sender, EventArgs e)
        {
            using (var f = new OpenFileDialog())
            {
                f.Filter = "Data Sync Run Files (*.dsrun)|*.dsrun";
                f.FileName = ProjectFileName;
                if (f.ShowDialog(this) == DialogResult.OK)
                    ProjectFileName = f.FileName;
            }
        }

        public string ProjectFileName
        {
            get { return textProjectFileName.Text; }
            set { textProjectFileName.Text = value; }
        }

        public bool Monday { get { return days[0].Checked; } set { days[0].Checked = value; } }
        public bool Tuesday { get { return days[1].Checked; } set { days[1].Checked = value; } }
        public bool Wednesday { get { return days[2].Checked; } set { days[2].Checked = value; } }
        public bool Thursday { get { return days[3].Checked; } set { days[3].Checked = value; } }
        public bool Friday { get { return days[4].Checked; } set { days[4].Checked = value; } }
        public bool Saturday { get { return days[5].Checked; } set { days[5].Checked = value; } }
        public bool Sunday { get { return days[6].Checked; } set { days[6].Checked = value; } }

        public int Interval
        {
            get { return (int)numericInterval.Value; }
            set { numericInterval.Value = value; }
        }
    }

    /// <summary>
    /// Asks for the password of the current Windows user, under whom the scheduled task runs.
    /// </summary>
    public class FCreateScheduledTaskPassword : Form
    {
        private readonly TextBox textPassword = new TextBox { UseSystemPasswordChar = true };

        public FCreateScheduledTaskPassword()
        {
            UIFontHelper.SetFont(this);

            Text = "Scheduled Task Password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 110);

            Controls.Add(new Label { Text = string.Format("Password for {0}\\{1}:", Environment.UserDomainName, Environment.UserName), Location = new Point(12, 12), AutoSize = true });
            textPassword.Location = new Point(12, 36);
            textPassword.Width = 356;
            Controls.Add(textPassword);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(212, 72) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(293, 72) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Password
        {
            get { return textPassword.Text; }
        }
    }
}
