/*
 * Gives the ProviderName property its list of suggestions, built from the rows of the ADO.NET
 * provider factory table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Belverel.DataSync.Providers.Ado.TypeConverters
{
    internal class DbProviderTypeConverter : StringConverter
    {
        public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override Boolean GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning false lets the user type a provider name that is not in the list.
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var list = new List<string>();

            foreach (DataRow row in AdoDbProviderFactory.GetFactoryClasses().Rows)
            {
                // A row with Name "X" and InvariantName "Y" becomes the entry "X (Y)".
                list.Add(String.Format("{0} ({1})", row["Name"].ToString(), row["InvariantName"].ToString()));
            }

            return new TypeConverter.StandardValuesCollection(list);
        }
    }
}
