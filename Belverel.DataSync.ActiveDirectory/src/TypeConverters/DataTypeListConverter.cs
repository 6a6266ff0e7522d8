using System.ComponentModel;

namespace Belverel.DataSync.ActiveDirectory.TypeConverters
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
    /// Offers the names of the value parsers (the keys of ConverterDictionary).
    /// </summary>
    class ValueConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new ConverterDictionary().Keys);
        }
    }

    /// <summary>
    /// Offers the names of the default attribute collections (Users, Contacts, Groups, Computers).
    /// </summary>
    class DefaultAttributeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DefaultAttributeInfo.GetDefaultAttributeNames);
        }
    }
}
