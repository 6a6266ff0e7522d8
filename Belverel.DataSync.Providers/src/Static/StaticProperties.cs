/*
 * Holds the property-grid types for the static provider: name/value pairs, column definitions
 * parsed from a semicolon-separated config string, and a wrapper that exposes a
 * StaticDataSourceReader's column list. Edits made through the wrapper's grid read and write the
 * reader's own list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.Static
{
    public class ConfigProperty
    {
        [Description("Value of the property.")]
        [Category("Property")]
        public string Value { get; set; }

        [Description("Name of the property.")]
        [Category("Property")]
        public string Name { get; set; }

        public ConfigProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Leaves Name and Value null.
        /// </summary>
        public ConfigProperty() 
        {
        }
    }

    /// <summary>
    /// Wraps a reader so that a property grid edits the reader's columns directly.
    /// </summary>
    class ConnectionProperties
    {
        private readonly StaticDataSourceReader _reader;

        [Description("Data source Schema Columns")]
        [Category("Settings")]
        [Editor(typeof(StaticColumnPropertyEditor), typeof(UITypeEditor))]
        public List<StaticColumnProperty> Columns
        {
            // Get and set pass straight through to the reader, so the list shown in the grid is
            // the reader's list and no copy is kept here.
            get => _reader.Columns;
            set => _reader.Columns = value;
        }

        public ConnectionProperties(StaticDataSourceReader reader)
        {
            _reader = reader;
        }
    }

    public class StaticColumnProperty
    {
        [Description("Name of the Column")]
        [Category("Property")]
        public string Name { get; set; }

        [Description("Data Type of the Xml Element")]
        [TypeConverter(typeof(DataTypeListConverter))]
        [Category("Property")]
        public string DataType { set; get; }

        /// <summary>
        /// Splits on ';': token 0 becomes Name, token 1 becomes DataType, and later tokens are
        /// ignored. For example, "Amount;Decimal;x" gives Name "Amount" and DataType "Decimal",
        /// while "Amount" alone leaves DataType null. The value must not be null.
        /// </summary>
        public static StaticColumnProperty FromConfigValue(string value)
        {
            var prop = new StaticColumnProperty();
            var configTokens = value.Split(new[] { ';' });

            for (var i = 0; i < configTokens.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        prop.Name = configTokens[i];
                        break;
                    case 1:
                        prop.DataType = configTokens[i];
                        break;
                }
            }

            return prop;
        }
    }


}
