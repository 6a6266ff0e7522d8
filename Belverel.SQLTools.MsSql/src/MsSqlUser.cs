/*
 * Represents a database user on SQL Server and adds or removes a login's access to a database.
 * Roles load through MsSqlDatabase.GetUserRoles on the first read and stay cached until the setter
 * replaces them. Granting and revoking each open their own connection to the database. On SQL
 * Azure they run CREATE USER or DROP USER with a bracket-quoted name. Elsewhere they call
 * sp_grantdbaccess or sp_revokedbaccess with the name as an escaped N'' literal.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlUser : SqlUser
    {
        public override SqlObjectCollection Roles
        {
            get
            {
                // A null cache triggers the load, so assigning null through the setter makes the
                // next read query the roles again.
                if (_roles is null)
                {
                    _roles = MsSqlDatabase.GetUserRoles(Database, this);
                }
                return _roles;
            }
            set
            {
                _roles = value;
            }
        }

        public override bool IsReserved
        {
            get
            {
                // Both dbo and guest count as reserved in any letter case, so "DBO" is reserved
                // too.
                return ((String.Compare(Name, "dbo", true) == 0) || (String.Compare(Name, "guest", true) == 0));
            }
        }

        public MsSqlUser(SqlDatabase database) : base(database)
        {

        }

        public MsSqlUser(SqlDatabase database, int id, string name) : base(database, id, name)
        {

        }

        // sp_grantdbaccess
        public static void GrantDatabaseAccess(SqlDatabase database, string loginName)
        {
            try
            {
                // The Azure branch creates a user with the same name as the login and returns, so
                // the sp_grantdbaccess call below is not made as well.
                if (database.Connection.ServerType == SqlServerType.SQLAzure)
                {
                    using (SqlConnection cn = (SqlConnection)database.Connection.GetConnection(database.Name))
                    {
                        // The quoted name appears twice through the same {0}: login "a]b" gives
                        // CREATE USER [a]]b] FOR LOGIN [a]]b].
                        using (SqlCommand cmd = new SqlCommand(String.Format("CREATE USER {0} FOR LOGIN {0}", QuoteIdentifier(loginName)), cn))
                        {

                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        cn.Close();
                    }

                    return;
                }

                using (SqlConnection cn = (SqlConnection)database.Connection.GetConnection(database.Name))
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("sp_grantdbaccess N'{0}'", EscapeLiteral(loginName)), cn))
                    {

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    cn.Close();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public static void RevokeDatabaseAccess(SqlDatabase database, string loginName)
        {
            try
            {
                // The Azure branch drops the user named after the login and returns before the
                // sp_revokedbaccess path.
                if (database.Connection.ServerType == SqlServerType.SQLAzure)
                {
                    using (SqlConnection cn = (SqlConnection)database.Connection.GetConnection(database.Name))
                    {
                        using (SqlCommand cmd = new SqlCommand(String.Format("DROP USER {0}", QuoteIdentifier(loginName)), cn))
                        {

                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        cn.Close();
                    }

                    return;
                }

                using (SqlConnection cn = (SqlConnection)database.Connection.GetConnection(database.Name))
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("sp_revokedbaccess N'{0}'", EscapeLiteral(loginName)), cn))
                    {

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    cn.Close();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        private static string QuoteIdentifier(string name)
        {
            if (name == null)
                return null;

            // Closing brackets are doubled so the name stays one identifier: a]b becomes [a]]b]. A
            // null name comes back as null.
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string EscapeLiteral(string value)
        {
            if (value == null)
                return null;

            // Single quotes are doubled so the value stays inside N'...': it's becomes it''s.
            return value.Replace("'", "''");
        }
    }
}
