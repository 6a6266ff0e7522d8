/*
 * Plain data holder for one mapping step: which source it targets, an operator, and a data type
 * name, property name and value kept as strings. It has no logic of its own.
 */
namespace Belverel.DataSync
{
    public class MappingAction
    {
        private MappingTarget _scope;

        private MappingActionOperator _operator;

        private string _propertyType;

        private string _propertyName;

        private string _value;

        /// <summary>
        /// Leaves Target and Operation at their enums' zero values and every string null until set.
        /// </summary>
        public MappingAction()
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

        public MappingActionOperator Operation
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

        /// <summary>
        /// DataType and Value are free text, and nothing here checks that Value fits the named
        /// type.
        /// </summary>
        public string DataType
        {
            get
            {
                return _propertyType;
            }
            set
            {
                _propertyType = value;
            }
        }

        public string Property
        {
            get
            {
                return _propertyName;
            }
            set
            {
                _propertyName = value;
            }
        }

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
