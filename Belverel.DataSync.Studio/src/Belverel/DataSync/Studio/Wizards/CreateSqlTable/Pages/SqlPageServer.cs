/*
 * First data page of the SQL table wizard: the user picks a server and an authentication mode. The
 * server combo starts from the recently used name, then collects two LocalDB names,
 * registry-listed local instances and network-browsed servers. The two scans run on thread-pool
 * workers and route each name through AddToServerList, which switches to the UI thread and
 * rebuilds the list deduplicated and sorted. Next is enabled while the server text is non-empty.
 * OnWizardNext copies all entries into SharedData.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.Sql;
using System.Threading;
using Microsoft.Win32;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlPageServer : SqlInternalWizardPage
    {
        /// <summary>
        /// Static, so a single lock is shared by every instance of the page. The merge takes it
        /// after AddToServerList has moved to the UI thread.
        /// </summary>
        private static readonly object _lockObject = new object();
        private readonly RecentSettingsManager RecentSettings = new RecentSettingsManager(Global.Instance.RecentProviderSettings);

        public SqlPageServer()
        {
            InitializeComponent();
            // Restores the last used server name. This is null when the setting is missing or is
            // not a string.
            listServers.Text = RecentSettings.GetSetting("SqlDataSourceReader.ServerName", typeof(string)) as string;
            // The designer checks the Windows radio, so the user name and password fields start
            // disabled.
            UpdateDisplay();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The scans post their results to this handle, so they start once it exists.
            UpdateServerList();
        }

        private void UpdateServerList()
        {
            // These fixed LocalDB names keep the list from being empty while the scans run. If a
            // scan finds the same name again, it is merged away.
            AddToServerList("(localdb)\\MSSQLLocalDB");
            AddToServerList("(localdb)\\v11.0");

            // The two scans run at the same time and finish in either order; each result is sorted
            // in as it arrives. A refresh re-queues both scans and keeps the existing entries.
            ThreadPool.QueueUserWorkItem(FindInstalledSqlServers);
            ThreadPool.QueueUserWorkItem(FindNetworkSqlServers);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            if (!DesignMode)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// The credential fields are enabled only when SQL Server authentication is selected.
        /// Switching radios raises CheckedChanged on both buttons, so this method runs twice, with
        /// the same result.
        /// </summary>
        public void UpdateDisplay()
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
            try
            {
                // If the key is missing, OpenSubKey returns null and GetValue throws a
                // NullReferenceException. That exception is a SystemException, so the catch below
                // swallows it and adds nothing.
                object foundServersObject = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Microsoft SQL Server").GetValue("InstalledInstances");

                if (foundServersObject != null && foundServersObject is string[])
                {
                    string[] foundServers = (string[])foundServersObject;

                    foreach (string foundServerInstance in foundServers)
                    {
                        // The default instance is addressed by machine name alone, and named
                        // instances by machine and instance. For example, instance SQLEXPRESS on
                        // machine HOST becomes "HOST\SQLEXPRESS".
                        if (foundServerInstance.Equals(("MSSQLSERVER"), StringComparison.OrdinalIgnoreCase))
                        {
                            AddToServerList(Environment.MachineName);
                        }
                        else
                        {
                            AddToServerList(string.Format("{0}\\{1}", Environment.MachineName, foundServerInstance));
                        }
                    }
                }
            }
            catch (SystemException)
            {
                //Ignore for now.
            }
        }

        /// <summary>
        /// When called from a worker, Invoke blocks the worker until the UI thread has run the
        /// merge. The new name goes first, and each existing item is added only if nothing already
        /// in the list matches it, ignoring case. For example, with items "b" and "A", adding "a"
        /// keeps "b", drops "A" and gives the sorted list "a", "b". The new name's casing wins over
        /// an existing entry's.
        /// </summary>
        protected void AddToServerList(string serverName)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(AddToServerList), serverName);
                return;
            }

            lock (_lockObject)
            {
                ArrayList listToSort = new ArrayList();

                listToSort.Add(serverName);

                foreach (String itemName in listServers.Items)
                {
                    bool Found = false;

                    foreach (String itemToSortName in listToSort)
                    {
                        if (itemName.Equals(itemToSortName, StringComparison.OrdinalIgnoreCase)) //ignore Duplicates.
                        {
                            Found = true;
                            break;
                        }
                    }

                    if (!Found)
                    {
                        listToSort.Add(itemName);
                    }
                }

                listServers.Items.Clear();

                // ArrayList.Sort uses the default comparer, which compares strings by the current
                // culture.
                listToSort.Sort();

                foreach (String itemToSortName in listToSort)
                {
                    listServers.Items.Add(itemToSortName);
                }
            }
        }

        private void FindNetworkSqlServers(object o)
        {
            // Mono has no SQL Server browser query (GetDataSources throws NotImplementedException),
            // so the browse is skipped there.
            if (Type.GetType("Mono.Runtime") != null) return;
            try
            {
                SqlDataSourceEnumerator enumerator = SqlDataSourceEnumerator.Instance;
                // The browse blocks while it waits for servers to answer, which is why it runs on
                // a pool thread.
                System.Data.DataTable table = enumerator.GetDataSources();
                foreach (System.Data.DataRow row in table.Rows)
                {
                    string serverName = row["ServerName"] as string;

                    string instanceName = row["InstanceName"] as string;

                    // A row with an empty InstanceName becomes the server name alone. A row
                    // without a server name is skipped.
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
            catch (SystemException)
            {
                // A failed browse, e.g. a blocked browser service or no network, adds nothing.
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            UpdateServerList();
        }

        /// <summary>
        /// The user name and password are copied even when Windows authentication is chosen.
        /// WindowsAuth records which mode was selected.
        /// </summary>
        public override void OnWizardNext(WizardPageEventArgs e)
        {
            SharedData.ServerName = listServers.Text;
            SharedData.Username = textUserName.Text;
            SharedData.Password = textPassword.Text;
            SharedData.WindowsAuth = radioWindows.Checked;
            SharedData.Encrypt = checkEncypt.Checked;
            SharedData.TrustCertificate = checkTrust.Checked;
            
            base.OnWizardNext(e);
        }

        private void listServers_TextChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void listLibraryList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// The combo is editable, so a typed name enables Next as well as a picked one.
        /// </summary>
        private void UpdateView()
        {
            if (!string.IsNullOrEmpty(listServers.Text))
            {
                SetWizardButtons(WizardButtons.Next | WizardButtons.Back);
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledNext);
            }
        }
    }
}
