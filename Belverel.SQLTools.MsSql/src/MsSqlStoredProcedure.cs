/*
 * Wraps a SQL Server stored procedure so it can be dropped on the server and scripted as
 * drop-and-recreate, drop-only, create or alter text. The parameter list is fetched lazily through
 * MsSqlServer and cached until Refresh discards it. Each script that includes the definition reads
 * it from MsSqlServer.GetSqlObjectText. It puts SET QUOTED_IDENTIFIER and SET ANSI_NULLS batches,
 * taken from QuotedIdentOn and AnsiNullsOn, ahead of the definition, so the recreated procedure
 * keeps the settings it was created under.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlStoredProcedure : SqlStoredProcedure
    {
        /// <summary>
        /// The first read loads the parameters by database and object Id, and later reads return
        /// that same collection until Refresh sets the cache back to null.
        /// </summary>
        public override SqlObjectCollection Parameters
        {
            get 
            {
                if (_Parameters == null)
                {
                    _Parameters = MsSqlServer.GetSqlStoredProcedureParameters(this.Database, this.Id);
                }

                return _Parameters;
            }
        }

        public MsSqlStoredProcedure(SqlDatabase database) : base(database)
        {
        }

        public MsSqlStoredProcedure(SqlDatabase database, int id, string owner, string name) : base(database, id, owner, name)
        {
        }

        public MsSqlStoredProcedure(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type) : base(database, id, owner, name, type)
        {
        }

        /// <summary>
        /// Clears and nulls the parameter cache before the base class refreshes, so the next
        /// Parameters read queries the server again instead of returning the old list.
        /// </summary>
        public override void Refresh()
        {
            if (_Parameters != null)
            {
                _Parameters.Clear();
                _Parameters = null;
            }

            base.Refresh();
        }

        /// <summary>
        /// Opens a connection to the procedure's own database and runs DROP PROCEDURE on the
        /// qualified name. It returns true on success and never returns false, since any failure is
        /// rethrown to the caller.
        /// </summary>
        public override bool Drop()
        {
            try
            {
                using (SqlConnection _Connection = (SqlConnection)this.Database.Connection.GetConnection(this.Database.Name))
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("drop procedure {0}", this.GetQualifiedName(this.Name)), _Connection))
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

            // The guard requires the name to resolve to an object that is a procedure, so the
            // script runs whether or not the procedure exists yet.
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsProcedure') = 1)\n", this.GetQualifiedName(this.Name));
            sb.AppendFormat("DROP PROCEDURE {0}\n", this.GetQualifiedName(this.Name));
            sb.Append("GO\n");

            // Each SET sits in its own batch ended by GO, because CREATE PROCEDURE must be the
            // first statement of a batch.
            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn  ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.Append(this.AppendGo(MsSqlServer.GetSqlObjectText(this.Database, this)));

            return sb.ToString();
        }

         public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsProcedure') = 1)\n", this.GetQualifiedName(this.Name));
            sb.AppendFormat("DROP PROCEDURE {0}\n", this.GetQualifiedName(this.Name));

            return this.AppendGo(sb.ToString());
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            string _Text = MsSqlServer.GetSqlObjectText(this.Database, this);

            // Normalizes the header, for example "create   proc dbo.GetX" becomes "CREATE
            // PROCEDURE dbo.GetX". Matching ignores case, and every match in the text is
            // rewritten, not only the first.
            _Text = Regex.Replace(_Text, "CREATE\\s+PROC\\s+|CREATE\\s+PROCEDURE\\s+", "CREATE PROCEDURE ", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            sb.Append(this.AppendGo(_Text));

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

            // Uses the same match as ScriptCreate, but the header becomes ALTER PROCEDURE, so the
            // procedure is changed in place rather than dropped, for example "CREATE PROC
            // dbo.GetX" becomes "ALTER PROCEDURE dbo.GetX".
            _Text = Regex.Replace(_Text, "CREATE\\s+PROC\\s+|CREATE\\s+PROCEDURE\\s+", "ALTER PROCEDURE ", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            sb.Append(this.AppendGo(_Text));

            return sb.ToString();
        }
    }
}
