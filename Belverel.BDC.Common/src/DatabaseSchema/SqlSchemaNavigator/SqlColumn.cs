/*
 * Describes one database column as the schema providers report it: name, data type, nullability,
 * primary-key flag, and optional length, precision and scale.
 */
using System;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlColumn
    {
        private string _name;
        private SqlDataType _dataType;
        private bool _allowNull;
        private bool _primaryKey;
        /// <summary>
        /// Length, scale and precision are nullable so a value the provider did not report stays
        /// null instead of reading as zero.
        /// </summary>
        private Nullable<Int64> _dataTypeLength;
        private Nullable<Int32> _scale;
        private Nullable<Int32> _precision;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }

        public bool AllowNull
        {
            get { return _allowNull; }
            set { _allowNull = value; }
        }

        public SqlDataType DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public Nullable<Int64> DataTypeLength
        {
            get { return _dataTypeLength; }
            set { _dataTypeLength = value; }
        }

        public Nullable<Int32> Precision
        {
            get { return _precision; }
            set { _precision = value; }
        }

        public Nullable<Int32> Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }


        public override string ToString()
        {
            // Formats as the name followed by bracketed details: a non-nullable Int32 primary key
            // Id gives "Id [PK, System.Int32]", and a nullable String column Note gives "Note
            // [System.String, NULL]".
            return String.Format("{0} [{1}{2}{3}]", Name, PrimaryKey ? "PK, " : string.Empty, DataType.ClrType.FullName, AllowNull ? ", NULL" : string.Empty);
        }
    }

}
