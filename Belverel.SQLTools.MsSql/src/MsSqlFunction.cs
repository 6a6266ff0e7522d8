/*
 * Represents a SQL Server user-defined function. It loads its parameter list lazily, writes a
 * short XML reference to itself, drops itself on the server, and builds T-SQL scripts to drop and
 * recreate, alter, create or drop it. The script builders follow one pattern: they set
 * QUOTED_IDENTIFIER and ANSI_NULLS from the object's flags, each followed by GO, then add the
 * stored definition fetched through MsSqlServer.GetSqlObjectText and passed through AppendGo.
 * Refresh discards the cached parameters so that the next Parameters read queries the server
 * again.
 */
namespace Belverel.SQLTools.MsSql {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml;
    using System.Text;
    using System.Text.RegularExpressions;

    using Belverel.SQLTools.Common;

    public class MsSqlFunction : SqlFunction {
        public override SqlObjectCollection Parameters {
            get
            {
                // Parameters are fetched on the first read and cached in _Parameters, so later
                // reads return the same collection until Refresh resets the cache to null.
                if(_Parameters == null) {
                    _Parameters = MsSqlServer.GetSqlFunctionParameters(Database, this.Id);
                }

                return _Parameters;
            }
        }

        public MsSqlFunction(SqlDatabase database) : base(database) { }

        public MsSqlFunction(SqlDatabase database, int id, string owner, string name) : base(database, id, owner, name) { }

        public MsSqlFunction(SqlDatabase database, int id, string owner, string name, SqlObjectType type, SqlFunctionType functionType) : base(database, id, owner, name, type, functionType) { }

        public override void Refresh()
        {
            // The cached collection is cleared and dropped before the base refresh, so the next
            // Parameters access reloads from the server instead of returning stale entries.
            if(_Parameters != null) {
                _Parameters.Clear();
                _Parameters = null;
            }

            base.Refresh();
        }

        public override void WriteXml(XmlWriter w)
        {
            // Writes one empty SqlObject element that identifies the function by database id,
            // object id, name and object type, with ftype recording the FunctionType value.
            w.WriteStartElement("SqlObject");
            w.WriteAttributeString("db", this.Database.Id.ToString());
            w.WriteAttributeString("id", this.Id.ToString());
            w.WriteAttributeString("name", this.Name);
            w.WriteAttributeString("type", this.Type.ToString());

            w.WriteAttributeString("ftype", this.FunctionType.ToString());

            w.WriteEndElement();
        }

        public override bool Drop()
        {
            // The method either returns true or lets an exception from the connection or command
            // escape; it has no path that returns false.
            try {
                // The connection is opened for this function's database by name, so the DROP
                // statement runs against the database that owns the object.
                using(SqlConnection scon = (SqlConnection)((SqlBaseObject)Database).Connection.GetConnection(Database.Name)) {
                    using(SqlCommand cmd = new SqlCommand(string.Format("drop function {0}", GetQualifiedName(this.Name)), scon)) {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    scon.Close();

                    return true;
                }
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public override string Script()
        {
            StringBuilder b = new StringBuilder();

            // The guard lets the script run whether or not the function exists, and the xtype list
            // covers scalar (FN), inline table-valued (IF) and multi-statement table-valued (TF)
            // functions.
            b.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND xtype in (N'FN', N'IF', N'TF')) \n", GetQualifiedName(this.Name));
            b.AppendFormat("DROP FUNCTION {0}\n", GetQualifiedName(this.Name));
            b.Append("GO\n");
            b.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            b.Append("GO\n");
            b.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            b.Append("GO\n");
            // The stored definition text from the server follows the drop and the session
            // settings, and AppendGo handles its batch terminator.
            b.Append(AppendGo(MsSqlServer.GetSqlObjectText(Database, this)));

            return b.ToString();
        }

        public override string ScriptAlter()
        {
            StringBuilder b = new StringBuilder();

            b.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            b.Append("GO\n");
            b.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            b.Append("GO\n");
            string script = MsSqlServer.GetSqlObjectText(Database, this);
            // Rewrites CREATE FUNCTION to ALTER FUNCTION in any letter case and with any
            // whitespace between the words, so 'create   function dbo.f' becomes 'ALTER FUNCTION
            // dbo.f' and the script changes the existing function instead of trying to create it
            // again.
            script = Regex.Replace(script, @"CREATE\s+FUNCTION\s+", "ALTER FUNCTION ", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            b.Append(AppendGo(script));

            return b.ToString();
        }

        public override string ScriptCreate()
        {
            StringBuilder b = new StringBuilder();

            b.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", this.QuotedIdentOn ? "ON" : "OFF");
            b.Append("GO\n");
            b.AppendFormat("SET ANSI_NULLS {0}\n", this.AnsiNullsOn ? "ON" : "OFF");
            b.Append("GO\n");
            string script = MsSqlServer.GetSqlObjectText(Database, this);
            // Only normalizes the keyword case and spacing to 'CREATE FUNCTION ', so the resulting
            // statement still requires that the function not exist when it runs.
            script = Regex.Replace(script, @"CREATE\s+FUNCTION\s+", "CREATE FUNCTION ", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            b.Append(AppendGo(script));

            return b.ToString();
        }

        public override string ScriptDrop()
        {
            StringBuilder b = new StringBuilder();

            // Unlike Script, there is no existence check, so running this script when the function
            // is absent makes the server raise an error.
            b.AppendFormat("DROP FUNCTION {0}\n", GetQualifiedName(this.Name));

            return AppendGo(b.ToString());
        }
    }
}
