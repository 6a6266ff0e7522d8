using System.ComponentModel;

namespace Belverel.DataSync.Providers.UI.TypeConverters
{
    /// <summary>
    /// The OAuth 2.0 grant types the connection settings offer.
    /// </summary>
    public class OAuthGrantTypeTypeConverter : StringConverter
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
            return new StandardValuesCollection(new[] { "authorization_code", "client_credentials" });
        }
    }
}
