/*
 * Plain holder that pairs a source column name with a table column name and the column's Type. It
 * has no logic or validation of its own.
 */
namespace Belverel.DataSync
{
    using System;

    public class DataSchemaMapColumnInfo
    {
        private string _SourceColumnName;
        private string _TableColumnName;
        private Type _DataType;

        /// <summary>
        /// Every property starts as null until it is assigned.
        /// </summary>
        public DataSchemaMapColumnInfo()
        {
        }

        public string SourceColumnName
        {
            get => 
                this._SourceColumnName;
            set => 
                this._SourceColumnName = value;
        }

        public string TableColumnName
        {
            get => 
                this._TableColumnName;
            set => 
                this._TableColumnName = value;
        }

        public Type DataType
        {
            get => 
                this._DataType;
            set => 
                this._DataType = value;
        }
    }
}
