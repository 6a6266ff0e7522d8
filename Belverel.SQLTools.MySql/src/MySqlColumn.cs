using System;
using System.Text;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MySql
{
    /// <summary>
    /// A MySQL table or view column; scripts use backtick quoting and AUTO_INCREMENT.
    /// </summary>
    public class MySqlColumn : SqlColumn
    {
        public MySqlColumn(SqlDatabase database)
            : base(database)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public MySqlColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity)
            : base(database, id, name, datatypename, nullable, length, identity)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public override SqlColumn Clone()
        {
            MySqlColumn c = new MySqlColumn(Database, Id, Name, DataTypeName, Nullable ? 1 : 0, Length, Identity);
            c.PrimaryKey = PrimaryKey;
            c.Precision = Precision;
            c.Scale = Scale;
            c.Seed = Seed;
            c.Increment = Increment;
            c.IsGuidColumn = IsGuidColumn;
            if (Default != null)
            {
                c.Default = new SqlDefault(Default.Database, Default.Id, Default.Name, Default.Default);
            }
            return c;
        }

        private string ColumnDefinition()
        {
            StringBuilder sb = new StringBuilder();
            SqlType type = Database.Types[DataTypeName] as SqlType;
            if (type != null && type.Variable)
            {
                sb.AppendFormat("`{0}` {1}({2})", Name, DataTypeName, Length);
            }
            else
            {
                sb.AppendFormat("`{0}` {1}", Name, DataTypeName);
            }
            if (Identity)
            {
                sb.Append(" AUTO_INCREMENT");
            }
            sb.Append(Nullable ? " NULL" : " NOT NULL");
            if (Default != null && Default.Default != null && Default.Default.Length > 0)
            {
                sb.AppendFormat(" DEFAULT {0}", Default.Default);
            }
            return sb.ToString();
        }

        public override string ScriptCreate()
        {
            return "ADD " + ColumnDefinition();
        }

        public override string ScriptAlter()
        {
            return "MODIFY COLUMN " + ColumnDefinition();
        }

        public override string ScriptDrop()
        {
            return string.Format("DROP COLUMN `{0}`", Name);
        }
    }
}
