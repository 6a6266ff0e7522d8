using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.Console.Service
{
    /// <summary>
    /// The details window of the agent: what it is connected to, whether it runs, and its trace output;
    /// with Start/Stop and Exit. Closing the window only hides it; the broadcast of a second start shows it.
    /// </summary>
    internal class FMain : Form
    {
        private readonly IConsoleServiceControl ServiceControl;
        private readonly Label TitleLabel;
        private readonly Label StatusLabel;
        private readonly TextBox LogTextBox;
        private readonly Button StartStopButton;
        private readonly Button ExitButton;
        private readonly Timer StatusTimer;
        private readonly FormTraceListener Listener;

        public FMain(IConsoleServiceControl serviceControl)
        {
            ServiceControl = serviceControl;

            Text = serviceControl.Title;
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;

            TitleLabel = new Label { Dock = DockStyle.Top, Height = 24, Text = serviceControl.Title, Font = new Font(Font, FontStyle.Bold) };
            StatusLabel = new Label { Dock = DockStyle.Top, Height = 24 };
            LogTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            ExitButton = new Button { Text = "E&xit", Width = 90 };
            StartStopButton = new Button { Width = 110 };
            ExitButton.Click += (s, e) => ServiceControl.Exit();
            StartStopButton.Click += (s, e) =>
            {
                if (ServiceControl.Running)
                    ServiceControl.Stop();
                else
                    ServiceControl.Start();
                UpdateStatus();
            };
            buttons.Controls.Add(ExitButton);
            buttons.Controls.Add(StartStopButton);

            Controls.Add(LogTextBox);
            Controls.Add(buttons);
            Controls.Add(StatusLabel);
            Controls.Add(TitleLabel);

            Listener = new FormTraceListener(this);
            Trace.Listeners.Add(Listener);

            StatusTimer = new Timer { Interval = 1000 };
            StatusTimer.Tick += (s, e) => UpdateStatus();
            StatusTimer.Start();

            UpdateStatus();
        }

        private void UpdateStatus()
        {
            TitleLabel.Text = ServiceControl.Title;
            Text = ServiceControl.Title;
            StatusLabel.Text = !ServiceControl.IsConfigured ? "Not configured: start with /url <server>" : ServiceControl.Running ? "Running" : "Stopped";
            StartStopButton.Text = ServiceControl.Running ? "Stop Service" : "Start Service";
        }

        public void ShowForm()
        {
            UpdateStatus();
            Show();
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
        }

        private void AppendLog(string message)
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AppendLog), message);
                return;
            }

            // keep the last 64K characters
            if (LogTextBox.TextLength > 65536)
                LogTextBox.Text = LogTextBox.Text.Substring(LogTextBox.TextLength - 32768);
            LogTextBox.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + message + Environment.NewLine);
        }

        protected override void WndProc(ref Message m)
        {
            if (ServiceControl.BroadcastMessageID != 0 && m.Msg == ServiceControl.BroadcastMessageID)
            {
                ShowForm();
                return;
            }

            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // the window is hidden while the agent runs on in the tray
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                return;
            }

            StatusTimer.Stop();
            Trace.Listeners.Remove(Listener);
            base.OnFormClosing(e);
        }

        private sealed class FormTraceListener : TraceListener
        {
            private readonly FMain Form;

            public FormTraceListener(FMain form)
            {
                Form = form;
            }

            public override void Write(string message)
            {
                Form.AppendLog(message);
            }

            public override void WriteLine(string message)
            {
                Form.AppendLog(message);
            }
        }
    }
}
