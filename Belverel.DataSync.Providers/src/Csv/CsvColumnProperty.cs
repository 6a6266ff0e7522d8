using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Csv
{
    /// <summary>
    /// A column of the CSV file declared by hand, used when the names do not come from the header.
    /// </summary>
    public class CsvColumnProperty
    {
        [Description("Name of the Column")]
        [Category("Property")]
        public string Name { get; set; }

        [Description("Data Type of the Column")]
        [TypeConverter(typeof(DataTypeListConverter))]
        [Category("Property")]
        public string DataType { get; set; }

        [Description("The Column is part of the Key")]
        [Category("Property")]
        public bool IsKeyColumn { get; set; }

        public CsvColumnProperty()
        {
            DataType = typeof(string).FullName;
        }

        public CsvColumnProperty(string name) : this()
        {
            Name = name;
        }

        /// <summary>
        /// Parses "name;type;isKey"; missing parts keep their defaults.
        /// </summary>
        public static CsvColumnProperty FromConfigValue(string value)
        {
            var tokens = value.Split(';');
            var prop = new CsvColumnProperty(tokens[0]);

            if (tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]))
            {
                prop.DataType = tokens[1];
            }

            if (tokens.Length > 2 && bool.TryParse(tokens[2], out var isKey))
            {
                prop.IsKeyColumn = isKey;
            }

            return prop;
        }

        public string ToConfigValue()
        {
            return string.Format("{0};{1};{2}", Name, DataType, IsKeyColumn);
        }
    }

    public class CsvColumnPropertyEditor : CollectionEditor2
    {
        public CsvColumnPropertyEditor(Type type) : base(type) { }

        protected override object CreateInstance(Type itemType)
        {
            return new CsvColumnProperty(string.Empty);
        }

        protected override string GetDisplayText(object value)
        {
            var property = value as CsvColumnProperty;
            return property != null ? property.Name : base.GetDisplayText(value);
        }
    }
}
