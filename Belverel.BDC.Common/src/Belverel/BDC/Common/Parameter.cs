namespace Belverel.BDC.Common
{
    /// <summary>
    /// An input parameter of a method: its name and CLR type name, the identifier (and entity)
    /// it carries, the filter it is bound to and an optional default value.
    /// </summary>
    public class Parameter
    {
        private string _name;
        private string _systemTypeName;
        private string _identifierName;
        private string _identifierEntityName;
        private string _associatedFilter;
        private string _defaultValue;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string SystemTypeName
        {
            get { return _systemTypeName; }
            set { _systemTypeName = value; }
        }

        public string IdentifierName
        {
            get { return _identifierName; }
            set { _identifierName = value; }
        }

        public string IdentifierEntityName
        {
            get { return _identifierEntityName; }
            set { _identifierEntityName = value; }
        }

        public string AssociatedFilter
        {
            get { return _associatedFilter; }
            set { _associatedFilter = value; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public Parameter()
        {
        }

        public Parameter(string name, string typeName)
        {
            Name = name;
            SystemTypeName = typeName;
        }
    }
}
