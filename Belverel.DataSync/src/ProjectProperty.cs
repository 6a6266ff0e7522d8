/*
 * Holds one name/value string pair with no checks; the Description and Category attributes only
 * supply the label text and grouping a property grid shows for each field.
 */
using System.ComponentModel;

namespace Belverel.DataSync
{
    public class ProjectProperty
    {
        private string _name;
        private string _value;

        [Description("Name of the property.")]
        [Category("Property")]
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        [Description("Value of the property.")]
        [Category("Property")]
        public string Value
        {
            get => _value;
            set => _value = value;
        }
    }
}
