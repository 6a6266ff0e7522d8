/*
 * Manages a SQL Server check constraint: it fetches the constraint's stored definition text,
 * builds T-SQL scripts that create or drop it, and drops it directly on the live database. The
 * script methods return text with each batch ended by GO, while Drop runs a single ALTER TABLE
 * statement on a connection for the constraint's database and returns true once it completes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlCheckConstraint : SqlCheckConstraint
    {
        public MsSqlCheckConstraint(SqlTable table, int id, string name) : base(table, id, name)
        {

        }

        public override string GetObjectText()
        {
            return MsSqlServer.GetSqlObjectText(Database, Table.Owner, this.Name);
        }

        public override string ScriptCreate()
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.AppendFormat("ALTER TABLE {0} ", Table.GetQualifiedName(Table.Name));

            // When CheckExisting is false, WITH NOCHECK adds the constraint without validating
            // rows already in the table.
            if (!CheckExisting)
            {
                sqlString.Append("WITH NOCHECK ");
            }
            sqlString.AppendFormat("ADD CONSTRAINT [{0}] ", this.Name);

            // When EnforceForReplication is false, NOT FOR REPLICATION keeps replication agents'
            // inserts and updates from being checked.
            if (!EnforceForReplication)
            {
                sqlString.AppendFormat("CHECK NOT FOR REPLICATION ({0})\n", this.Expression);
            }
            else
            {
                sqlString.AppendFormat("CHECK({0})\n", this.Expression);
            }

            // A constraint disabled for inserts and updates is first added, then disabled by a
            // second ALTER TABLE in the same batch, so the script recreates it in the same
            // disabled state.
            if (!EnforceForInsertUpdate)
            {
                // Generate the NOCHECK bit.
                sqlString.AppendFormat("ALTER TABLE {0} ", Table.GetQualifiedName(Table.Name));
                sqlString.AppendFormat("NOCHECK CONSTRAINT [{0}] \n", this.Name);
            }

            // GO is a batch separator read by client tools such as sqlcmd, so this text suits
            // script files rather than a SqlCommand.
            sqlString.Append("GO\n");

            return sqlString.ToString();
        }

        public override string ScriptDrop()
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.AppendFormat("ALTER TABLE {0} ", Table.GetQualifiedName(Table.Name));
            sqlString.AppendFormat("DROP CONSTRAINT [{0}]\n", this.Name);
            sqlString.Append("GO\n");

            return sqlString.ToString();
        }

        public override bool Drop()
        {
            var sqlString = new StringBuilder();

            sqlString.AppendFormat("ALTER TABLE {0} ", Table.GetQualifiedName(Table.Name));
            // Doubling "]" keeps a name such as a]b inside its brackets as [a]]b]; the command
            // omits GO because it is sent straight to the server.
            sqlString.AppendFormat("DROP CONSTRAINT [{0}]\n", this.Name == null ? null : this.Name.Replace("]", "]]"));

            try
            {
                using (var dbConn = (SqlConnection)Database.Connection.GetConnection(Database.Name))
                {
                    using (var dbCmd = new SqlCommand(sqlString.ToString(), dbConn))
                    {
                        dbCmd.CommandType = CommandType.Text;
                        dbCmd.ExecuteNonQuery();
                    }

                    dbConn.Close();
                    return true;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }
    }
}
