namespace Belverel.DataSync
{
    /// <summary>
    /// A test on one data source: Operation decides how Property and Value are read, and for
    /// SchemaContains Value is a column name.
    /// </summary>
    public class MappingCondition
    {
        private MappingTarget _scope;

        private MappingOperator _operator;

        private string _property;

        private string _value;

        public MappingCondition()
        {
        }
        
        public MappingTarget Target
        {
            get
            {
                return _scope;
            }
            set
            {
                _scope = value;
            }
        }

        public MappingOperator Operation
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }

        public string Property
        {
            get
            {
                return _property;
            }
            set
            {
                _property = value;
            }
        }

        /// <summary>
        /// Kept as text and converted per operation, so it must parse as the property's type.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
