using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Modal progress dialog for loading and comparing data. A worker runs while it is shown: the
    /// worker reads Continue (false once the user cancels), reports row counts and status, and the
    /// worker's completion calls Complete with the result the dialog closes with.
    /// </summary>
    internal class FCompare : Form
    {
        private readonly Label labelStatus;
        private readonly Label labelCountA;
        private readonly Label labelCountB;
        private readonly ProgressBar progressBar;
        private readonly Button buttonCancel;
        private volatile bool cancelled;
        private DialogResult? completedResult;

        public FCompare()
        {
            Text = Properties.Resources.ApplicationName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 150);

            labelStatus = new Label { Location = new Point(12, 12), Size = new Size(396, 18), Text = "Loading Data" };
            labelCountA = new Label { Location = new Point(12, 36), Size = new Size(396, 18), Text = "Data Source (A): 0 rows" };
            labelCountB = new Label { Location = new Point(12, 58), Size = new Size(396, 18), Text = "Data Source (B): 0 rows" };
            progressBar = new ProgressBar { Location = new Point(12, 84), Size = new Size(396, 18), Style = ProgressBarStyle.Marquee };
            buttonCancel = new Button { Location = new Point(333, 114), Size = new Size(75, 25), Text = "Cancel" };
            buttonCancel.Click += (s, e) =>
            {
                // The worker sees Continue turn false and stops; its completion closes the dialog.
                cancelled = true;
                buttonCancel.Enabled = false;
                labelStatus.Text = "Cancelling...";
            };
            Controls.AddRange(new Control[] { labelStatus, labelCountA, labelCountB, progressBar, buttonCancel });

            // Closing with the window's X behaves like Cancel until the worker has completed.
            FormClosing += (s, e) =>
            {
                if (completedResult == null && e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    buttonCancel.PerformClick();
                }
            };
            // The worker may complete before the dialog is shown.
            Shown += (s, e) =>
            {
                if (completedResult != null)
                    CloseWith(completedResult.Value);
            };
        }

        /// <summary>
        /// False once the user has cancelled.
        /// </summary>
        public bool Continue => !cancelled;

        public string DisplayLabel
        {
            get { return labelStatus.Text; }
            set { UpdateStatus(value); }
        }

        public void UpdateStatus(string status)
        {
            RunOnUI(() => labelStatus.Text = status);
        }

        public void UpdateRowCountA(int count)
        {
            RunOnUI(() => labelCountA.Text = $"Data Source (A): {count:N0} rows");
        }

        public void UpdateRowCountB(int count)
        {
            RunOnUI(() => labelCountB.Text = $"Data Source (B): {count:N0} rows");
        }

        /// <summary>
        /// Both sides are loaded: the compare itself starts.
        /// </summary>
        public void StartCompare()
        {
            UpdateStatus("Comparing Data");
        }

        /// <summary>
        /// Closes the dialog with the given result (OK when the work finished without error).
        /// </summary>
        public void Complete(DialogResult result)
        {
            completedResult = result;
            RunOnUI(() =>
            {
                if (Visible)
                    CloseWith(result);
            });
        }

        private void CloseWith(DialogResult result)
        {
            DialogResult = result;
            Close();
        }

        private void RunOnUI(Action action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                try { BeginInvoke(action); }
                catch (InvalidOperationException) { }
            }
            else
            {
                action();
            }
        }
    }
}
