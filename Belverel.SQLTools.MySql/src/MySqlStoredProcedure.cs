/*
 * Represents a MySQL stored procedure: it drops the procedure on the server and builds
 * drop-and-recreate scripts from the definition text that MySqlServer supplies. Parameters is an
 * empty collection created on first use and discarded by Refresh.
 */
using System;
using System.Text;
using Belverel.SQLTools.Common;
using MySqlConnector;
using System.Data;

namespace Belverel.SQLTools.MySql
{
    public class MySqlStoredProcedure : SqlStoredProcedure
    {
        /// <summary>
        /// Never returns null: the first read creates an empty collection, and later reads share it
        /// until Refresh.
        /// </summary>
        public override SqlObjectCollection Parameters
        {
            get
            {
                if (_Parameters == null)
                {
                    _Parameters = new SqlObjectCollection();
                }
                return _Parameters;
            }
        }

        public MySqlStoredProcedure(SqlDatabase database)
            : base(database)
        {
        }

        public MySqlStoredProcedure(SqlDatabase database, int id, string owner, string name)
            : base(database, id, owner, name)
        {
        }

        public MySqlStoredProcedure(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, id, owner, name, type)
        {
        }

        public override bool Drop()
        {
            using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
            {
                // Backticks in the name are doubled so it stays one quoted identifier, turning a`b
                // into `a``b`, and a null Name is treated as empty. IF EXISTS makes a missing
                // procedure no error.
                using (MySqlCommand cmd = new MySqlCommand(String.Format("DROP PROCEDURE IF EXISTS `{0}`", (Name ?? String.Empty).Replace("`", "``")), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                connection.Close();
                // Returns true whenever the command ran; a failing command throws out of the
                // method instead of returning false.
                return true;
            }
        }

        /// <summary>
        /// Script, ScriptCreate and ScriptAlter build the same text: a DROP PROCEDURE IF EXISTS, a
        /// GO line, then the procedure text from MySqlServer, all passed through AppendGo.
        /// </summary>
        public override string Script()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP PROCEDURE IF EXISTS `{0}`\n", this.Name);
            sb.Append("GO\n");
            sb.Append(MySqlServer.GetSqlViewObjectText(Database, this));
            return AppendGo(sb.ToString());
        }
        
        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP PROCEDURE IF EXISTS `{0}`", this.Name);
            return AppendGo(sb.ToString());
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP PROCEDURE IF EXISTS `{0}`\n", this.Name);
            sb.Append("GO\n");
            sb.Append(MySqlServer.GetSqlViewObjectText(Database, this));
            return AppendGo(sb.ToString());
        }

        public override string ScriptAlter()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP PROCEDURE IF EXISTS `{0}`\n", this.Name);
            sb.Append("GO\n");
            sb.Append(MySqlServer.GetSqlViewObjectText(Database, this));
            return AppendGo(sb.ToString());
        }

        public override void Refresh()
        {
            // Dropping the collection makes the next Parameters read start from a new empty one.
            if (_Parameters != null)
            {
                _Parameters.Clear();
                _Parameters = null;
            }
            base.Refresh();
        }
    }
}
