using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Belverel.DataSync.Providers.SQLite;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    public class SqliteJobTests
    {
        private const string SqliteType = "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite";

        internal static string CreateDatabase(string folder, string name, params string[] sql)
        {
            var file = Path.Combine(folder, name);
            using (var cn = new SqliteConnection($"Data Source={file}"))
            {
                cn.Open();
                foreach (var s in sql)
                    using (var cmd = new SqliteCommand(s, cn))
                        cmd.ExecuteNonQuery();
            }
            return $"Data Source={file}";
        }

        internal static List<string> Query(string connectionString, string sql)
        {
            var rows = new List<string>();
            using (var cn = new SqliteConnection(connectionString))
            {
                cn.Open();
                using (var cmd = new SqliteCommand(sql, cn))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var vals = new object[r.FieldCount];
                        r.GetValues(vals);
                        rows.Add(string.Join("|", vals));
                    }
            }
            return rows;
        }

        internal static readonly MapColumn[] PeopleMap =
        {
            new MapColumn("ID", typeof(int), true),
            new MapColumn("Name", typeof(string)),
            new MapColumn("Score", typeof(double))
        };

        [Fact]
        public void SqliteToSqlite_AddsUpdatesAndDeletesRows()
        {
            var dir = JobRunner.TempFolder();
            var src = CreateDatabase(dir, "a.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (1,'Ann',1.5),(2,'Bob',2.5),(3,'Cy',3.5)");
            var dst = CreateDatabase(dir, "b.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (2,'Bobby',2.5),(9,'Old',0)");

            var project = JobRunner.WriteProject(dir,
                SqliteType, JobRunner.P("ConnectionString", src, "SourceTable", "People"),
                SqliteType, JobRunner.P("ConnectionString", dst, "SourceTable", "People", "Transaction", "2"),
                PeopleMap);

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            Assert.Equal(new[] { "1|Ann|1.5", "2|Bob|2.5", "3|Cy|3.5" }, Query(dst, "SELECT ID, Name, Score FROM People ORDER BY ID"));

            // A second run finds nothing left to change.
            var again = JobRunner.Run(project);
            Assert.Equal(0, again.Added + again.Updated + again.Deleted);
        }

        [Fact]
        public void GetTableScript_CreatesTableTheWriterCanFill()
        {
            var dir = JobRunner.TempFolder();
            var reader = new SqliteDataSourceReader { ConnectionString = $"Data Source={Path.Combine(dir, "new.sqlite")}" };
            var schema = new DataSchema();
            schema.Map.Add(new DataSchemaItem("ID", typeof(int), true, false, false, -1));
            schema.Map.Add(new DataSchemaItem("When", typeof(DateTime), false, false, true, -1));
            schema.Map.Add(new DataSchemaItem("Data", typeof(byte[]), false, false, true, -1));

            var sql = reader.GetTableScript(schema, "T");
            Assert.Contains("[ID] INTEGER NOT NULL", sql);
            Assert.Contains("[When] DATETIME NULL", sql);
            Assert.Contains("[Data] BLOB NULL", sql);
            Assert.Contains("PRIMARY KEY ([ID])", sql);

            reader.ExecuteNonQuery(sql);
            reader.SourceTable = "T";
            var read = reader.GetDefaultDataSchema();
            Assert.Equal(new[] { "ID", "When", "Data" }, read.Map.ConvertAll(m => m.ColumnName));
        }

        [Fact]
        public void SchemaProvider_ListsTablesViewsAndColumnsForTheServerExplorer()
        {
            var dir = JobRunner.TempFolder();
            var cs = CreateDatabase(dir, "s.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT NOT NULL)",
                "CREATE VIEW Names AS SELECT Name FROM People");

            // Built the way the Studio's server explorer builds it: (connection string, null).
            var provider = new SqlSchemaSQLiteProvider(cs, null);
            var db = provider.LoadDatabases().Single();
            var tables = provider.LoadTables(db);
            Assert.Equal(new[] { "People" }, tables.Select(t => t.Name).ToArray());
            Assert.Equal(new[] { "Names" }, provider.LoadViews(db).Select(v => v.Name).ToArray());

            var columns = provider.LoadColumns(tables.First());
            Assert.Equal(new[] { "ID", "Name" }, columns.Select(c => c.Name).ToArray());
            Assert.True(columns[0].PrimaryKey);
            Assert.False(columns[1].AllowNull);
        }

        [Fact]
        public void Writer_StoresDateTimeOffsetValuesAsUtc()
        {
            var dir = JobRunner.TempFolder();
            var src = CreateDatabase(dir, "a.sqlite",
                "CREATE TABLE Events (ID INTEGER PRIMARY KEY, At TEXT)",
                "INSERT INTO Events VALUES (1,'2024-01-02T03:04:05+02:00')");
            var dst = CreateDatabase(dir, "b.sqlite", "CREATE TABLE Events (ID INTEGER PRIMARY KEY, At DATETIME)");

            var project = JobRunner.WriteProject(dir,
                SqliteType, JobRunner.P("ConnectionString", src, "SourceTable", "Events"),
                SqliteType, JobRunner.P("ConnectionString", dst, "SourceTable", "Events"),
                new[] { new MapColumn("ID", typeof(int), true), new MapColumn("At", typeof(DateTimeOffset)) });
            JobRunner.Run(project);

            // SQLite keeps no time zone, so the writer stores the UTC time: 03:04 at +02:00 is 01:04.
            var stored = Query(dst, "SELECT CAST(At AS TEXT) FROM Events").Single();
            Assert.True(stored.Contains("01:04:05"), stored);
        }
    }
}
