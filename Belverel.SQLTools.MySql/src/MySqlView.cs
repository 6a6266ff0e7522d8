/*
 * Represents a MySQL view: its columns load through MySqlServer the same way a table's do, and it
 * can drop itself on the server. Its scripts pair a DROP VIEW IF EXISTS with the definition text
 * from MySqlServer. Refresh discards the cached columns so the next read reloads them.
 */
using System;
using System.Text;
using Belverel.SQLTools.Common;
using System.Data;
using MySqlConnector;

namespace Belverel.SQLTools.MySql
{
    public class MySqlView : SqlView
    {
        /// <summary>
        /// Gets or Sets a Collection of Columns for this view.
        /// </summary>
        public override SqlObjectCollection Columns
        {
            // Loaded on first read with the same MySqlServer column query used for tables, then
            // cached until the setter or Refresh replaces it.
            get
            {
                if (_Columns == null)
                {
                    _Columns = MySqlServer.GetSqlTableColumns(Database, Name);
                }
                return _Columns;
            }
            set
            {
                _Columns = value;

            }
        }

        public MySqlView(SqlDatabase database)
            : base(database)
        {
            // Each constructor sets PREFIX and POSTFIX to the backtick.
            PREFIX = "`";
            POSTFIX = "`";
        }

        public MySqlView(SqlDatabase database, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, -1, owner, name, type)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public MySqlView(SqlDatabase database, int id, string owner, string name)
            : base(database, id, owner, name)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public MySqlView(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, id, owner, name, type)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public override bool Drop()
        {
            using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
            {
                // Backticks inside the name are doubled and a null Name is treated as empty, so
                // the name stays one quoted identifier. IF EXISTS makes a missing view no error,
                // and failures throw rather than return false.
                using (MySqlCommand cmd = new MySqlCommand(String.Format("DROP VIEW IF EXISTS `{0}`", (Name ?? String.Empty).Replace("`", "``")), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                connection.Close();
                return true;
            }
        }

        /// <summary>
        /// Script, ScriptCreate and ScriptAlter build the same text: DROP VIEW IF EXISTS, a GO
        /// line, a blank line, then the view text from MySqlServer, all passed through AppendGo.
        /// </summary>
        public override string Script()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP VIEW IF EXISTS `{0}`\n", Name);
            sb.Append("GO\n");
            sb.Append("\n");
            sb.Append(MySqlServer.GetSqlViewObjectText(Database, this));
            return AppendGo(sb.ToString());
        }

        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP VIEW IF EXISTS `{0}`", Name);
            return AppendGo(sb.ToString());
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP VIEW IF EXISTS `{0}`\n", Name);
            sb.Append("GO\n");
            sb.Append("\n");
            sb.Append(MySqlServer.GetSqlViewObjectText(Database, this));
            return AppendGo(sb.ToString());
        }

        public override string ScriptAlter()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP VIEW IF EXISTS `{0}`\n", Name);
            sb.Append("GO\n");
            sb.Append("\n");
            sb.Append(MySqlServer.GetSqlViewObjectText(Database, this));
            return AppendGo(sb.ToString());
        }

        public override void Refresh()
        {
            // Discarding the collection makes the next Columns read query the server again.
            if (_Columns != null)
            {
                _Columns.Clear();
                _Columns = null;
            }
            base.Refresh();
        }

        /// <summary>
        /// Returns only the escaped name, with no owner or database part.
        /// </summary>
        public override string GetQualifiedName(string name)
        {
            return String.Format(@"{0}", EscapeObject(name));
        }

        /// <summary>
        /// Returns name unchanged; a null name gives an empty string.
        /// </summary>
        public override string GetQualifiedNameUnEscape(string name)
        {
            return String.Format(@"{0}", name);
        }
    }
}
