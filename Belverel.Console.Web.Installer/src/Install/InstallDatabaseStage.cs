/*
 * Creates the application database on a SQL Server if it is not already there; under Windows
 * authentication it also creates a server login and a db_owner database user for LoginName. The
 * connection uses Username and Password when Username is set, otherwise the installer's Windows
 * identity. A first connection, to master, looks the database up and creates it; a second
 * connection, to the new database, adds the user. When the database already exists, the stage
 * changes nothing.
 */
using System;
using System.Data;

namespace Belverel.Console.Web.Installer.Install
{
    using Microsoft.Data.SqlClient;

    internal class InstallDatabaseStage : InstallStage
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string LoginName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool Encrypt { get; set; } = true;

        public bool TrustServerCertificate = true;

        public InstallDatabaseStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback)
        {
        }

        public override void Install()
        {
            SqlConnectionStringBuilder connectionString;
            
            // A non-empty Username selects SQL authentication; the login and user steps below run
            // only in the other, integrated-security case.
            if (!string.IsNullOrEmpty(this.Username))
            {
                connectionString = new SqlConnectionStringBuilder
                {
                    DataSource = this.ServerName,
                    UserID = this.Username,
                    Password = this.Password,
                    InitialCatalog = "master",
                    Encrypt = Encrypt, // Old Behavior.
                    TrustServerCertificate = TrustServerCertificate
                };
            }
            else
            {
                connectionString = new SqlConnectionStringBuilder
                {
                    DataSource = this.ServerName,
                    IntegratedSecurity = true,
                    InitialCatalog = "master",
                    Encrypt =  Encrypt, // Old Behavior.
                    TrustServerCertificate = TrustServerCertificate
                };
            }

            // Stays 0 when the database is missing; SQL Server never assigns 0 as a database_id,
            // so 0 marks not found for both blocks below.
            int databaseID = 0;

            using (SqlConnection connection = new SqlConnection(connectionString.ToString()))
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (SqlCommand sqlCommand = new SqlCommand("SELECT database_id FROM sys.databases WHERE name = @name", connection))
                {
                    sqlCommand.Parameters.AddWithValue("@name", this.DatabaseName ?? string.Empty);
                    // With no matching row ExecuteScalar returns null, not DBNull, so the check
                    // passes and Convert.ToInt32(null) yields 0.
                    object databaseIdValue = sqlCommand.ExecuteScalar();
                    if (databaseIdValue != DBNull.Value)
                    {
                        databaseID = Convert.ToInt32(databaseIdValue);
                    }
                }

                if (databaseID == 0)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(this.Username))
                        {
                            this.LogMessage("InstallDatabase.Install", "Create SQL Login " + this.LoginName);
                            // The existence check can use a parameter, but CREATE LOGIN cannot
                            // take the name as one, so the name is embedded between brackets via
                            // QuoteName.
                            using (SqlCommand createLogin = new SqlCommand("IF NOT(EXISTS(select * from sys.syslogins WHERE [Name] = @loginName)) CREATE LOGIN [" + QuoteName(this.LoginName) + "] FROM WINDOWS WITH DEFAULT_DATABASE=[master]", connection))
                            {
                                createLogin.Parameters.AddWithValue("@loginName", this.LoginName ?? string.Empty);
                                createLogin.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A login error is logged and swallowed, so database creation still goes
                        // ahead.
                        LogMessage("InstallDatabase.Install", ex.Message);
                    }

                    this.LogMessage("InstallDatabase.Install", "Create SQL Database " + this.DatabaseName);

                    using (SqlCommand sqlCommand = new SqlCommand("CREATE DATABASE [" + QuoteName(this.DatabaseName) + "]", connection))
                    {
                        // CREATE DATABASE can outlast the default 30-second command timeout, so it
                        // is given 180 seconds.
                        sqlCommand.CommandTimeout = (int)TimeSpan.FromMinutes(3).TotalSeconds;
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }

            // Uses the ID captured on the first connection, so the user is added only to a
            // database this run created.
            if (databaseID == 0)
            {
                // Reuses the same builder and credentials, switching only the catalog so the user
                // is created inside the new database.
                connectionString.InitialCatalog = this.DatabaseName;

                using (SqlConnection connection = new SqlConnection(connectionString.ToString()))
                {
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    // Create User
                    if (string.IsNullOrEmpty(this.Username))
                    {
                        try
                        {
                            this.LogMessage("InstallDatabase.Install", "Create SQL User " + this.LoginName);
                            // The user takes the login's name and maps to that login.
                            using (SqlCommand createLoginUser = new SqlCommand("CREATE USER [" + QuoteName(this.LoginName) + "] FOR LOGIN [" + QuoteName(this.LoginName) + "] WITH DEFAULT_SCHEMA=[dbo]", connection))
                            {
                                createLoginUser.ExecuteNonQuery();
                            }

                            this.LogMessage("InstallDatabase.Install", "Set SQL user " + this.LoginName + " DBO");
                            using (SqlCommand dboLoginUser = new SqlCommand("ALTER ROLE [db_owner] ADD MEMBER [" + QuoteName(this.LoginName) + "]", connection))
                            {
                                dboLoginUser.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            // A failure in either step is logged, not thrown; if CREATE USER
                            // fails, the role change is skipped.
                            LogMessage("InstallDatabase.Install", ex.Message);
                        }
                    }

                }
            }
        }

        private static string QuoteName(string name)
        {
            // Doubles closing brackets so a name stays within its [ ] delimiters, e.g. a]b becomes
            // a]]b; null becomes an empty string.
            return (name ?? string.Empty).Replace("]", "]]");
        }
    }
}
