/*
 * Holds the data schema, location and table name chosen for creating a new database.
 */
using Belverel.DataSync.Providers.Ado;

namespace Belverel.DataSync.Studio.Wizards.CreateAccessDatabase
{
    class CreateAccessDatabaseController
    {
        public DataSchema Datasource { get; set; }
        public string Location { get; set; }
        public string TableName { get; set; }

        public CreateAccessDatabaseController()
        {
            // Default name, kept unless the caller sets another.
            TableName = "Table1";
        }
    }
}
