/*
 * A WinForms user control for building and editing an OLE DB connection string for SQL Server,
 * from a server name, provider, network library, authentication mode, credentials and encryption
 * flags. GetConnectionString puts the current control values into a string, and
 * SetConnectionString parses a string back into the controls. Server names are found on a
 * thread-pool task when the control loads and whenever Refresh is clicked. Each name is merged
 * into the server combo box on the UI thread. The constructor needs InitializeComponent to run
 * first, because the default selections index into items it creates.
 */
using Belverel.DataSync;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Belverel.DataSync.Providers.SQL
{
    class SqlServerConnectionView : UserControl
    {
        /// <summary>
        /// Static, so the one lock is shared by every instance of the control; AddToServerList
        /// takes it only while rebuilding the server list.
        /// </summary>
        private static readonly object _lockObject = new object();
        #region Properties

        /// <summary>
        /// The server combo box keeps its default editable style, so this can hold a typed name
        /// that is not in the discovered list.
        /// </summary>
        public string ServerName
        {
            get { return listServers.Text; }
            set { listServers.Text = value; }
        }

        /// <summary>
        /// The getter returns the display text, such as "Named Pipes [DBNMPNTW]", not the bare
        /// code; GetConnectionString reads the code from NetworkLibList instead.
        /// </summary>
        public string NetworkLibrary
        {
            get { return listLibraryList.Text; }
            set
            {
                // A null or empty value is ignored and the current selection is kept.
                if (!string.IsNullOrEmpty(value))
                {
                    listLibraryList.Text = value;
                }
            }
        }

        /// <summary>
        /// Parallel by index to the items added to listLibraryList in InitializeComponent;
        /// GetConnectionString and SetConnectionString both map between them through SelectedIndex.
        /// </summary>
        protected string[] NetworkLibList = new[]
        { "DBNMPNTW", 
            "DBMSSOCN", 
            "DBMSRPCN", 
            "BMSSPXN", 
            "DBMSADSN", 
            "DBMSVINN"
        };

        /// <summary>
        /// These exact strings become listDriver's items in the constructor, so an index from
        /// GetDriverIndex is also a valid combo box index.
        /// </summary>
        protected string[] DriverList = new[]
        { 
            "SQLOLEDB",
            "MSOLEDBSQL",
            "MSOLEDBSQL19",
            "SQLNCLI11"
        };
        protected Label label1;
        protected ComboBox listServers;
        protected Button buttonRefresh;
        protected GroupBox groupBox1;
        protected Label labelPassword;
        protected TextBox textPassword;
        protected Label labelUserName;
        protected TextBox textUserName;
        protected RadioButton radioSQL;
        protected ComboBox listLibraryList;
        protected Label label2;
        protected RadioButton radioWindows;
        private CheckBox checkTrust;
        private CheckBox checkEncypt;
        protected ComboBox listDriver;
        protected Label label3;
        #endregion

        #region Construction 
        public SqlServerConnectionView()
        {
            InitializeComponent();
            // Index 1 is the Windows Sockets (TCP/IP) entry; this only works after
            // InitializeComponent has filled the list.
            this.listLibraryList.SelectedIndex = 1; //Set the Default Library Type for connection
            this.listDriver.Items.AddRange(DriverList);

            if (IsMSOLEDBSQLInstalled())
            {
                this.listDriver.SelectedIndex = this.GetDriverIndex("MSOLEDBSQL"); //prefer MSOLEDBSQL
            }
            else
            {
                this.listDriver.SelectedIndex = this.GetDriverIndex("SQLOLEDB"); //prefer SQLOLEDB
            }

            // radioWindows starts checked, so this disables the user name and password fields from
            // the start.
            UpdateDisplay();

            // Discovery starts at Load rather than in the constructor, so the window handle exists
            // by the time AddToServerList checks IsHandleCreated.
            this.Load += (o, e) => { Task.Run(()=> FindSqlServers()); };
        }

        protected void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.listServers = new System.Windows.Forms.ComboBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.radioSQL = new System.Windows.Forms.RadioButton();
            this.radioWindows = new System.Windows.Forms.RadioButton();
            this.listLibraryList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkTrust = new System.Windows.Forms.CheckBox();
            this.checkEncypt = new System.Windows.Forms.CheckBox();
            this.listDriver = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server Name:";
            // 
            // listServers
            // 
            this.listServers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listServers.FormattingEnabled = true;
            this.listServers.Location = new System.Drawing.Point(16, 27);
            this.listServers.Name = "listServers";
            this.listServers.Size = new System.Drawing.Size(258, 21);
            this.listServers.TabIndex = 1;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.Location = new System.Drawing.Point(280, 25);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(67, 23);
            this.buttonRefresh.TabIndex = 2;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.labelPassword);
            this.groupBox1.Controls.Add(this.textPassword);
            this.groupBox1.Controls.Add(this.labelUserName);
            this.groupBox1.Controls.Add(this.textUserName);
            this.groupBox1.Controls.Add(this.radioSQL);
            this.groupBox1.Controls.Add(this.radioWindows);
            this.groupBox1.Location = new System.Drawing.Point(16, 143);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(331, 156);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log on to the server";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(51, 124);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(127, 121);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(179, 20);
            this.textPassword.TabIndex = 5;
            this.textPassword.UseSystemPasswordChar = true;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(46, 88);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(61, 13);
            this.labelUserName.TabIndex = 2;
            this.labelUserName.Text = "User name:";
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(127, 85);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(179, 20);
            this.textUserName.TabIndex = 3;
            // 
            // radioSQL
            // 
            this.radioSQL.AutoSize = true;
            this.radioSQL.Location = new System.Drawing.Point(17, 53);
            this.radioSQL.Name = "radioSQL";
            this.radioSQL.Size = new System.Drawing.Size(173, 17);
            this.radioSQL.TabIndex = 1;
            this.radioSQL.Text = "Use SQL Server Authentication";
            this.radioSQL.UseVisualStyleBackColor = true;
            this.radioSQL.CheckedChanged += new System.EventHandler(this.radioSQL_CheckedChanged);
            // 
            // radioWindows
            // 
            this.radioWindows.AutoSize = true;
            this.radioWindows.Checked = true;
            this.radioWindows.Location = new System.Drawing.Point(17, 30);
            this.radioWindows.Name = "radioWindows";
            this.radioWindows.Size = new System.Drawing.Size(162, 17);
            this.radioWindows.TabIndex = 0;
            this.radioWindows.TabStop = true;
            this.radioWindows.Text = "Use Windows Authentication";
            this.radioWindows.UseVisualStyleBackColor = true;
            this.radioWindows.CheckedChanged += new System.EventHandler(this.radioWindows_CheckedChanged);
            // 
            // listLibraryList
            // 
            this.listLibraryList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listLibraryList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listLibraryList.FormattingEnabled = true;
            this.listLibraryList.Items.AddRange(new object[] {
            "Named Pipes [DBNMPNTW]",
            "Windows Sockets (TCP/IP) [DBMSSOCN]",
            "Multiprotocol [DBMSRPCN]",
            "NWLink SPX/IPX [BMSSPXN]",
            "Apple Talk [DBMSADSN]",
            "Banyan Vines [DBMSVINN]"});
            this.listLibraryList.Location = new System.Drawing.Point(16, 107);
            this.listLibraryList.Name = "listLibraryList";
            this.listLibraryList.Size = new System.Drawing.Size(258, 21);
            this.listLibraryList.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Network Library:";
            // 
            // checkTrust
            // 
            this.checkTrust.AutoSize = true;
            this.checkTrust.Location = new System.Drawing.Point(16, 342);
            this.checkTrust.Name = "checkTrust";
            this.checkTrust.Size = new System.Drawing.Size(134, 17);
            this.checkTrust.TabIndex = 10;
            this.checkTrust.Text = "Trust Server Certificate";
            this.checkTrust.UseVisualStyleBackColor = true;
            // 
            // checkEncypt
            // 
            this.checkEncypt.AutoSize = true;
            this.checkEncypt.Location = new System.Drawing.Point(16, 318);
            this.checkEncypt.Name = "checkEncypt";
            this.checkEncypt.Size = new System.Drawing.Size(59, 17);
            this.checkEncypt.TabIndex = 9;
            this.checkEncypt.Text = "Encypt";
            this.checkEncypt.UseVisualStyleBackColor = true;
            // 
            // listDriver
            // 
            this.listDriver.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listDriver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDriver.FormattingEnabled = true;
            this.listDriver.Location = new System.Drawing.Point(16, 65);
            this.listDriver.Name = "listDriver";
            this.listDriver.Size = new System.Drawing.Size(258, 21);
            this.listDriver.TabIndex = 12;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "OleDb Provider:";
            // 
            // SqlServerConnectionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listDriver);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkTrust);
            this.Controls.Add(this.checkEncypt);
            this.Controls.Add(this.listLibraryList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.listServers);
            this.Controls.Add(this.label1);
            this.Name = "SqlServerConnectionView";
            this.Size = new System.Drawing.Size(366, 380);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void radioWindows_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        private void radioSQL_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Checking one radio button unchecks the other and raises both CheckedChanged handlers, so
        /// this can run twice in a row; it only sets Enabled flags, so repeat calls are harmless.
        /// </summary>
        public void UpdateDisplay()
        {
            if (radioWindows.Checked)
            {
                //Disable the Security UI Elements
                labelUserName.Enabled = false;
                labelPassword.Enabled = false;
                textUserName.Enabled = false;
                textPassword.Enabled = false;
            }
            else
            {
                //Enable the Security UI Elements
                labelUserName.Enabled = true;
                labelPassword.Enabled = true;
                textUserName.Enabled = true;
                textPassword.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a worker thread. A SystemException from discovery stops the loop, and any names
        /// already added stay in the list.
        /// </summary>
        private void FindSqlServers()
        {
            try
            {
                foreach (string s in SqlServerDiscovery.GetServers())
                {
                    AddToServerList(s);
                }
            }
            catch (SystemException)
            {
                //Ignore Exception
            }
        }

        protected void AddToServerList(string serverName)
        {
            // Calling BeginInvoke before the handle exists would throw, so names that arrive
            // before the handle is created or while the control is disposing are dropped.
            if (this.IsHandleCreated && !this.Disposing)
            {
                if (this.InvokeRequired)
                {
                    // Queues this same method on the UI thread; the second call takes the else
                    // branch.
                    this.BeginInvoke(new Action<string>(AddToServerList), serverName);
                }
                else
                {
                    lock (_lockObject)
                    {
                        // Items.Clear below can reset the edit text, so the typed value is saved
                        // and put back afterwards.
                        var currentValue = listServers.Text;

                        // The new name goes in first, so on a case-insensitive duplicate its
                        // spelling wins. Example: items {"SRV1","srv2"} plus "SRV2" gives
                        // {"SRV2","SRV1"}, which sorts to {"SRV1","SRV2"}.
                        var tempList = new ArrayList();
                        tempList.Add(serverName);
                        foreach (string x in listServers.Items)
                        {
                            var pass = false;
                            foreach (string y in tempList)
                            {
                                if (x.Equals(y, StringComparison.OrdinalIgnoreCase))
                                {
                                    pass = true;
                                    break;
                                }
                            }

                            if (!pass)
                            {
                                tempList.Add(x);
                            }
                        }

                        listServers.Items.Clear();

                        tempList.Sort();

                        foreach (string x in tempList)
                        {
                            listServers.Items.Add(x);
                        }

                        if (!string.IsNullOrEmpty(currentValue))
                        {
                            listServers.Text = currentValue;
                            // Puts the caret at the end of the restored text.
                            listServers.SelectionStart = listServers.Text.Length;
                        }
                    }
                }
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            Task.Run(() => FindSqlServers());
        }

        public string GetConnectionString()
        {
            return GetConnectionString(string.Empty);
        }

        public string GetConnectionString(string database)
        {
            var driver = this.listDriver.Text;
            // This is only built when Encrypt is checked; bool formats as True or False, giving
            // for example "Use Encryption for Data=True;Trust Server Certificate=False". A null
            // value formats as an empty string.
            var ssl = checkEncypt.Checked ? string.Format("Use Encryption for Data={0};Trust Server Certificate={1}", checkEncypt.Checked, checkTrust.Checked) : null;
            var winauth = "Integrated Security=SSPI;Trusted_Connection=True;";

            // A LocalDB server always uses integrated security and ignores the authentication
            // radio buttons and the network library.
            if (listServers.Text.StartsWith("(localdb)\\", StringComparison.OrdinalIgnoreCase))
            {                
                var tempFormatString = "Provider=" + driver + ";Data Source={0};Initial Catalog={1};Persist Security Info=False;Integrated Security=SSPI;{2}";

                var temp = string.Format(tempFormatString, listServers.Text, database, ssl);
                // Scans the formatted pairs for a database name: an Initial Catalog entry with a
                // non-empty Value2 replaces database, and an AttachDbFilename entry supplies its
                // file name without extension when database is empty.
                foreach (var entry in temp.Split(';'))
                {
                    if (entry.StartsWith("AttachDbFilename=", StringComparison.OrdinalIgnoreCase))
                    {
                        var s = new StringSplit(entry, '=');
                        database = string.IsNullOrEmpty(database) ?  Path.GetFileNameWithoutExtension(s.Value2) : database;   
                    }
                    else if (entry.StartsWith("Initial Catalog=", StringComparison.OrdinalIgnoreCase))
                    {
                        var s = new StringSplit(entry, '=');
                        database = string.IsNullOrEmpty(s.Value2) ? database : s.Value2;
                    }
                }

                // Passes null for the third placeholder, so the encryption settings are left out
                // of the LocalDB string that is returned.
                return string.Format(tempFormatString, listServers.Text, database, null);
            }

            if (radioWindows.Checked)
            {
                // winauth already ends in ';', so Network Library follows it directly. This branch
                // needs listLibraryList to have a selected item.
                return string.Format("Provider={0};Data Source={1};Initial Catalog={2};{3}Network Library={4};{5}",
                                        driver,
                                       listServers.Text,
                                        database,
                                        winauth,
                                        NetworkLibList[listLibraryList.SelectedIndex],
                                        ssl);
            }
            else
            {
                // User name and password go through QuoteValue, so values holding separators
                // survive as single quoted values.
                return string.Format("Provider={0};Data Source={1};Initial Catalog={2};User ID={3};Password={4};Network Library={5};{6}",
                                        driver,
                                        listServers.Text,
                                        database,
                                        QuoteValue(textUserName.Text),
                                        QuoteValue(textPassword.Text),
                                        NetworkLibList[listLibraryList.SelectedIndex],
                                        ssl);
            }
        }

        private static string QuoteValue(string value)
        {
            // Values are returned unchanged if they are empty, or if they have none of ; = " ' and
            // no leading or trailing whitespace.
            if (string.IsNullOrEmpty(value) || (value.IndexOfAny(new[] { ';', '=', '"', '\'' }) < 0 && value.Trim() == value))
            {
                return value;
            }
            // Wraps the value in double quotes and doubles any inner quotes. Example: pa;ss"1
            // becomes "pa;ss""1".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }


        private bool IsMSOLEDBSQLInstalled()
        {
            //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSOLEDBSQL
            try
            {
                // Opened with read-only rights; a key that is present counts as installed, and a
                // missing key returns null, which gives false.
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\MSOLEDBSQL", RegistryRights.ExecuteKey))
                {
                    return key != null;
                }
            }
            catch (System.Security.SecurityException)
            {
                //Ignore Exception.
            }
            return false;
            
        }

        /// <summary>
        /// Keys match case-insensitively and unknown keys are ignored. Integrated Security is not
        /// read, so the mode switches to SQL authentication only when User ID or Password is
        /// present; otherwise the radio buttons are left as they are.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            // Splits on ';' and drops empty segments, such as the one after a trailing semicolon.
            var stringSplits = connectionString.Split(';').Where(y => !string.IsNullOrEmpty(y)).Select(y => new StringSplit(y, '='));

            foreach (var y in stringSplits)
            {
                if (y != null && y.Value1 != null)
                {
                    if (y.Value1.Equals("Provider", StringComparison.OrdinalIgnoreCase))
                    {
                        // An unknown provider falls back to index 0, SQLOLEDB.
                        this.listDriver.SelectedIndex = this.GetDriverIndex(y.Value2);
                    }
                    else if (y.Value1.Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    {
                        ServerName = y.Value2;
                    }
                    else if (y.Value1.Equals("Network Library", StringComparison.OrdinalIgnoreCase))
                    {
                        // Compared case-sensitively; if no code matches, the current library
                        // selection is kept.
                        for (int x = 0; x < NetworkLibList.Length; x++)
                        {
                            if (y.Value2 == NetworkLibList[x])
                            {
                                this.listLibraryList.SelectedIndex = x;
                            }
                        }
                    }
                    else if (y.Value1.Equals("User ID", StringComparison.OrdinalIgnoreCase))
                    {
                        radioSQL.Checked = true;
                        this.textUserName.Text = y.Value2;
                    }
                    else if (y.Value1.Equals("Password", StringComparison.OrdinalIgnoreCase))
                    {
                        radioSQL.Checked = true;
                        this.textPassword.Text = y.Value2;
                    }else if (y.Value1.Equals("Encrypt", StringComparison.OrdinalIgnoreCase) || y.Value1.Equals("Use Encryption for Data", StringComparison.OrdinalIgnoreCase))
                    {
                        // Accepts both the Encrypt keyword and the OLE DB "Use Encryption for
                        // Data" keyword that GetConnectionString writes.
                        this.checkEncypt.Checked = DataSchemaTypeConverter.ConvertTo<Boolean>(y.Value2);
                    }
                    else if (y.Value1.Equals("TrustServerCertificate", StringComparison.OrdinalIgnoreCase) || y.Value1.Equals("Trust Server Certificate", StringComparison.OrdinalIgnoreCase))
                    {
                        this.checkTrust.Checked = DataSchemaTypeConverter.ConvertTo<Boolean>(y.Value2);
                    }
                }
            }
        }

        /// <summary>
        /// Matches case-insensitively and returns 0 when nothing matches, so the caller always gets
        /// a valid index.
        /// </summary>
        private int GetDriverIndex(string driverName)
        {
            for (int x = 0; x < DriverList.Length; x++)
            {
                if (string.Equals(DriverList[x], driverName, StringComparison.OrdinalIgnoreCase))
                {
                    return x;
                }
            }
            return 0;
        }
    }

}
