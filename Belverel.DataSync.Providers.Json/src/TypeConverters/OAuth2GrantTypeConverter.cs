/*
 * Restricts a string property to three OAuth 2.0 grant types. Because the list is exclusive, the
 * grid accepts only client_credentials, authorization_code or password.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Json.TypeConverters
{
    internal class OAuth2GrantTypeConverter : StringConverter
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
            return new StandardValuesCollection(new List<string> {
                "client_credentials",
                "authorization_code",
                "password"
            });
        }
    }
}
