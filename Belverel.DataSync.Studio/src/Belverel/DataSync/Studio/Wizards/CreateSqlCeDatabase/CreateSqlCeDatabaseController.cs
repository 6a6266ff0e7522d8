/*
 * Holds the data shared by the SQL CE database wizard pages: the source schema, the location and
 * the table name, which defaults to "Table1".
 */
namespace Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase
{
    internal class CreateSqlCeDatabaseController
    {
        public DataSchema Datasource { get; set; }

        public string Location {get;set;}

        public string TableName { get; set; }

        public CreateSqlCeDatabaseController()
        {
            TableName = "Table1";
        }
    }
}
