namespace Belverel.DataSync
{
    using Belverel.DataSync.FileStore;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;

    using static Resources;

    /// <summary>
    /// Data Store View Rows Collection
    /// </summary>
    [DebuggerDisplay("Rows = {this.Count}")]
    public class DataTableStoreRowCollection : IEnumerable<DataTableStoreRow>
    {
        private int _count;

        /// <summary>
        /// Volatile because the timer thread and callers both read this flag.
        /// </summary>
        private volatile bool _updatingRowCount;

        private Timer _timer;

        private readonly object _syncLock = new object();

        /// <summary>
        /// Starting the clock at creation means ContinueLoad is first checked once a second has
        /// passed since then.
        /// </summary>
        private int _totalTicks = Environment.TickCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreRowCollection"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        public DataTableStoreRowCollection(DataTableStore table)
        {
            this.Table = table;
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public DataTableStore Table { get; private set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return this._count;
            }
        }

        internal void StartCountUpdates()
        {
            if (!this._updatingRowCount)
            {
                if (this.Table.RowCountUpdate != null)
                {
                    // Reports the count every 250 ms on a thread-pool thread, so the callback must
                    // be safe to call from another thread.
                    this._timer = new Timer(this.OnUpdateRowCount, null, 250, 250);

                    this._updatingRowCount = true;
                }
            }
        }

        internal void StopCountUpdates()
        {
            // Turn off the timer, if we need to
            if (this._timer != null)
            {
                // Stopping the timer before disposing it stops any further ticks from being
                // scheduled.
                this._timer.Change(Timeout.Infinite, Timeout.Infinite);
                this._timer.Dispose();
                this._timer = null;
            }

            this._updatingRowCount = false;
        }

        /// <summary>
        /// Gets the <see cref="DataTableStoreRow" /> with the specified index.
        /// </summary>
        /// <value>The <see cref="DataTableStoreRow" />.</value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public DataTableStoreRow this[int index]
        {
            get
            {
                // Each access builds a new row object, so changes to it do not affect later reads
                // of the same index.
                var record = new DataTableStoreRow(this.Table) { RowIndex = index };

                record.EnsureLoaded();

                return record;
            }
        }

        /// <summary>
        /// Adds the specified row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="identifiers">The identifiers.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">The store engine expects zero identifiers.</exception>
        public int AddWithIdentifier(DataTableStoreRow row, params object[] identifiers)
        {
            // Identifiers given to a store with no identifier types are rejected so records keep
            // one shape.
            if (!this.Table.HasIdentifiers && identifiers.Length > 0)
            {
                throw new ArgumentException(DataTableStoreRowCollection_ExpectedZeroIdentifiers);
            }

            // An empty identifier array passes this method, but Add only checks for null, not for
            // the count set by AddIdentifierColumn.
            row.ItemIdentifierData = identifiers;

            return this.Add(row);
        }

        /// <summary>
        /// Adds from object.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public int AddFromObject(object o)
        {
            DataTableStoreColumn column;

            var rowData = this.Table.NewRow();

            // Properties are matched to columns by name, ignoring case; those with no column are
            // ignored.
            foreach (PropertyInfo property in o.GetType().GetProperties())
            {
                column = this.Table.Columns.GetColumn(property.Name);

                if (column != null)
                {
                    rowData[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(property.GetValue(o), column.DataType);
                }
            }
            
            return this.Add(rowData);
        }

        /// <summary>
        /// Adds from Object with the following Identifier data (which is a forward only method).
        /// </summary>
        /// <returns></returns>
        public int AddFromObjectWithIdentifier(object o, object[] identifiers)
        {
            DataTableStoreColumn column;

            var rowData = this.Table.NewRow();

            foreach (PropertyInfo property in o.GetType().GetProperties())
            {
                column = this.Table.Columns.GetColumn(property.Name);

                if (column != null)
                {
                    rowData[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(property.GetValue(o), column.DataType);
                }
            }

            return this.AddWithIdentifier(rowData, identifiers);
        }

        /// <summary>
        /// Adds the specified row.
        /// </summary>
        /// <param name="rowData">The row data.</param>
        /// <returns></returns>
        public int Add(IDictionary<string, object> rowData)
        {
            DataTableStoreColumn column;

            var row = this.Table.NewRow();

            foreach (var key in rowData.Keys)
            {
                column = this.Table.Columns.GetColumn(key);

                if (column != null)
                {
                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(rowData[key], column.DataType);
                }
            }

            return this.Add(row);
        }

        /// <summary>
        /// Adds the specified rowData Dictionary with a set of identifier columns which are forward only.
        /// </summary>
        /// <param name="rowData">The row data.</param>
        /// <param name="identifiers">The identifiers.</param>
        /// <returns></returns>
        public int AddWithIdentifier(IDictionary<string, object> rowData, params object[] identifiers)
        {
            DataTableStoreColumn column;

            var row = this.Table.NewRow();

            foreach (var key in rowData.Keys)
            {
                column = this.Table.Columns.GetColumn(key);

                if (column != null)
                {
                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(rowData[key], column.DataType);
                }
            }

            return this.AddWithIdentifier(row, identifiers);
        }

        /// <summary>
        /// Adds the specified row.
        /// </summary>
        /// <param name="rowData">The row data.</param>
        /// <returns></returns>
        public int Add(object[] rowData)
        {
            return this.Add(new DataTableStoreRow(this.Table) { ItemArray = rowData });
        }

        /// <summary>
        /// Adds the specified row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>
        /// -1 Adding the row was ABORTED because ContinueLoad returned false
        /// -2 Adding the row was SKIPPED because BeforeStoreCommit returned false
        /// -3 The row was stored with a DUPLICATE_KEY
        /// -or-
        /// The row.
        /// </returns>
        public int Add(DataTableStoreRow row)
        {
            // Identifier stores need identifiers on every row, so plain Add cannot be used for
            // them.
            if (this.Table.HasIdentifiers && row.ItemIdentifierData == null)
            {
                throw new ArgumentException(DataTableStoreRowCollection_BadIdentifierColumnLength);
            }

            // One lock covers the count, the persist and the key index so the row index matches
            // the record position in the file store.
            lock (this._syncLock)
            {
                // TickCount wraps about every 49.7 days; the difference still works because it
                // wraps the same way.
                var updateTimer = Environment.TickCount - this._totalTicks > 1000;

                if (updateTimer)
                {
                    this._totalTicks = Environment.TickCount;
                }

                // ContinueLoad is asked at most about once per second, not for every row, to keep
                // loading cheap.
                if (updateTimer && this.Table.ContinueLoad != null && !this.Table.ContinueLoad(this.Table.Rows.Count))
                {
                    return DataTableStore.ABORT; // ABORT
                }

                if (this.Table.BeforeStoreCommit != null && !this.Table.BeforeStoreCommit(row))
                {
                    return DataTableStore.SKIPPED; // SKIPPED
                }

                // The key is taken before the hook may change the row, after BeforeStoreCommit has
                // run.
                var key = this.Table.GetKey(row);

                this._count++;

                var rowIndex = this.Count - 1;

                // The record is written before the key check, so duplicate rows are stored too and
                // keep their row index.
                this.Table.FileStore.PersistRecord(row.ItemArray, row.ItemIdentifierData);

                row.RowIndex = rowIndex;

                if (!this.Table.OnStoreRowAdded(key, rowIndex))
                {
                    // RemoveAll drops the first row's key entry and marks it as a duplicate too,
                    // so no row with that key stays in KeyIndex.
                    if (this.Table.DuplicateKeyMode == DuplicateKeyMode.RemoveAll)
                    {
                        int orignalKey;

                        // For a third copy the key is already out of KeyIndex, so only the new row
                        // is added to DuplicateKeys.
                        if (this.Table.KeyIndex.TryGetValue(key, out orignalKey))
                        {
                            this.Table.DuplicateKeys[orignalKey] = key;

                            this.Table.KeyIndex.Remove(key);
                        }
                    }

                    // Every duplicate row is recorded by its own index, whatever the mode.
                    this.Table.DuplicateKeys[rowIndex] = key;

                    return DataTableStore.DUPLICATE_KEY;
                }

                return rowIndex;
            }
        }

        /// <summary>
        /// Adds a row to the DataTableStore using a DataTableStoreCallbackInfo, used extensively for loading data.
        /// </summary>
        /// <param name="info">The DataTableStoreCallbackInfo.</param>
        /// <param name="getValue">The Function that returns a value to be set by destination column name and the schema item.</param>
        /// <returns></returns>
        /// <remarks>The DataTableStore ensures that only DataTable columns are mapped into the row.</remarks>
        public int Add(DataTableStoreCallbackInfo info, Func<DataSchemaItem, string, object> getValue)
        {
            return this.Add(info.Mapping, info.IncludedColumns, getValue);
        }

        /// <summary>
        /// Adds the row via DataMap and DataSchemaItems, used extensively for loading data.
        /// </summary>
        /// <param name="mapping">The Data Schema Mapping.</param>
        /// <param name="columns">The DataSchemaItems, must be a subset of columns defined in <paramref name="mapping"/>.</param>
        /// <param name="getValue">The Function that returns a value to be set by destination column name and the schema item.</param>
        /// <returns></returns>
        /// <remarks>The DataTableStore ensures that only DataTable columns are mapped into the row.</remarks>
        public int Add(DataSchemaMapping mapping, IEnumerable<DataSchemaItem> columns, Func<DataSchemaItem, string, object> getValue)
        {
            DataTableStoreRow newRow = this.Table.NewRow();

            newRow.SetColumnValues(mapping, columns, getValue);

            // Goes through Add so the hooks, key checks and identifier check all apply.
            return this.Table.Rows.Add(newRow);
        }

        /// <summary>
        /// Adds a row to the DataTableStore using a DataTableStoreCallbackInfo, used extensively for loading data.
        /// </summary>
        /// <param name="info">The DataTableStoreCallbackInfo.</param>
        /// <param name="getValue">The Function that returns a value to be set by destination column name and the schema item.</param>
        /// <param name="identifiers">The identifiers.</param>
        /// <returns></returns>
        /// <remarks>The DataTableStore ensures that only DataTable columns are mapped into the row.</remarks>
        public int AddWithIdentifier(DataTableStoreCallbackInfo info, Func<DataSchemaItem, string, object> getValue, params object[] identifiers)
        {
            return this.AddWithIdentifier(info.Mapping, info.IncludedColumns, getValue, identifiers);
        }

        /// <summary>
        /// Adds the row via DataMap and DataSchemaItems, used extensively for loading data.
        /// </summary>
        /// <param name="mapping">The Data Schema Mapping.</param>
        /// <param name="columns">The DataSchemaItems, must be a subset of columns defined in <paramref name="mapping"/>.</param>
        /// <param name="getValue">The Function that returns a value to be set by destination column name and the schema item.</param>
        /// <param name="identifiers">The identifiers.</param>
        /// <returns></returns>
        /// <remarks>The DataTableStore ensures that only DataTable columns are mapped into the row.</remarks>
        public int AddWithIdentifier(DataSchemaMapping mapping, IEnumerable<DataSchemaItem> columns, Func<DataSchemaItem, string, object> getValue, params object[] identifiers)
        {
            DataTableStoreRow newRow = this.Table.NewRow();

            newRow.SetColumnValues(mapping, columns, getValue);

            return this.Table.Rows.AddWithIdentifier(newRow, identifiers);
        }

        #region IEnumerable<DataTableStoreRow> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<DataTableStoreRow> GetEnumerator()
        {
            // Each enumeration gets its own enumerator built on the store.
            return new DataTableStoreRowCollectionEnumerator(this.Table);
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new DataTableStoreRowCollectionEnumerator(this.Table);
        }

        #endregion

        #region IDisposable Support
        // To detect redundant calls
        private bool _isDisposed = false;
               
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    // Stopping first disposes the timer, so the check below finds it already null.
                    this.StopCountUpdates();

                    if (this._timer != null)
                    {
                        this._timer.Dispose();
                    }
                }

                this._timer = null;
                this.Table = null;

                this._isDisposed = true;
            }
        }
              
        #endregion
      
        /// <summary>
        /// Called when [update row count].
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnUpdateRowCount(object state)
        {
            // Runs on the timer thread and can race with Dispose, which clears Table.
            var table = this.Table;

            if (table != null && table.RowCountUpdate != null)
            {
                table.RowCountUpdate(this.Count);
            }
        }

        /// <summary>
        /// Releases resources being used by each instance.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
