using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers
{
    /// <summary>
    /// A connection string in a property grid, as the Oracle connection view does it; the OLE DB and
    /// ODBC connection views share it and name the key that holds the database.
    /// </summary>
    internal abstract class DbConnectionStringView : UserControl
    {
        private readonly PropertyGrid propertyGrid1;

        private readonly string databaseKey;

        public PropertyGrid PropertyGrid => propertyGrid1;

        protected DbConnectionStringView(string name, string databaseKey, object connectionProperties)
        {
            this.databaseKey = databaseKey;
            propertyGrid1 = new PropertyGrid { Dock = DockStyle.Fill, Name = "propertyGrid1", LineColor = Color.WhiteSmoke };
            Controls.Add(propertyGrid1);
            Name = name;
            Size = new Size(366, 380);
            PropertyGrid.SelectedObject = connectionProperties;
        }

        public abstract string GetConnectionString();

        /// <summary>
        /// The connection string with its database set; null or empty leaves it as it is.
        /// </summary>
        public string GetConnectionString(string database)
        {
            var connectionString = GetConnectionString();

            if (string.IsNullOrEmpty(database))
            {
                return connectionString;
            }

            var builder = new DbConnectionStringBuilder(true) { ConnectionString = connectionString };
            builder[databaseKey] = database;
            return builder.ToString();
        }
    }
}
