/*
 * Represents a SQL Server synonym, dropping it on the server and producing scripts for it. Unlike
 * the stored procedure and trigger classes, its definition is not read as stored text.
 * GetObjectText rebuilds it as a CREATE SYNONYM statement from the synonym's qualified name and
 * the target returned by MsSqlServer.GetSqlDatabaseSynonymObjectText. Every script that includes
 * the definition builds on that generated statement.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlSynonym : SqlSynonym
    {
        public MsSqlSynonym(SqlDatabase database, int id, string owner, string name) : base(database, id, owner, name)
        {
        }

        /// <summary>
        /// Runs DROP SYNONYM on a connection to the synonym's database. Success returns true, and
        /// errors are rethrown rather than turned into false.
        /// </summary>
        public override bool Drop()
        {
            try
            {
                using (SqlConnection _Connection = (SqlConnection)this.Database.Connection.GetConnection(this.Database.Name))
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("DROP SYNONYM {0}", this.GetQualifiedName(this.Name)), _Connection))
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

            // The existence test filters sysobjects on xtype SN, the synonym type code, instead of
            // the OBJECTPROPERTY check used for procedures and triggers.
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND xtype in (N'SN')) \n", this.GetQualifiedName(this.Name));
            sb.AppendFormat("DROP SYNONYM {0}\n", this.GetQualifiedName(this.Name));
            sb.Append("GO\n");

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.Append(this.AppendGo(this.GetObjectText()));

            return sb.ToString();
        }

        public override string ScriptAlter()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            // SQL Server has no ALTER SYNONYM, so altering is a drop followed by a fresh CREATE
            // SYNONYM. No GO separates the two, so both run in one batch.
            sb.AppendFormat("DROP SYNONYM {0}\n", this.GetQualifiedName(this.Name));
            sb.Append(this.AppendGo(this.GetObjectText()));

            return sb.ToString();
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");

            sb.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");

            String txt = this.GetObjectText();

            // Collapses any whitespace run between CREATE and SYNONYM and uppercases both
            // keywords, for example "create  synonym" becomes "CREATE SYNONYM".
            txt = Regex.Replace(txt, "CREATE\\s+SYNONYM\\s+", "CREATE SYNONYM ", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            sb.Append(this.AppendGo(txt));

            return sb.ToString();
        }

        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();
            // Unlike Script, this drop has no existence guard, so running it when the synonym is
            // missing raises an error on the server.
            sb.AppendFormat("DROP SYNONYM {0}\n", this.GetQualifiedName(this.Name));

            return this.AppendGo(sb.ToString());
        }

        public override string GetObjectText()
        {
            String synonym = MsSqlServer.GetSqlDatabaseSynonymObjectText(this.Database, this.Id);
            // For example, target dbo.Orders on a synonym named Ord yields "CREATE SYNONYM
            // <qualified Ord> FOR dbo.Orders", with the qualified form coming from
            // GetQualifiedName.
            return String.Format("CREATE SYNONYM {0} FOR {1}", this.GetQualifiedName(this.Name), synonym);
        }
    }
}
