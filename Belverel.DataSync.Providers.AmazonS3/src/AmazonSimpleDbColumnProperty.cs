/*
 * Holds one SimpleDB column's name and data type name, and converts to and from a config string of
 * the form name;type, which the reader writes as a Column parameter and parses back.
 */
namespace Belverel.DataSync.Providers.AmazonS3
{
    using Belverel.DataSync.Providers.AmazonS3.TypeConverters;
    using System.ComponentModel;

    public class AmazonSimpleDbColumnProperty
    {
        /// <summary>
        /// The Name of the Column in SimpleDB
        /// </summary>
        [Category("Property")]
        [Description("Name of the Column")]
        public string Name { get; set; }

        /// <summary>
        /// The Data Type of the Column
        /// </summary>
        [Category("Property")]
        [Description("Data Type of the Column")]
        [TypeConverter(typeof(AmazonDataTypeConverter))]
        public string DataType { get; set; }

        public AmazonSimpleDbColumnProperty()
        { }

        public AmazonSimpleDbColumnProperty(string value)
        {
            var item = FromConfigValue(value);
            Name = item.Name;
            DataType = item.DataType;
        }

        /// <summary>
        /// Splits on ';'. Part 0 becomes Name, part 1 becomes DataType, and any further parts are
        /// ignored. For example, "Price;System.Decimal" gives Name "Price" and DataType
        /// "System.Decimal", while "Price" alone leaves DataType null.
        /// </summary>
        public static AmazonSimpleDbColumnProperty FromConfigValue(string value)
        {
            var dbcolProperty = new AmazonSimpleDbColumnProperty();

            var values = value.Split(';');
            for (var i = 0; i < values.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        dbcolProperty.Name = values[i];
                        continue;
                    case 1:
                        dbcolProperty.DataType = values[i];
                        break;
                }
            }
            return dbcolProperty;
        }
    }
}
