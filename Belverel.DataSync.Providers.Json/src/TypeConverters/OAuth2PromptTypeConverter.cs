using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Json.TypeConverters
{
    internal class OAuth2PromptTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // False lets the user type any prompt value, so select_account is only a suggestion.
            return false;
        }

        /// <summary>
        /// The drop-down offers the single entry select_account.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new List<string> {
                "select_account"
            });
        }
    }
}
