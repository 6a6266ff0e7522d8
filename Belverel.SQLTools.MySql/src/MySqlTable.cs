/*
 * Represents a MySQL table: it loads columns and indexes through MySqlServer on first access,
 * drops the table, and scripts it as CREATE TABLE text built from the column list. Script and
 * ScriptCreate both walk Columns, writing each column's type (with a length for variable types),
 * AUTO_INCREMENT and nullability, and build a PRIMARY KEY from the columns flagged PrimaryKey.
 * GetPrimaryKeyIndex turns the same flags into a MySqlIndex object. Refresh clears the cached
 * columns and keys so the next access reloads them.
 */
using System;
using System.Text;
using Belverel.SQLTools.Common;
using MySqlConnector;
using System.Data;

namespace Belverel.SQLTools.MySql
{
    /// <summary>
    /// MySqlTable inherits from SqlTable with avoids any generic code for copy and paste purposes.
    /// </summary>
    public class MySqlTable : SqlTable
    {
        /// <summary>
        /// Loaded from MySqlServer for this table's Name on first read and then cached; the setter
        /// replaces the cache and Refresh clears it.
        /// </summary>
        public override SqlObjectCollection Columns
        {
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

        /// <summary>
        /// Name given to the index built by GetPrimaryKeyIndex; once set, later calls reuse it
        /// unless they pass a non-empty name.
        /// </summary>
        private string PK_Index_Name;

        public override SqlObjectCollection Indexes
        {
            get
            {
                if (_Indexes == null)
                {
                    // Indexes are built from this table object on first read and then kept.
                    _Indexes = MySqlServer.GetSqlTableIndexes(this);
                }
                return _Indexes;
            }
        }

        public override SqlObjectCollection PrimaryKeys
        {
            get
            {
                if (_PrimaryKeys == null)
                {
                    // PrimaryKeys, Triggers, CheckConstraints and Relationships start as empty
                    // collections created on first read; nothing here loads them from the server.
                    _PrimaryKeys = new SqlObjectCollection();
                }
                return _PrimaryKeys;
            }
        }

        public override SqlObjectCollection Triggers
        {
            get
            {
                if (_Triggers == null)
                {
                    _Triggers = new SqlObjectCollection();
                }
                return _Triggers;
            }
        }

        public override SqlObjectCollection CheckConstraints
        {
            get
            {
                if (_CheckConstraints == null)
                {
                    _CheckConstraints = new SqlObjectCollection();
                }
                return _CheckConstraints;
            }
        }

        public override SqlObjectCollection Relationships
        {
            get
            {
                if (_Relationships == null)
                {
                    _Relationships = new SqlObjectCollection();
                }
                return _Relationships;
            }
        }

        public MySqlTable(SqlDatabase database)
            : base(database)
        {
            // Every constructor sets PREFIX and POSTFIX to the backtick, MySQL's identifier quote.
            PREFIX = "`";
            POSTFIX = "`";
        }
        
        public MySqlTable(SqlDatabase database, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, -1, owner, name, type)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public MySqlTable(SqlDatabase database, int id, string owner, string name)
            : base(database, id, owner, name)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        public MySqlTable(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, id, owner, name, type)
        {
            PREFIX = "`";
            POSTFIX = "`";
        }

        /// <summary>
        /// Returns a MySqlColumn, so columns created through this table get the MySQL column type.
        /// </summary>
        public override SqlColumn CreateNewColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity)
        {
            return new MySqlColumn(database, id, name, datatypename, nullable, length, identity);
        }

        public override bool Drop()
        {
            try
            {
                using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
                {
                    // The name is wrapped in backticks with any inner backticks doubled, and a
                    // null Name is treated as empty.
                    using (MySqlCommand cmd = new MySqlCommand(String.Format("drop table `{0}`", (Name ?? String.Empty).Replace("`", "``")), connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                    return true;
                }
            }
            catch (Exception e)
            {
                // Errors are rethrown, so callers see failures as exceptions, and a return of true
                // means the statement ran.
                throw e;
            }
        }

        /// <summary>
        /// Unlike ScriptCreate, this marks a single key column inline with PRIMARY KEY (a composite
        /// key gets one table-level clause) and writes no DEFAULT and no ENGINE clause.
        /// </summary>
        public override string Script()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP TABLE IF EXISTS `{0}`\n", Name);
            sb.Append("GO\n");
            sb.Append("\n");
            sb.AppendFormat("CREATE TABLE IF NOT EXISTS `{0}` (\n", Name);
            // keyCount decides the key layout: with one key column PRIMARY KEY is written inline,
            // and with more a table-level clause follows the columns.
            int keyCount = 0;
            for (int x = 0; x < Columns.Count; x++)
            {
                if (((SqlColumn)Columns[x]).PrimaryKey)
                {
                    keyCount++;
                }
            }
            for (int x = 0; x < Columns.Count; x++)
            {
                SqlColumn column = (SqlColumn)Columns[x];
                // Database.Types is looked up by type name. Variable types get their length, e.g.
                // varchar with Length 50 gives `name` varchar(50); a type not in the list gets none.
                SqlType type = Database.Types[column.DataTypeName] as SqlType;
                if (type != null && type.Variable)
                {
                    sb.AppendFormat("\t`{0}` {1}({2})", column.Name, column.DataTypeName, column.Length);
                }
                else
                {
                    sb.AppendFormat("\t`{0}` {1}", column.Name, column.DataTypeName);
                }
                // The inline form applies only to a single key; an identity key column id reads
                // `id` int PRIMARY KEY AUTO_INCREMENT NOT NULL.
                if (((SqlColumn)Columns[x]).PrimaryKey && keyCount == 1)
                {
                    sb.Append(" PRIMARY KEY");
                }
                if (((SqlColumn)Columns[x]).Identity)
                {
                    sb.Append(" AUTO_INCREMENT");
                }
                if (((SqlColumn)Columns[x]).Nullable)
                {
                    sb.Append(" NULL");
                }
                else
                {
                    sb.Append(" NOT NULL");
                }
                // The last column gets a comma only when the composite key clause follows, which
                // keeps the list valid. With three columns and keys a and b, all three column
                // lines end in a comma.
                if (x < (Columns.Count - 1) || keyCount > 1)
                {
                    sb.Append(",");
                }
                sb.Append("\n");
            }
            // firstkey suppresses the comma before the first key, giving PRIMARY KEY(`a`,`b`) for
            // keys a and b in column order.
            if (keyCount > 1)
            {
                bool firstkey = true;
                sb.Append("\tPRIMARY KEY(");
                for (int x = 0; x < Columns.Count; x++)
                {
                    if (((SqlColumn)Columns[x]).PrimaryKey)
                    {
                        if (!firstkey)
                        {
                            sb.Append(",");
                        }
                        sb.AppendFormat("`{0}`", Columns[x].Name);
                        firstkey = false;
                    }
                }
                sb.Append(")\n");
            }
            sb.Append(")\n");
            return AppendGo(sb.ToString());
        }

        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DROP TABLE IF EXISTS `{0}`", Name);
            return AppendGo(sb.ToString());
        }

        /// <summary>
        /// Writes CREATE TABLE IF NOT EXISTS without a preceding DROP. It includes DEFAULT values
        /// and ENGINE=InnoDB, and always uses a table-level PRIMARY KEY clause, even for a single
        /// key column.
        /// </summary>
        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();
            bool HasPrimaryKey = false;
            bool firstcol = false;

            sb.AppendFormat("CREATE TABLE IF NOT EXISTS `{0}` (\n", Name);
            for (int x = 0; x < Columns.Count; x++)
            {
                SqlColumn column = (SqlColumn)Columns[x];
                SqlType type = Database.Types[column.DataTypeName] as SqlType;
                if (type != null && type.Variable)
                {
                    sb.AppendFormat("\t`{0}` {1}({2})", column.Name, column.DataTypeName, column.Length);
                }
                else
                {
                    sb.AppendFormat("\t`{0}` {1}", column.Name, column.DataTypeName);
                }
                if (((SqlColumn)Columns[x]).PrimaryKey)
                {
                    HasPrimaryKey = true;
                }
                if (((SqlColumn)Columns[x]).Identity)
                {
                    sb.Append(" AUTO_INCREMENT");
                }
                if (((SqlColumn)Columns[x]).Nullable)
                {
                    sb.Append(" NULL");
                }
                else
                {
                    sb.Append(" NOT NULL");
                }
                if (((SqlColumn)Columns[x]).Default != null)
                {
                    if (((SqlColumn)Columns[x]).Default.Default != null)
                    {
                        // The default is written as it stands, with no quoting added, so it must
                        // already be valid SQL text such as 0 or 'x'.
                        sb.AppendFormat(" DEFAULT {0}", ((SqlColumn)Columns[x]).Default.Default);
                    }
                }
                if (x < (Columns.Count - 1)) // -1 is really important here coz we add more columns like primary key
                {
                    sb.Append(",\n");
                }
            }

            // The comma written here ends the last column line, which the loop left without one.
            // Despite its name, firstcol becomes true once a key has been written, and from then
            // on it puts a comma before each further key.
            if (HasPrimaryKey && Columns.Count > 0)
            {
                firstcol = false;
                sb.Append(",\n");
                sb.Append("\tPRIMARY KEY(");
                for (int x = 0; x < Columns.Count; x++)
                {
                    if (((SqlColumn)Columns[x]).PrimaryKey)
                    {
                        if (firstcol)
                        {
                            sb.Append(",");
                        }
                        sb.AppendFormat("`{0}`", Columns[x].Name);
                        firstcol = true;
                    }
                }
                sb.Append(")");
            }
            sb.Append("\n) ENGINE=InnoDB \n");
            
            return AppendGo(sb.ToString());
        }

        /// <summary>
        /// Builds a primary key index object from the columns flagged PrimaryKey, or returns null
        /// if no column is flagged.
        /// </summary>
        public override SqlIndex GetPrimaryKeyIndex(string pkName)
        {
            if (IsPrimaryKeyDefined())
            {
                // A name is generated once per table object: for table orders it is PK_orders_
                // followed by eight hex digits of a new Guid's hash code. A non-empty pkName
                // replaces it and is kept for later calls.
                if (this.PK_Index_Name == null || this.PK_Index_Name.Length == 0)
                    PK_Index_Name = String.Format("PK_{0}_{1:X8}", Name, Guid.NewGuid().GetHashCode());
                if (pkName != null && pkName.Length > 0)
                    PK_Index_Name = pkName;

                SqlIndex index = new MySqlIndex(this, null, this.PK_Index_Name, String.Empty, String.Empty);

                if (index != null)
                {
                    // The index is marked unique, clustered and primary key. Key columns are added
                    // in column order, and Nullable becomes 0 or 1 through Convert.ToInt32.
                    index.Unique = true;
                    index.Clustered = true;
                    index.PrimaryKey = true;
                    index.KeyType = SqlIndex.SqlKeyType.PrimaryKey;

                    foreach (SqlColumn column in Columns)
                    {
                        if (column.PrimaryKey)
                        {
                            index.KeyColumns.Add(new SqlKeyColumn(Database, column.Id, column.Name, column.DataTypeName, Convert.ToInt32(column.Nullable), column.Length));
                        }
                    }
                    return index;
                }
            }
            return null;
        }

        /// <summary>
        /// Reading Columns here can trigger the column load from the server.
        /// </summary>
        private bool IsPrimaryKeyDefined()
        {
            foreach (SqlColumn column in Columns)
            {
                if (column.PrimaryKey)
                {
                    return true;
                }
            }
            return false;
        }

        public override void Refresh()
        {
            // Clearing both caches makes the next Columns or PrimaryKeys read rebuild them;
            // Indexes and the other cached collections are not cleared here.
            if (_Columns != null)
            {
                _Columns.Clear();
                _Columns = null;
            }
            if (_PrimaryKeys != null)
            {
                _PrimaryKeys.Clear();
                _PrimaryKeys = null;
            }
            base.Refresh();
        }

        /// <summary>
        /// Returns only the escaped name, with no owner or database prefix.
        /// </summary>
        public override string GetQualifiedName(string name)
        {
            return String.Format(@"{0}", EscapeObject(name));
        }

        /// <summary>
        /// Returns name unchanged; a null name gives an empty string through String.Format.
        /// </summary>
        public override string GetQualifiedNameUnEscape(string name)
        {
            return String.Format(@"{0}", name);
        }
    }
}
