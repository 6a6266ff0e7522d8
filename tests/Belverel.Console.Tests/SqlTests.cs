using System;
using System.Data.Odbc;
using System.Security;
using Belverel.Console.Library.Entities;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// SQL Batch, SQL Command and the SQL Trigger over ODBC against the local MariaDB.
    /// </summary>
    public class SqlTests
    {
        private const string Server = "Driver={MariaDB Unicode};Server=localhost;Socket=/run/mysqld/mysqld.sock;Uid=root;";
        private const string Database = "ouvvi_console_tests";
        private const string ConnectionString = Server + "Database=" + Database + ";";

        private static void Reset()
        {
            using (var c = new OdbcConnection(Server))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = $"DROP DATABASE IF EXISTS {Database}";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = $"CREATE DATABASE {Database}";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void SqlBatch_SqlCommand_SqlTrigger_OverOdbc()
        {
            Reset();
            var cs = SecurityElement.Escape(ConnectionString);
            using (var agent = new AgentHarness())
            {
                var batch = "CREATE TABLE orders (id INT PRIMARY KEY, placed DATETIME)\nGO\nINSERT INTO orders VALUES (1, '2024-05-06 07:08:09')\nGO\n";
                var end = agent.RunStep("SqlBatchStepHandler", $"<Command RegistryKey=\"\" ConnectionProvider=\"Odbc\" ConnectionString=\"{cs}\" CommandTimeOut=\"30\" UseTransaction=\"False\" LogEachStatement=\"True\" BatchFileName=\"\">{SecurityElement.Escape(batch)}</Command>");
                Assert.Equal((int)StepStatus.Success, Result(end));

                end = agent.RunStep("SqlStepHandler", $"<Command ConnectionProvider=\"Odbc\" ConnectionString=\"{cs}\" CommandTimeOut=\"30\" Command=\"INSERT INTO orders VALUES (2, '2024-06-01 00:00:00')\" />");
                Assert.Equal((int)StepStatus.Success, Result(end));

                var count = agent.PulseTrigger("SqlTrigger", $"<Trigger RegistryKey=\"\" ConnectionProvider=\"Odbc\" ConnectionString=\"{cs}\" CommandTimeOut=\"30\">SELECT COUNT(*) FROM orders</Trigger>");
                Assert.Equal(2, count);

                var latest = agent.PulseTrigger("SqlTrigger", $"<Trigger RegistryKey=\"\" ConnectionProvider=\"Odbc\" ConnectionString=\"{cs}\" CommandTimeOut=\"30\">SELECT MAX(placed) FROM orders</Trigger>");
                Assert.Equal(new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc(), latest);

                // a statement the database refuses fails the step
                end = agent.RunStep("SqlStepHandler", $"<Command ConnectionProvider=\"Odbc\" ConnectionString=\"{cs}\" CommandTimeOut=\"30\" Command=\"INSERT INTO missing_table VALUES (1)\" />");
                Assert.Equal((int)StepStatus.Failure, Result(end));
            }
        }
    }
}
