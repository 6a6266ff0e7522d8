using System;
using System.Diagnostics;
using System.IO;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Models;
using MySqlConnector;
using Xunit;

namespace Belverel.DataSync.Run.Tests
{
    /// <summary>
    /// Execute SQL step against MariaDB on 127.0.0.1 through the MySqlConnector factory registered
    /// in the config (DbProviderFactories).
    /// </summary>
    public class SqlStepTests
    {
        private const string Login = "Server=127.0.0.1;Port=3306;Uid=dsrun;Pwd=dsrun;";

        private static void EnsureLogin()
        {
            try
            {
                using (var c = new MySqlConnection(Login)) { c.Open(); }
            }
            catch (MySqlException)
            {
                const string sql = "CREATE USER IF NOT EXISTS 'dsrun'@'127.0.0.1' IDENTIFIED BY 'dsrun'; GRANT ALL ON *.* TO 'dsrun'@'127.0.0.1'; FLUSH PRIVILEGES;";
                using (var p = Process.Start(new ProcessStartInfo("mysql", "-uroot -e \"" + sql + "\"") { UseShellExecute = false }))
                    p.WaitForExit(30000);
            }
        }

        [Fact]
        public void ExecuteSqlStepRunsCommandOnMariaDb()
        {
            EnsureLogin();
            var db = "dsrun_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var host = new TestHost();
            host.Solution.SolutionFileName = Path.Combine(Path.GetTempPath(), db + ".dsrun");
            host.Solution.AddStep(new ExecuteSQLStepHandler { Name = "create", DataProviderName = "MySqlConnector", ConnectionString = Login, Command = "CREATE DATABASE " + db });
            host.Solution.AddStep(new ExecuteSQLStepHandler { Name = "fill", DataProviderName = "MySqlConnector", ConnectionString = Login + "Database=" + db, Command = "CREATE TABLE t (id INT); INSERT INTO t VALUES (1),(2)" });

            try
            {
                Assert.True(RunCondition.Success == host.Run(), string.Join("\n", host.Log));

                using (var c = new MySqlConnection(Login + "Database=" + db))
                {
                    c.Open();
                    using (var cmd = new MySqlCommand("SELECT COUNT(*) FROM t", c))
                        Assert.Equal(2L, Convert.ToInt64(cmd.ExecuteScalar()));
                }
                Assert.Contains(host.Log, l => l.EndsWith("Rows Affected 2"));
            }
            finally
            {
                using (var c = new MySqlConnection(Login)) { c.Open(); using (var cmd = new MySqlCommand("DROP DATABASE IF EXISTS " + db, c)) cmd.ExecuteNonQuery(); }
            }
        }
    }
}
