/*
 * Builds SQL text to create or drop an index or key constraint on a table, using the index
 * settings held by the base class. Only the constructor taking a table sets _Table, and both
 * script methods emit a statement only when _Table is set. ScriptCreate takes one of two paths by
 * KeyType: plain indexes become CREATE INDEX, and any other key type becomes ALTER TABLE ADD
 * CONSTRAINT. ScriptDrop mirrors the same split, and both pass their text through AppendGo.
 */
using System;
using System.Text;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsAccess
{
    public class MsAccessIndex : SqlIndex
    {
        /// <summary>
        /// Holds the owning table's database, id, owner and name; it stays null under the
        /// database-only constructor.
        /// </summary>
        protected SqlOwnerObject _Table;

        public MsAccessIndex(SqlDatabase database, SqlObjectCollection columns) : base(database, columns)
        {
        }

        public MsAccessIndex(SqlTable table, SqlObjectCollection columns, string name, string description, string keys) : base(table, columns, name, description, keys)
        {
            // Parse runs before _Table is assigned, so an override sees _Table as null here.
            Parse(columns, description, keys);
            _Table = new SqlOwnerObject(table.Database, table.Id, table.Owner, table.Name);
        }

        /// <summary>
        /// Hook for subclasses to read the description and keys; the base version does nothing.
        /// </summary>
        protected virtual void Parse(SqlObjectCollection columns, string description, string keys)
        {
        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();

            if (_Table != null)
            {
                if (KeyType == SqlKeyType.Index)
                {
                    sb.Append("CREATE ");
                
                    if (Unique)
                        sb.Append("UNIQUE ");

                    if (Clustered)
                        sb.Append("CLUSTERED ");

                    sb.AppendFormat("INDEX [{0}] ON {1} ", Name, _Table.GetQualifiedName(_Table.Name));
                    sb.Append("(");

                    bool comma = false;

                    // Column names are written in brackets. An empty KeyColumns gives "()".
                    foreach (SqlKeyColumn keyColumn in KeyColumns)
                    {
                        if (comma)
                            sb.Append(", ");

                        sb.AppendFormat("[{0}]", keyColumn.Name);

                        // Any sort order other than Ascending is written as DESC.
                        if (keyColumn.Sort != SqlKeyColumn.SortOrder.Ascending)
                            sb.Append(" DESC");

                        comma = true;
                    }

                    sb.Append(") ");

                    // comma is reused for the WITH option list, and started records whether "WITH
                    // " has been written yet, so only the first chosen option writes it.
                    comma = false;
                    bool started = false;

                    // With IgnoreDuplicateKey true, AutoComputeStats false and FillFactor 80, this
                    // part yields "WITH IGNORE_DUP_KEY , STATISTICS_NORECOMPUTE , FILLFACTOR = 80
                    // ". If no option applies, no WITH clause is written.
                    if (IgnoreDuplicateKey)
                    {
                        if (!started)
                            sb.Append("WITH ");
                        
                        sb.Append("IGNORE_DUP_KEY ");
                        comma = true;
                        started = true;
                    }

                    if (!AutoComputeStats)
                    {
                        if (!started)
                            sb.Append("WITH ");

                        if (comma)
                            sb.Append(", ");

                        sb.Append("STATISTICS_NORECOMPUTE ");
                        comma = true;
                        started = true;
                    }

                    if (PadIndex == true)
                    {
                        if (!started)
                            sb.Append("WITH ");

                        if (comma)
                            sb.Append(", ");

                        sb.Append("PAD_INDEX ");
                        started = true;
                        comma = true;
                    }

                    // A FillFactor of zero or below leaves the option out.
                    if (FillFactor > 0)
                    {
                        if (!started)
                            sb.Append("WITH ");

                        if(comma)
                            sb.Append(", ");

                        sb.AppendFormat("FILLFACTOR = {0} ", FillFactor);
                        comma = true;
                        started = true;
                    }

                    sb.Append("\n");
                }
                else
                {
                    sb.AppendFormat("ALTER TABLE {0} ", _Table.GetQualifiedName(_Table.Name));
                    sb.AppendFormat("ADD CONSTRAINT [{0}] ", Name);

                    // PrimaryKey takes precedence, so UNIQUE is written only for non-primary
                    // constraints and never alongside PRIMARY KEY.
                    if (PrimaryKey)
                        sb.Append("PRIMARY KEY ");
                    else
                    {
                        if (Unique)
                            sb.Append("UNIQUE ");
                    }

                    if (Clustered)
                        sb.Append("CLUSTERED ");

                    sb.Append("(");

                    bool comma = false;

                    foreach (SqlKeyColumn keyColumn in KeyColumns)
                    {
                        if (comma)
                            sb.Append(", ");

                        sb.AppendFormat("[{0}]", keyColumn.Name);

                        if (keyColumn.Sort != SqlKeyColumn.SortOrder.Ascending)
                            sb.Append(" DESC");

                        comma = true;
                    }

                    sb.Append(") ");
                    sb.Append("\n");
                }

            }

            // This runs even when _Table is null, in which case AppendGo receives an empty string.
            return AppendGo(sb.ToString());
        }

        public override string ScriptDrop()
        {
            StringBuilder sb = new StringBuilder();

            if (_Table != null)
            {
                // Indexes are dropped by their table-qualified name, while every other key type is
                // dropped as a named table constraint.
                if (KeyType == SqlKeyType.Index)
                {
                    sb.Append("DROP INDEX ");
                    sb.AppendFormat("{0}.[{1}]\n", _Table.GetQualifiedName(_Table.Name), Name);
                }
                else
                {
                    sb.AppendFormat("ALTER TABLE {0} ", _Table.GetQualifiedName(_Table.Name));
                    sb.AppendFormat("DROP CONSTRAINT [{0}]\n", Name);
                }
            }

            return AppendGo(sb.ToString());
        }
    }
}
