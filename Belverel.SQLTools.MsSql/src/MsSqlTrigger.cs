/*
 * Represents a SQL Server trigger, dropping it on the server and scripting it from the definition
 * text returned by MsSqlServer.GetSqlObjectText. Script and ScriptDrop wrap DROP TRIGGER in an
 * existence guard, ScriptCreate emits the stored text unchanged, and ScriptAlter rewrites its
 * CREATE TRIGGER header to ALTER TRIGGER. The create, alter and full scripts put SET
 * QUOTED_IDENTIFIER and SET ANSI_NULLS, taken from QuotedIdentOn and AnsiNullsOn, in batches of
 * their own ahead of the definition.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlTrigger : SqlTrigger
    {
        public MsSqlTrigger(SqlDatabase database) : base(database)
        {
        }

        public MsSqlTrigger(SqlDatabase database, int id, string owner, string name) : base(database,id, owner,name)
        {
        }

        public MsSqlTrigger(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type) : base(database, id, owner, name, type)
        {
        }

        /// <summary>
        /// Returns true after DROP TRIGGER runs against the trigger's database. Every failure is
        /// rethrown, so false is never returned.
        /// </summary>
        public override bool Drop()
        {
            try
            {
                using (SqlConnection _Connection = (SqlConnection)this.Database.Connection.GetConnection(this.Database.Name))
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("drop trigger {0}", this.GetQualifiedName(this.Name)), _Connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    _Connection.Close();

                    return true;
                }
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        public override string Script()
        {
            StringBuilder sb = new StringBuilder();

            // Checking OBJECTPROPERTY IsTrigger means the guard never drops an object of another
            // type that has the same name.
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsTrigger') = 1)\n", this.GetQualifiedName(this.Name));
            sb.AppendFormat("DROP TRIGGER {0}\n", this.GetQualifiedName(this.Name));
            sb.Append("GO\n");

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.Append(this.AppendGo(MsSqlServer.GetSqlObjectText(this.Database, this)));

            return sb.ToString();
        }

        public override string ScriptAlter()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            string _Text = MsSqlServer.GetSqlObjectText(this.Database, this);

            // Turns, for example, "create trigger dbo.trg_X" into "ALTER TRIGGER dbo.trg_X".
            // Matching ignores case, accepts any whitespace, and rewrites every match in the text.
            _Text = Regex.Replace(_Text, "CREATE\\s+TRIGGER\\s+", "ALTER TRIGGER ", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            sb.Append(this.AppendGo(_Text));

            return sb.ToString();
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            string _Text = MsSqlServer.GetSqlObjectText(this.Database, this);

            // Unlike the stored procedure's ScriptCreate, the header is left exactly as stored,
            // with no normalization.
            sb.Append(this.AppendGo(_Text));

            return sb.ToString();
        }


        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();

            // This is the same guarded drop that opens Script, without the GO that follows it
            // there; the result goes through AppendGo instead.
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsTrigger') = 1)\n", this.GetQualifiedName(this.Name));
            sb.AppendFormat("DROP TRIGGER {0}\n", this.GetQualifiedName(this.Name));

            return this.AppendGo(sb.ToString());
        }
    }
}
