using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Lists the server's databases with their owner, size, status and creation date.
    /// </summary>
    public class FDatabases : Form
    {
        public FDatabases(SqlServer server)
        {
            Text = "Databases";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 320);

            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Name", 160);
            list.Columns.Add("Owner", 100);
            list.Columns.Add("Size", 80);
            list.Columns.Add("Status", 80);
            list.Columns.Add("Created", 120);
            if (server.Databases != null)
            {
                foreach (SqlDatabase d in server.Databases)
                    list.Items.Add(new ListViewItem(new string[] { d.Name, d.Owner, d.Size, d.Status, d.Created == DateTime.MinValue ? string.Empty : d.Created.ToString(Global.ApplicationSettings.DateTimeFormat) }));
            }
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(list);
            Controls.Add(close);
            CancelButton = close;
        }
    }
}
