/*
 * Represents one SQL Server table. Columns, primary keys, indexes, triggers, check constraints and
 * relationships are each loaded through MsSqlServer helpers the first time their property is read,
 * and then cached in base-class fields. Refresh clears only the column and primary-key caches. The
 * script methods build T-SQL text: a guarded drop followed by a full create, a bare create, a bare
 * drop, or a compare script that appends sorted index and foreign-key creates. PK_Index_Name is
 * filled by the Indexes getter and by GetPrimaryKeyIndex, so its value depends on which of them
 * ran first.
 */
namespace Belverel.SQLTools.MsSql
{
    using Belverel.SQLTools.Common;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    public class MsSqlTable : SqlTable
    {
        /// <summary>
        /// Name of the primary-key index. The Indexes getter sets it when it finds the PK index,
        /// and GetPrimaryKeyIndex sets or generates it and keeps it for later calls.
        /// </summary>
        private string PK_Index_Name;

        public override SqlObjectCollection Columns
        {
            get
            {
                // Columns and primary keys load together from the same column collection, so the
                // primary keys refer to the very column objects cached here. Database.Version is
                // passed so the column query can depend on the server version.
                if (_Columns == null)
                {
                    _Columns = MsSqlServer.GetSqlTableColumns(this, Database.Version);
                    _PrimaryKeys = MsSqlServer.GetSqlTablePrimaryKeys(Database, this, _Columns);
                }
                return _Columns;
            }
            // Assigning columns replaces only the column cache; any cached primary keys are left
            // as they are.
            set
            {
                _Columns = value;
            }
        }

        public override SqlObjectCollection Indexes
        {
            get
            {
                if (_Indexes == null)
                {
                    _Indexes = MsSqlServer.GetSqlTableIndexes(this);
                    // Records the name of the first index flagged as primary key. This runs only
                    // on the load that fills _Indexes, not on later cached reads.
                    foreach (SqlIndex index in (SqlObjectCollection)this._Indexes)
                    {
                        if (index.PrimaryKey)
                        {
                            PK_Index_Name = index.Name;
                            break;
                        }
                    }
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
                    // Reading the Columns property rather than the field makes sure columns are
                    // loaded before primary keys are matched against them.
                    _PrimaryKeys = MsSqlServer.GetSqlTablePrimaryKeys(Database, this, Columns);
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
                    _Triggers = MsSqlServer.GetSqlTableTriggers(this);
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
                    _CheckConstraints = MsSqlServer.GetSqlTableCheckConstaints(this);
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
                    _Relationships = MsSqlServer.GetSqlTableRelationships(this);
                }
                return _Relationships;
            }
        }

        public MsSqlTable(SqlDatabase database)
            : base(database)
        {
        }

        public MsSqlTable(SqlDatabase database, int id, string owner, string name)
            : base(database, id, owner, name)
        {
        }

        public MsSqlTable(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, id, owner, name, type)
        {
        }

        /// <summary>
        /// Factory used to create column objects, so columns made for this table are MsSqlColumn
        /// instances.
        /// </summary>
        public override SqlColumn CreateNewColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity)
        {
            return new MsSqlColumn(database, id, name, datatypename, nullable, length, identity);
        }

        public override void Refresh()
        {
            // Clearing and nulling the caches makes the next read of Columns or PrimaryKeys query
            // the server again; the other cached collections are not touched here.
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

        public override bool Drop()
        {
            try
            {
                // The connection obtained for this database's name is disposed by the using block,
                // along with the command.
                using (SqlConnection cn = (SqlConnection)Database.Connection.GetConnection(Database.Name))
                {
                    using (SqlCommand cmd = new SqlCommand(string.Format("drop table {0}", GetQualifiedName(base.Name)), cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // The table name passes through GetQualifiedName and is placed straight
                        // into the command text.
                        cmd.ExecuteNonQuery();
                    }
                    cn.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure goes back to the caller, so the method only ever returns true, once
                // the statement has run.
                throw ex;
            }
        }

        public override string Script()
        {
            StringBuilder sb = new StringBuilder();

            // The drop is guarded by a sysobjects lookup restricted to user tables, so the script
            // runs whether or not the table exists.
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)\r\n", GetQualifiedName(base.Name));
            sb.AppendFormat("DROP TABLE {0}\r\n", GetQualifiedName(base.Name));
            sb.Append("GO\r\n\r\n");
            // Reproduces the table's stored QUOTED_IDENTIFIER and ANSI_NULLS settings before
            // CREATE TABLE, each in its own batch.
            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", base.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.AppendFormat("SET ANSI_NULLS {0}\n", base.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.AppendFormat("CREATE TABLE {0} (\r\n", GetQualifiedName(base.Name));
            for (int i = 0; i < Columns.Count; i++)
            {
                SqlColumn column = (SqlColumn)Columns[i];
                SqlType type = (SqlType)Database.Types[column.DataTypeName];
                // Picks the type clause from the type's metadata. A variable type gives a length,
                // such as "[Name] varchar(50)"; a precision/scale type gives "[Price] decimal(10,
                // 2)"; any other type gives the bare name. The lookup cast assumes every column's
                // type name is present in Database.Types.
                if (type.Variable)
                {
                    sb.AppendFormat("\t[{0}] {1}({2})", column.Name, column.DataTypeName, column.Length);
                }
                else if (type.IsPrecisionScale)
                {
                    sb.AppendFormat("\t[{0}] {1}({2}, {3})", column.Name, column.DataTypeName, column.Precision, column.Scale);
                }
                else
                {
                    sb.AppendFormat("\t[{0}] {1}", column.Name, column.DataTypeName);
                }

                // Identity columns get their seed and increment, for example " IDENTITY(1, 1)".
                if (((SqlColumn)Columns[i]).Identity)
                {
                    sb.AppendFormat(" IDENTITY({0}, {1})", ((SqlColumn)Columns[i]).Seed, ((SqlColumn)Columns[i]).Increment);
                }

                // A DEFAULT clause is written only when the column has a default object whose text
                // is non-null; that text is inserted unchanged.
                if ((((SqlColumn)Columns[i]).Default != null) && (((SqlColumn)Columns[i]).Default.Default != null))
                {
                    sb.AppendFormat(" DEFAULT({0})", ((SqlColumn)Columns[i]).Default.Default);
                }

                if (((SqlColumn)Columns[i]).IsGuidColumn)
                {
                    sb.Append(" ROWGUIDCOL");
                }

                if (((SqlColumn)Columns[i]).Nullable)
                {
                    sb.Append(" NULL");
                }
                else
                {
                    sb.Append(" NOT NULL");
                }

                // A comma follows every column except the last, giving a valid column list.
                if (i < (Columns.Count - 1))
                {
                    sb.Append(",");
                }

                sb.Append("\r\n");

            }
            sb.Append(")\r\n");
            sb.Append("GO\r\n");

            if (IsPrimaryKeyDefined())
            {
                // The constraint is always named PK_ plus the unqualified table name and is always
                // clustered, whatever the stored key looks like.
                sb.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT [PK_{1}] PRIMARY KEY CLUSTERED (", GetQualifiedName(base.Name), base.Name);
                // Despite its name, the flag turns true once a column has been written, so every
                // later column is prefixed with ", ". For PK columns Id and Line the result is
                // "([Id], [Line])".
                bool first = false;
                foreach (SqlColumn column in Columns)
                {
                    if (column.PrimaryKey)
                    {
                        if (first) sb.Append(", ");
                        sb.AppendFormat("[{0}]", column.Name);
                        first = true;
                    }
                }
                sb.Append(")\r\nGO\r\n");
            }

            // Checking the field instead of the property means secondary indexes are scripted only
            // if they were loaded before; Script never triggers the index query itself.
            if (_Indexes != null)
            {
                foreach (SqlIndex index in Indexes)
                {
                    // The primary-key index is skipped because the ALTER TABLE constraint above
                    // already creates it.
                    if (index.PrimaryKey != true)
                    {
                        sb.Append("CREATE");

                        if (index.Unique == true)
                        {
                            sb.Append(" UNIQUE");
                        }

                        sb.AppendFormat(" INDEX [{0}] ON {1} (", index.Name, GetQualifiedName(base.Name));

                        for (int i = 0; i < index.KeyColumns.Count; i++)
                        {
                            sb.AppendFormat("[{0}]", index.KeyColumns[i].Name);

                            // Only descending key columns are marked; ascending is SQL Server's
                            // default, so it is left implicit.
                            if (((SqlKeyColumn)index.KeyColumns[i]).Sort == SqlKeyColumn.SortOrder.Desc)
                            {
                                sb.Append(" DESC");
                            }

                            if (i < (index.KeyColumns.Count - 1))
                            {
                                sb.Append(", ");
                            }
                        }

                        sb.Append(")\r\nGO\r\n");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces the same CREATE TABLE text as Script, but without the drop, primary key or
        /// indexes; AppendGo finishes the batch.
        /// </summary>
        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SET QUOTED_IDENTIFIER {0}\n", base.QuotedIdentOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.AppendFormat("SET ANSI_NULLS {0}\n", base.AnsiNullsOn ? "ON" : "OFF");
            sb.Append("GO\n");
            sb.AppendFormat("CREATE TABLE {0} (\r\n", GetQualifiedName(base.Name));
            for (int i = 0; i < Columns.Count; i++)
            {
                SqlColumn column = (SqlColumn)Columns[i];
                SqlType type = (SqlType)Database.Types[column.DataTypeName];
                if (type.Variable)
                {
                    sb.AppendFormat("\t[{0}] {1}({2})", column.Name, column.DataTypeName, column.Length);
                }
                else if (type.IsPrecisionScale)
                {
                    sb.AppendFormat("\t[{0}] {1}({2}, {3})", column.Name, column.DataTypeName, column.Precision, column.Scale);
                }
                else
                {
                    sb.AppendFormat("\t[{0}] {1}", column.Name, column.DataTypeName);
                }

                if (((SqlColumn)Columns[i]).Identity)
                {
                    sb.AppendFormat(" IDENTITY({0}, {1})", ((SqlColumn)Columns[i]).Seed, ((SqlColumn)Columns[i]).Increment);
                }

                if ((((SqlColumn)Columns[i]).Default != null) && (((SqlColumn)Columns[i]).Default.Default != null))
                {
                    sb.AppendFormat(" DEFAULT({0})", ((SqlColumn)Columns[i]).Default.Default);
                }

                if (((SqlColumn)Columns[i]).IsGuidColumn)
                {
                    sb.Append(" ROWGUIDCOL");
                }

                if (((SqlColumn)Columns[i]).Nullable)
                {
                    sb.Append(" NULL");
                }
                else
                {
                    sb.Append(" NOT NULL");
                }

                if (i < (Columns.Count - 1))
                {
                    sb.Append(",");
                }

                sb.Append("\r\n");

            }

            sb.Append(")\r\n");

            return AppendGo(sb.ToString());
        }

        /// <summary>
        /// True as soon as any column is flagged primary key. Reading Columns may trigger the
        /// column load.
        /// </summary>
        private bool IsPrimaryKeyDefined()
        {
            foreach (var column in Columns)
            {
                if (((SqlColumn)column).PrimaryKey)
                {
                    return true;
                }
            }
            return false;
        }

        public override SqlIndex GetPrimaryKeyIndex(string pkName)
        {
            // Returns null when no column is a primary key.
            if (IsPrimaryKeyDefined())
            {
                // IF NOT DEFINED CREATE IT BASED ON TABLE NAME
                if (PK_Index_Name == null || PK_Index_Name.Length == 0)
                    PK_Index_Name = string.Format("PK_{0}_{1:X8}", this.Name, Guid.NewGuid().GetHashCode());

                // A non-empty pkName always overrides the cached or generated name and is stored
                // for later calls.
                if (pkName != null && pkName.Length > 0)
                    PK_Index_Name = pkName;

                // LOOK FOR EXISTING PK INDEX IN DB BASED ON NAME OF PK
                SqlObjectCollection indexes = MsSqlServer.GetSqlTableIndexes(this);
                // Indexes are queried again from the server, not taken from the Indexes cache.
                // Matching is an exact, case-sensitive string comparison on the name.
                foreach (SqlIndex index in indexes)
                {
                    if (index.Name == PK_Index_Name)
                    {
                        // A fresh descriptor is returned rather than the database's own index
                        // object, always marked unique, clustered and primary key.
                        SqlIndex ret = new MsSqlIndex(this, null, PK_Index_Name, String.Empty, String.Empty);
                        ret.Unique = true;
                        ret.Clustered = true;
                        ret.PrimaryKey = true;
                        ret.KeyType = SqlIndex.SqlKeyType.PrimaryKey;

                        // TAKE THE SORT ORDER FROM THE EXISTING INDEX
                        foreach (SqlColumn column in Columns)
                        {
                            if (column.PrimaryKey)
                            {
                                // Key columns follow the table's column order, not the existing
                                // index's order. The nullable flag is converted to 1 or 0 for the
                                // constructor.
                                SqlKeyColumn keyCol = new SqlKeyColumn(Database, column.Id,
                                    column.Name,
                                    column.DataTypeName,
                                    Convert.ToInt32(column.Nullable),
                                    column.Length);

                                foreach (SqlKeyColumn idxCol in index.KeyColumns)
                                {
                                    // If a name appears more than once in the index's key columns,
                                    // the last match sets the sort. A column with no match keeps
                                    // the default sort of a new SqlKeyColumn.
                                    if (column.Name == idxCol.Name)
                                    {
                                        keyCol.Sort = idxCol.Sort;
                                    }
                                }

                                ret.KeyColumns.Add(keyCol);
                            }
                        }

                        return ret;
                    }
                }

                // IF NOT BUILD AN INDEX
                SqlIndex pkIdx = new MsSqlIndex(this, null, PK_Index_Name, String.Empty, String.Empty);

                // When no database index has the name, an index with the same flags is built from
                // the primary-key columns, each with the default sort of a new SqlKeyColumn.
                if (pkIdx != null)
                {
                    pkIdx.Unique = true;
                    pkIdx.Clustered = true;
                    pkIdx.PrimaryKey = true;
                    pkIdx.KeyType = SqlIndex.SqlKeyType.PrimaryKey;

                    foreach (SqlColumn column in Columns)
                    {
                        if (column.PrimaryKey)
                        {
                            pkIdx.KeyColumns.Add(new SqlKeyColumn(Database, column.Id,
                                column.Name,
                                column.DataTypeName,
                                Convert.ToInt32(column.Nullable),
                                column.Length));
                        }
                    }
                    return pkIdx;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the existence-guarded DROP TABLE, finished by AppendGo.
        /// </summary>
        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)\r\n", GetQualifiedName(base.Name));
            sb.AppendFormat("DROP TABLE {0}\r\n", GetQualifiedName(base.Name));
            return AppendGo(sb.ToString());
        }

        public override string ScriptCompareScript()
        {
            StringBuilder retVal = new StringBuilder();

            // Starts with the bare create. Indexes and foreign keys are then sorted with
            // SqlObjectSorter so that two tables produce comparable text whatever their load
            // order.
            retVal.Append(ScriptCreate());

            SqlObjectCollection indexes = Indexes;
            // Sort reorders the cached Indexes collection in place, so later reads of Indexes see
            // this order.
            indexes.Sort(new SqlObjectSorter());
            foreach (SqlIndex index in indexes)
            {
                ((SqlObject)index).Ignore_Key_Names = this.Ignore_Key_Names;
                ((SqlObject)index).Creating_Compare_Script = this.Creating_Compare_Script;
                // Each index scripts itself with this table's key-name and compare flags. The
                // flags are then reset to false rather than to their previous values.
                retVal.Append(((SqlObject)index).ScriptCreate());
                ((SqlObject)index).Ignore_Key_Names = false;
                ((SqlObject)index).Creating_Compare_Script = false;
            }

            // Reading Relationships loads the foreign keys if needed. Sorting also reorders that
            // cached collection in place.
            SqlObjectCollection relationships = Relationships;
            relationships.Sort(new SqlObjectSorter());
            foreach (SqlForeignKey relationship in relationships)
            {
                ((SqlObject)relationship).Ignore_Key_Names = this.Ignore_Key_Names;
                ((SqlObject)relationship).Creating_Compare_Script = this.Creating_Compare_Script;
                // The same flag handling as for indexes: set before ScriptCreate, then cleared to
                // false.
                retVal.Append(((SqlObject)relationship).ScriptCreate());
                ((SqlObject)relationship).Ignore_Key_Names = false;
                ((SqlObject)relationship).Creating_Compare_Script = false;
            }

            return retVal.ToString();
        }
    }
}
