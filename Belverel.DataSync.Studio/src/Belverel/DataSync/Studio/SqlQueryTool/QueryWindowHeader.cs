/*
 * Shows a connection caption and two buttons, and raises OnExecute or OnConnection when the
 * matching button is clicked. The clicked button is passed as the sender. ExecuteEnabled reads and
 * sets the Run Query button's Enabled state directly.
 */
using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.SqlQueryTool
{
    internal partial class QueryWindowHeader : UserControl
    {
        public string ConnectionCaption
        {
            get { return labelConnection.Text; }
            set { labelConnection.Text = value; }
        }

        public bool ExecuteEnabled
        {
            get { return buttonRunQuery.Enabled; }
            set { buttonRunQuery.Enabled = value; }
        }

        public event EventHandler OnExecute;
        public event EventHandler OnConnection;

        public QueryWindowHeader()
        {
            InitializeComponent();
        }

        private void buttonRunQuery_Click(object sender, EventArgs e)
        {
            OnExecute?.Invoke(sender, e);
        }

        private void buttonConnection_Click(object sender, EventArgs e)
        {
            OnConnection?.Invoke(sender, e);
        }
    }
}
