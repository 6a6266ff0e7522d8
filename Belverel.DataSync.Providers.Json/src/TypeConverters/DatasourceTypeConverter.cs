/*
 * Supplies a closed, sorted drop-down of datasource names by asking the edited object for its
 * engine and reading each datasource's Name. While the list is built, the owning PropertyGrid
 * shows a wait cursor. The finally block restores the default cursor even if the lookup throws.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

#endregion

namespace Belverel.DataSync.Providers.Json.TypeConverters
{
    internal class DatasourceTypeConverter : StringConverter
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
            // OwnerGrid is found by reflection. If the context has no such property, or the value
            // is not a PropertyGrid, ownerGrid is null and the cursor is left alone.
            var ownerGrid = context.GetType().GetProperty("OwnerGrid", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var values = new List<string>();
            try
            {
                if (ownerGrid != null)
                    ownerGrid.Cursor = Cursors.WaitCursor;

                // Dynamic dispatch requires the instance to expose GetEngine(bool) returning a
                // JsonConnector. A null instance yields an empty list.
                dynamic instance = context.Instance;
                if (instance != null)
                {
                    var engine = (JsonConnector)instance.GetEngine(false);
                    values.AddRange(engine.Datasources.Select(p => p.Name));
                    values.Sort();
                }
            }
            finally
            {
                if (ownerGrid != null)
                    ownerGrid.Cursor = Cursors.Default;
            }

            return new StandardValuesCollection(values);
        }
    }
}
