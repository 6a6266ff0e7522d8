/*
 * Lets the user choose the destination SQL Server, network library and login, then tests the
 * connection before the wizard moves on. Each activation copies the source server, library, login
 * and authentication mode from the shared controller into the controls. It also starts two scans
 * on pool threads, one reading installed instances from the local registry and one browsing the
 * network. Both scans feed names to AddToServerList, which posts to the UI thread and rebuilds a
 * sorted list without case-insensitive duplicates. On Next the choices are written to the
 * Destination_ fields first, and a failed test connection keeps the user on the page.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;
using Microsoft.Win32;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Run.Wizards.SyncSQLDatabaseWizard.Pages
{
    /// <summary>
    /// Wizard page for the destination SQL Server. It is prefilled from the source choices, and the
    /// result is stored in the Destination_ fields after a test connection.
    /// </summary>
    public class SqlPageDestServer : SqlInternalWizardPage
    {
        /// <summary>
        /// Static lock shared across instances, but separate from the source page's lock.
        /// </summary>
        private static object _lockObject = new object();

        #region Component Designer generated code
        /// <summary>
        /// Stays null unless designer components are added; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the components only on an explicit dispose (disposing true), then lets the base
        /// class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each handler is attached after its control's initial values are set, so
        /// radioWindows.Checked = true raises no CheckedChanged here. The login fields are first
        /// synced by UpdateDisplay in OnSetActive.
        /// </summary>
        private void InitializeComponent()
        {
            this.listLibraryList = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listServers = new System.Windows.Forms.ComboBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.radioSQL = new System.Windows.Forms.RadioButton();
            this.radioWindows = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // listLibraryList
            // 
            this.listLibraryList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listLibraryList.FormattingEnabled = true;
            this.listLibraryList.Items.AddRange(new object[] {
            "Named Pipes [DBNMPNTW]",
            "Windows Sockets (TCP/IP) [DBMSSOCN]",
            "Multiprotocol [DBMSRPCN]",
            "NWLink SPX/IPX [BMSSPXN]",
            "Apple Talk [DBMSADSN]",
            "Banyan Vines [DBMSVINN]"});
            this.listLibraryList.Location = new System.Drawing.Point(117, 110);
            this.listLibraryList.Name = "listLibraryList";
            this.listLibraryList.Size = new System.Drawing.Size(258, 21);
            this.listLibraryList.TabIndex = 10;
            this.listLibraryList.SelectedIndexChanged += new System.EventHandler(this.listLibraryList_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 86);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Server Name:";
            // 
            // listServers
            // 
            this.listServers.FormattingEnabled = true;
            this.listServers.Location = new System.Drawing.Point(117, 83);
            this.listServers.Name = "listServers";
            this.listServers.Size = new System.Drawing.Size(258, 21);
            this.listServers.TabIndex = 7;
            this.listServers.TextChanged += new System.EventHandler(this.listServers_TextChanged);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonRefresh.Location = new System.Drawing.Point(381, 81);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(67, 23);
            this.buttonRefresh.TabIndex = 8;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = false;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 113);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Network Library:";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(151, 233);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 15;
            this.labelPassword.Text = "Password:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(214, 230);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(192, 20);
            this.textPassword.TabIndex = 16;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(146, 207);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(61, 13);
            this.labelUserName.TabIndex = 13;
            this.labelUserName.Text = "User name:";
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(214, 204);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(192, 20);
            this.textUserName.TabIndex = 14;
            // 
            // radioSQL
            // 
            this.radioSQL.AutoSize = true;
            this.radioSQL.Location = new System.Drawing.Point(117, 172);
            this.radioSQL.Name = "radioSQL";
            this.radioSQL.Size = new System.Drawing.Size(173, 17);
            this.radioSQL.TabIndex = 12;
            this.radioSQL.Text = "Use SQL Server Authentication";
            this.radioSQL.UseVisualStyleBackColor = true;
            this.radioSQL.CheckedChanged += new System.EventHandler(this.radioSQL_CheckedChanged);
            // 
            // radioWindows
            // 
            this.radioWindows.AutoSize = true;
            this.radioWindows.Checked = true;
            this.radioWindows.Location = new System.Drawing.Point(117, 149);
            this.radioWindows.Name = "radioWindows";
            this.radioWindows.Size = new System.Drawing.Size(162, 17);
            this.radioWindows.TabIndex = 11;
            this.radioWindows.TabStop = true;
            this.radioWindows.Text = "Use Windows Authentication";
            this.radioWindows.UseVisualStyleBackColor = true;
            this.radioWindows.CheckedChanged += new System.EventHandler(this.radioWindows_CheckedChanged);
            // 
            // SqlPageDestServer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.textUserName);
            this.Controls.Add(this.radioSQL);
            this.Controls.Add(this.radioWindows);
            this.Controls.Add(this.listLibraryList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listServers);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.label2);
            this.Name = "SqlPageDestServer";
            this.SubTitle = "Choose your Destination SQL Server";
            this.Title = "Connect to Destination SQL Server";
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.buttonRefresh, 0);
            this.Controls.SetChildIndex(this.listServers, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.listLibraryList, 0);
            this.Controls.SetChildIndex(this.radioWindows, 0);
            this.Controls.SetChildIndex(this.radioSQL, 0);
            this.Controls.SetChildIndex(this.textUserName, 0);
            this.Controls.SetChildIndex(this.labelUserName, 0);
            this.Controls.SetChildIndex(this.textPassword, 0);
            this.Controls.SetChildIndex(this.labelPassword, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Drop-down list style, so only the six listed items can be selected, in the same order as
        /// NetworkLibList.
        /// </summary>
        protected System.Windows.Forms.ComboBox listLibraryList;
        protected System.Windows.Forms.Label label1;
        /// <summary>
        /// Editable combo, so a name typed by hand that is not in the list is also accepted and
        /// saved.
        /// </summary>
        protected System.Windows.Forms.ComboBox listServers;
        protected System.Windows.Forms.Button buttonRefresh;
        protected System.Windows.Forms.Label label2;
        protected System.Windows.Forms.Label labelPassword;
        protected System.Windows.Forms.TextBox textPassword;
        protected System.Windows.Forms.Label labelUserName;
        protected System.Windows.Forms.TextBox textUserName;
        protected System.Windows.Forms.RadioButton radioSQL;
        protected System.Windows.Forms.RadioButton radioWindows;
        #endregion Component Designer generated code

        /// <summary>
        /// Must keep the same order as the listLibraryList items; OnWizardNext indexes it by
        /// SelectedIndex.
        /// </summary>
        protected string[] NetworkLibList = new string[] { "DBNMPNTW", "DBMSSOCN", "DBMSRPCN", "BMSSPXN", "DBMSADSN", "DBMSVINN" };

        /// <summary>
        /// Only builds the controls; defaults, prefill and the server scans all happen in
        /// OnSetActive.
        /// </summary>
        public SqlPageDestServer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each time the page is activated, its fields are reset to default to the source settings,
        /// overwriting whatever was entered earlier on this page.
        /// </summary>
        public override void OnSetActive(System.ComponentModel.CancelEventArgs e)
        {
            base.OnSetActive(e);

            // In the designer, no SharedData is read and no scans are queued.
            if (!DesignMode)
            {
                // TCP/IP is the default; the stored library code assigned below replaces it only
                // if the code matches an item's text exactly.
                listLibraryList.SelectedIndex = 1;

                // When no controller is present, the controls keep whatever values they already
                // hold.
                SyncSQLDatabaseController c = SharedData;

                if (c != null)
                {
                    if (!String.IsNullOrEmpty(c.Source_NetworkLib))
                    {
                        // Source_NetworkLib holds a bare code such as DBMSSOCN, while the items
                        // carry descriptive text. On a drop-down list, setting Text to a value
                        // that matches no item may leave the selection at index 1.
                        listLibraryList.Text = c.Source_NetworkLib;
                    }

                    if (!String.IsNullOrEmpty(c.Source_ServerName))
                    {
                        // An empty source value leaves the current text untouched, so an earlier
                        // entry on this page survives in that case.
                        listServers.Text = c.Source_ServerName;
                    }

                    if (!String.IsNullOrEmpty(c.Source_Username))
                    {
                        textUserName.Text = c.Source_Username;
                    }

                    // The source password is copied too, so the same login works when both sides
                    // share credentials.
                    if (!String.IsNullOrEmpty(c.Source_Password))
                    {
                        textPassword.Text = c.Source_Password;
                    }

                    // Both radios are set explicitly so their CheckedChanged handlers refresh the
                    // enabled state of the login fields.
                    radioWindows.Checked = c.Source_WindowsAuth;
                    radioSQL.Checked = !c.Source_WindowsAuth;
                }

                // Called explicitly because assigning Checked to the value a radio already has
                // raises no CheckedChanged. For example, if Source_WindowsAuth is true and
                // radioWindows is already checked, no event fires.
                UpdateDisplay();
                // The server scan restarts on every activation, so the list builds up again each
                // time; duplicates are filtered out in AddToServerList.
                UpdateServerList();
                // Runs last so the buttons match the prefilled server text even when TextChanged
                // did not fire.
                UpdateView();
            }
        }

        private void UpdateServerList()
        {
            // Queues two independent scans, each of which may call AddToServerList many times;
            // their results interleave in any order.
            ThreadPool.QueueUserWorkItem(FindInstalledSqlServers);
            ThreadPool.QueueUserWorkItem(FindNetworkSqlServers);
        }

        public void UpdateDisplay()
        {
            // With Windows authentication the login fields are disabled but keep their text, which
            // OnWizardNext still stores.
            if (radioWindows.Checked)
            {
                labelUserName.Enabled = false;
                labelPassword.Enabled = false;
                textUserName.Enabled = false;
                textPassword.Enabled = false;
                return;
            }
            else
            {
                labelUserName.Enabled = true;
                labelPassword.Enabled = true;
                textUserName.Enabled = true;
                textPassword.Enabled = true;
            }
        }

        private void radioWindows_CheckedChanged(object sender, EventArgs e)
        {
            // Switching the selection changes both radios, so UpdateDisplay runs twice and sets
            // the same state both times.
            UpdateDisplay();
        }

        private void radioSQL_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Adds instances from this machine's registry. Any failure, including a missing key, is
        /// silently ignored.
        /// </summary>
        private void FindInstalledSqlServers(object o)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                // OpenSubKey returns null when the key is absent, and the GetValue call then
                // throws into the empty catch.
                RegistryKey sql = rk.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                Object ii = sql.GetValue("InstalledInstances");
                if (ii != null)
                {
                    // Only a multi-string value is read; a value of any other type adds nothing.
                    if (ii is string[])
                    {
                        foreach (string instanceName in (string[])ii)
                        {
                            // The default instance is reached by the bare machine name. For
                            // example, instances MSSQLSERVER and SQLEXPRESS yield "MACHINE" and
                            // "MACHINE\SQLEXPRESS".
                            if (instanceName.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
                            {
                                AddToServerList(Environment.MachineName);
                            }
                            else
                            {
                                AddToServerList(string.Format("{0}\\{1}", Environment.MachineName, instanceName));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one name to the list case-insensitively, without duplicates and in sorted order;
        /// calls from worker threads are posted to the UI thread.
        /// </summary>
        protected void AddToServerList(string serverName)
        {
            if (InvokeRequired)
            {
                // Posts the call without waiting, so the worker thread continues scanning while
                // the UI thread merges the name.
                BeginInvoke(new Action<string>(AddToServerList), new object[] { serverName });
                return;
            }
            lock (_lockObject)
            {
                // The new name goes in first, so an existing entry that differs only in case is
                // replaced. Adding "SRV\A" when "srv\a" is listed leaves just "SRV\A".
                ArrayList arlist = new ArrayList();
                arlist.Add(serverName);
                // Each existing item is compared with all names collected so far, which also drops
                // case duplicates already present among the items.
                foreach (string server in listServers.Items)
                {
                    bool exist = false;
                    foreach (string arString in arlist)
                    {
                        if (server.Equals(arString, StringComparison.OrdinalIgnoreCase))
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        arlist.Add(server);
                    }
                }

                listServers.Items.Clear();

                // ArrayList.Sort uses the default comparer, which compares with the current
                // culture rather than ordinally.
                arlist.Sort();

                foreach (string server in arlist)
                {
                    listServers.Items.Add(server);
                }
            }
        }

        /// <summary>
        /// Network browse on a pool thread; any failure is silently ignored.
        /// </summary>
        private void FindNetworkSqlServers(object o)
        {
            try
            {
                System.Data.Sql.SqlDataSourceEnumerator instance = System.Data.Sql.SqlDataSourceEnumerator.Instance;
                // GetDataSources blocks while it browses the network, which is why this runs on a
                // pool thread.
                DataTable table = instance.GetDataSources();

                foreach (DataRow row in table.Rows)
                {
                    // The as cast turns a DBNull cell into null, so the IsNullOrEmpty checks cover
                    // missing values.
                    string serverName = row["ServerName"] as string;
                    string instanceName = row["InstanceName"] as string;
                    // A row with ServerName "DB1" and InstanceName "SALES" adds "DB1\SALES". With
                    // no instance it adds "DB1", and with no server name the row is skipped.
                    if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(instanceName))
                    {
                        AddToServerList(string.Format("{0}\\{1}", serverName, instanceName));
                    }
                    else if (!string.IsNullOrEmpty(serverName))
                    {
                        AddToServerList(serverName);
                    }
                }
            }
            catch
            {
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Scans already running are not stopped; overlapping results are merged by
            // AddToServerList.
            UpdateServerList();
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            // The server text is stored exactly as shown, without trimming.
            SharedData.Destination_ServerName = listServers.Text;
            // Throws if nothing is selected (index -1); OnSetActive sets index 1 before the user
            // can press Next.
            SharedData.Destination_NetworkLib = NetworkLibList[listLibraryList.SelectedIndex];
            // The user name and password are stored even when Windows authentication is chosen and
            // the fields are disabled.
            SharedData.Destination_Username = textUserName.Text;
            SharedData.Destination_Password = textPassword.Text;
            SharedData.Destination_WindowsAuth = radioWindows.Checked;
            try
            {
                // Constructing the schema tests the connection. A DbException keeps the user on
                // this page; other exceptions propagate.
                SqlSchema sc = new SqlSchema(new SqlSchemaOleDbProvider(SharedData.Destination_GetConnectionString(), null));
                // Reached only if the schema constructor returns. The Destination_ fields written
                // above remain set even when the test fails.
                base.OnWizardNext(e);
            }
            catch (System.Data.Common.DbException ex)
            {
                e.Cancel = true;
                // Shows the provider's error text while the page stays active for corrections.
                MessageBox.Show(ex.Message);
            }
        }

        private void listServers_TextChanged(object sender, System.EventArgs e)
        {
            // Typing or picking a server name re-evaluates whether Next is offered.
            UpdateView();
        }

        private void listLibraryList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// Next is offered only while a server name is entered.
        /// </summary>
        private void UpdateView()
        {
            // A name made only of spaces counts as present here.
            if (!String.IsNullOrEmpty(listServers.Text))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel);
            }
        }
    }
}
