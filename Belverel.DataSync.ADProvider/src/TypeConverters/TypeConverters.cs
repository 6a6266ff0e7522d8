using System.ComponentModel;

namespace Belverel.DataSync.ADProvider.TypeConverters
{
    /// <summary>
    /// Restricts a text property to the names returned by DataTypeList.GetDataTypeList.
    /// </summary>
    class DataTypeListConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DataTypeList.GetDataTypeList());
        }
    }

    /// <summary>
    /// The directory object classes new items can be created as; other class names may be typed.
    /// </summary>
    class SchemaTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { "user", "contact", "group", "computer", "inetOrgPerson", "organizationalUnit" });
        }
    }
}
