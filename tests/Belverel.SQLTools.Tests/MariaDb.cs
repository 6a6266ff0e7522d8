using System;
using System.Diagnostics;
using System.IO;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MySql;
using MySqlConnector;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// The local MariaDB the jobs run against (127.0.0.1:3306, login sqltools/sqltools unless
    /// SQLTOOLS_MYSQL_HOST/PORT/USER/PASSWORD say otherwise). The login is made with the mysql
    /// client as root when it is missing. Each test makes its own databases.
    /// </summary>
    public static class MariaDb
    {
        public static string Host { get { return Env("SQLTOOLS_MYSQL_HOST", "127.0.0.1"); } }
        public static int Port { get { return int.Parse(Env("SQLTOOLS_MYSQL_PORT", "3306")); } }
        public static string User { get { return Env("SQLTOOLS_MYSQL_USER", "sqltools"); } }
        public static string Password { get { return Env("SQLTOOLS_MYSQL_PASSWORD", "sqltools"); } }

        private static bool loginChecked;

        private static string Env(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static string ConnectionString(string database)
        {
            return string.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};AllowUserVariables=true", Host, Port, database, User, Password);
        }

        private static void EnsureLogin()
        {
            if (loginChecked)
                return;
            try
            {
                using (MySqlConnection c = new MySqlConnection(ConnectionString(string.Empty))) { c.Open(); }
            }
            catch (MySqlException)
            {
                string sql = string.Format("CREATE USER IF NOT EXISTS '{0}'@'{1}' IDENTIFIED BY '{2}'; GRANT ALL ON *.* TO '{0}'@'{1}'; FLUSH PRIVILEGES;", User, Host, Password);
                ProcessStartInfo start = new ProcessStartInfo("mysql", "-uroot -e \"" + sql + "\"") { UseShellExecute = false, RedirectStandardError = true };
                using (Process p = Process.Start(start)) { p.WaitForExit(30000); }
            }
            loginChecked = true;
        }

        /// <summary>Runs SQL statements (separated by ;) on the server, in the given database.</summary>
        public static void Execute(string database, string sql)
        {
            EnsureLogin();
            using (MySqlConnection c = new MySqlConnection(ConnectionString(database)))
            {
                c.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, c)) { cmd.ExecuteNonQuery(); }
            }
        }

        public static object Scalar(string database, string sql)
        {
            EnsureLogin();
            using (MySqlConnection c = new MySqlConnection(ConnectionString(database)))
            {
                c.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, c)) { return cmd.ExecuteScalar(); }
            }
        }

        /// <summary>Makes an empty database with a name unique to this run.</summary>
        public static string NewDatabase(string prefix)
        {
            string name = string.Format("{0}_{1}", prefix, Guid.NewGuid().ToString("N").Substring(0, 8));
            Execute(string.Empty, string.Format("CREATE DATABASE `{0}`", name));
            return name;
        }

        public static void Drop(string database)
        {
            Execute(string.Empty, string.Format("DROP DATABASE IF EXISTS `{0}`", database));
        }

        /// <summary>The sample schema: two tables, an index and a view that uses both tables.</summary>
        public static void CreateSample(string database)
        {
            Execute(database,
                "CREATE TABLE customers (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50) NOT NULL, city VARCHAR(40) NULL DEFAULT 'Paris');" +
                "CREATE TABLE orders (id INT AUTO_INCREMENT PRIMARY KEY, customer_id INT NOT NULL, total DECIMAL(10,2) NULL, KEY ix_cust (customer_id));" +
                "CREATE VIEW v_orders AS SELECT o.id, c.name FROM orders o JOIN customers c ON c.id = o.customer_id;" +
                "INSERT INTO customers (name) VALUES ('Ann'), ('Bob');");
        }

        /// <summary>A connection of the MySQL provider to the server, as the explorer keeps them.</summary>
        public static MySqlServerConnection Connection(string name)
        {
            EnsureLogin();
            MySqlServerConnection connection = new MySqlServerConnection();
            connection.Name = name;
            connection.ServerName = Host;
            connection.Port = Port;
            connection.UserName = User;
            connection.Password = Password;
            return connection;
        }
    }
}
