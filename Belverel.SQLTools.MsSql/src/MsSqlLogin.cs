/*
 * Creates, deletes and changes passwords of SQL Server logins by sending T-SQL text over a
 * connection obtained from SqlServerConnection. Two helpers prepare values for splicing into that
 * text: EscapeLiteral doubles single quotes for string literals, and QuoteIdentifier wraps names
 * in brackets. The SqlServer2005 server type uses CREATE LOGIN and ALTER LOGIN, while other types
 * use the system procedures sp_addlogin and sp_password. Windows logins go through sp_grantlogin
 * and sp_revokelogin on every server type. Each call opens its own connection and rethrows any
 * failure to the caller.
 */
namespace Belverel.SQLTools.MsSql {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Belverel.SQLTools.Common;

    public class MsSqlLogin : SqlLogin {

        public MsSqlLogin(SqlDatabase database) : base(database) { }

        public MsSqlLogin(SqlDatabase database, String name) : base(database, name)
        {
            // A backslash marks a 'DOMAIN\name' style account, so a name without one is classed
            // Standard and a name with one is classed Windows.
            if(this.Name.IndexOf(@"\") == -1)
                this.TypeName = "Standard";
            else
                this.TypeName = "Windows";
        }

        private static string EscapeLiteral(String value)
        {
            // Doubling each quote keeps the value inside a '...' literal, so it's becomes it''s; a
            // null value passes through unchanged and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string QuoteIdentifier(String value)
        {
            // Closing brackets are doubled so the name cannot end the [...] delimiter early, so
            // a]b becomes [a]]b], and a null value yields [].
            return "[" + (value == null ? String.Empty : value.Replace("]", "]]")) + "]";
        }

        public static void CreateSqlLogin(SqlServerConnection connection, String loginName, String password)
        {
            try {
                // The server type selects the syntax. SqlServer2005 uses CREATE LOGIN with a
                // bracketed identifier; other types call sp_addlogin with the name as an N''
                // literal, master as the default database and the session's @@language as the
                // default language.
                if(connection.ServerType == SqlServerType.SqlServer2005) {
                    using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                        using(SqlCommand cmd = new SqlCommand("CREATE LOGIN " + QuoteIdentifier(loginName) + " WITH Password='" + EscapeLiteral(password) + "'", scon)) {
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        scon.Close();
                    }
                }
                else {
                    using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                        using(SqlCommand cmd = new SqlCommand("sp_addlogin N'" + EscapeLiteral(loginName) + "', '" + EscapeLiteral(password) + "', N'master', @@language", scon)) {
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        scon.Close();

                    }
                }
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public static void CreateNTLogin(SqlServerConnection connection, String loginName)
        {
            try {
                // Create a Windows NT login.
                using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                    // sp_grantlogin takes the Windows account name as a Unicode literal, and no
                    // password is involved.
                    using(SqlCommand cmd = new SqlCommand("sp_grantlogin N'" + EscapeLiteral(loginName) + "'", scon)) {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    scon.Close();
                }
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public static void DeleteSqlLogin(SqlServerConnection connection, String loginName)
        {
            try {
                using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                    // A SQL-authenticated login is removed through sp_droplogin, with no branch on
                    // server type.
                    using(SqlCommand cmd = new SqlCommand("sp_droplogin N'" + EscapeLiteral(loginName) + "'", scon)) {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    scon.Close();
                }
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public static void DeleteNTLogin(SqlServerConnection connection, String loginName)
        {
            try {
                using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                    // sp_revokelogin is the Windows-login counterpart to the sp_grantlogin call in
                    // CreateNTLogin.
                    using(SqlCommand cmd = new SqlCommand("sp_revokelogin N'" + EscapeLiteral(loginName) + "'", scon)) {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    scon.Close();
                }
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public static void ChangeSqlLoginPassword(SqlServerConnection connection, String loginName, String password)
        {
            try {
                // Branches on the server type in the same way as CreateSqlLogin, using ALTER LOGIN
                // for SqlServer2005 and sp_password otherwise.
                if(connection.ServerType == SqlServerType.SqlServer2005) {
                    // SqlServer 2005
                    using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                        using(SqlCommand cmd = new SqlCommand("ALTER LOGIN " + QuoteIdentifier(loginName) + " WITH PASSWORD='" + EscapeLiteral(password) + "'", scon)) {
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        scon.Close();
                    }
                }
                else {
                    // SqlServer 2000
                    using(SqlConnection scon = (SqlConnection)connection.GetConnection()) {
                        // The sp_password arguments are the old password, the new password and the
                        // login, and passing NULL as the old password resets the password without
                        // supplying the current one.
                        using(SqlCommand cmd = new SqlCommand("sp_password NULL, N'" + EscapeLiteral(password) + "', N'" + EscapeLiteral(loginName) + "'", scon)) {
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        scon.Close();
                    }
                }
            }
            catch(Exception ex) {
                throw ex;
            }
        }
    }
}
