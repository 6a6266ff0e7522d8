using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Xunit;

namespace Belverel.DataSync.Providers.Tests
{
    /// <summary>
    /// The ODBC job against the local MariaDB through unixODBC and the MariaDB ODBC driver
    /// (packages unixodbc, odbc-mariadb; the server as .ci/run starts it, root over the local socket).
    /// </summary>
    public class OdbcJobTests
    {
        private const string Server = "Driver={MariaDB Unicode};Server=localhost;Socket=/run/mysqld/mysqld.sock;Uid=root;";

        private static void Execute(string connectionString, params string[] sql)
        {
            using (var cn = new OdbcConnection(connectionString))
            {
                cn.Open();
                foreach (var s in sql)
                {
                    using (var cmd = new OdbcCommand(s, cn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        [Fact]
        public void OdbcJob_ReadsAndWritesAMariaDbTable()
        {
            var root = JobRunner.TempFolder();
            var database = "dsprov_" + Path.GetFileName(root).Substring(7, 12);
            var source = Path.Combine(root, "people.csv");
            File.WriteAllText(source, "Id,Name\r\n1,Alice\r\n2,Bob\r\n3,Carol\r\n");

            Execute(Server,
                "CREATE DATABASE " + database,
                "CREATE TABLE " + database + ".people (Id INT PRIMARY KEY, Name VARCHAR(50))",
                "INSERT INTO " + database + ".people VALUES (2, 'Robert'), (4, 'Dan')");

            try
            {
                var project = JobRunner.WriteProject(root,
                    "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "FileName", source } },
                    "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers",
                    new Dictionary<string, string>
                    {
                        { "ConnectionString", Server + "Database=" + database + ";" },
                        { "SourceTable", "people" },
                        { "StartQuoteChar", "`" },
                        { "EndQuoteChar", "`" },
                    },
                    new[] { new MapColumn("Id", typeof(int), true), new MapColumn("Name", typeof(string)) });

                var result = JobRunner.Run(project);

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var rows = new List<string>();
                using (var cn = new OdbcConnection(Server + "Database=" + database + ";"))
                {
                    cn.Open();
                    using (var cmd = new OdbcCommand("SELECT Id, Name FROM people ORDER BY Id", cn))
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            rows.Add(r.GetInt32(0) + ":" + r.GetString(1));
                        }
                    }
                }

                Assert.Equal(new[] { "1:Alice", "2:Bob", "3:Carol" }, rows.ToArray());
            }
            finally
            {
                Execute(Server, "DROP DATABASE " + database);
            }
        }
    }
}
