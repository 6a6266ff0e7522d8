namespace Belverel.DataSync
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a View of the <see cref="DataTableStore"/> Columns
    /// </summary>
    public class DataTableStoreViewColumnCollection : List<DataTableStoreViewColumn>
    {
        /// <summary>
        /// Lookup ignores case, so "Name" and "NAME" share one slot; adding the second points the
        /// name at the newer position while both entries stay in the list.
        /// </summary>
        private readonly IDictionary<string, int> columnIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set once by the constructor and never changed afterwards.
        /// </summary>
        private DataTableStore table;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreViewColumnCollection"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        public DataTableStoreViewColumnCollection(DataTableStore table)
        {
            this.SetTable(table);
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public DataTableStore Table
        {
            get { return this.table; }
        }

        /// <summary>
        /// Sets the table.
        /// </summary>
        /// <param name="table">The table.</param>
        private void SetTable(DataTableStore table)
        {
            this.table = table;
        }

        /// <summary>
        /// Gets the <see cref="DataTableStoreViewColumn"/> at the specified index.
        /// </summary>
        /// <value>The index.</value>
        /// <param name="index">The index.</param>
        /// <returns>DataTableStoreViewColumn.</returns>
        public new DataTableStoreViewColumn this[int index]
        {
            // Hides the base indexer only to give it a getter; assignment by position is not
            // offered here, which keeps the name map from going stale through it.
            get { return ((List<DataTableStoreViewColumn>)this)[index]; }
        }

        /// <summary>
        /// Gets the <see cref="DataTableStoreViewColumn"/> with the specified column name.
        /// </summary>
        /// <value>The <see cref="DataTableStoreViewColumn"/>.</value>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The <see cref="DataTableStoreViewColumn"/>.</returns>
        public DataTableStoreViewColumn this[string columnName]
        {
            // An unknown name gives -1, so this throws ArgumentOutOfRangeException rather than
            // returning null.
            get { return this[this.IndexOf(columnName)]; }
        }

        /// <summary>
        /// Returns the sequence number of the first occurrence of a value in the <see cref="DataTableStoreViewColumnCollection"/>.
        /// </summary>
        /// <param name="columnName">The <see cref="DataTableStoreViewColumn"/> to find.</param>
        /// <returns>The number of the <see cref="DataTableStoreViewColumn"/> searched for. Returns -1 if the object is not in the <see cref="DataTableStoreViewColumnCollection"/>.</returns>
        public int IndexOf(string columnName)
        {
            int index;

            // A null columnName makes TryGetValue throw ArgumentNullException instead of returning
            // -1.
            if (!this.columnIndex.TryGetValue(columnName, out index))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Determines whether the specified named column is in the <see cref="DataTableStoreViewColumnCollection"/>.
        /// </summary>
        /// <param name="columnName">The <see cref="DataTableStoreViewColumn"/> to find.</param>
        /// <returns>
        ///   <c>true</c> if the specified column name contains column; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string columnName)
        {
            return !(this.IndexOf(columnName) == -1);
        }

        /// <summary>
        /// Adds the specified named column to the <see cref="DataTableStoreViewColumnCollection"/>.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>DataTableStoreViewColumn.</returns>
        public DataTableStoreViewColumn Add(string columnName)
        {
            // The column's Index defaults to its position in this view, for example 3 when three
            // columns are already held.
            return this.Add(new DataTableStoreViewColumn(columnName, this.Count));
        }

        /// <summary>
        /// Adds the specified named column to the <see cref="DataTableStoreViewColumnCollection"/>.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="index">The index.</param>
        /// <returns>DataTableStoreViewColumn.</returns>
        public DataTableStoreViewColumn Add(string columnName, int index)
        {
            return this.Add(new DataTableStoreViewColumn(columnName, index));
        }

        /// <summary>
        /// Adds the specified column to the <see cref="DataTableStoreViewColumnCollection"/>.
        /// </summary>
        /// <param name="column">the <see cref="DataTableStoreViewColumn"/> to add.</param>
        /// <returns>DataTableStoreViewColumn.</returns>
        public new DataTableStoreViewColumn Add(DataTableStoreViewColumn column)
        {
            base.Add(column);

            // Maps the name to the list position, which can differ from column.Index when the
            // index was passed in.
            this.columnIndex[column.ColumnName] = this.Count - 1;

            // Looked up by name, so with a case-insensitive duplicate this returns the newly added
            // entry.
            return this[column.ColumnName];
        }

        /// <summary>
        /// Removes the specified column.
        /// </summary>
        /// <param name="column">The named column.</param>
        public void Remove(string column)
        {
            // An unknown name passes -1 to RemoveAt, which throws.
            this.RemoveAt(this.IndexOf(column));
        }
        /// <summary>
        /// Removes the specified data table STR view column.
        /// </summary>
        /// <param name="column">The column.</param>
        public void Remove(DataTableStoreViewColumn column)
        {
            // Uses the inherited reference search, not the name map.
            this.RemoveAt(this.IndexOf(column));
        }
        /// <summary>
        /// Removes the <see cref="DataTableStoreViewColumn"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);

            // Every position after the removed one shifts down, so the whole name map is rebuilt;
            // for example removing position 1 of 4 moves the last name from 3 to 2.
            this.columnIndex.Clear();
            for (int i = 0; i < this.Count; i++)
            {
                this.columnIndex[this[i].ColumnName] = i;
            }
        }
    }

}
