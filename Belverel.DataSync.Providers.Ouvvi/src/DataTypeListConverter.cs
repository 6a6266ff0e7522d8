/*
 * Turns a string property into a drop-down of the names from DataTypeList; because the values are
 * exclusive, the grid offers only those names rather than free text.
 */
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Ouvvi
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
