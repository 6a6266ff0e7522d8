/*
 * Supplies the drop-down choices for a property-grid string property: "[NotSet]" plus the names of
 * the string-typed, non-dynamic columns in the edited object's default schema, sorted. The values
 * are exclusive, so only listed entries can be chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.OpenXML.TypeConverters
{
    class BlobTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // OwnerGrid is read by reflection because it is not on ITypeDescriptorContext. If it
            // is missing, the cursor changes are simply skipped.
            var propertyGrid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var arrayList = new List<string>();

            try
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.WaitCursor;

                // Binding is dynamic, so the edited object must expose GetDefaultDataSchema(bool)
                // at run time, and its result must cast to DataSchema.
                dynamic self = context.Instance;

                if (self != null)
                {
                    var schema = (DataSchema)self.GetDefaultDataSchema(true);
                    arrayList.Add("[NotSet]");  
                    arrayList.AddRange(schema.GetNonDynamicColumns().Where(p => p.DataType == typeof(string)).Select(p => p.ColumnName));
                    // The sort includes "[NotSet]", so the marker is ordered among the column
                    // names rather than pinned first.
                    arrayList.Sort();
                }

            }
            catch (ArgumentException)
            {

            }
            finally
            {
                // The cursor is restored even when an exception other than ArgumentException
                // propagates.
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.Default;
            }

            // After a swallowed ArgumentException, the list holds only what was added before it,
            // possibly nothing.
            return new StandardValuesCollection(arrayList);
        }
    }
}
