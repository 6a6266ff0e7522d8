namespace Belverel.DataSync
{
    using Belverel.DataSync.FileStore;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// DataTableView Class.
    /// </summary>
    [DebuggerDisplay("Rows = {this.Rows.Count}, Columns = {this.Columns.Count}")]
    public class DataTableStore : IDisposable
    {
        /// <summary>
        /// Returned by Rows.Add when ContinueLoad answers false; the row is neither persisted nor
        /// counted.
        /// </summary>
        public static readonly int ABORT = -1;

        /// <summary>
        /// Returned by Rows.Add when BeforeStoreCommit rejects the row; nothing is persisted for
        /// it.
        /// </summary>
        public static readonly int SKIPPED = -2;

        /// <summary>
        /// Returned by Rows.Add when the key already exists; unlike the other two codes, the row is
        /// still persisted and counted.
        /// </summary>
        public static readonly int DUPLICATE_KEY = -3;
        
        private Action<int> _rowCountUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStore"/> class.
        /// </summary>
        public DataTableStore()
        {
            this.IgnoreCase = true;
            this.EmptyStringAndNullAreEqual = false;
            this.DuplicateKeyMode = DuplicateKeyMode.IncludeFirst;

            this.FileStore = new FileStoreEngine();
            this.Columns = new DataTableStoreColumnCollection(this);
            this.ViewColumns = new DataTableStoreViewColumnCollection(this);
            this.Rows = new DataTableStoreRowCollection(this);
            this.KeyIndex = new Dictionary<object, int>();
            this.KeyColumns = new List<DataSchemaItem>();
            this.DuplicateKeys = new Dictionary<int, object>();
        }

        /// <summary>
        /// Gets or sets the file store.
        /// </summary>
        /// <value>The file store.</value>
        internal FileStoreEngine FileStore { get; set; }
        
        /// <summary>
        /// Gets the columns.
        /// </summary>
        /// <value>The columns.</value>
        public DataTableStoreColumnCollection Columns { get; private set; }

        /// <summary>
        /// Gets the view columns.
        /// </summary>
        public DataTableStoreViewColumnCollection ViewColumns { get; private set; }

        /// <summary>
        /// Gets the rows.
        /// </summary>
        public DataTableStoreRowCollection Rows { get; private set; }
        
        /// <summary>
        /// Gets the key index.
        /// </summary>
        /// <value>The key index.</value>
        public Dictionary<object, int> KeyIndex { get; private set; }

        /// <summary>
        /// Gets the key columns.
        /// </summary>
        public List<DataSchemaItem> KeyColumns { get; private set; }

        /// <summary>
        /// Gets the duplicate keys.
        /// </summary>
        public Dictionary<int, object> DuplicateKeys { get; private set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether [ignore case].
        /// </summary>
        /// <value><c>true</c> if [ignore case]; otherwise, <c>false</c>.</value>
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [empty string and null are equal].
        /// </summary>
        /// <value><c>true</c> if [empty string and null are equal]; otherwise, <c>false</c>.</value>
        public bool EmptyStringAndNullAreEqual { get; set; }

        /// <summary>
        /// Gets or sets the duplicate key mode.
        /// </summary>
        /// <value>The duplicate key mode.</value>
        public DuplicateKeyMode DuplicateKeyMode { get; set; }

        /// <summary>
        /// Gets or sets the pre store commit.
        /// </summary>
        /// <value>The pre store commit.</value>
        public Func<DataTableStoreRow, bool> BeforeStoreCommit { get; set; }
        
        /// <summary>
        /// Gets or sets the row count update.
        /// </summary>
        /// <value>The row count update.</value>
        public Action<int> RowCountUpdate
        {
            get
            {
                return _rowCountUpdate;
            }

            // Setting a callback starts the 250 ms count timer; setting null leaves a running
            // timer alone, and the timer then skips its call because the callback is null.
            set
            {
                _rowCountUpdate = value;

                // Rows is still null while the constructor runs and after Dispose, so the timer is
                // only started once the collection exists.
                if (_rowCountUpdate != null && Rows != null)
                {
                    // Start the Update Timer
                    this.Rows.StartCountUpdates();
                }
            }
        }

        /// <summary>
        /// Checked by Rows.Add at most about once per second with the current row count; returning
        /// false makes that Add return ABORT.
        /// </summary>
        public Func<int, bool> ContinueLoad { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has duplicates.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has duplicates; otherwise, <c>false</c>.
        /// </value>
        public bool HasDuplicates
        {
            get
            {
                return this.DuplicateKeys.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has identifiers.
        /// </summary>
        public bool HasIdentifiers { get; private set; }

        /// <summary>
        /// Copies this Instance.
        /// </summary>
        /// <returns></returns>
        public DataTableStore Copy()
        {
            // Only settings and columns are copied, so the new store has no rows or identifier
            // types and IgnoreCase is back to true.
            var newtable = new DataTableStore();

            newtable.EmptyStringAndNullAreEqual = this.EmptyStringAndNullAreEqual;
            newtable.DuplicateKeyMode = this.DuplicateKeyMode;

            // AddRange bypasses the collection's Add, so the new store's name lookup, view
            // columns, key mapping and file store columns are not built for these columns.
            newtable.Columns.AddRange(this.Columns);

            return newtable;
        }

        /// <summary>
        /// Called when [store engine indentifier column added].
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        public void AddIdentifierColumn(System.Type dataType)
        {
            // Only the first call counts; later calls are ignored even if they pass a different
            // type.
            if (!HasIdentifiers)
            {
                this.FileStore.RecordIdentifierTypes.Add(dataType.ToStoreEngineColumn());

                this.HasIdentifiers = true;
            }
        }

        /// <summary>
        /// Called when [store engine indentifier column added].
        /// </summary>
        /// <param name="dataTypes">The data types.</param>
        public void AddIdentifierColumn(params System.Type[] dataTypes)
        {
            // Only supports One Identifier Column
            if (!HasIdentifiers)
            {
                // All types passed here become identifier parts, so a row needs that many
                // identifiers.
                foreach (var d in dataTypes)
                {
                    this.FileStore.RecordIdentifierTypes.Add(d.ToStoreEngineColumn());
                }

                this.HasIdentifiers = true;
            }
        }

        /// <summary>
        /// Creates a new row instances.
        /// </summary>
        /// <returns></returns>
        public DataTableStoreRow NewRow()
        {
            return new DataTableStoreRow(this, this.Columns.Count);
        }

        public DataTableStoreRow NewRow(int columnsCount)
        {
            return new DataTableStoreRow(this, columnsCount);
        }

        /// <summary>
        /// Gets the DataTable Schema from the Store.
        /// </summary>
        /// <returns></returns>
        public DataTable AsDataTableSchema()
        {
            return AsDataTableSchema(true);
        }

        /// <summary>
        /// Gets the DataTable Schema from the Store.
        /// </summary>
        /// <param name="enableConstraints"></param>
        /// <returns></returns>
        public DataTable AsDataTableSchema(bool enableConstraints)
        {
            DataTable newTable = new DataTable("DataTableStore");

            DataTableStoreColumn column;

            foreach (DataTableStoreViewColumn c in this.ViewColumns)
            {
                column = this.Columns[c.ColumnName];

                var newColumn = new DataColumn(column.DisplayName, column.DataType);

                newColumn.AllowDBNull = column.AllowDBNull;

                // Unique columns become the primary key below; with constraints off no column is
                // marked, so the table has no primary key.
                newColumn.Unique = enableConstraints ? column.Unique : false;
                // DataColumn only accepts a MaxLength on string columns, so other types keep -1,
                // which means no limit.
                newColumn.MaxLength = column.DataType == typeof(string) ? column.MaxLength : -1;
                newColumn.ReadOnly = column.ReadOnly;
                newTable.Columns.Add(newColumn);
            }

            var primaryKeys = new List<DataColumn>();

            foreach (DataColumn newColumn in newTable.Columns)
            {
                if (newColumn.Unique)
                {
                    primaryKeys.Add(newColumn);
                    // Unique is cleared once the column is in the key list, because a composite
                    // primary key does not need each column to be unique.
                    newColumn.Unique = false;
                } 
            }

            newTable.PrimaryKey = primaryKeys.ToArray();

            return newTable;
        }

        /// <summary>
        /// Gets the DataTable from the store.
        /// </summary>
        /// <returns></returns>
        public DataTable AsDataTable()
        {
            return AsDataTable("DataTableStore");
        }

        /// <summary>
        /// Gets a Data Table from the Store
        /// </summary>
        /// <returns></returns>
        public DataTable AsDataTable(string tableName)
        {   
            // With duplicate keys a primary key would make Rows.Add throw, so constraints are
            // turned off whenever any duplicate was recorded.
            DataTable newTable = this.AsDataTableSchema(!this.HasDuplicates);

            newTable.TableName = tableName;

            foreach (DataTableStoreRow rowData in this.Rows)
            {
                DataRow newRow = newTable.NewRow();
                DataTableStoreColumn column;

                foreach (DataTableStoreViewColumn viewColumn in this.ViewColumns)
                {
                    column = this.Columns[viewColumn.ColumnName];
                    // A store value of null becomes DBNull, which is what DataRow expects for a
                    // missing value.
                    newRow[column.DisplayName] = DataSchemaTypeConverter.ConvertTo(rowData[column.ColumnName], column.DataType) ?? DBNull.Value;
                }

                newTable.Rows.Add(newRow);
            }

            return newTable;
        }

        public void WriteXml(String fileName)
        {
            WriteXml(fileName, true);
        }

        public void WriteXml(String fileName, bool includeSchema)
        {
            DataTableStoreXmlSerializer serializer = new DataTableStoreXmlSerializer(this);
            serializer.WriteXml(fileName, includeSchema);
        }

        public void WriteXml(Stream stream)
        {
            WriteXml(stream, true);
        }

        public void WriteXml(Stream stream, bool includeSchema)
        {
            DataTableStoreXmlSerializer serializer = new DataTableStoreXmlSerializer(this);
            serializer.WriteXml(stream, includeSchema);
        }

        /// <summary>
        /// Gets as key set.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <returns>DataTableKeySet.</returns>
        /// <exception cref="System.ArgumentException"><c>DataTableStore.KeyColumns</c> will be thrown if <paramref name="schema"/> contains zero <c>KeyColumns</c>.</exception>
        public DataTableKeySet AsKeySet(DataSchema schema)
        {
            // Both branches below read keys from the row data, so a store with no key columns has
            // no key set to give.
            if (this.KeyColumns.Count == 0)
            {
                throw new ArgumentException("DataTableStore contains no KeyColumns.");
            }

            int index;

            if (this.KeyColumns.Count == 1)
            {
                // The key column comes from the given schema, not from KeyColumns; both are
                // expected to name the same unique columns.
                var simpleKeySet = new DataTableKeySet
                {
                    KeyColumn = schema.GetUniqueColumns()[0],
                    KeyValues = new List<object>(this.Rows.Count)
                };

                // IndexOf gives -1 for a name the store lacks, so every row read would then fail.
                var keyIndex = this.Columns.IndexOf(simpleKeySet.KeyColumn.ColumnName);

                foreach (DataTableStoreRow newRow in this.Rows)
                {
                    simpleKeySet.KeyValues.Add(newRow[keyIndex]);
                }

                return simpleKeySet;
            }

            var compositeKeySet = new DataTableKeySet
            {
                CompositeKeyColumns = schema.GetUniqueColumns().ToArray(),
                CompositeKeyValues = new List<object[]>(this.Rows.Count)
            };

            // Column positions are looked up once here so each row is read by index rather than by
            // name.
            var indexMappings = compositeKeySet.CompositeKeyColumns.Select(this.GetColumnIndex).ToArray();

            foreach (DataTableStoreRow newRow in this.Rows)
            {
                var keyTupleValue = new object[compositeKeySet.CompositeKeyColumns.Length];

                for (index = 0; index < keyTupleValue.Length; index++)
                {                    
                    keyTupleValue[index] = newRow[indexMappings[index]];
                }

                compositeKeySet.CompositeKeyValues.Add(keyTupleValue);
            }
            
            return compositeKeySet;
        }

        public static DataTableStore FromDataTableSchema(DataTable table)
        {
            var newStore = new DataTableStore();

            foreach (DataColumn c in table.Columns)
            {
                newStore.Columns.Add(new DataTableStoreColumn(c.ColumnName, c.ColumnName, c.DataType)
                {
                    AllowDBNull = c.AllowDBNull,
                    ReadOnly = c.ReadOnly,
                    Unique = c.Unique,
                    MaxLength = c.MaxLength
                });
            }

            return newStore;
        }

        /// <summary>
        /// Gets the key by row index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public object GetKey(int index)
        {
            return GetKey(this.Rows[index]);
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <param name="r">A row.</param>
        /// <returns></returns>
        public object GetKey(DataTableStoreRow r)
        {
            return GetKey(r, this.KeyColumns);
        }

        /// <summary>
        /// Called when [store row added].
        /// </summary>
        /// <param name="index">The index.</param>
        internal void OnStoreRowAdded(int index)
        {
            OnStoreRowAdded(this.Rows[index], index);
        }

        /// <summary>
        /// Called when [store row added].
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="index">The index.</param>
        internal void OnStoreRowAdded(DataTableStoreRow row, int index)
        {
            var key = GetKey(row, this.KeyColumns);

            // The first row with a key owns the KeyIndex entry; later rows with the same key go to
            // DuplicateKeys under their own row index.
            if (!this.KeyIndex.ContainsKey(key))
            {
                this.KeyIndex.Add(key, index);
            }
            else
            {
                this.DuplicateKeys.Add(index, key);
            }
        }

        /// <summary>
        /// Returns false on a duplicate without recording it, leaving the caller to decide how
        /// DuplicateKeyMode handles it.
        /// </summary>
        internal bool OnStoreRowAdded(object key, int index)
        {
            if (!this.KeyIndex.ContainsKey(key))
            {
                this.KeyIndex.Add(key, index);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the mapping.
        /// </summary>
        internal void BuildMapping()
        {
            // Rebuilt from scratch so removed or re-flagged columns do not linger; key order
            // follows column order.
            this.KeyColumns = new List<DataSchemaItem>();

            // Build Map for Key Columns
            var keyColumns = this.Columns.Where(col => col.Unique);

            foreach (DataTableStoreColumn column in keyColumns)
            {
                this.KeyColumns.Add(new DataSchemaItem()
                {
                    ColumnName = column.ColumnName,                    
                    DataType = column.DataType,
                    AllowNull = column.AllowDBNull,
                    Unique = column.Unique,
                    Length = column.MaxLength
                });
            }
        }

        /// <summary>
        /// Gets the key value for the row for the list of DataSchemaItems.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="schema">The schema.</param>
        /// <returns></returns>
        internal object GetKey(DataTableStoreRow row, List<DataSchemaItem> schema)
        {
            // A single key column keeps its typed value, so for Int32 KeyIndex holds a boxed int
            // and not a string.
            if (schema.Count == 1)
            {
                return GetKey(row, schema[0]);
            }

            var rowKey = String.Empty;

            var appendSeperator = false;

            foreach (DataSchemaItem item in schema)
            {
                if (appendSeperator)
                {
                    // Parts are joined with ":::", so key "A" and "B" gives "A:::B"; a part that
                    // itself contains ":::" can match another pair of parts.
                    rowKey += ":::";
                }

                if (item.DataType == typeof(decimal))
                {
                    // Decimals are written with 20 fixed places so equal values with different
                    // scale give the same text; 1.5 and 1.50 both become "1.50000000000000000000".
                    rowKey += (String.Format("{0:f20}", row[item.ColumnName] ?? 0));
                }
                else if (item.DataType == typeof(byte[])) // Binary key parts.
                {
                    // A null byte array throws here, since the cast result is used at once.
                    rowKey += ((byte[])row[item.ColumnName]).ToArrayString();
                } 
                else
                {
                    rowKey += GetTrimmedValue(row[item.ColumnName]);
                }
                appendSeperator = true;
            }

            if (!this.IgnoreCase)
            {
                return rowKey;
            }

            // Upper-casing with the invariant culture makes "abc" and "ABC" the same key whatever
            // the thread culture is.
            return rowKey.ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the key value for the row for a DataSchemaItem.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        internal object GetKey(DataTableStoreRow row, DataSchemaItem item)
        {
            if (item.DataType == typeof(System.Int32))
            {
                // A missing Int32 key is stored as 0, so a null key and a real 0 collide.
                return row[item.ColumnName] ?? 0;
            }
            
            if (item.DataType == typeof(System.String))
            {
                if (!this.IgnoreCase)
                {
                    return GetTrimmedValue(row[item.ColumnName]);
                }

                return (GetTrimmedValue(row[item.ColumnName])).ToUpper(CultureInfo.InvariantCulture);
            }

            if (item.DataType == typeof(decimal))
            {
                // Returned as text, not a decimal, with the same 20-place format as composite
                // keys.
                return (String.Format("{0:f20}", row[item.ColumnName] ?? 0));
            }

            if (item.DataType == typeof(byte[]))
            {
                return ((byte[])row[item.ColumnName]).ToArrayString();
            }

            // Other types use ToString with no case folding, so IgnoreCase only affects strings
            // and composite keys.
            return GetTrimmedValue(row[item.ColumnName]); 
        }

        /// <summary>
        /// Gets the trimmed value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string GetTrimmedValue(object value)
        {
            // Null becomes the empty string, so a null string key and an empty string key are the
            // same key.
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        #region IDisposable Support

        bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                // Managed objects are only touched from Dispose(), never from the finalizer,
                // because they may already be gone then.
                if (disposing)
                {
                    if (this.Rows != null)
                    {
                        this.Rows.StopCountUpdates();

                        this.Rows.Dispose();
                    }

                    if (this.FileStore != null)
                    {
                        this.FileStore.Dispose();
                    }
                }

                // Collections and hooks are dropped in both paths so a disposed store keeps no
                // references to row data or callers.
                this.FileStore = null;
                this.Columns = null;
                this.ViewColumns = null;
                this.Rows = null;
                this.KeyIndex = null;
                this.KeyColumns = null;
                this.DuplicateKeys = null;

                // Clear Events & Hooks
                this.BeforeStoreCommit = null;
                this._rowCountUpdate = null;
                this.ContinueLoad = null;

                this.disposedValue = true;
            }
        }
        #endregion

        /// <summary>
        /// Convert a DataTableStore into a Dictionary
        /// </summary>
        /// <param name="keyColumn"></param>
        /// <returns></returns>
        public Dictionary<Object, DataTableStoreRow> ToDictionary(string keyColumn)
        {
            return ToDictionary<object>(keyColumn);
        }

        /// <summary>
        /// Convert a DataTableStore into a Dictionary
        /// </summary>
        /// <typeparam name="T">Cast the Key column to a specific type.</typeparam>
        /// <param name="keyColumn"></param>
        /// <returns></returns>
        public Dictionary<T, DataTableStoreRow> ToDictionary<T>(string keyColumn)
        {
            // Throws if two rows share a key value, and the cast throws if the column's values are
            // not of type T.
            return Rows.ToDictionary(k => (T) k[keyColumn]);
        }

        // override object.Finalize
        ~DataTableStore()
        {
            // Runs only when Dispose was never called; it drops references but does not close the
            // file store.
            Dispose(false);
        }

        /// <summary>
        /// Gets the index of the column.
        /// </summary>
        /// <param name="arg">The argument.</param>
        /// <returns></returns>
        int GetColumnIndex(DataSchemaItem arg)
        {
            return this.Columns.IndexOf(arg.ColumnName);
        }

        /// <summary>
        /// Dispose of the Resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose already ran, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
    }
}
