using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.AmazonS3.TypeConverters
{
    /// <summary>
    /// Drop-down of the .NET type names a SimpleDB column can be read as.
    /// </summary>
    class AmazonDataTypeConverter : StringConverter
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
                typeof(string).FullName, typeof(bool).FullName, typeof(DateTime).FullName, typeof(decimal).FullName, typeof(double).FullName,
                typeof(Guid).FullName, typeof(int).FullName, typeof(long).FullName
            });
        }
    }
}
