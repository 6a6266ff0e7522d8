using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// A SQL Server view; its columns load lazily and its scripts come from the stored definition.
    /// </summary>
    public class MsSqlView : SqlView
    {
        public override SqlObjectCollection Columns
        {
            get
            {
                if (_Columns == null)
                {
                    _Columns = MsSqlServer.GetSqlTableColumns(this, Database.Version);
                }
                return _Columns;
            }
            set
            {
                _Columns = value;
            }
        }

        public MsSqlView(SqlDatabase database) : base(database) { }
        public MsSqlView(SqlDatabase database, int id, string owner, string name) : base(database, id, owner, name) { }
        public MsSqlView(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type) : base(database, id, owner, name, type) { }

        public override void Refresh()
        {
            _Columns = null;
            base.Refresh();
        }

        public override bool Drop()
        {
            using (SqlConnection connection = (SqlConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (SqlCommand cmd = new SqlCommand(String.Format("drop view {0}", GetQualifiedName(Name)), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                connection.Close();
                return true;
            }
        }

        public override string GetObjectText()
        {
            return MsSqlServer.GetSqlObjectText(Database, this);
        }

        public override string Script()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ScriptDrop());
            sb.Append(ScriptCreate());
            return sb.ToString();
        }

        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsView') = 1)\n", GetQualifiedName(Name));
            sb.AppendFormat("DROP VIEW {0}\n", GetQualifiedName(Name));
            return AppendGo(sb.ToString());
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.AppendFormat("SET ANSI_NULLS {0}\n", AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.Append(AppendGo(MsSqlServer.GetSqlObjectText(Database, this)));
            return sb.ToString();
        }

        public override string ScriptAlter()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.AppendFormat("SET ANSI_NULLS {0}\n", AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");
            string text = Regex.Replace(MsSqlServer.GetSqlObjectText(Database, this), "CREATE\\s+VIEW\\s+", "ALTER VIEW ", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            sb.Append(AppendGo(text));
            return sb.ToString();
        }
    }
}
