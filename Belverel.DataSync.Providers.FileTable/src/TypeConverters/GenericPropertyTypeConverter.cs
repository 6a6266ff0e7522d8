/*
 * Makes an options object expandable in a property grid by exposing its properties without any
 * filtering.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.TypeConverters
{
    class GenericPropertyTypeConverter : TypeConverter
    {

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(value, attributes);
        }
    }
}
