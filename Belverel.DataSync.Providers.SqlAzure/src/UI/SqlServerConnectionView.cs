using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

namespace Belverel.DataSync.Providers.SqlAzure.UI
{
    /// <summary>
    /// Connection page of the Azure SQL reader: server, database and options in a property grid, with the
    /// reader's Entra ID settings beside them, turned into a connection string with System.Data.SqlClient's keywords,
    /// which the schema browser (027) and Microsoft.Data.SqlClient both read (the access token is attached to the
    /// connection, never put in the string).
    /// </summary>
    internal class SqlServerConnectionView : UserControl
    {
        private readonly PropertyGrid propertyGrid1;
        private readonly ConnectionProperties _properties = new ConnectionProperties();

        public SqlServerConnectionView()
        {
            propertyGrid1 = new PropertyGrid { Dock = DockStyle.Fill, Name = "propertyGrid1", LineColor = Color.WhiteSmoke };
            Controls.Add(propertyGrid1);
            Name = "SqlServerConnectionView";
            Size = new Size(366, 380);
            propertyGrid1.SelectedObject = _properties;
        }

        public string ServerName
        {
            get => _properties.ServerName;
            set => _properties.ServerName = value;
        }

        /// <summary>
        /// Fills the page from a connection string and shows the given OAuth settings; a string that does not
        /// parse leaves the connection fields as they are.
        /// </summary>
        public void SetConnectionString(string connectionString, SqlAzureOAuthConfiguration credentials)
        {
            _properties.Credentials = credentials;

            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    var builder = new SqlConnectionStringBuilder(connectionString);
                    if (!string.IsNullOrEmpty(builder.DataSource)) _properties.ServerName = builder.DataSource;
                    _properties.Database = builder.InitialCatalog;
                    _properties.TrustServerCertificate = builder.TrustServerCertificate;
                }
                catch (System.ArgumentException)
                {
                }
            }

            propertyGrid1.Refresh();
        }

        /// <summary>
        /// A server name and an application ID are needed.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(_properties.ServerName) && !string.IsNullOrWhiteSpace(_properties.Credentials?.ClientID);
        }

        public string GetConnectionString(string database)
        {
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = _properties.ServerName ?? string.Empty,
                Encrypt = true,
                TrustServerCertificate = _properties.TrustServerCertificate
            };

            database = string.IsNullOrEmpty(database) ? _properties.Database : database;
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }

            return builder.ConnectionString;
        }

        private class ConnectionProperties
        {
            [Category("Connection"), DisplayName("Server Name"), Description("The Azure SQL server, e.g. myserver.database.windows.net")]
            public string ServerName { get; set; }

            [Category("Connection"), Description("The database to open.")]
            public string Database { get; set; }

            [Category("Options"), DisplayName("Trust Server Certificate"), Description("Accept the server certificate without validation.")]
            public bool TrustServerCertificate { get; set; }

            [Category("Authentication"), Description("Entra ID (OAuth) settings.")]
            public SqlAzureOAuthConfiguration Credentials { get; set; }
        }
    }
}
