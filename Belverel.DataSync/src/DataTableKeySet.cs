/*
 * Holds the key of a table, either as one key column with its values or as composite key columns
 * with one value array per row. Both lists stay null until assigned.
 */
namespace Belverel.DataSync
{
    using System.Collections.Generic;

    public class DataTableKeySet
    {
        private DataSchemaItem _KeyColumn;
        private List<object> _KeyValues;
        private DataSchemaItem[] _CompositeKeyColumns;
        /// <summary>
        /// Each array is expected to follow the order of CompositeKeyColumns.
        /// </summary>
        private List<object[]> _CompositeKeyValues;

        public DataTableKeySet()
        {
        }

        public DataSchemaItem KeyColumn
        {
            get => 
                this._KeyColumn;
            set => 
                this._KeyColumn = value;
        }

        public List<object> KeyValues
        {
            get => 
                this._KeyValues;
            set => 
                this._KeyValues = value;
        }

        public DataSchemaItem[] CompositeKeyColumns
        {
            get => 
                this._CompositeKeyColumns;
            set => 
                this._CompositeKeyColumns = value;
        }

        public List<object[]> CompositeKeyValues
        {
            get => 
                this._CompositeKeyValues;
            set => 
                this._CompositeKeyValues = value;
        }

        /// <summary>
        /// True only when more than one composite column is set. A single-column composite array
        /// counts as not composite, and so does a null one.
        /// </summary>
        public bool IsCompositeKeySet =>
            ((this.CompositeKeyColumns != null) && (this.CompositeKeyColumns.Length > 1));
    }
}
