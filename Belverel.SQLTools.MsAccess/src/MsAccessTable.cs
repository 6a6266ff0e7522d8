/*
 * Models an Access table for the shared SqlTable tooling. It loads columns and indexes on demand
 * through MsAccessServer, writes CREATE and DROP scripts, builds a primary-key index from the
 * columns flagged PrimaryKey, and drops the table through OleDb. Triggers, check constraints,
 * relationships and the PrimaryKeys collection stay empty. Script and ScriptCreate both read
 * Columns, which can trigger the column load, and look each type up in Database.Types to decide
 * whether a length is printed. Refresh discards the cached columns so the next access reads them
 * again.
 */
#region Using Directives

using System;
using System.Text;
using System.Data;
using System.Data.OleDb;

using Belverel.SQLTools.Common;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    public class MsAccessTable : SqlTable
    {
		public override SqlObjectCollection Columns
		{
			get
			{
				// Columns are queried once per cache lifetime; Refresh sets _Columns back to null
				// to force a reload.
				if (_Columns == null)
				{
					_Columns = MsAccessServer.GetSqlTableColumns(Database, Name);
				}
				return _Columns;
			}
			set { this._Columns = value; }
		}
		public override SqlObjectCollection Indexes
		{
			get
			{
				// Loaded through MsAccessServer on first access. This property has no setter, so
				// only that load fills it here.
				if (_Indexes == null)
				{
					_Indexes = MsAccessServer.GetSqlTableIndexes(this);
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
					// Nothing fills this collection in this class. Primary-key columns are found
					// through each column's PrimaryKey flag instead (see IsPrimaryKeyDefined).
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
					// Like CheckConstraints and Relationships below, this is created empty on
					// first access and not filled by this class.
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
        public MsAccessTable(SqlDatabase database) : base(database) { }
        /// <summary>
        /// Tables built with this constructor get id -1.
        /// </summary>
        public MsAccessTable(SqlDatabase database, string owner, string name, SqlObject.SqlObjectType type) : base(database, -1, owner, name, type) { }
        public MsAccessTable(SqlDatabase database, int id, string owner, string name) : base(database, id, owner, name) { }
        public MsAccessTable(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type) : base(database, id, owner, name, type) { }

        public override SqlColumn CreateNewColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity)
        {
            // Lets shared code create columns of type MsAccessColumn with the given attributes.
            return new MsAccessColumn(database, id, name, datatypename, nullable, length, identity);
        }

        public override bool Drop()
        {
            try
            {
                using (OleDbConnection connection = (OleDbConnection)Database.Connection.GetConnection(Database.Name))
                {
                    // Unlike Script, which brackets names, this statement quotes the table name in
                    // backticks. It uses its own connection, errors are rethrown, and true means
                    // the DROP ran.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("drop table `{0}`", Name), connection))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Finds the SQL Scripted Native Create Table format
        /// </summary>
        /// <returns></returns>
        public override string Script()
        {
            StringBuilder queryText = new StringBuilder();
            // Writes one line per column, then GO, an ALTER TABLE for the primary key and CREATE
            // INDEX statements. If Types marks VARCHAR as variable, a nullable Name VARCHAR length
            // 50 gives "[Name] VARCHAR(50) NULL".
            queryText.AppendFormat("CREATE TABLE [{0}] (\r\n", Name);
            for (int c = 0; c < Columns.Count; c++)
            {
                var column = (SqlColumn)Columns[c];
                // Database.Types is indexed by the column's type name. When that type is Variable,
                // the column length follows in parentheses.
                if (Database.Types[column.DataTypeName].Variable)
                {                
                    queryText.AppendFormat("\t[{0}] {1}({2})", column.Name, column.DataTypeName, column.Length);
                }
                else
                {
                    queryText.AppendFormat("\t[{0}] {1}", column.Name, column.DataTypeName);
                }

                if (((SqlColumn)Columns[c]).Identity)
                {
                    queryText.Append(" IDENTITY(1, 1)");
                }
                // DEFAULT is added only when the column has a default object whose Default is not
                // null. Here it comes before NULL/NOT NULL and is wrapped in parentheses.
                if (((SqlColumn)Columns[c]).Default != null)
                {
                    if (((SqlColumn)Columns[c]).Default.Default != null)
                    {
                        queryText.AppendFormat(" DEFAULT({0})", ((SqlColumn)Columns[c]).Default.Default);
                    }
                }
                if (((SqlColumn)Columns[c]).Nullable)
                {
                    queryText.Append(" NULL");
                }
                else
                {
                    queryText.Append(" NOT NULL");
                }
                // Every column line except the last ends with a comma, so the closing parenthesis
                // follows the last column directly.
                if (c < Columns.Count - 1)
                {
                    queryText.Append(",");
                }
                queryText.Append("\r\n");
            }
            queryText.Append(")\r\n");
            queryText.Append("GO\r\n");

            if (IsPrimaryKeyDefined())
            {
                // The constraint is always named PK_ plus the table name and lists the PrimaryKey
                // columns in column order. For example, Orders keyed on Id and Line gives
                // "[PK_Orders] PRIMARY KEY CLUSTERED ([Id], [Line])".
                queryText.AppendFormat("ALTER TABLE [{0}] ADD CONSTRAINT [PK_{1}] PRIMARY KEY CLUSTERED (", Name, Name);
                bool comma = false;
                foreach (SqlColumn column in Columns)
                {
                    if (column.PrimaryKey)
                    {
                        if (comma)
                        {
                            queryText.Append(", ");
                        }
                        queryText.AppendFormat("[{0}]", column.Name);
                        comma = true;
                    }
                }

                queryText.Append(")\r\nGO\r\n");
            }

            // Tests the field rather than the property, so indexes appear only if something has
            // already loaded them. Script itself never triggers the index query.
            if (_Indexes != null)
            {
                foreach (SqlIndex index in Indexes)
                {
                    // Indexes flagged PrimaryKey are left out; the key is scripted from the column
                    // flags above.
                    if (!index.PrimaryKey)
                    {
                        queryText.Append("CREATE");

                        if (index.Unique)
                            queryText.Append(" UNIQUE");

                        queryText.AppendFormat(" INDEX [{0}] ON [{1}] (", ((SqlIndex)index).Name, Name);
                        for (int i = 0; i < index.KeyColumns.Count; i++)
                        {
                            queryText.AppendFormat("[{0}]", index.KeyColumns[i].Name);
                            // Key columns are written in index order, and DESC is added only for
                            // descending ones.
                            if (((SqlKeyColumn)index.KeyColumns[i]).Sort == SqlKeyColumn.SortOrder.Desc)
                            {
                                queryText.Append(" DESC");
                            }
                            if (i < index.KeyColumns.Count - 1)
                            {
                                queryText.Append(", ");
                            }
                        }
                        queryText.Append(")\r\nGO\r\n");
                    }
                }
            }

            return queryText.ToString();
        }

        public override string ScriptCreate()
        {
            StringBuilder queryText = new StringBuilder();
            // Like Script, except that the table name goes through GetQualifiedName, NULL/NOT NULL
            // comes before DEFAULT, and the default has no parentheses. No key or index statements
            // follow, and AppendGo finishes the text.
            queryText.AppendFormat("CREATE TABLE {0} (\r\n", GetQualifiedName(Name));
            for (int c = 0; c < Columns.Count; c++)
            {
                var column = (SqlColumn)Columns[c];

                if (Database.Types[column.DataTypeName].Variable)
                {
                    queryText.AppendFormat("\t[{0}] {1}({2})", column.Name, column.DataTypeName, column.Length);
                }
                else
                {
                    queryText.AppendFormat("\t[{0}] {1}", column.Name, column.DataTypeName);
                }

                if (((SqlColumn)Columns[c]).Identity)
                {
                    queryText.Append(" IDENTITY(1, 1)");
                }

                if (((SqlColumn)Columns[c]).Nullable)
                {
                    queryText.Append(" NULL");
                }
                else
                {
                    queryText.Append(" NOT NULL");
                }

                if (((SqlColumn)Columns[c]).Default != null)
                {
                    if (((SqlColumn)Columns[c]).Default.Default != null)
                    {
                        queryText.AppendFormat(" DEFAULT {0}", ((SqlColumn)Columns[c]).Default.Default);
                    }
                }

                if (c < Columns.Count - 1)
                {
                    queryText.Append(",");
                }                
                queryText.Append("\r\n");
            }
            queryText.Append(")\r\n");

            return AppendGo(queryText.ToString());
        }

        /// <summary>
        /// Checks to see if the table has primary key columns defined
        /// </summary>
        /// <returns></returns>
        private bool IsPrimaryKeyDefined()
        {
            // True as soon as one column has PrimaryKey set. Reading Columns here may trigger the
            // column load.
            foreach (SqlColumn column in Columns)
            {
                if (column.PrimaryKey)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the scripted primary key
        /// </summary>
        /// <returns></returns>
        public override SqlIndex GetPrimaryKeyIndex()
        {
            if (IsPrimaryKeyDefined())
            {
                // Each call builds a new name from the table name plus the hash of a new GUID in
                // eight hex digits, e.g. PK_Orders_0A1B2C3D. A fresh random suffix is drawn every
                // time.
                SqlIndex index = new MsAccessIndex(this, null, string.Format("PK_{0}_{1:X8}", Name, Guid.NewGuid().GetHashCode()), string.Empty, string.Empty);

                if (index != null)
                {
                    index.Unique = true;
                    index.Clustered = true;
                    index.PrimaryKey = true;
                    index.KeyType = SqlIndex.SqlKeyType.Primary;

                    foreach (SqlColumn column in Columns)
                    {
                        if (column.PrimaryKey)
                        {
                            // Key columns follow table column order, and Nullable is stored as 1
                            // or 0.
                            index.KeyColumns.Add(new SqlKeyColumn(Database, column.Id, column.Name, column.DataTypeName, Convert.ToInt32(column.Nullable), column.Length));
                        }
                    }

                    return index;
                }
            }
            return null;
        }

        /// <summary>
        /// Name used by GetPrimaryKeyIndex(pkName). It is kept across calls so repeated calls on
        /// this instance return the same name.
        /// </summary>
        private string PK_Index_Name;
        public override SqlIndex GetPrimaryKeyIndex(string pkName)
        {
            if (IsPrimaryKeyDefined())
            {
                // A name is generated only while none is stored; later calls reuse it.
                if (PK_Index_Name == null || PK_Index_Name.Length == 0)
                {
                    PK_Index_Name = string.Format("PK_{0}_{1:X8}", Name, Guid.NewGuid().GetHashCode());
                }
                if (pkName != null && pkName.Length > 0)
                {
                    // A non-empty pkName replaces the stored name and stays in effect for later
                    // calls, even ones passing null or empty.
                    PK_Index_Name = pkName;
                }
                SqlIndex index = new MsAccessIndex(this, null, PK_Index_Name, string.Empty, string.Empty);

                if (index != null)
                {
                    index.Unique = true;
                    index.Clustered = true;
                    index.PrimaryKey = true;
                    index.KeyType = SqlIndex.SqlKeyType.Primary;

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
        /// Returns the SQL table drop statement script - e.g. drop table "table name"
        /// </summary>
        /// <returns></returns>
        public override string ScriptDrop()
        {
            StringBuilder queryText = new StringBuilder();

            queryText.Append("DROP TABLE ");
            // The text is DROP TABLE, the qualified name and a newline, handed to AppendGo.
            queryText.AppendFormat("{0}\n", GetQualifiedName(Name));

            return AppendGo(queryText.ToString());
        }

        public override void Refresh()
        {
            if (_Columns != null)
            {
                // Clear empties the collection object itself, so any other holder of that
                // reference sees it empty too. Setting the field to null makes the next Columns
                // read query again.
                _Columns.Clear();
                _Columns = null;
            }

            base.Refresh();
        }
    }
}
