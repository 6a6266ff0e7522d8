using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.OleDb
{
    /// <summary>
    /// OLE DB connection string in a property grid, as the Oracle connection view does it.
    /// </summary>
    internal class OleDbServerConnectionView : UserControl
    {
        private readonly PropertyGrid propertyGrid1;

        public PropertyGrid PropertyGrid => propertyGrid1;

        public ConnectionProperties ConnectionProperties => PropertyGrid.SelectedObject as ConnectionProperties;

        public OleDbServerConnectionView()
        {
            propertyGrid1 = new PropertyGrid { Dock = DockStyle.Fill, Name = "propertyGrid1", LineColor = Color.WhiteSmoke };
            Controls.Add(propertyGrid1);
            Name = "OleDbServerConnectionView";
            Size = new Size(366, 380);
            PropertyGrid.SelectedObject = new ConnectionProperties();
        }

        public string GetConnectionString() => ConnectionProperties?.ConnectionString;

        /// <summary>
        /// The connection string with its Database set; null or empty leaves it as it is.
        /// </summary>
        public string GetConnectionString(string database)
        {
            var connectionString = GetConnectionString();

            if (string.IsNullOrEmpty(database))
            {
                return connectionString;
            }

            var builder = new DbConnectionStringBuilder(true) { ConnectionString = connectionString };
            builder["Initial Catalog"] = database;
            return builder.ToString();
        }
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
