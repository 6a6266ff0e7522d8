/*
 * Describes how one directory attribute is exposed: its display name, attribute name, target type
 * name, length bounds and the name of its value parser. The settings round-trip through a
 * semicolon-separated string. ToConfigValue writes the six fields in a fixed order, and
 * FromConfigValue reads them back by position.
 */
using System.ComponentModel;
using Belverel.DataSync.ActiveDirectory.TypeConverters;

namespace Belverel.DataSync.ActiveDirectory
{
    public class AttributeInfo
    {
        public string DisplayName { get; set; }
        public string AttributeName { get; set; }

        [Description("Data Type of the Object")]
        [TypeConverter(typeof(DataTypeListConverter))]
        [Category("Property")]
        public string DataType { get; set; } = typeof(string).FullName;

        [Category("Property")]
        public int MinLength { get; set; }

        [Category("Property")]
        public int MaxLength { get; set; } = -1;

        /// <summary>
        /// Holds a key of ConverterDictionary, whose keys are parser class names; the default is
        /// "DefaultValueParser".
        /// </summary>
        [Description("Function to convert the AD Value")]
        [TypeConverter(typeof(ValueConverter))]
        [Category("Property")]
        public string ValueConverter { get; set; } = nameof(Parsers.DefaultValueParser);

        public override string ToString()
        {
            return DisplayName ?? "";
        }

        public string ToConfigValue()
        {
            // Example: "Mail;mail;System.String;DefaultValueParser;0;256". A null field is written
            // as empty. Fields must not contain a semicolon, because FromConfigValue splits on
            // every one.
            return $"{DisplayName};{AttributeName};{DataType};{ValueConverter};{MinLength};{MaxLength}";
        }

        public static AttributeInfo FromConfigValue(string value)
        {
            var info = new AttributeInfo();

            // Missing trailing fields keep their defaults and extra fields are ignored. A length
            // that isn't an integer leaves MinLength at 0 or MaxLength at -1. value must not be
            // null.
            var props = value.Split(';');
            for (var i = 0; i < props.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        info.DisplayName = props[0];
                        break;
                    case 1:
                        info.AttributeName = props[1];
                        break;
                    case 2:
                        info.DataType = props[2];
                        break;
                    case 3:
                        info.ValueConverter = props[3];
                        break;
                    case 4:
                        if (int.TryParse(props[4], out var minLength))
                        {
                            info.MinLength = minLength;
                        }
                        break;
                    case 5:
                        if (int.TryParse(props[5], out var maxLength))
                        {
                            info.MaxLength = maxLength;
                        }
                        break;
                }
            }

            return info;
        }
    }
}
