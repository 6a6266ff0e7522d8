/*
 * Wizard page for choosing the source SQL Server and how to log on to it. Once the window handle
 * exists, two thread-pool scans run: one reads the local registry and one browses the network.
 * Both feed names into the server combo box through AddToServerList, which moves to the UI thread
 * and merges out case-insensitive duplicates. On Next, the chosen server, network library,
 * credentials and auth mode go into SharedData. A DbException while building a SqlSchema from the
 * resulting connection string keeps the user on the page, and Next is offered only while a server
 * name is present.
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
    public class SqlPageSourceServer : SqlInternalWizardPage
    {
        /// <summary>
        /// Static, so every instance of this page shares one lock around the list rebuild.
        /// </summary>
        private static object _lockObject = new object();

        public SqlPageSourceServer()
        {
            InitializeComponent();
            // Index 1 is the TCP/IP entry, which maps to DBMSSOCN in NetworkLibList. UpdateDisplay
            // then sets the credential fields for the default Windows-authentication choice.
            listLibraryList.SelectedIndex = 1;
            UpdateDisplay();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The scans post their results to this handle, so they start once it exists.
            UpdateServerList();
        }

        /// <summary>
        /// Both scans run at once on pool threads and may finish in any order, and each name is
        /// merged as it arrives. A refresh keeps names already listed, so entries from earlier
        /// scans stay.
        /// </summary>
        private void UpdateServerList()
        {
            ThreadPool.QueueUserWorkItem(FindInstalledSqlServers);
            ThreadPool.QueueUserWorkItem(FindNetworkSqlServers);
        }

        public override void OnSetActive(System.ComponentModel.CancelEventArgs e)
        {
            base.OnSetActive(e);

            // Skips the button update while the page is hosted in the designer.
            if (!DesignMode)
            {
                UpdateView();
            }

        }

        /// <summary>
        /// Windows authentication disables the user name and password fields and SQL authentication
        /// enables them. Their text is left as it is and is still copied on Next.
        /// </summary>
        public void UpdateDisplay()
        {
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
            UpdateDisplay();
        }

        private void radioSQL_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        private void FindInstalledSqlServers(object o)
        {
            // A missing registry key or any other exception ends the scan quietly, keeping the
            // names already added.
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                RegistryKey sql = rk.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                Object ii = sql.GetValue("InstalledInstances");
                if (ii != null)
                {
                    // Only a multi-string value is used. The default instance MSSQLSERVER is
                    // listed as the bare machine name and named instances as machine\instance, so
                    // on PC1 with MSSQLSERVER and SQLEXPRESS this adds PC1 and PC1\SQLEXPRESS.
                    if (ii is string[])
                    {
                        foreach (string instanceName in (string[]) ii)
                        {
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

        protected void AddToServerList(string serverName)
        {
            // The scans call this from pool threads, so the call is re-posted to the UI thread
            // with BeginInvoke and this one returns. The combo box is only touched on the thread
            // that owns it.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AddToServerList), new object[]{serverName});
                return;
            }
            lock (_lockObject)
            {
                // The new name goes in first, so its casing wins. With items B and a, adding A
                // yields A then B, and a is dropped as a case-insensitive match.
                ArrayList arlist = new ArrayList();
                arlist.Add(serverName);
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

                // The combo box is cleared and refilled in sorted order. ArrayList.Sort uses the
                // culture-aware default comparer, not the ordinal check used for duplicates.
                listServers.Items.Clear();

                arlist.Sort();

                foreach (string server in arlist)
                {
                    listServers.Items.Add(server);
                }
            }
        }

        /// <summary>
        /// Browses the network for SQL Server instances. Any failure is swallowed and adds
        /// nothing further.
        /// </summary>
        private void FindNetworkSqlServers(object o)
        {
            try
            {
                System.Data.Sql.SqlDataSourceEnumerator instance = System.Data.Sql.SqlDataSourceEnumerator.Instance;
                DataTable table = instance.GetDataSources();

                foreach (DataRow row in table.Rows)
                {
                    string serverName = row["ServerName"] as string;
                    string instanceName = row["InstanceName"] as string;
                    // DBNull values become null through the as cast. A row with no server name is
                    // skipped, and a row with no instance name adds the server alone.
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
            UpdateServerList();
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            // SharedData is filled before the connection test, so it holds these values even when
            // the page is cancelled.
            SharedData.Source_ServerName = listServers.Text;
            // Maps the combo position to its library code, so NetworkLibList must keep the same
            // order as the combo items.
            SharedData.Source_NetworkLib = NetworkLibList[listLibraryList.SelectedIndex];
            SharedData.Source_Username = textUserName.Text;
            SharedData.Source_Password = textPassword.Text;
            SharedData.Source_WindowsAuth = radioWindows.Checked;
            try
            {
                // The schema object is not kept. Only a DbException cancels the page and shows its
                // message, while any other exception propagates. base.OnWizardNext runs only when
                // construction succeeds.
                SqlSchema sc = new SqlSchema(new SqlSchemaOleDbProvider(SharedData.Source_GetConnectionString(), null));
                base.OnWizardNext(e);
            }
            catch (System.Data.Common.DbException ex)
            {
                e.Cancel = true;
                MessageBox.Show(ex.Message);
            }
        }

        private void listServers_TextChanged(object sender, System.EventArgs e)
        {
            UpdateView();
        }

        private void listLibraryList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Next needs a typed or chosen server name, and the network library alone never
            // enables it. Without a name the buttons become Back and Cancel.
            if (!String.IsNullOrEmpty(listServers.Text))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel);
            }
        }

        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;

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
            // SqlPageServer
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
            this.Name = "SqlPageServer";
            this.SubTitle = "Choose your Source SQL Server";
            this.Title = "Connect to Source SQL Server";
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

        protected System.Windows.Forms.ComboBox listLibraryList;
        protected System.Windows.Forms.Label label1;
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
        /// Entry i is the code for item i of listLibraryList.
        /// </summary>
        protected string[] NetworkLibList = new string[] { "DBNMPNTW", "DBMSSOCN", "DBMSRPCN", "BMSSPXN", "DBMSADSN", "DBMSVINN" };
    }
}
