using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Progress dialog for long jobs (export, import, compare, scripting). Reports may come from a
    /// worker thread; Completed closes the dialog.
    /// </summary>
    public class FExportProgress : Form, IProgressUpdate
    {
        private readonly Label labelTitle;
        private readonly ProgressBar progressBar;
        private bool completed;

        public FExportProgress() : this("Working")
        {
        }

        public FExportProgress(string title)
        {
            Text = Global.ApplicationName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 80);

            labelTitle = new Label { Text = title, Location = new Point(12, 12), Size = new Size(336, 20) };
            progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(336, 22) };
            Controls.Add(labelTitle);
            Controls.Add(progressBar);
        }

        public void SetTitle(string title)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetTitle), title);
                return;
            }
            labelTitle.Text = title;
        }

        public void Progress(int min, int max, int value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int, int, int>(Progress), min, max, value);
                return;
            }
            progressBar.Minimum = min;
            progressBar.Maximum = Math.Max(min, max);
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
        }

        public void UpdateProgress(int min, int max, int value)
        {
            Progress(min, max, value);
            Application.DoEvents();
        }

        public void UpdateProgress(int value)
        {
            Progress(progressBar.Minimum, progressBar.Maximum, value);
            Application.DoEvents();
        }

        /// <summary>
        /// Closes the dialog; a report of completion before it is shown closes it as soon as it is.
        /// </summary>
        public void Completed()
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(Completed));
                return;
            }
            completed = true;
            if (Visible)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (completed && Modal)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
