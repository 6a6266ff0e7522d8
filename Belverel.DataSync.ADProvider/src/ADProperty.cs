/*
 * Describes one directory attribute to sync: its AD name, display name, data type as a full type
 * name, whether it is read-only, and whether FillDataRow parses its value. Instances come from the
 * constructors, from a semicolon-separated config string or from a property grid, which the
 * Description and Category attributes label.
 */
namespace Belverel.DataSync.ADProvider
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using ADProvider.TypeConverters;

    public class ADProperty
    {
        /// <summary>
        /// These field defaults give each instance a string type and parsing on until something
        /// changes them; the (adName, name, readOnly) constructor relies on them.
        /// </summary>
        private string _dataType = typeof(string).FullName;
        private bool _tryParseValue = true;

        [Description("Data Type of the Object")]
        [TypeConverter(typeof(DataTypeListConverter))]
        [Category("Property")]
        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        [Description("Name of the object in Active Directory.")]
        [Category("Property")]
        public string AdName { get; set; }

        [Description("Display Name of your property.")]
        [Category("Property")]
        public string Name { get; set; }

        [Description("Specify whether this property value can be updated.")]
        [Category("Property")]
        public bool ReadOnly { get; set; }

        [Description("Specify whether this property value is parsed to strip AD Specfic values.")]
        [Category("Property")]
        public bool TryParseValue
        {
            get { return _tryParseValue; }
            set { _tryParseValue = value; }
        }

        /// <summary>
        /// Runs the three-argument constructor first, then overrides the type and parsing; dataType
        /// must be non-null because its FullName is read.
        /// </summary>
        public ADProperty(string adName, string name, Type dataType, bool readOnly, bool tryParseValue)
            : this(adName, name, readOnly)
        {
            DataType = dataType.FullName;
            TryParseValue = tryParseValue;
        }

        public ADProperty(string adName, string name, Type dataType, bool readOnly)
            : this(adName, name, readOnly)
        {
            DataType = dataType.FullName;
        }

        /// <summary>
        /// With no readOnly argument, the property is read-only.
        /// </summary>
        public ADProperty(string adName, string name, Type dataType)
            : this(adName, name, true)
        {
            DataType = dataType.FullName;
        }

        public ADProperty(string adName, string name, bool readOnly)
        {
            AdName = adName;
            Name = name;
            ReadOnly = readOnly;
        }

        /// <summary>
        /// Builds from a config string. An empty name falls back to the AD name, and an empty type
        /// keeps the string default.
        /// </summary>
        public ADProperty(string adName)
        {
            var prop = FromConfigValue(adName);
            AdName = prop.AdName;
            Name = string.IsNullOrEmpty(prop.Name) ? prop.AdName : prop.Name; // Default to AD Name
            DataType = string.IsNullOrEmpty(prop.DataType) ? DataType : prop.DataType;
            ReadOnly = prop.ReadOnly;
            TryParseValue = prop.TryParseValue;
        }

        public ADProperty()
        {
            DataType = typeof(string).FullName;
            TryParseValue = true;
        }

        /// <summary>
        /// Parses adName;name;dataType;readOnly;tryParseValue. Missing trailing fields keep their
        /// defaults and fields past the fifth are ignored. Convert.ToBoolean accepts True or False
        /// in any case and throws FormatException on other text, so mail;Email;System.String;true
        /// sets ReadOnly and leaves TryParseValue true.
        /// </summary>
        public static ADProperty FromConfigValue(string value)
        {
            var item = new ADProperty();
            var values = value.Split(';');

            for (var i = 0; i < values.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        item.AdName = values[0];
                        break;
                    case 1:
                        item.Name = values[1];
                        break;
                    case 2:
                        item.DataType = values[2];
                        break;
                    case 3:
                        item.ReadOnly = Convert.ToBoolean(values[3]);
                        break;
                    case 4:
                        item.TryParseValue = Convert.ToBoolean(values[4]);
                        break;
                }
            }

            return item;
        }
    }
}
