using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Belverel.DataSync.Providers.Ado;

namespace Belverel.DataSync.Providers.UI.TypeConverters
{
    /// <summary>
    /// Lists the registered ADO.NET providers as "Name (InvariantName)"; the same converter as the
    /// ADO.NET provider's own, for the UI assembly.
    /// </summary>
    internal class DbProviderTypeConverter : StringConverter
    {
        public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override Boolean GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var list = new List<string>();

            foreach (DataRow row in AdoDbProviderFactory.GetFactoryClasses().Rows)
            {
                list.Add(String.Format("{0} ({1})", row["Name"].ToString(), row["InvariantName"].ToString()));
            }

            return new TypeConverter.StandardValuesCollection(list);
        }
    }
}
