using System;
using System.IO;
using Xunit;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// The explorer's command-line actions, run from the program's start against MariaDB.
    /// </summary>
    public class CommandLineJobTests
    {
        [Fact]
        public void ScriptDatabase_WritesCreateScriptOfWholeDatabase_InDependencyOrder()
        {
            string db = MariaDb.NewDatabase("sqlt_script");
            try
            {
                MariaDb.CreateSample(db);
                using (Explorer explorer = new Explorer())
                {
                    explorer.SaveConnections(MariaDb.Connection("maria"));
                    string outFile = Path.Combine(explorer.Home, "script.sql");

                    explorer.Run("-a", "scriptdatabase", "-s", "maria", "-d", db, "-o", outFile);

                    string script = File.ReadAllText(outFile);
                    Assert.StartsWith(string.Format("USE [{0}]", db), script);
                    int customers = script.IndexOf("CREATE TABLE IF NOT EXISTS `customers`");
                    int orders = script.IndexOf("CREATE TABLE IF NOT EXISTS `orders`");
                    int view = script.IndexOf("VIEW `v_orders`");
                    Assert.True(customers > 0 && orders > 0 && view > 0, script);
                    // The view uses both tables, so it is created after them.
                    Assert.True(view > customers && view > orders, script);
                    Assert.Contains("`city` varchar(40) NULL DEFAULT 'Paris'", script);
                }
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void ScriptDatabase_OrdersALongChainOfViews_EachAfterTheViewItUses()
        {
            string db = MariaDb.NewDatabase("sqlt_chain");
            try
            {
                // v01 uses v02, v02 uses v03 ... v16 uses the table: the database lists them in
                // the reverse of the order they must be created in.
                string sql = "CREATE TABLE base (id INT PRIMARY KEY); CREATE VIEW v16 AS SELECT id FROM base;";
                for (int k = 15; k >= 1; k--)
                    sql += string.Format("CREATE VIEW v{0:00} AS SELECT id FROM v{1:00};", k, k + 1);
                MariaDb.Execute(db, sql);
                using (Explorer explorer = new Explorer())
                {
                    explorer.SaveConnections(MariaDb.Connection("maria"));
                    string outFile = Path.Combine(explorer.Home, "script.sql");

                    explorer.Run("-a", "scriptdatabase", "-s", "maria", "-d", db, "-o", outFile);

                    string script = File.ReadAllText(outFile);
                    for (int k = 1; k <= 15; k++)
                    {
                        int view = script.IndexOf(string.Format("VIEW `v{0:00}`", k));
                        int used = script.IndexOf(string.Format("VIEW `v{0:00}`", k + 1));
                        Assert.True(used > 0 && view > used, script);
                    }
                }
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void ScriptDatabase_KeepsColumnsAfterAnEnum_AndObjectsSharingAName()
        {
            string db = MariaDb.NewDatabase("sqlt_enum");
            try
            {
                MariaDb.Execute(db, "CREATE TABLE tickets (id INT PRIMARY KEY, state ENUM('open','closed') NOT NULL, title VARCHAR(30) NULL);" +
                    "CREATE PROCEDURE tally() SELECT COUNT(*) FROM tickets; CREATE FUNCTION tally() RETURNS INT RETURN 1;");
                using (Explorer explorer = new Explorer())
                {
                    explorer.SaveConnections(MariaDb.Connection("maria"));
                    string outFile = Path.Combine(explorer.Home, "script.sql");

                    explorer.Run("-a", "scriptdatabase", "-s", "maria", "-d", db, "-o", outFile);

                    string script = File.ReadAllText(outFile);
                    Assert.Contains("`state`", script);
                    Assert.Contains("`title` varchar(30) NULL", script);
                    Assert.Contains("tally", script);
                }
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void CompareDatabase_WritesChangeScriptThatDropsFirstThenCreates()
        {
            string original = MariaDb.NewDatabase("sqlt_orig");
            string current = MariaDb.NewDatabase("sqlt_curr");
            try
            {
                MariaDb.CreateSample(original);
                MariaDb.Execute(current, "CREATE TABLE customers (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(30) NOT NULL); CREATE TABLE legacy (id INT PRIMARY KEY);");
                using (Explorer explorer = new Explorer())
                {
                    explorer.SaveConnections(MariaDb.Connection("maria"));
                    string outFile = Path.Combine(explorer.Home, "changes.sql");

                    explorer.Run("-a", "comparedatabase", "-ss", "maria", "-sd", original, "-s", "maria", "-d", current, "-o", outFile);

                    string script = File.ReadAllText(outFile);
                    Assert.StartsWith(string.Format("USE [{0}]", current), script);
                    int dropLegacy = script.IndexOf("DROP TABLE IF EXISTS `legacy`");
                    int dropCustomers = script.IndexOf("DROP TABLE IF EXISTS `customers`");
                    int createCustomers = script.IndexOf("CREATE TABLE IF NOT EXISTS `customers`");
                    int createOrders = script.IndexOf("CREATE TABLE IF NOT EXISTS `orders`");
                    Assert.True(dropLegacy > 0 && dropCustomers > 0 && createCustomers > 0 && createOrders > 0, script);
                    // Objects only the current database has are dropped before anything is created.
                    Assert.True(dropLegacy < createCustomers && dropLegacy < createOrders, script);
                    Assert.True(dropCustomers < createCustomers, script);
                }
            }
            finally
            {
                MariaDb.Drop(original);
                MariaDb.Drop(current);
            }
        }

        [Fact]
        public void CompareDatabase_OfEqualDatabases_WritesNoChange()
        {
            string a = MariaDb.NewDatabase("sqlt_eqa");
            string b = MariaDb.NewDatabase("sqlt_eqb");
            try
            {
                MariaDb.CreateSample(a);
                MariaDb.CreateSample(b);
                using (Explorer explorer = new Explorer())
                {
                    explorer.SaveConnections(MariaDb.Connection("maria"));
                    string outFile = Path.Combine(explorer.Home, "changes.sql");

                    explorer.Run("-a", "comparedatabase", "-ss", "maria", "-sd", a, "-s", "maria", "-d", b, "-o", outFile);

                    string script = File.ReadAllText(outFile);
                    Assert.Equal(string.Format("USE [{0}]\r\nGO\r\n", b), script);
                }
            }
            finally
            {
                MariaDb.Drop(a);
                MariaDb.Drop(b);
            }
        }

        [Fact]
        public void RunTemplate_RendersTemplateAgainstTable()
        {
            string db = MariaDb.NewDatabase("sqlt_tpl");
            try
            {
                MariaDb.CreateSample(db);
                using (Explorer explorer = new Explorer())
                {
                    explorer.SaveConnections(MariaDb.Connection("maria"));
                    string folder = Path.Combine(explorer.TemplatesPath, "MsSqlServer", "SqlTable", "C#");
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "Columns.tpl"),
                        "<%@ Language=\"C#\" %>\n" +
                        "<%@ Inherits=\"Belverel.SQLTools.Common.TemplateEngine.StreamWriterTemplateBase\" %>\n" +
                        "<%@ Reference Assembly=\"Belverel.SQLTools.Common\" %>\n" +
                        "<%@ Reference Assembly=\"System.Data\" %>\n" +
                        "<%@ Import Namespace=\"Belverel.SQLTools.Common\" %>\n" +
                        "// <%= Database.Name %>.<%= Table.Name %>\n" +
                        "<% foreach (SqlColumn c in Table.Columns) { %>public <%= c.DataTypeName %> <%= c.Name %>;\n<% } %>");
                    string outFile = Path.Combine(explorer.Home, "out.cs");

                    explorer.Run("-a", "runtemplate", "-tpl", "Columns", "-s", "maria", "-d", db, "-t", "customers", "-o", outFile);

                    string text = File.ReadAllText(outFile);
                    Assert.Contains(string.Format("// {0}.customers", db), text);
                    Assert.Contains("public int id;", text);
                    Assert.Contains("public varchar name;", text);
                    Assert.Contains("public varchar city;", text);
                }
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void RunTemplate_WithoutTemplateArgument_PrintsUsageAndWritesNothing()
        {
            using (Explorer explorer = new Explorer())
            {
                string outFile = Path.Combine(explorer.Home, "out.txt");

                string output = explorer.Run("-a", "runtemplate", "-s", "maria", "-d", "any", "-o", outFile);

                Assert.Contains("commandline parameter -template was not supplied", output);
                Assert.False(File.Exists(outFile));
            }
        }
    }
}
