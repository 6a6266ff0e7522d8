using System.ComponentModel;

namespace Belverel.DataSync.Providers.OData.TypeConverters
{
    /// <summary>
    /// Drop-down of the writer classes the OData reader can hand out.
    /// </summary>
    class WriterTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { typeof(ODataDefaultDataSourceWriter).FullName });
        }
    }
}
