using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

namespace Belverel.DataSync.Providers.SQLClient
{
    /// <summary>
    /// SQL Server connection page of the SQLClient reader: server, authentication and options in a
    /// property grid, turned into a connection string with System.Data.SqlClient's keywords, which the
    /// schema browser (027) and Microsoft.Data.SqlClient both read. Servers are typed in; nothing is
    /// searched for on the network.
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
        /// Fills the page from a connection string; a string that does not parse leaves it as it is.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(builder.DataSource)) _properties.ServerName = builder.DataSource;
                _properties.Database = builder.InitialCatalog;
                _properties.IntegratedSecurity = builder.IntegratedSecurity;
                _properties.Username = builder.UserID;
                _properties.Password = builder.Password;
                _properties.Encrypt = builder.Encrypt == SqlConnectionEncryptOption.Mandatory || builder.Encrypt == SqlConnectionEncryptOption.Strict;
                _properties.TrustServerCertificate = builder.TrustServerCertificate;
                propertyGrid1.Refresh();
            }
            catch (System.ArgumentException)
            {
            }
        }

        public string GetConnectionString() => GetConnectionString(_properties.Database);

        public string GetConnectionString(string database)
        {
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = _properties.ServerName ?? string.Empty,
                IntegratedSecurity = _properties.IntegratedSecurity,
                Encrypt = _properties.Encrypt,
                TrustServerCertificate = _properties.TrustServerCertificate
            };

            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }

            if (!_properties.IntegratedSecurity)
            {
                builder.UserID = _properties.Username ?? string.Empty;
                builder.Password = _properties.Password ?? string.Empty;
            }

            return builder.ConnectionString;
        }

        private class ConnectionProperties
        {
            [Category("Connection"), DisplayName("Server Name"), Description("The SQL Server name or address, e.g. 127.0.0.1,1433")]
            public string ServerName { get; set; }

            [Category("Connection"), Description("The database to open.")]
            public string Database { get; set; }

            [Category("Authentication"), DisplayName("Integrated Security"), Description("Use Windows authentication.")]
            public bool IntegratedSecurity { get; set; }

            [Category("Authentication"), Description("The SQL Server login.")]
            public string Username { get; set; }

            [Category("Authentication"), PasswordPropertyText(true), Description("The SQL Server password.")]
            public string Password { get; set; }

            [Category("Options"), Description("Encrypt the connection.")]
            public bool Encrypt { get; set; }

            [Category("Options"), DisplayName("Trust Server Certificate"), Description("Accept the server certificate without validation.")]
            public bool TrustServerCertificate { get; set; } = true;
        }
    }
}
