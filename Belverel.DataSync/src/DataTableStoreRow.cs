namespace Belverel.DataSync
{
    using Belverel.DataSync.FileStore;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// DataTableStoreRow Class.
    /// </summary>
    [DebuggerDisplay("Columns = {this.ItemArray.Length}")]
    public partial class DataTableStoreRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreRow"/> class.
        /// </summary>
        /// <param name="table">The store engine.</param>
        public DataTableStoreRow(DataTableStore table)
        {
            // With no ItemArray the row reads its values from the file store on first access.
            this.Table = table;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreRow"/> class.
        /// </summary>
        /// <param name="table">The store engine.</param>
        /// <param name="capacity">The capacity.</param>
        public DataTableStoreRow(DataTableStore table, Int32 capacity)
        {
            this.Table = table;
            this.ItemArray = new object[capacity];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreRow" /> class.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="rowData">The row data.</param>
        public DataTableStoreRow(DataTableStore table, FileStoreEngineRecordResult rowData)
        {
            this.Table = table;
            // Uses the record's arrays directly, so changes to this row's values show in that
            // record object.
            this.ItemArray = rowData.Data;
            this.ItemIdentifierData = rowData.KeyData;
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public DataTableStore Table { get; private set; }

        /// <summary>
        /// Gets or sets the item array.
        /// </summary>
        /// <value>The item array.</value>
        public object[] ItemArray { get; set; }

        /// <summary>
        /// Gets or sets the item identifier data.
        /// </summary>
        /// <value>The item identifier data.</value>
        public object[] ItemIdentifierData { get; set; }

        /// <summary>
        /// Gets or sets the index of the row.
        /// </summary>
        /// <value>The index of the row.</value>
        public int RowIndex { get; set; }

        /// <summary>
        /// Gets the <see cref="System.Object" /> with the specified index.
        /// </summary>
        /// <value>The <see cref="System.Object" />.</value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public object this[int index]
        {
            get
            {
                EnsureLoaded();

                return this.ItemArray[index];
            }

            set
            {
                EnsureLoaded();

                // DBNull is stored as null, so null is the only missing-value marker inside the
                // store.
                this.ItemArray[index] = value == DBNull.Value ? null : this.ItemArray[index] = value;
            }
        }

        /// <summary>
        /// Gets or sets an associated value
        /// </summary>
        /// <value>The <see cref="System.Object" />.</value>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>System.Object.</returns>
        public object this[string columnName]
        {
            get
            {
                int index = this.Table.Columns.IndexOf(columnName);

                // Reading an unknown column gives null, but writing one throws because the index
                // is -1.
                if (index != -1)
                {
                    return this[index];
                }

                return null;
            }

            set
            {
                this[this.Table.Columns.IndexOf(columnName)] = value;
            }
        }

        /// <summary>
        /// Gets the identifier data for the given row.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetIdentifier<T>()
        {
            return this.GetIdentifier<T>(0);
        }

        /// <summary>
        /// Gets the identifier at the given index for the given row.
        /// </summary>
        /// <typeparam name="T">The Type of the Identifier</typeparam>
        /// <param name="index">The index of the identifier to fetch.</param>
        /// <returns>The Typed identifier tagged onto the row.</returns>
        public T GetIdentifier<T>(int index)
        {
            EnsureLoaded();

            // Row identifiers exist only when the store set identifier types and the row was added
            // with them.
            if (index >= 0 && index < this.ItemIdentifierData.Length)
            {
                return this.ItemIdentifierData[index].ConvertTo<T>();
            }
            else if (this.ItemIdentifierData.Length == 0)
            {
                throw new System.ArgumentOutOfRangeException("DataTableStoreRow.ItemIdentifierData.Length");
            }
            else
            {
                throw new System.ArgumentOutOfRangeException(string.Format("DataTableStoreRow.ItemIdentifierData[{0}]. Try setting 'AddIdentifierColumn' on the filestore to fix this.", index));
            }                       
        }    
        
        /// <summary>
        /// Copies this DataTableStoreRow.
        /// </summary>
        /// <returns></returns>
        public DataTableStoreRow Copy()
        {
            // Rereads the persisted record, so unsaved changes on this row are not copied.
            var rowData = this.Table.FileStore.FileRecords[this.RowIndex];

            return new DataTableStoreRow(this.Table, new FileStoreEngineRecordResult()
            {
                Data = rowData.Data,
                KeyData = rowData.KeyData
            });
        }

        /// <summary>
        /// Sets the column value.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        public void SetColumnValue(DataSchemaItem item, object value)
        {
            this[item.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, item.DataType);
        }

        /// <summary>
        /// Sets the column values.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="getValue">The get value.</param>
        public void SetColumnValues(DataTableStoreCallbackInfo info, Func<DataSchemaItem, string, object> getValue)
        {
            this.SetColumnValues(info.Mapping, info.IncludedColumns, getValue);
        }
          
        /// <summary>
        /// Sets the column values.
        /// </summary>
        /// <param name="mapping">The mapping.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="getValue">The get value.</param>
        public void SetColumnValues(DataSchemaMapping mapping, IEnumerable<DataSchemaItem> columns, Func<DataSchemaItem, string, object> getValue)
        {
            string destinationColumnName;

            foreach (var item in columns)
            {
                destinationColumnName = mapping.MapColumnToDestination(item);

                // Columns with no destination in the mapping are skipped and keep their default of
                // null.
                if (!string.IsNullOrEmpty(destinationColumnName))
                {
                    this.SetColumnValue(item, getValue(item, destinationColumnName));
                }
            }
        }

        /// <summary>
        /// Ensures the row has been loaded from the temp file, if it has not already been loaded.
        /// </summary>
        internal void EnsureLoaded()
        {
            // A null ItemArray means the row was made by index only; the first access loads both
            // values and identifiers from the file store.
            if (ItemArray == null)
            {
                FileStoreEngineRecordResult rowData = this.Table.FileStore.FileRecords[this.RowIndex];

                ItemArray = rowData.Data;
                ItemIdentifierData = rowData.KeyData;
            }
        }
    }
}
