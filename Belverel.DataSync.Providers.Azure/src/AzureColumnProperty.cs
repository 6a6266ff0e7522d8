/*
 * Holds one table column as a name and a data-type string, which the column editor edits and the
 * reader persists as a "Name;DataType" configuration value.
 */
using System.ComponentModel;
using Belverel.DataSync.Providers.Azure.TypeConverters;

namespace Belverel.DataSync.Providers.Azure
{
    public class AzureColumnProperty
    {
        [Description("Name of the Column"), Category("Property")]
        public string Name { get; set; }

        [Description("Data Type of the Column"), Category("Property"), TypeConverter(typeof(AzureDataTypeConverter))]
        public string DataType { get; set; }

        public AzureColumnProperty()
        {
        }

        /// <summary>
        /// Parses the configuration string through FromConfigValue and copies both fields, so the
        /// two constructors differ only in whether fields start unset.
        /// </summary>
        public AzureColumnProperty(string value)
        {
            AzureColumnProperty temp = FromConfigValue(value);
            Name = temp.Name;
            DataType = temp.DataType;
        }

        /// <summary>
        /// Splits on ';' and keeps only the first two parts. For example, "Age;System.Int32" gives
        /// Name "Age" and DataType "System.Int32", "Age" alone leaves DataType null, and any third
        /// part is ignored.
        /// </summary>
        public static AzureColumnProperty FromConfigValue(string value)
        {
            AzureColumnProperty p = new AzureColumnProperty();
            string[] test = value.Split(';');

            for (int i = 0; i < test.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        p.Name = test[i];
                        break;
                    case 1:
                        p.DataType = test[i];
                        break;
                }
            }

            return p;
        }
    }
}
