/*
 * Gives the property grid a drop-down of data type names from DataTypeList.GetDataTypeList.
 * Because the values are exclusive, the user can only pick from that list and cannot type free
 * text.
 */
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Rss
{
    class DataTypeListConverter : StringConverter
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
