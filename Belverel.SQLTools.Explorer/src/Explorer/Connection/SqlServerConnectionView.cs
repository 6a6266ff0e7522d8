/*
 * A Windows Forms panel, derived from AnyConnection, for editing the settings of a SQL Server
 * connection. UpdateDisplay copies TheConnection into the controls, and GetConnection builds a new
 * MsSqlServerConnection from them. The server combo box is filled the first time it drops down, or
 * whenever Refresh is clicked. Servers come from local instances in the registry and from
 * SqlServerDiscovery. Choosing an authentication radio button turns the user name and password
 * fields on or off.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer.Connection
{
	internal class SqlServerConnectionView : AnyConnection
	{
        #region Designer Components

        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.ComboBox listServers;
        protected System.Windows.Forms.Button buttonRefresh;
        protected System.Windows.Forms.GroupBox groupBox1;
        protected System.Windows.Forms.Label labelPassword;
        protected System.Windows.Forms.TextBox textPassword;
        protected System.Windows.Forms.Label labelUserName;
        protected System.Windows.Forms.TextBox textUserName;
        protected System.Windows.Forms.RadioButton radioSQL;
        protected System.Windows.Forms.GroupBox groupBox2;
        protected System.Windows.Forms.CheckBox checkSaveConnection;
        protected System.Windows.Forms.CheckBox checkSystemObjects;
        protected System.Windows.Forms.CheckBox checkPooled;
        protected System.Windows.Forms.RadioButton radioWindows;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// InitializeComponent has to run before UpdateDisplay, because UpdateDisplay reads and
        /// sets the controls that InitializeComponent creates.
        /// </summary>
        public SqlServerConnectionView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			TheConnectionType = ConnectionType.SQLServer;
            UpdateDisplay();

		}

        public SqlServerConnectionView( SqlServerConnection connection ) : base(connection)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            TheConnectionType = ConnectionType.SQLServer;
            UpdateDisplay();
        }
        #endregion

        #region Windows Forms Designer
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
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkSaveConnection = new System.Windows.Forms.CheckBox();
            this.checkSystemObjects = new System.Windows.Forms.CheckBox();
            this.checkPooled = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server Name:";
            // 
            // listServers
            // 
            this.listServers.FormattingEnabled = true;
            this.listServers.Location = new System.Drawing.Point(16, 27);
            this.listServers.Name = "listServers";
            this.listServers.Size = new System.Drawing.Size(258, 21);
            this.listServers.TabIndex = 1;
            this.listServers.DropDown += new System.EventHandler(this.listServers_DropDown);
            // 
            // buttonRefresh
            // 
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
            this.groupBox1.Controls.Add(this.labelPassword);
            this.groupBox1.Controls.Add(this.textPassword);
            this.groupBox1.Controls.Add(this.labelUserName);
            this.groupBox1.Controls.Add(this.textUserName);
            this.groupBox1.Controls.Add(this.radioSQL);
            this.groupBox1.Controls.Add(this.radioWindows);
            this.groupBox1.Location = new System.Drawing.Point(16, 54);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(331, 205);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log on to the server";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(51, 124);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(57, 13);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(114, 121);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(192, 21);
            this.textPassword.TabIndex = 5;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(46, 88);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(62, 13);
            this.labelUserName.TabIndex = 2;
            this.labelUserName.Text = "User name:";
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(114, 85);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(192, 21);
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
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkSaveConnection);
            this.groupBox2.Controls.Add(this.checkSystemObjects);
            this.groupBox2.Controls.Add(this.checkPooled);
            this.groupBox2.Location = new System.Drawing.Point(16, 265);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(331, 100);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Options";
            // 
            // checkSaveConnection
            // 
            this.checkSaveConnection.AutoSize = true;
            this.checkSaveConnection.Checked = true;
            this.checkSaveConnection.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkSaveConnection.Location = new System.Drawing.Point(17, 69);
            this.checkSaveConnection.Name = "checkSaveConnection";
            this.checkSaveConnection.Size = new System.Drawing.Size(107, 17);
            this.checkSaveConnection.TabIndex = 2;
            this.checkSaveConnection.Text = "Save Connection";
            this.checkSaveConnection.UseVisualStyleBackColor = true;
            // 
            // checkSystemObjects
            // 
            this.checkSystemObjects.AutoSize = true;
            this.checkSystemObjects.Checked = true;
            this.checkSystemObjects.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkSystemObjects.Location = new System.Drawing.Point(17, 45);
            this.checkSystemObjects.Name = "checkSystemObjects";
            this.checkSystemObjects.Size = new System.Drawing.Size(130, 17);
            this.checkSystemObjects.TabIndex = 1;
            this.checkSystemObjects.Text = "Show System Objects";
            this.checkSystemObjects.UseVisualStyleBackColor = true;
            // 
            // checkPooled
            // 
            this.checkPooled.AutoSize = true;
            this.checkPooled.Checked = true;
            this.checkPooled.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkPooled.Location = new System.Drawing.Point(17, 21);
            this.checkPooled.Name = "checkPooled";
            this.checkPooled.Size = new System.Drawing.Size(136, 17);
            this.checkPooled.TabIndex = 0;
            this.checkPooled.Text = "Use Pooled Connection";
            this.checkPooled.UseVisualStyleBackColor = true;
            // 
            // SqlServerConnectionView
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.listServers);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "SqlServerConnectionView";
            this.Size = new System.Drawing.Size(366, 380);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Event Handlers

        private void radioWindows_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateLogonFields();
        }

        private void radioSQL_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateLogonFields();
        }

        /// <summary>
        /// Both radio handlers call this method. The user name and password fields are enabled only
        /// while Windows authentication is unchecked.
        /// </summary>
        private void UpdateLogonFields()
        {
            bool sqlLogon = !radioWindows.Checked;
            labelUserName.Enabled = sqlLogon;
            labelPassword.Enabled = sqlLogon;
            textUserName.Enabled = sqlLogon;
            textPassword.Enabled = sqlLogon;
        }

        /// <summary>
        /// Sets the logon fields from the radio buttons, then loads the stored connection. Only a
        /// SqlLogon connection changes the radio choice.
        /// </summary>
        public override void UpdateDisplay()
        {
            if (radioWindows.Checked)
            {
                labelUserName.Enabled = false;
                labelPassword.Enabled = false;
                textUserName.Enabled = false;
                textPassword.Enabled = false;
            }
            else
            {
                labelUserName.Enabled = true;
                labelPassword.Enabled = true;
                textUserName.Enabled = true;
                textPassword.Enabled = true;
            }

            if (this.TheConnection != null)
            {
                listServers.Text = TheConnection.ServerName;

                if (TheConnection.ConnectionType == SqlServerConnection.SqlServerConnectionType.SqlLogon)
                {
                    radioSQL.Enabled = true;
                    // Checking radioSQL unchecks radioWindows in the same group and raises
                    // CheckedChanged. That handler is what enables the user and password fields.
                    radioSQL.Checked = true;
                }

                textUserName.Text = TheConnection.UserName;
                textPassword.Text = TheConnection.Password;
                checkSaveConnection.Checked = TheConnection.SaveConnection;
                // The checkbox shows the inverse of HideSystemObjects. GetConnection inverts it
                // back.
                checkSystemObjects.Checked = !TheConnection.HideSystemObjects;
                // This cast throws if TheConnection is not an MsSqlServerConnection.
                checkPooled.Checked = ((MsSqlServerConnection)TheConnection).ConnectionPooling;
            }

            base.UpdateDisplay();
        }

        /// <summary>
        /// The search runs only while the list is empty, so later drop-downs reuse the results.
        /// Refresh forces a new search.
        /// </summary>
        private void listServers_DropDown(object sender, System.EventArgs e)
        {
            if (listServers.Items.Count == 0)
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    FindSqlServers();
                }
                finally
                {
                    // The cursor is restored in finally, even if the search throws.
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Find all SqlServers on the Network and Add to Server List Combobox
        /// </summary>
		private void FindSqlServers() 
		{
            try
            {
                
                // The list is cleared first, so a refresh replaces old entries instead of adding
                // to them.
                listServers.Items.Clear();

                /* Get Local Instances */
                try 
                {
                    // If SQL Server is not installed locally, key is null. GetValue then throws,
                    // and the empty catch skips to network discovery.
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                    object installed = key.GetValue("InstalledInstances");

                    if (installed != null)
                    {
                        // Only a multi-string value, read as string[], is used. Any other value
                        // type adds no local instances.
                        if (installed is string[])
                        {
                            foreach (string s in (string[])installed)
                            {
                                // The default instance, MSSQLSERVER in any letter case, is reached
                                // by machine name alone. A named instance becomes
                                // "MACHINE\INSTANCE", for example "DEV01\SQLEXPRESS".
                                if (string.Compare("MSSQLSERVER", s, true) == 0)
                                {
                                    AddToServerList(Environment.MachineName);
                                }
                                else
                                {
                                    AddToServerList(string.Format(@"{0}\{1}", Environment.MachineName, s));
                                }
                            }
                        }
                    }
                }
                catch {}
                /* 
                 * Find Servers via SQL Discovery 
                 */
                string[] serverList = SqlServerDiscovery.GetServers();
                // If discovery throws, the outer catch swallows it, and the list keeps any local
                // instances already added.
                foreach(string s in serverList)
                {
                    AddToServerList(s);
                }
                
            } 
            catch 
            {
            }
        }

        /// <summary>
        /// Add a Server To The Server List 
        /// </summary>
        /// <param name="serverName"></param>
        protected void AddToServerList( string serverName )
        {
            // Rebuilds the whole list on every call. It starts with serverName, then appends each
            // existing item that does not match an entry in al, ignoring case. canAdd becomes true
            // on a match, and the item is kept only when canAdd stays false. So duplicates are
            // dropped, and the new name's casing wins. Example: items {"B","a"} plus "A" gives al
            // {"A","B"}, because "a" matches "A". The result is sorted before it is shown.
            ArrayList al = new ArrayList();

            al.Add(serverName);

            foreach (string value in listServers.Items)
            {
                bool canAdd = false;
                foreach (string pass2value in al)
                {
                    if (string.Compare(value, pass2value, true) == 0)
                    {
                        canAdd = true;
                        break;
                    }
                }

                if (!canAdd)
                {
                    al.Add(value);
                }
            }

            listServers.Items.Clear();
            al.Sort();
            foreach (string s in al)
            {
                listServers.Items.Add(s);
            }
        }
        #endregion

        /// <summary>
        /// Unlike the drop-down handler, this runs the search whether or not the list already has
        /// items.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                FindSqlServers();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        #region AnyConnection Overrides

        /// <summary>
        /// Returns a new object on each call. ServerName comes from the combo box text, so a typed
        /// name that is not in the list also works.
        /// </summary>
        public override SqlServerConnection GetConnection()
        {
            MsSqlServerConnection msConn = new MsSqlServerConnection();

            msConn.ServerName = listServers.Text;

            if (radioSQL.Checked)
            {
                msConn.ConnectionType = SqlServerConnection.SqlServerConnectionType.SqlLogon;
                msConn.UserName = textUserName.Text;
                msConn.Password = textPassword.Text;
            }
            else
            {
                // For Windows logon, UserName and Password are not set, whatever the text boxes
                // hold.
                msConn.ConnectionType = SqlServerConnection.SqlServerConnectionType.WindowsLogon;
            }

            msConn.SaveConnection = checkSaveConnection.Checked;
            msConn.HideSystemObjects = !checkSystemObjects.Checked;
            msConn.ConnectionPooling = checkPooled.Checked;

            return msConn;
        }

        #endregion
	}
}
