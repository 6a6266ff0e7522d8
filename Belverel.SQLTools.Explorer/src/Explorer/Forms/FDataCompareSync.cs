using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Applies the checked data differences to the destination database in one transaction and
    /// shows the server's messages.
    /// </summary>
    public class FDataCompareSync : Form
    {
        private readonly SqlDatabase _database;
        private readonly List<DataCompare> _compareList;
        private readonly DataCompareScriptResults.ScriptObjectsDelegate _scriptObjects;
        private readonly TextBox textMessages;
        private readonly Button buttonSync;

        public FDataCompareSync(SqlDatabase database, List<DataCompare> compareList, DataCompareScriptResults.ScriptObjectsDelegate scriptObjects)
        {
            _database = database;
            _compareList = compareList;
            _scriptObjects = scriptObjects;

            Text = "Synchronize Data";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 340);

            Label label = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(6), Text = string.Format("Apply the checked changes to the database [{0}]?", database.Name) };
            textMessages = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            buttonSync = new Button { Text = "Synchronize" };
            buttonSync.Click += new EventHandler(buttonSync_Click);
            buttons.Controls.Add(close);
            buttons.Controls.Add(buttonSync);
            Controls.Add(textMessages);
            Controls.Add(label);
            Controls.Add(buttons);
            CancelButton = close;
        }

        /// <summary>The change script of every checked difference.</summary>
        public string GetScript()
        {
            using (StringWriter sw = new StringWriter())
            {
                foreach (DataCompare dc in _compareList)
                    new DataCompareScriptResults(dc).ScriptChanges(sw, _scriptObjects);
                return sw.ToString();
            }
        }

        private void buttonSync_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            buttonSync.Enabled = false;
            try
            {
                _database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, GetScript(), true, null, OnMessage);
                textMessages.AppendText("\r\nSynchronization completed.\r\n");
            }
            catch (Exception ex)
            {
                textMessages.AppendText("\r\n*** ERROR: " + ex.Message + " ***\r\nNo change was applied.\r\n");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void OnMessage(string message, int severity)
        {
            if (severity > 0)
                textMessages.AppendText(message.Replace("\n", "\r\n"));
        }
    }
}
