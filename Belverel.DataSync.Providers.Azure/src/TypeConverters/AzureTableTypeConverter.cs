using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;

namespace Belverel.DataSync.Providers.Azure.TypeConverters
{
    /// <summary>
    /// Drop-down of the tables on the account, asked from the object the grid shows
    /// (GetTables(AccountName, AccessKey)); an object without GetTables gives an empty list.
    /// </summary>
    class AzureTableTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var propertyGrid = context.GetType().GetProperty("OwnerGrid",
                                                       BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var list = new List<string>();

            try
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.WaitCursor;

                dynamic self = context.Instance;

                if (self != null && !string.IsNullOrEmpty((string)self.AccountName))
                {
                    foreach (string name in self.GetTables(self.AccountName, self.AccessKey))
                    {
                        list.Add(name);
                    }
                    list.Sort();
                }
            }
            catch (RuntimeBinderException)
            {
            }
            finally
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.Default;
            }

            return new StandardValuesCollection(list);
        }
    }
}
