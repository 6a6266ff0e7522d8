/*
 * Expands the reader in a property grid but drops the OAuth2, BasicAuth and AuthorizationHeader
 * rows whose value is null.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Json.TypeConverters
{
    internal class JsonDatasourceReaderTypeConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var propertyCollection = TypeDescriptor.GetProperties(value, attributes);

            var filteredPropertyCollection = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor descriptor in propertyCollection)
            {
                // A row is kept when its value is non-null or its name is none of the three
                // authentication names. For example, a null BasicAuth is removed, while a null
                // Datasource stays.
                if (descriptor.GetValue(value) != null || !(descriptor.Name == "OAuth2" || descriptor.Name == "BasicAuth" || descriptor.Name == "AuthorizationHeader"))
                    filteredPropertyCollection.Add(descriptor);
            }
            return filteredPropertyCollection;
        }
    }
}
