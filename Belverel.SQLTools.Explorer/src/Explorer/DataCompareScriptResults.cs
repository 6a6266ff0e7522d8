/*
 * Turns the results of a table data comparison into a SQL change script written to a TextWriter.
 * ScriptChanges walks three row groups from the DataCompare: changed rows become UPDATEs, added
 * rows become DELETEs and missing rows become INSERTs. Each group is scripted only when the
 * caller's callback returns true for that list. The per-row scripting methods all render literals
 * through WriteValue. Every statement targets the qualified name of the source table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Belverel.SQLTools.Explorer
{
    public class DataCompareScriptResults
    {
        /// <summary>
        /// Called once per row group with that group's list; returning false skips scripting the
        /// whole group.
        /// </summary>
        public delegate bool ScriptObjectsDelegate(DataCompare dc, List<DataCompareItem> dci);

        private DataCompare _dataCompare;
        public DataCompare DataCompare
        {
            get { return _dataCompare; }
            set { _dataCompare = value; }
        }

        public DataCompareScriptResults(DataCompare dc)
        {
            DataCompare = dc;
        }

        /// <summary>
        /// The callback is invoked for all three groups even when a list is empty. A GO is written
        /// just before statement 1000, 2000 and so on, plus one after each non-empty group, so no
        /// batch holds more than 999 statements.
        /// </summary>
        public void ScriptChanges(TextWriter sw, ScriptObjectsDelegate callback)
        {
            int statementCount = 0;
            sw.WriteLine("--Table Changes for {0}", DataCompare.SourceTable.GetQualifiedName(DataCompare.SourceTable.Name));
            if (callback(DataCompare, DataCompare.Changed))
            {
                statementCount = 0;
                foreach (DataCompareItem di in DataCompare.Changed)
                {
                    statementCount++;
                    if (statementCount % 1000 == 0)
                    {
                        sw.Write("GO\r\n");
                    }
                    ScriptUpdate(sw, di);
                }
                if (DataCompare.Changed.Count > 0) sw.Write("GO\r\n");
            }

            // Rows in Added are scripted as DELETEs keyed on their SourceRow key columns.
            if (callback(DataCompare, DataCompare.Added))
            {
                statementCount = 0;
                foreach (DataCompareItem di in DataCompare.Added)
                {
                    statementCount++;
                    if (statementCount % 1000 == 0)
                    {
                        sw.Write("GO\r\n");
                    }
                    ScriptDelete(sw, di);
                }
                if (DataCompare.Added.Count > 0) sw.Write("GO\r\n");
            }

            if (callback(DataCompare, DataCompare.Missing))
            {
                if (DataCompare.Missing.Count > 0)
                {
                    // Explicit identity values in the INSERTs need IDENTITY_INSERT switched on for
                    // the table, and switched off again after the batch.
                    if (HasIdentity())
                    {
                        sw.Write("SET IDENTITY_INSERT {0} ON\r\nGO\r\n", DataCompare.SourceTable.GetQualifiedName(DataCompare.SourceTable.Name));
                    }

                    statementCount = 0;
                    foreach (DataCompareItem di in DataCompare.Missing)
                    {
                        statementCount++;
                        if (statementCount % 1000 == 0)
                        {
                            sw.Write("GO\r\n");
                        }
                        ScriptInsert(sw, di);
                    }
                    if (DataCompare.Missing.Count > 0) sw.Write("GO\r\n");

                    if (HasIdentity())
                    {
                        sw.Write("SET IDENTITY_INSERT {0} OFF\r\nGO\r\n", DataCompare.SourceTable.GetQualifiedName(DataCompare.SourceTable.Name));
                    }
                }
            }
        }

        /// <summary>
        /// The SET list takes its column names from item.Row, skipping key and timestamp columns,
        /// but reads each value from the SourceRow column of the same name. The WHERE clause
        /// matches on the key columns of SourceRow, joined with AND.
        /// </summary>
        public void ScriptUpdate(TextWriter sw, DataCompareItem item)
        {
            sw.Write("UPDATE {0} SET ", DataCompare.SourceTable.GetQualifiedName(DataCompare.SourceTable.Name));

            bool separatorNeeded = false;
            foreach (DataCompareColumnItem change in item.Row)
            {
                if (!change.IsKey && !DataCompare.TimestampColumns.Exists(delegate(string s) { return s == change.ColumnName; }))
                {
                    // The separator flag puts a comma between assignments only, so the first
                    // written column gets none.
                    if (separatorNeeded) sw.Write(", ");
                    sw.Write("[{0}] = ", change.ColumnName);
                    WriteValue(sw, item.SourceRow.Find(delegate(DataCompareColumnItem di) { return di.ColumnName == change.ColumnName; }));

                    separatorNeeded = true;
                }
            }
            sw.Write(" WHERE ");

            bool andNeeded = false;
            foreach (DataCompareColumnItem change in item.SourceRow)
            {
                if (change.IsKey)
                {
                    if (andNeeded) sw.Write(" AND ");
                    sw.Write("[{0}] = ", change.ColumnName);
                    WriteValue(sw, change);
                    andNeeded = true;
                }
            }
            sw.Write("\r\n");
        }

        /// <summary>
        /// The column list and the VALUES list come from two passes over SourceRow with the same
        /// timestamp filter, which keeps names and values in the same order and count.
        /// </summary>
        public void ScriptInsert(TextWriter sw, DataCompareItem item)
        {
            sw.Write("INSERT INTO {0} ", DataCompare.SourceTable.GetQualifiedName(DataCompare.SourceTable.Name));

            bool separatorNeeded = false;
            sw.Write('(');
            foreach (DataCompareColumnItem change in item.SourceRow)
            {
                if (!DataCompare.TimestampColumns.Exists(delegate(string s) { return s == change.ColumnName; }))
                {
                    if (separatorNeeded) sw.Write(", ");
                    sw.Write("[{0}]", change.ColumnName);
                    separatorNeeded = true;
                }
            }
            sw.Write(") VALUES (");
            separatorNeeded = false;
            foreach (DataCompareColumnItem change in item.SourceRow)
            {
                if (!DataCompare.TimestampColumns.Exists(delegate(string s) { return s == change.ColumnName; }))
                {
                    if (separatorNeeded) sw.Write(", ");
                    WriteValue(sw, change);
                    separatorNeeded = true;
                }
            }
            sw.Write(")\r\n");
        }

        /// <summary>
        /// Only SourceRow key columns form the WHERE clause, so a row with no key columns yields a
        /// bare " WHERE " with nothing after it.
        /// </summary>
        public void ScriptDelete(TextWriter sw, DataCompareItem item)
        {
            sw.Write("DELETE FROM {0}", DataCompare.SourceTable.GetQualifiedName(DataCompare.SourceTable.Name));
            sw.Write(" WHERE ");

            bool andNeeded = false;
            foreach (DataCompareColumnItem change in item.SourceRow)
            {
                if (change.IsKey)
                {
                    if (andNeeded) sw.Write(" AND ");
                    sw.Write("[{0}] = ", change.ColumnName);
                    WriteValue(sw, change);
                    andNeeded = true;
                }
            }
            sw.Write("\r\n");
        }

        /// <summary>
        /// A null or DBNull value becomes NULL. Otherwise the lower-cased .NET type name picks the
        /// literal format, and any unlisted type falls back to its invariant-culture string, so a
        /// decimal 1.5 is written as 1.5 rather than 1,5.
        /// </summary>
        public void WriteValue(TextWriter sw, DataCompareColumnItem item)
        {
            if (item.ColumnValue == null)
            {
                sw.Write("NULL");
            }
            else if (item.ColumnValue == DBNull.Value)
            {
                sw.Write("NULL");
            }
            else
            {
                switch (item.ColumnDataType.Name.ToLower())
                {
                    case "boolean":
                        // Convert.ToInt32 maps true to 1 and false to 0.
                        sw.Write(string.Format("{0}", Convert.ToInt32(item.ColumnValue)));
                        break;
                    case "byte[]":
                        // Each byte is written as two uppercase hex digits, e.g. {10, 255} gives
                        // 0x0AFF; an empty array gives just 0x.
                        sw.Write("0x");
                        byte[] b = (byte[])item.ColumnValue;
                        for (int i = 0; i < b.Length; i++)
                        {
                            byte x = b[i];
                            sw.Write("{0:X2}", x);
                        }
                        break;
                    case "guid":
                        sw.Write("'{0}'", Convert.ToString(item.ColumnValue));
                        break;
                    case "string":
                        // Single quotes are doubled first, then line breaks become CHAR
                        // concatenations. CRLF is replaced before LF so a CRLF pair is not split,
                        // e.g. it's + CRLF + ok becomes N'it''s' + CHAR(13) + CHAR(10) + 'ok'.
                        sw.Write("N'{0}'", Convert.ToString(item.ColumnValue).Replace("'", "''").Replace("\r\n", "' + CHAR(13) + CHAR(10) + '").Replace("\n", "' + CHAR(10) + '"));
                        break;
                    case "datetime":
                        // The invariant culture and a fixed pattern give a date literal with
                        // millisecond precision that does not depend on the machine's locale.
                        sw.Write(string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", item.ColumnValue));
                        break;
                    default:
                        sw.Write("{0}", Convert.ToString(item.ColumnValue, CultureInfo.InvariantCulture));
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true at the first source-table column marked Identity; each entry in Columns is
        /// cast to SqlColumn.
        /// </summary>
        private bool HasIdentity()
        {
            foreach (object o in DataCompare.SourceTable.Columns)
            {
                if (((Belverel.SQLTools.Common.SqlColumn)o).Identity)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
