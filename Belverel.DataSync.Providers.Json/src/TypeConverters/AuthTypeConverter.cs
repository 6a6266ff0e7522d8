/*
 * Lets a property grid expand an authentication object into child rows, returning that object's
 * own properties unfiltered.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Json.TypeConverters
{
    public class AuthTypeConverter : TypeConverter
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
