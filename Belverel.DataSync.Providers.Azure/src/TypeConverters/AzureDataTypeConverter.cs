using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Azure.TypeConverters
{
    /// <summary>
    /// Drop-down of the .NET type names an Azure table property can hold (the types the writer stores).
    /// </summary>
    class AzureDataTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[]
            {
                typeof(string).FullName, typeof(byte[]).FullName, typeof(bool).FullName, typeof(DateTime).FullName,
                typeof(double).FullName, typeof(Guid).FullName, typeof(int).FullName, typeof(long).FullName
            });
        }
    }
}
