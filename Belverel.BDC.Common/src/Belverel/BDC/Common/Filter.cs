namespace Belverel.BDC.Common
{
    /// <summary>
    /// A filter descriptor of a method: its name, its type (one of FilterNameList) and its
    /// properties.
    /// </summary>
    public class Filter
    {
        private string _name;
        private string _type;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public PropertyList Properties = new PropertyList();

        public Filter()
        {
        }

        /// <summary>
        /// Returns a new list on each call. A filter is marked as used for disambiguation by
        /// default.
        /// </summary>
        public static PropertyList GetDefaultProperties()
        {
            PropertyList properties = new PropertyList();
            properties.Add(new Property("UsedForDisambiguation", typeof(bool).FullName, "true"));
            return properties;
        }
    }
}
