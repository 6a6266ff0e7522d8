/*
 * Mutable value type holding a column name, two column positions, a compare mode and a validity
 * flag; it stores them without checking any of them.
 */
namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// As a struct it is copied on assignment, so setting a property on a copy leaves the original
    /// untouched; default gives a null name, zero indexes and false.
    /// </summary>
    public struct DataCompareIndex
    {
        private string _columnName;
        private int _columnIndexA;
        private int _columnIndexB;
        private DataSchemaCompareMode _mode;
        private bool _isValidForCompare;

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public int ColumnIndexA
        {
            get { return _columnIndexA; }
            set { _columnIndexA = value; }
        }

        public int ColumnIndexB
        {
            get { return _columnIndexB; }
            set { _columnIndexB = value; }
        }

        public DataSchemaCompareMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public bool IsValidForCompare
        {
            get { return _isValidForCompare; }
            set { _isValidForCompare = value; }
        }
    }
}
