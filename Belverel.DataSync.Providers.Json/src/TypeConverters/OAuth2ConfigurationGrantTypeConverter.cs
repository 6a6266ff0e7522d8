/*
 * Expands an OAuth2 configuration and hides the properties that do not apply to its grant type.
 * The flags are tested in order: password, then client credentials, then authorization code. The
 * first true flag picks the filter. A value that is not a JsonAuthentication.JsonOAuth2, or has
 * none of the flags set, shows every property.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Json.TypeConverters
{
    internal class OAuth2ConfigurationGrantTypeConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var propertyCollection = TypeDescriptor.GetProperties(value, attributes);
            if (value is JsonAuthentication.JsonOAuth2 model)
            {
                // The password grant keeps Username and Password but drops the browser redirect
                // fields AuthoriseUrl, RedirectUrl and Prompt.
                if (model.IsPassword)
                {
                    var filteredPropertyCollection = new PropertyDescriptorCollection(null);
                    foreach (PropertyDescriptor descriptor in propertyCollection)
                    {
                        if (descriptor.Name == "AuthoriseUrl" || descriptor.Name == "RedirectUrl" || descriptor.Name == "Prompt")
                            continue;
                        filteredPropertyCollection.Add(descriptor);
                    }
                    return filteredPropertyCollection;
                }
                // Client credentials drop the same redirect fields and also the user's Username
                // and Password.
                if (model.IsClientCredentials)
                {
                    var filteredPropertyCollection = new PropertyDescriptorCollection(null);
                    foreach (PropertyDescriptor descriptor in propertyCollection)
                    {
                        if (descriptor.Name == "Username" || descriptor.Name == "Password" || descriptor.Name == "AuthoriseUrl" || descriptor.Name == "RedirectUrl" || descriptor.Name == "Prompt")
                            continue;
                        filteredPropertyCollection.Add(descriptor);
                    }
                    return filteredPropertyCollection;
                }
                // Authorization code keeps the redirect fields and drops only Username and
                // Password.
                if (model.IsAuthorizationCode)
                {
                    var filteredPropertyCollection = new PropertyDescriptorCollection(null);
                    foreach (PropertyDescriptor descriptor in propertyCollection)
                    {
                        if (descriptor.Name == "Username" || descriptor.Name == "Password")
                            continue;
                        filteredPropertyCollection.Add(descriptor);
                    }
                    return filteredPropertyCollection;
                }
            }
            return propertyCollection;
        }
    }
}
