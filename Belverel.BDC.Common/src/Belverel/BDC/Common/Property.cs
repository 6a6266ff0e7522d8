namespace Belverel.BDC.Common
{
    /// <summary>
    /// Holds a name, type and value triple. The value is kept as a string, even for enum values
    /// such as the "Text" command type.
    /// </summary>
    public class Property
    {
        private string _name;
        private string _systemTypeName;
        private string _value;

        /// <summary>
        /// Gets or sets the name of the Property.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the name of the system type associated with the Property.
        /// </summary>
        /// <value>The name of the system type.</value>
        public string SystemTypeName
        {
            get { return _systemTypeName; }
            set { _systemTypeName = value; }
        }

        /// <summary>
        /// Gets or sets the value of the Property.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the Property class.
        /// </summary>
        public Property()
        {
        }

        /// <summary>
        /// typeName is expected to be a full CLR type name such as "System.String".
        /// </summary>
        public Property(string name, string typeName, string value)
        {
            Name = name;
            SystemTypeName = typeName;
            Value = value;
        }
    }
}
