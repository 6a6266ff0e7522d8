/*
 * Drives the setup of an ADO.NET reader in three calls. DisplayConfigurationUI builds a connection
 * view once and docks it inside a host window. Validate checks the entered provider and connection
 * string by opening a connection. GetReader lets the user browse the database, then writes the
 * chosen table or statement, the connection string and the quoting rules onto the reader. The view
 * is kept in `_connectionIf`, so Validate and GetReader must run after DisplayConfigurationUI.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Providers.UI.Navigator;

namespace Belverel.DataSync.Providers.UI.Ado
{
    public class AdoDataSourceReaderUI : IDataSourceSetup
    {
        /// <summary>
        /// Created on the first DisplayConfigurationUI call and reused afterwards, so text typed
        /// earlier survives when the view is shown again.
        /// </summary>
        private IAdoConnectionView _connectionIf;

        private readonly AdoDataSourceReader Reader;
        private readonly IDataSourceSecurityService SecurityService;
        /// <summary>
        /// Chooses between the two connection view types; true selects AdoConnectionView2, which
        /// also receives the provider factory.
        /// </summary>
        private readonly bool IsCustomProvider;

        public AdoDataSourceReaderUI(AdoDataSourceReader reader, IDataSourceSecurityService securityService, bool isCustomProvider)
        {
            Reader = reader;
            SecurityService = securityService;
            IsCustomProvider = isCustomProvider;
        }
        
        public void DisplayConfigurationUI(IntPtr parent)
        {
            // Control.FromHandle returns null when the handle does not belong to a Windows Forms
            // control in this process, and the host lines below would then throw.
            Control host = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                // Seeds the view from the reader; SafeConnectionString is passed rather than the
                // stored object, and a null connection string yields a null entry.
                var properties = new AdoConnectionProperties {ProviderName = Reader.ProviderName, ConnectionString = Reader.ConnectionString?.SafeConnectionString};

                _connectionIf = !IsCustomProvider
                    ? (IAdoConnectionView)new AdoConnectionView(properties)
                    : (IAdoConnectionView)new AdoConnectionView2(properties, Reader.GetProviderFactory(Reader.ProviderName));
            }

            // Dock Fill makes the control follow the host's size once it is added, so the explicit
            // size and location only set its starting bounds.
            _connectionIf.HostControl.Font = host.Font;
            _connectionIf.HostControl.Size = new System.Drawing.Size(host.Width, host.Height);
            _connectionIf.HostControl.Location = new System.Drawing.Point(0, 0);
            _connectionIf.HostControl.Dock = DockStyle.Fill;
            host.Controls.Add(_connectionIf.HostControl);
        }
        
        public bool Validate()
        {
            try
            {
                // An empty provider or connection string fails quietly with no message; only
                // exceptions raised in the lines below are shown to the user.
                if (string.IsNullOrEmpty(_connectionIf.GetProviderName())) return false;
                if (string.IsNullOrEmpty(_connectionIf.GetConnectionString())) return false;

                var connection = new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString());

                // Opening and then disposing the connection is the whole test; any error, from
                // building the connection string to the open itself, is caught and shown, and the
                // method returns false.
                using (DbConnection dbConnection = Reader.GetProviderFactory(_connectionIf.GetProviderName()).GetConnection(connection.GetConnectionString()))
                    dbConnection.Open();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "ADO.NET Connector", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }
        
        public IDataSourceReader GetReader()
        {
            // The provider is written to the reader before the dialog opens, so it stays changed
            // even when the user cancels and null is returned.
            Reader.ProviderName = _connectionIf.GetProviderName();

            var connection = new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString());

            var schemaProvider = Reader.GetSchemaProvider(Reader.ProviderName, connection.GetConnectionString(), null);

            using (var test = new FConnectBrowse(new SqlSchemaNavigatorControl(schemaProvider)))
            {
                // Cancel returns null and leaves the connection string and source settings on the
                // reader untouched.
                if (test.ShowDialog() != DialogResult.OK) return null;

                // The database name goes into the connection string only when the schema provider
                // lists at least one named database; otherwise null is passed to
                // GetConnectionString.
                bool supportsMultipleDatabase = schemaProvider.LoadDatabases().Where(d=> !string.IsNullOrEmpty(d.Name)).Any();

                // With no object chosen, the dialog's SQL statement becomes Command and
                // SourceTable is left as it was; choosing an object sets SourceTable from its
                // qualified name and leaves Command unchanged.
                if (test.SelectedSqlObject == null)
                {
                    Reader.ConnectionString = new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString(supportsMultipleDatabase ? test.SelectedSqlDatabase : null));
                    Reader.Command = test.SelectedSqlStatement;
                }
                else
                {
                    Reader.ConnectionString = new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString(supportsMultipleDatabase ? test.SelectedSqlObject.DatabaseName : null));
                    Reader.SourceTable = test.SelectedSqlObject.ToQualifiedName();
                }

                // Quoting and parameter settings are copied from the schema provider on every
                // confirmed browse, overriding any values edited in the grid.
                Reader.StartQuoteChar = schemaProvider.StartQuoteChar;
                Reader.EndQuoteChar = schemaProvider.EndQuoteChar;
                Reader.ParameterMarker = schemaProvider.ParameterMarker;

                return Reader;
            }
        }
    }
}
