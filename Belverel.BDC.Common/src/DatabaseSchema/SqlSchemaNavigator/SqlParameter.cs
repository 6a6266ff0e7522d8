/*
 * Describes one stored-procedure parameter: its name, data type, nullability and a numeric
 * parameter type that the schema provider fills in from the schema row.
 */
namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlParameter
    {
        string _name;
        SqlDataType _dataType;
        bool _allowNull;
        int _parameterType;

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

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int ParameterType
        {
            get
            {
                return _parameterType;
            }
            set { _parameterType = value; }
        }

        public override string ToString()
        {
            // Renders e.g. "@id [System.Int32, NULL]"; the ", NULL" suffix appears only when
            // AllowNull is true, and DataType must be set for this not to throw.
            return string.Format("{0} [{1}{2}]", Name, DataType.ClrType.FullName, AllowNull == true ? ", NULL" : string.Empty);
        }
    }
}
