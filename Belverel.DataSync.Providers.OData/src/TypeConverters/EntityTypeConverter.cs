using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.OData.TypeConverters
{
    /// <summary>
    /// Drop-down of the entity sets the service's $metadata lists, asked from the object the grid shows
    /// (GetSchemaEntities()).
    /// </summary>
    class EntityTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var propertyGrid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;
            var values = new List<string>();

            try
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.WaitCursor;

                dynamic owner = context.Instance;
                if (owner != null)
                {
                    foreach (string name in owner.GetSchemaEntities())
                    {
                        values.Add(name);
                    }
                    values.Sort();
                }
            }
            catch (WebException)
            {
            }
            finally
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.Default;
            }

            return new StandardValuesCollection(values);
        }
    }
}
