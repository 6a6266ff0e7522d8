namespace Belverel.DataSync
{
    /// <summary>
    /// Represents a Column in a View of the <see cref="DataTableStore"/>
    /// </summary>
    public class DataTableStoreViewColumn
    {
        /// <summary>
        /// Index is the column's position in the store's Columns list, not in this view; the
        /// serializer reads store.Columns[column.Index] with it.
        /// </summary>
        private string columnNameField;
        private int indexField;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreViewColumn"/> class.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="index">The index.</param>
        public DataTableStoreViewColumn(string columnName, int index)
        {
            this.ColumnName = columnName;
            this.Index = index;
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName
        {
            get
            {
                return this.columnNameField;
            }
            set
            {
                this.columnNameField = value;
            }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get
            {
                return this.indexField;
            }
            set
            {
                this.indexField = value;
            }
        }
    }
}
