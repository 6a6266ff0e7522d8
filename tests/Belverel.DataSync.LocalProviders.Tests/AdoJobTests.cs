using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    /// <summary>
    /// The ADO.NET provider against SQLite through Mono.Data.Sqlite, which Mono's machine.config
    /// registers as a DbProviderFactory under that invariant name.
    /// </summary>
    public class AdoJobTests
    {
        private const string AdoType = "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado";

        private static string Project(string dir, string dst, string batchSize, string syncOption)
        {
            var src = SqliteJobTests.CreateDatabase(dir, "a.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (1,'Ann',1.5),(2,'Bob',2.5),(3,'Cy',3.5)");
            return JobRunner.WriteProject(dir,
                AdoType, JobRunner.P("ProviderName", "Mono.Data.Sqlite", "ConnectionString", src, "SourceTable", "People"),
                AdoType, JobRunner.P("ProviderName", "Mono.Data.Sqlite", "ConnectionString", dst, "SourceTable", "People", "CommandBatchSize", batchSize, "Transaction", "2", "IncrementalMode", "SqlInClause"),
                SqliteJobTests.PeopleMap, null, syncOption);
        }

        [Theory]
        [InlineData("1")]
        [InlineData("5")]
        public void AdoToAdo_AddsUpdatesAndDeletesRows(string batchSize)
        {
            var dir = JobRunner.TempFolder();
            var dst = SqliteJobTests.CreateDatabase(dir, "b.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (2,'Bobby',2.5),(9,'Old',0)");

            var result = JobRunner.Run(Project(dir, dst, batchSize, "SyncAtoB"));

            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            Assert.Equal(new[] { "1|Ann|1.5", "2|Bob|2.5", "3|Cy|3.5" }, SqliteJobTests.Query(dst, "SELECT ID, Name, Score FROM People ORDER BY ID"));
        }

        [Fact]
        public void Incremental_ReadsOnlyTargetRowsWithSourceKeys()
        {
            var dir = JobRunner.TempFolder();
            var dst = SqliteJobTests.CreateDatabase(dir, "b.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (2,'Bobby',2.5),(9,'Old',0)");

            var result = JobRunner.Run(Project(dir, dst, "1", "SyncAtoBIncremental"));

            Assert.True(result.Incremental);
            Assert.Equal(1, result.TargetTable.Rows.Count);
            Assert.Equal(0, result.Deleted);
            Assert.Equal(new[] { "1|Ann|1.5", "2|Bob|2.5", "3|Cy|3.5", "9|Old|0" }, SqliteJobTests.Query(dst, "SELECT ID, Name, Score FROM People ORDER BY ID"));
        }

        [Fact]
        public void Incremental_WithCompositeKeyMatchesEveryKeyPart()
        {
            var dir = JobRunner.TempFolder();
            var src = SqliteJobTests.CreateDatabase(dir, "a.sqlite",
                "CREATE TABLE Stock (Shop TEXT, Item INTEGER, Qty INTEGER, PRIMARY KEY (Shop, Item))",
                "INSERT INTO Stock VALUES ('A',1,5),('A',2,6),('B',1,7)");
            var dst = SqliteJobTests.CreateDatabase(dir, "b.sqlite",
                "CREATE TABLE Stock (Shop TEXT, Item INTEGER, Qty INTEGER, PRIMARY KEY (Shop, Item))",
                "INSERT INTO Stock VALUES ('A',2,0),('B',2,9)");

            var project = JobRunner.WriteProject(dir,
                AdoType, JobRunner.P("ProviderName", "Mono.Data.Sqlite", "ConnectionString", src, "SourceTable", "Stock"),
                AdoType, JobRunner.P("ProviderName", "Mono.Data.Sqlite", "ConnectionString", dst, "SourceTable", "Stock", "IncrementalBatchSize", "2"),
                new[] { new MapColumn("Shop", typeof(string), true), new MapColumn("Item", typeof(int), true), new MapColumn("Qty", typeof(int)) },
                null, "SyncAtoBIncremental");

            var result = JobRunner.Run(project);

            // Only (A,2) is read back from the target: (B,2) shares a key part with a source row but
            // not the whole key.
            Assert.Equal(1, result.TargetTable.Rows.Count);
            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(new[] { "A|1|5", "A|2|6", "B|1|7", "B|2|9" }, SqliteJobTests.Query(dst, "SELECT Shop, Item, Qty FROM Stock ORDER BY Shop, Item"));
        }

        /// <summary>
        /// The same provider against the local MariaDB, through the System.Data.Odbc factory of
        /// Mono's machine.config and the MariaDB ODBC driver (unixodbc, odbc-mariadb; the server as
        /// .ci/run starts it, root over the local socket). The batched writer sends several
        /// statements in one command, which the driver allows with its multi-statement option.
        /// </summary>
        [Fact]
        public void AdoToMariaDb_WritesInBatchesThroughTheOdbcFactory()
        {
            const string server = "Driver={MariaDB Unicode};Server=localhost;Socket=/run/mysqld/mysqld.sock;Uid=root;";
            var dir = JobRunner.TempFolder();
            var database = "dslp_" + Path.GetFileName(dir).Substring(5, 12);
            var src = SqliteJobTests.CreateDatabase(dir, "a.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (1,'Ann',1.5),(2,'Bob',2.5),(3,'Cy',3.5)");

            using (var cn = new OdbcConnection(server))
            {
                cn.Open();
                foreach (var sql in new[] { $"CREATE DATABASE {database}", $"CREATE TABLE {database}.People (ID INT PRIMARY KEY, Name VARCHAR(50), Score DOUBLE)", $"INSERT INTO {database}.People VALUES (2,'Bobby',2.5),(9,'Old',0)" })
                    using (var cmd = new OdbcCommand(sql, cn))
                        cmd.ExecuteNonQuery();
            }

            try
            {
                var project = JobRunner.WriteProject(dir,
                    AdoType, JobRunner.P("ProviderName", "Mono.Data.Sqlite", "ConnectionString", src, "SourceTable", "People"),
                    AdoType, JobRunner.P("ProviderName", "System.Data.Odbc", "ConnectionString", server + "Database=" + database + ";Option=67108864;", "SourceTable", "People",
                        "StartQuoteChar", "`", "EndQuoteChar", "`", "CommandBatchSize", "2"),
                    SqliteJobTests.PeopleMap);

                var result = JobRunner.Run(project);
                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var again = JobRunner.Run(project);
                Assert.Equal(0, again.Added + again.Updated + again.Deleted);
            }
            finally
            {
                using (var cn = new OdbcConnection(server))
                {
                    cn.Open();
                    using (var cmd = new OdbcCommand($"DROP DATABASE {database}", cn))
                        cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
