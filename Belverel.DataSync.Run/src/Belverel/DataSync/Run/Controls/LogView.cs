using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Run.Controls
{
    /// <summary>
    /// The Log tab of the main window: one row per event (severity, step, time, message); the
    /// selected row's message is shown in a LogViewDetail below the list.
    /// </summary>
    public class LogView : UserControl
    {
        private readonly ListView listLog;
        private readonly LogViewDetail detail;

        public LogView()
        {
            listLog = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false
            };
            listLog.Columns.Add("Type", 80);
            listLog.Columns.Add("Step", 160);
            listLog.Columns.Add("Time", 140);
            listLog.Columns.Add("Message", 400);
            listLog.SelectedIndexChanged += new EventHandler(listLog_SelectedIndexChanged);

            detail = new LogViewDetail { Dock = DockStyle.Bottom, Height = 120 };

            Controls.Add(listLog);
            Controls.Add(detail);
        }

        public ListView LogList
        {
            get { return listLog; }
        }

        public void LogEvent(LogSeverity severity, string title, DateTime time, string message)
        {
            ListViewItem item = new ListViewItem(severity.ToString());
            item.SubItems.Add(title);
            item.SubItems.Add(time.ToString());
            item.SubItems.Add(message);
            item.Tag = message;
            listLog.Items.Add(item);
            item.EnsureVisible();
        }

        public void LogClear()
        {
            listLog.Items.Clear();
            detail.SetMessage(string.Empty);
        }

        void listLog_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listLog.SelectedItems.Count > 0)
                detail.SetMessage(listLog.SelectedItems[0].Tag as string);
        }
    }
}
