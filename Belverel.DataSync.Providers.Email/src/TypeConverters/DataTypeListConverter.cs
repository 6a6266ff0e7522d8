using System.ComponentModel;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.Email.TypeConverters
{
    /// <summary>
    /// The grid offers only a pick list of the names from DataTypeList, with no free text entry.
    /// </summary>
    internal class DataTypeListConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DataTypeList.GetDataTypeList());
        }
    }
}
