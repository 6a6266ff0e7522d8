using System.ComponentModel;

namespace Belverel.DataSync.Providers.OleDb
{
    /// <summary>
    /// OLE DB connection string in a property grid, as the Oracle connection view does it.
    /// </summary>
    internal class OleDbServerConnectionView : DbConnectionStringView
    {
        public ConnectionProperties ConnectionProperties => PropertyGrid.SelectedObject as ConnectionProperties;

        public OleDbServerConnectionView() : base("OleDbServerConnectionView", "Initial Catalog", new ConnectionProperties())
        {
        }

        public override string GetConnectionString() => ConnectionProperties?.ConnectionString;
    }

    /// <summary>
    /// The settings shown in the OLE DB connection view.
    /// </summary>
    internal class ConnectionProperties
    {
        [Category("Connection")]
        [Description("The OLE DB connection string, e.g. Provider=MSOLEDBSQL;Data Source=server;Initial Catalog=db;")]
        public string ConnectionString { get; set; }
    }
}
