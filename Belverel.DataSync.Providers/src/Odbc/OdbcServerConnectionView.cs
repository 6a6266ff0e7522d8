using System.ComponentModel;

namespace Belverel.DataSync.Providers.Odbc
{
    /// <summary>
    /// ODBC connection string in a property grid, as the Oracle connection view does it.
    /// </summary>
    internal class OdbcServerConnectionView : DbConnectionStringView
    {
        public ConnectionProperties ConnectionProperties => PropertyGrid.SelectedObject as ConnectionProperties;

        public OdbcServerConnectionView() : base("OdbcServerConnectionView", "Database", new ConnectionProperties())
        {
        }

        public override string GetConnectionString() => ConnectionProperties?.ConnectionString;
    }

    /// <summary>
    /// The settings shown in the ODBC connection view.
    /// </summary>
    internal class ConnectionProperties
    {
        [Category("Connection")]
        [Description("The ODBC connection string, e.g. Driver={MariaDB};Server=127.0.0.1;Database=db;Uid=user;Pwd=secret; or DSN=name;")]
        public string ConnectionString { get; set; }
    }
}
