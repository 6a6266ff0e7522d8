using System.IO;
using System.Linq;
using Belverel.DataSync.Providers.EffiProz;
using Belverel.DataSync.Providers.SqlCe;
using DatabaseSchema.SqlSchemaNavigator;
using Mono.Data.Sqlite;
using Xunit;

namespace Belverel.DataSync.ServiceProviders.Tests
{
    /// <summary>
    /// The schema browsers of the embedded databases (050 SQL Server Compact, 043 EffiProz) over their stand-ins.
    /// </summary>
    public class SchemaBrowserTests
    {
        private static string Database()
        {
            var file = Path.Combine(JobRunner.TempFolder(), "db.sdf");
            using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name NVARCHAR(50) NOT NULL, Balance DECIMAL(10,2))";
                    command.ExecuteNonQuery();
                }
            }
            return file;
        }

        private static void AssertCustomerTable(SqlSchemaProvider provider)
        {
            var database = provider.LoadDatabases().Single();
            var table = provider.LoadTables(database).Single(t => t.Name == "Customer");
            var columns = provider.LoadColumns(table);

            Assert.Equal(new[] { "Id", "Name", "Balance" }, columns.Select(c => c.Name));
            Assert.True(columns[0].PrimaryKey);
            Assert.False(columns[1].AllowNull);
            Assert.Equal("Id", provider.GetSchemaDataTable("SELECT * FROM Customer").Columns[0].ColumnName);
        }

        [Fact]
        public void SqlCeBrowser_ListsTablesAndColumns()
        {
            AssertCustomerTable(new SqlCeSchemaDbProvider("Data Source=" + Database(), null));
        }

        [Fact]
        public void EffiProzBrowser_ListsTablesAndColumns()
        {
            AssertCustomerTable(new EffiProzSchemaDbProvider("Connection Type=File;Initial Catalog=" + Database() + ";User=sa;Password=", null));
        }
    }
}
