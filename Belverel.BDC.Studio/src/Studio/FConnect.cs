using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Common;
using Belverel.BDC.Studio.Connection;
using DbAccessProviderType = Belverel.BDC.Common.LobConnection.DbAccessProviderType;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Picks the kind of data source, shows its connection page and connects on OK; the result is
    /// TheConnection (schema or web service proxy) and the LOB system login in LobConnection.
    /// </summary>
    class FConnect : Form
    {
        private readonly ComboBox listTypes;
        private readonly Panel panelView;
        private readonly AnyConnection[] views;
        private ConnectionObject theConnection;
        private LobConnection lobConnection;

        public FConnect()
        {
            Text = "Connect to Data Source";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(460, 290);
            UIHelper.SetDialogDefaults(this);

            Label label = new Label();
            label.Text = "Data source:";
            label.Location = new Point(12, 15);
            label.Size = new Size(90, 16);

            listTypes = new ComboBox();
            listTypes.DropDownStyle = ComboBoxStyle.DropDownList;
            listTypes.Location = new Point(104, 12);
            listTypes.Size = new Size(340, 21);

            panelView = new Panel();
            panelView.Location = new Point(8, 42);
            panelView.Size = new Size(444, 200);

            views = new AnyConnection[]
            {
                new ConnectionStringView(DbAccessProviderType.SqlServer, "Data Source=server;Initial Catalog=database;Integrated Security=SSPI"),
                new OracleServerConnectionView(),
                new ConnectionStringView(DbAccessProviderType.Odbc, "Driver={MariaDB Unicode};Server=127.0.0.1;Database=test;Uid=user;Pwd=secret"),
                new WebServiceConnectionView()
            };
            listTypes.Items.AddRange(new object[] { "SQL Server", "Oracle", "ODBC", "Web Service" });
            listTypes.SelectedIndexChanged += delegate { ShowView(); };

            Button ok = new Button();
            ok.Text = "Connect";
            ok.Location = new Point(296, 255);
            ok.Click += ok_Click;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Location = new Point(377, 255);
            cancel.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { label, listTypes, panelView, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            listTypes.SelectedIndex = 0;
        }

        public ConnectionObject TheConnection
        {
            get { return theConnection; }
        }

        public LobConnection LobConnection
        {
            get { return lobConnection; }
        }

        private AnyConnection CurrentView
        {
            get { return listTypes.SelectedIndex >= 0 ? views[listTypes.SelectedIndex] : null; }
        }

        private void ShowView()
        {
            panelView.Controls.Clear();
            AnyConnection view = CurrentView;
            if (view != null)
            {
                view.Dock = DockStyle.Fill;
                panelView.Controls.Add(view);
                view.UpdateDisplay();
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            AnyConnection view = CurrentView;
            if (view == null) return;

            Cursor = Cursors.WaitCursor;
            try
            {
                theConnection = view.GetConnection();
                lobConnection = view.GetLobConnection();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
