/*
 * Adds and removes database roles and role members on SQL Server through the system procedures
 * sp_addrole, sp_droprole, sp_addrolemember and sp_droprolemember. Each static method gets a
 * connection for the database named by database.Name from database.Connection and casts it to
 * SqlConnection. It then runs one procedure call with bound parameters and disposes the command
 * and the connection. Any exception, including an InvalidCastException when the connection is not
 * a SqlConnection, reaches the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlRole : SqlRole
    {
        /// <summary>
        /// The instance constructors only forward to the base; all role work is done in the static
        /// methods.
        /// </summary>
        public MsSqlRole(SqlDatabase database) : base(database) {  }

        public MsSqlRole(SqlDatabase database, int id, string name) : base(database, id, name) { }

        public static void AddUser(SqlDatabase database, string loginName, string roleName)
        {
            try
            {
                using (var conn = (SqlConnection)database.Connection.GetConnection(database.Name))
                {
                    // The text command passes parameters by position, so the role comes first and
                    // the member second, the order sp_addrolemember expects.
                    using (var cmd = new SqlCommand("sp_addrolemember @roleName, @loginName", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // A null argument becomes DBNull.Value, so the procedure receives SQL NULL
                        // instead of the parameter being left out.
                        cmd.Parameters.AddWithValue("@roleName", (object)roleName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@loginName", (object)loginName ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void DeleteUser(SqlDatabase database, string loginName, string roleName)
        {
            try
            {
                using (var conn = (SqlConnection)database.Connection.GetConnection(database.Name))
                {
                    // Uses the same positional order as AddUser: role first, then member.
                    using (var cmd = new SqlCommand("sp_droprolemember @roleName, @loginName", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@roleName", (object)roleName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@loginName", (object)loginName ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void AddRole(SqlDatabase database, string roleName)
        {
            try
            {
                using (var conn = (SqlConnection)database.Connection.GetConnection(database.Name))
                {
                    // sp_addrole takes the new role's name as its first parameter.
                    using (var cmd = new SqlCommand("sp_addrole @roleName", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@roleName", (object)roleName ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void DeleteRole(SqlDatabase database, string roleName)
        {
            try
            {
                using (var conn = (SqlConnection)database.Connection.GetConnection(database.Name))
                {
                    using (var cmd = new SqlCommand("sp_droprole @roleName", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@roleName", (object)roleName ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
