/*
 * Represents a SQL Server index or key constraint on one table, and produces its create script,
 * drop script and XML form. The table constructor first runs Parse. Parse builds the key columns
 * from the comma-separated keys text and sets the unique, primary key and clustered flags from the
 * description text. The constructor then stores a copy of the table's identity in _Table.
 * ScriptCreate and ScriptDrop read _Table and KeyType: an index key becomes CREATE INDEX or DROP
 * INDEX, and any other key type becomes an ALTER TABLE constraint statement.
 */
using System;
using System.Xml;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlIndex : SqlIndex
    {
        /// <summary>
        /// Holds the database, id, owner and name of the indexed table. Only the table constructor
        /// sets it and it is null otherwise, which makes ScriptCreate return an empty string and
        /// ScriptDrop pass an empty string to AppendGo.
        /// </summary>
        protected SqlOwnerObject _Table;

        /// <summary>
        /// Does not run Parse and does not set _Table.
        /// </summary>
        public MsSqlIndex(SqlDatabase database, SqlObjectCollection columns) : base(database, columns) { }

        public MsSqlIndex(SqlTable table, SqlObjectCollection columns, string name, string description, string keys) : base(table, columns, name, description, keys)
        {
            // Parse runs before _Table is set, and because it is virtual, a subclass override runs
            // here before that subclass's constructor body.
            Parse(columns, description, keys);
            // Built from the table's database, id, owner and name rather than keeping the table
            // object itself.
            _Table = new SqlOwnerObject(table.Database, table.Id, table.Owner, table.Name);
        }

        public override string Name
        {
            get
            {
                // With both flags set, every index reports the same fixed name, so scripts and XML
                // produced under these flags do not differ by index name; the setter still stores
                // the real name.
                if (Ignore_Key_Names && Creating_Compare_Script)
                {
                    return "INDEX_NAME";
                }

                return base.Name;
            }
            set { base.Name = value; }
        }

        public override void WriteXml(XmlWriter w)
        {
            w.WriteStartElement("SqlIndex");

            w.WriteAttributeString("db", Database.Id.ToString());
            w.WriteAttributeString("id", Id.ToString());
            w.WriteAttributeString("name", Name);
            // Booleans are written with bool.ToString, giving True or False.
            w.WriteAttributeString("unique", Unique.ToString());
            w.WriteAttributeString("clustered", Clustered.ToString());
            w.WriteAttributeString("primarykey", PrimaryKey.ToString());

            w.WriteStartElement("SqlKeyColumns");
            // Each key column writes its own content inside the SqlKeyColumns wrapper element.
            KeyColumns.WriteXml(w);
            w.WriteEndElement();

            w.WriteEndElement();
        }

        protected virtual void Parse(SqlObjectCollection columns, string description, string keys)
        {
            // Without a column list nothing is parsed, so KeyColumns and the unique, primary key
            // and clustered flags are left as they are.
            if (columns == null) { return; }

            // Each comma-separated entry, such as "LineNo(-)" from "OrderId, LineNo(-)", is
            // matched against the columns in collection order; an entry that matches no column
            // adds nothing.
            foreach (string s in keys.Split(char.Parse(",")))
            {
                foreach (SqlColumn c in columns)
                {
                    // The match is by prefix after trimming, and the break below keeps only the
                    // first column whose name starts the entry.
                    if (s.Trim().StartsWith(c.Name))
                    {
                        SqlKeyColumn m = new MsSqlKeyColumn();

                        // The new key column takes the table column's properties first, then its
                        // own sort order.
                        c.CopyTo(m);

                        // A trailing (-) marks descending order; otherwise Sort keeps the value a
                        // new key column starts with.
                        if (s.TrimEnd().EndsWith("(-)"))
                        {
                            m.Sort = SqlKeyColumn.SortOrder.DESC;
                        }

                        KeyColumns.Add(m);

                        break;
                    }
                }
            }

            // For example "clustered, unique, primary key located on PRIMARY" is lowercased and
            // split into clustered, unique and primary key located on primary, which sets Unique
            // and then PrimaryKey while Clustered stays true.
            var split = description.ToLower().Split(char.Parse(","));

            // Clustered is the default, and only a segment containing nonclustered clears it.
            Clustered = true;

            foreach (string s in split)
            {
                // The checks are exclusive per segment: a segment holding both unique and primary
                // key sets only Unique.
                if (s.IndexOf("unique") > -1)
                {
                    Unique = true;
                }

                else if (s.IndexOf("primary key") > -1)
                {
                    PrimaryKey = true;
                }

                else if (s.IndexOf("nonclustered") > -1)
                {
                    Clustered = false;
                }
            }            
        }        

        /// <summary>
        /// For example, a unique nonclustered index key on OrderId ascending and LineNo descending,
        /// with IgnoreDuplicateKey and FillFactor 80, gives CREATE UNIQUE NONCLUSTERED INDEX [name]
        /// ON table ([OrderId], [LineNo] DESC) WITH IGNORE_DUP_KEY , FILLFACTOR = 80, which is then
        /// passed through AppendGo.
        /// </summary>
        public override string ScriptCreate()
        {
            var sb = new System.Text.StringBuilder();

            if (_Table != null)
            {
                if (KeyType == SqlKeyType.IndexKey)
                {
                    sb.Append("CREATE ");

                    if (Unique)
                    {
                        sb.Append("UNIQUE ");
                    }

                    if (Clustered)
                    {
                        sb.Append("CLUSTERED ");
                    }

                    if (!Clustered)
                    {
                        sb.Append("NONCLUSTERED ");
                    }

                    // The index name is bracketed as given, while the table name comes from
                    // GetQualifiedName.
                    sb.AppendFormat("INDEX [{0}] ON {1} ", Name, _Table.GetQualifiedName(_Table.Name));

                    sb.Append("(");

                    // appendedComma becomes true once a column is written, so every later column
                    // is preceded by a comma.
                    bool appendedComma = false;

                    foreach (SqlKeyColumn k in KeyColumns)
                    {
                        if (appendedComma)
                        {
                            sb.Append(", ");
                        }

                        sb.AppendFormat("[{0}]", k.Name);

                        // In the index form only descending columns get a keyword; ascending order
                        // is left implicit.
                        if (k.Sort != SqlKeyColumn.SortOrder.ASC)
                        {
                            sb.Append(" DESC");
                        }

                        appendedComma = true;
                    }

                    sb.Append(") ");

                    // The column loop leaves appendedComma true, so it is reset here; without the
                    // reset, the first option could get a leading comma right after WITH.
                    appendedComma = false;

                    // Tracks whether WITH has been written, so it appears once before the first
                    // option and not at all when no option applies.
                    var appendedWithText = false;

                    if (IgnoreDuplicateKey)
                    {
                        if (!appendedWithText)
                        {
                            sb.Append("WITH ");
                        }

                        sb.Append("IGNORE_DUP_KEY ");

                        appendedComma = true;

                        appendedWithText = true;
                    }

                    // STATISTICS_NORECOMPUTE is written when AutoComputeStats is false, the
                    // inverse of the property.
                    if (!AutoComputeStats)
                    {
                        if (!appendedWithText)
                        {
                            sb.Append("WITH ");
                        }

                        if (appendedComma)
                        {
                            sb.Append(", ");
                        }

                        sb.Append("STATISTICS_NORECOMPUTE ");

                        appendedComma = true;

                        appendedWithText = true;
                    }

                    if (PadIndex)
                    {
                        if (!appendedWithText)
                        {
                            sb.Append("WITH ");
                        }

                        if (appendedComma)
                        {
                            sb.Append(", ");
                        }

                        sb.Append("PAD_INDEX ");

                        appendedWithText = true;

                        appendedComma = true;
                    }

                    // A fill factor of zero or less writes no FILLFACTOR option.
                    if (FillFactor > 0)
                    {
                        if (!appendedWithText)
                        {
                            sb.Append("WITH ");
                        }

                        if (appendedComma)
                        {
                            sb.Append(", ");
                        }

                        sb.AppendFormat("FILLFACTOR = {0} ", FillFactor);

                        appendedComma = true;

                        appendedWithText = true;
                    }

                    sb.Append("\n");
                }

                else
                {
                    // Any key type other than IndexKey is scripted as a table constraint.
                    sb.AppendFormat("ALTER TABLE {0} ", _Table.GetQualifiedName(_Table.Name));

                    sb.AppendFormat("ADD CONSTRAINT [{0}] ", Name);

                    // PrimaryKey wins over Unique when both are set, so only one of the two
                    // keywords is written.
                    if (PrimaryKey)
                    {
                        sb.Append("PRIMARY KEY ");
                    }

                    else if (Unique)
                    {
                        sb.Append("UNIQUE ");
                    }

                    if (Clustered)
                    {
                        sb.Append("CLUSTERED ");
                    }

                    if (!Clustered)
                    {
                        sb.Append("NONCLUSTERED ");
                    }

                    sb.Append("(");

                    bool appendedComma = false;

                    foreach (SqlKeyColumn k in KeyColumns)
                    {
                        if (appendedComma)
                        {
                            sb.Append(", ");
                        }

                        sb.AppendFormat("[{0}]", k.Name);

                        // Unlike the index form, each constraint column gets an explicit ASC or
                        // DESC, and any sort other than ASC becomes DESC.
                        if (k.Sort == SqlKeyColumn.SortOrder.ASC)
                        {
                            sb.Append(" ASC");
                        }

                        else
                        {
                            sb.Append(" DESC");
                        }

                        appendedComma = true;
                    }

                    sb.Append(") ");

                    sb.Append("\n");
                }

                return AppendGo(sb.ToString());
            }

            // Without a table there is no statement, and AppendGo is not called.
            return string.Empty;
        }

        public override string ScriptDrop()
        {
            var sb = new System.Text.StringBuilder();

            if (_Table != null)
            {
                // Mirrors ScriptCreate's choice by KeyType: DROP INDEX name ON table for an index
                // key, otherwise ALTER TABLE table DROP CONSTRAINT name.
                if (KeyType == SqlKeyType.IndexKey)
                {
                    sb.AppendFormat("DROP INDEX [{0}] ON {1}\n", Name, _Table.GetQualifiedName(_Table.Name));
                }

                else
                {
                    sb.AppendFormat("ALTER TABLE {0} ", _Table.GetQualifiedName(_Table.Name));

                    sb.AppendFormat("DROP CONSTRAINT [{0}]\n", Name);
                }
            }

            // Unlike ScriptCreate, this calls AppendGo even when _Table is null, passing an empty
            // string.
            return AppendGo(sb.ToString());
        }
    }
}
