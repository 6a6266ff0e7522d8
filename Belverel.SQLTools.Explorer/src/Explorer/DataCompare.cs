using System;
using System.Collections.Generic;
using System.Data;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// One column value of a compared row.
    /// </summary>
    public class DataCompareColumnItem
    {
        public DataCompareColumnItem(string columnName, object columnValue, Type columnDataType, bool isKey)
        {
            ColumnName = columnName;
            ColumnValue = columnValue;
            ColumnDataType = columnDataType;
            IsKey = isKey;
        }

        public string ColumnName { get; private set; }
        public object ColumnValue { get; private set; }
        public Type ColumnDataType { get; private set; }
        public bool IsKey { get; private set; }
    }

    /// <summary>
    /// One row that differs. SourceRow holds the values to write (the source row, or for a row
    /// only the destination has, that row); Row holds the destination's current values.
    /// </summary>
    public class DataCompareItem
    {
        private readonly List<DataCompareColumnItem> _row = new List<DataCompareColumnItem>();
        private readonly List<DataCompareColumnItem> _sourceRow = new List<DataCompareColumnItem>();

        public List<DataCompareColumnItem> Row
        {
            get { return _row; }
        }

        public List<DataCompareColumnItem> SourceRow
        {
            get { return _sourceRow; }
        }
    }

    /// <summary>
    /// Compares the rows of a source table with the rows of a destination table, matched on the
    /// unique columns. Missing: rows only the source has (to insert); Added: rows only the
    /// destination has (to delete); Changed: matched rows whose other columns differ (to update).
    /// Ignored columns take no part in the comparison.
    /// </summary>
    public class DataCompare
    {
        private readonly SqlTable _sourceTable;
        private readonly List<DataCompareItem> _missing = new List<DataCompareItem>();
        private readonly List<DataCompareItem> _added = new List<DataCompareItem>();
        private readonly List<DataCompareItem> _changed = new List<DataCompareItem>();
        private readonly List<string> _timestampColumns = new List<string>();

        /// <summary>
        /// table is the destination table the change scripts are written for.
        /// </summary>
        public DataCompare(SqlTable table)
        {
            _sourceTable = table;
            foreach (SqlColumn c in table.Columns)
            {
                string type = c.DataTypeName.ToLowerInvariant();
                if (type == "timestamp" || type == "rowversion")
                    _timestampColumns.Add(c.Name);
            }
        }

        /// <summary>The table the changes apply to.</summary>
        public SqlTable SourceTable
        {
            get { return _sourceTable; }
        }

        public List<DataCompareItem> Missing { get { return _missing; } }
        public List<DataCompareItem> Added { get { return _added; } }
        public List<DataCompareItem> Changed { get { return _changed; } }

        /// <summary>Columns the server fills itself, which are never written.</summary>
        public List<string> TimestampColumns { get { return _timestampColumns; } }

        public bool HasChanges()
        {
            return _missing.Count + _added.Count + _changed.Count > 0;
        }

        public void Compare(DataTable source, DataTable destination, List<string> uniqueColumns, List<string> ignoreColumns)
        {
            _missing.Clear();
            _added.Clear();
            _changed.Clear();

            Dictionary<string, DataRow> destinationRows = new Dictionary<string, DataRow>();
            foreach (DataRow row in destination.Rows)
                destinationRows[RowKey(row, uniqueColumns)] = row;

            HashSet<string> matched = new HashSet<string>();
            foreach (DataRow row in source.Rows)
            {
                string key = RowKey(row, uniqueColumns);
                DataRow other;
                if (!destinationRows.TryGetValue(key, out other))
                {
                    _missing.Add(CreateItem(row, null, uniqueColumns));
                    continue;
                }
                matched.Add(key);
                if (!RowsEqual(row, other, uniqueColumns, ignoreColumns))
                    _changed.Add(CreateItem(row, other, uniqueColumns));
            }

            foreach (KeyValuePair<string, DataRow> pair in destinationRows)
            {
                if (!matched.Contains(pair.Key))
                    _added.Add(CreateItem(pair.Value, null, uniqueColumns));
            }
        }

        private static bool Contains(List<string> names, string name)
        {
            return names.Exists(delegate(string s) { return string.Compare(s, name, true) == 0; });
        }

        private static string RowKey(DataRow row, List<string> uniqueColumns)
        {
            List<string> parts = new List<string>();
            foreach (string column in uniqueColumns)
            {
                object value = row.Table.Columns.Contains(column) ? row[column] : DBNull.Value;
                parts.Add(value == DBNull.Value ? "\0NULL" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Join("\u0001", parts.ToArray());
        }

        private static bool RowsEqual(DataRow a, DataRow b, List<string> uniqueColumns, List<string> ignoreColumns)
        {
            foreach (DataColumn column in a.Table.Columns)
            {
                if (Contains(ignoreColumns, column.ColumnName) || Contains(uniqueColumns, column.ColumnName))
                    continue;
                if (!b.Table.Columns.Contains(column.ColumnName))
                    continue;
                if (!ValuesEqual(a[column], b[column.ColumnName]))
                    return false;
            }
            return true;
        }

        private static bool ValuesEqual(object a, object b)
        {
            if (a == DBNull.Value || b == DBNull.Value)
                return a == b;
            byte[] ba = a as byte[];
            byte[] bb = b as byte[];
            if (ba != null && bb != null)
            {
                if (ba.Length != bb.Length) return false;
                for (int i = 0; i < ba.Length; i++)
                    if (ba[i] != bb[i]) return false;
                return true;
            }
            return a.Equals(b) || Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture) == Convert.ToString(b, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static DataCompareItem CreateItem(DataRow sourceRow, DataRow destinationRow, List<string> uniqueColumns)
        {
            DataCompareItem item = new DataCompareItem();
            foreach (DataColumn column in sourceRow.Table.Columns)
                item.SourceRow.Add(new DataCompareColumnItem(column.ColumnName, sourceRow[column], column.DataType, Contains(uniqueColumns, column.ColumnName)));
            DataRow row = destinationRow ?? sourceRow;
            foreach (DataColumn column in row.Table.Columns)
                item.Row.Add(new DataCompareColumnItem(column.ColumnName, row[column], column.DataType, Contains(uniqueColumns, column.ColumnName)));
            return item;
        }
    }
}
