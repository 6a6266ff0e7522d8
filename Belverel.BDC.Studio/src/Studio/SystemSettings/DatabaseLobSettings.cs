/*
 * Settings page that edits a project's LobConnection. A drop-down picks the connection type and
 * shows the matching group of fields. Load copies the stored type, SSO application name, user name
 * and password into the controls, and Save copies them back. Both do nothing when the project has
 * no LobConnection. The list position is cast straight to LobConnectionType, so the entries in
 * connectionOptions must keep the enum's order.
 */
using System;
using System.Windows.Forms;
using LobConnectionType = Belverel.BDC.Common.LobConnection.LobConnectionType;

namespace Belverel.BDC.Studio.SystemSettings
{
    /// <summary>
    /// Handle the Database System Connection Properties
    /// </summary>
    public partial class DatabaseLobSettings : AnyProperty
    {
        /// <summary>
        /// These labels replace the designer's shorter items. Position i is read as
        /// LobConnectionType value i.
        /// </summary>
        string[] connectionOptions = new string[] 
        { 
            "Current User Windows Identity - PassThrough", 
            "IIS Application Pool - RevertToSelf", 
            "Database Credentials", 
            "SSO - Database Credentials",
            "SSO - Windows Credentials"
        };

        public DatabaseLobSettings()
        {
            InitializeComponent();
            // Both groups are placed on the same spot, because the selection handler shows at most
            // one of them.
            groupSSO.Location = new System.Drawing.Point(6, 55);
            groupDatabaseCredentials.Location = new System.Drawing.Point(6, 55);
            LoadConnectionOptions();
        }

        private void LoadConnectionOptions()
        {
            // Clears the designer's items first, so the list holds exactly these five labels.
            listConnectionOptions.Items.Clear();
            foreach(string c in connectionOptions)
            {
                listConnectionOptions.Items.Add(c);
            }
        }

        private void listConnectionOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.groupDatabaseCredentials.Visible = false;
            this.groupSSO.Visible = false;

            // With nothing selected the index is -1, which falls to default and leaves both groups
            // hidden.
            LobConnectionType currentConnectionType  = (LobConnectionType)listConnectionOptions.SelectedIndex;

            switch(currentConnectionType)
            {
                case LobConnectionType.DatabaseCredentials:
                    groupDatabaseCredentials.Visible = true;
                    break;

                // These three types all show the SSO application name group.
                case LobConnectionType.WindowsCredentials:
                case LobConnectionType.Credentials:
                case LobConnectionType.RdbCredentials:
                    groupSSO.Visible = true;
                    break;

                default:
                    break;
            }
        }

        public override void Load(Project currentProject)
        {
            if (currentProject.LobConnection != null)
            {
                // Setting the index raises SelectedIndexChanged, which shows the group for the
                // loaded type.
                this.listConnectionOptions.SelectedIndex = (int)currentProject.LobConnection.ConnectionType;
                this.textApplicationName.Text = currentProject.LobConnection.SsoApplicationName;
                this.textUserName.Text = currentProject.LobConnection.DbUserName;
                this.textPassword.Text = currentProject.LobConnection.DbPassword;
            }
        }

        public override void Save(Project currentProject)
        {
            if (currentProject.LobConnection != null)
            {
                currentProject.LobConnection.ConnectionType = (LobConnectionType)listConnectionOptions.SelectedIndex;
                // All three text fields are written whatever type is chosen, so values entered
                // under another type are saved as well.
                currentProject.LobConnection.DbUserName = this.textUserName.Text;
                currentProject.LobConnection.DbPassword = this.textPassword.Text;
                currentProject.LobConnection.SsoApplicationName = this.textApplicationName.Text;
            }
        }
    }
}
