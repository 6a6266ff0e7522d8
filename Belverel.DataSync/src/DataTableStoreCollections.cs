namespace Belverel.DataSync
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Diagnostics;

    /// <summary>
    /// Data Table Store Column Info.
    /// </summary>
    [DebuggerDisplay("ColumnName = {this.ColumnName}, DisplayName = {this.DisplayName}, DataType = {this.DataType.Name}")]
    public partial class DataTableStoreColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreColumn"/> class.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="dataType">Type of the data.</param>
        public DataTableStoreColumn(string displayName, string columnName, Type dataType)
        {
            this.DisplayName = displayName;
            this.ColumnName = columnName;
            this.DataType = dataType;
            // -1 means no length limit, the same as DataColumn.
            this.MaxLength = -1;
            // New columns accept null until told otherwise.
            this.AllowDBNull = true;
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public Type DataType { get; set; }

        /// <summary>
        /// Gets or sets the length of the maximum.
        /// </summary>
        /// <value>The length of the maximum.</value>
        public int MaxLength { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow null].
        /// </summary>
        /// <value><c>true</c> if [allow null]; otherwise, <c>false</c>.</value>
        public bool AllowDBNull { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DataTableStoreColumn"/> is unique.
        /// </summary>
        /// <value><c>true</c> if unique; otherwise, <c>false</c>.</value>
        public bool Unique { get; set; }
    }

    /// <summary>
    /// Data Table Store Column Info Collection
    /// </summary>
    public class DataTableStoreColumnCollection : List<DataTableStoreColumn>, IList<DataTableStoreColumn>
    {
        /// <summary>
        /// The dictionary
        /// </summary>
        private readonly IDictionary<string, int> _dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The _table
        /// </summary>
        private DataTableStore _table;
            
        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreColumnCollection"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        public DataTableStoreColumnCollection(DataTableStore table)
        {
            // The owning store is needed because each Add or Remove updates its view columns, key
            // mapping and file store.
            this._table = table;
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public DataTableStore Table
        {
            get
            {
                return this._table;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataTableStoreColumn"/> at the specified index.
        /// </summary>
        /// <value>The <see cref="DataTableStoreColumn"/>.</value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public new DataTableStoreColumn this[int index]
        {
            get
            {
                return base[index];
            }
        }

        /// <summary>
        /// Gets the <see cref="DataTableStoreColumn"/> with the specified column name.
        /// </summary>
        /// <value>The <see cref="DataTableStoreColumn"/>.</value>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public DataTableStoreColumn this[string columnName]
        {
            get
            {
                // An unknown name gives -1 and so an index error rather than null; GetColumn
                // returns null instead.
                return this[IndexOf(columnName)];
            }
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public int IndexOf(string columnName)
        {
            int index;

            // The lookup ignores case, so "Id" and "ID" are one column.
            if (!this._dictionary.TryGetValue(columnName, out index))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Indexes the of display name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public int IndexOfDisplayName(string columnName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Display names are not in the lookup, so this search is linear.
                if (this[i].DisplayName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Collections.Generic.List`1"/> contains the column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>
        /// <c>true</c> if the <see cref="T:System.Collections.Generic.List`1"/> contains the column; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string columnName)
        {
            return !(this.IndexOf(columnName) == -1);
        }

        /// <summary>
        /// Gets the column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public DataTableStoreColumn GetColumn(string columnName)
        {
            // Linear search that returns null for an unknown name, used by the loaders to skip
            // fields the store does not have.
            foreach (var c in this)
            {
                if (String.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the specified column name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public DataTableStoreColumn Add(string columnName, Type type)
        {
            return Add(columnName, columnName, type);
        }

        /// <summary>
        /// Adds the specified column name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="type">The type.</param>
        /// <param name="unique">if set to <c>true</c> [unique].</param>
        /// <returns></returns>
        public DataTableStoreColumn Add(string columnName, Type type, bool unique)
        {
            return Add(columnName, columnName, type, unique);
        }

        /// <summary>
        /// Adds the specified display name.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public DataTableStoreColumn Add(string displayName, string columnName, Type type)
        {
            return Add(new DataTableStoreColumn(displayName, columnName, type));
        }

        /// <summary>
        /// Adds the specified display name.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="type">The type.</param>
        /// <param name="unique">if set to <c>true</c> [unique].</param>
        /// <returns></returns>
        public DataTableStoreColumn Add(string displayName, string columnName, Type type, bool unique)
        {
            return Add(new DataTableStoreColumn(displayName, columnName, type) { Unique = unique });
        }

        /// <summary>
        /// Adds the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        public DataTableStoreColumn Add(DataTableStoreColumn column)
        {
            base.Add(column);
            column.Index = this.Count - 1;

            // A repeated name overwrites the lookup entry, so the name then points at the newer
            // column while both stay in the list.
            this._dictionary[column.ColumnName] = this.Count - 1;

            this.Table.ViewColumns.Add(column.ColumnName);

            // Resync Column Mappings
            this.Table.BuildMapping();

            // Sync the Schema with the File Store Data Types
            this.Table.FileStore.Columns.Clear();

            foreach (var item in this)
            {
                this.Table.FileStore.Columns.Add(item.DataType.ToStoreEngineColumn());
            }

            // Returns the column found by name, which for a repeated name is the one just added.
            return this[column.ColumnName];
        }

        /// <summary>
        /// Removes the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        public void Remove(String column)
        {
            // An unknown name gives -1, which RemoveAt rejects with an exception.
            this.RemoveAt(this.IndexOf(column));
        }

        /// <summary>
        /// Removes the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        public void Remove(DataTableStoreColumn column)
        {
            this.RemoveAt(base.IndexOf(column));
        }

        /// <summary>
        /// Removes the at.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            var columnName = base[index].ColumnName;

            base.RemoveAt(index);

            // Every later column shifts down by one, so the whole name lookup is rebuilt.
            this._dictionary.Clear();

            for (int i = 0; i < this.Count; i++)
            {
                this._dictionary[this[i].ColumnName] = i;
                this[i].Index = i;
            }

            // View columns, key columns and file store columns are brought in line with the list.
            if (this.Table.ViewColumns.Contains(columnName))
                this.Table.ViewColumns.Remove(columnName);

            foreach (var viewColumn in this.Table.ViewColumns)
            {
                if (viewColumn.Index > index)
                    viewColumn.Index--;
            }

            this.Table.BuildMapping();

            this.Table.FileStore.Columns.Clear();

            foreach (var item in this)
            {
                this.Table.FileStore.Columns.Add(item.DataType.ToStoreEngineColumn());
            }
        }
    }
}
