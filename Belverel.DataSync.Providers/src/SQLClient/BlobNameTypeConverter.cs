/*
 * Supplies a property grid drop-down whose only choices are "[NotSet]" plus the names of
 * string-typed columns in the edited object's default data schema. The edited object is reached
 * late-bound through dynamic, so it must offer a GetDefaultDataSchema(bool) method whose result
 * casts to DataSchema.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.SQLClient
{
    class BlobNameTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning true keeps the choice to the listed values instead of free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The owning grid is found by reflection on a public OwnerGrid property; if the
            // context has none, cursor changes are skipped.
            PropertyGrid propertyGrid = context.GetType().GetProperty("OwnerGrid", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;
            List<string> values = new List<string>();

            try
            {
                if (propertyGrid != null)
                {
                    // The wait cursor covers the schema load, which may be slow.
                    propertyGrid.Cursor = Cursors.WaitCursor;
                }

                dynamic owner = context.Instance;

                if (owner != null)
                {
                    var schema = (DataSchema)owner.GetDefaultDataSchema(true);
                    values.Add("[NotSet]");
                    values.AddRange(schema.Map.Where(p => p.DataType == typeof(string)).Select(p => p.ColumnName));
                    // Sorting puts "[NotSet]" among the column names by the default string order,
                    // not necessarily first.
                    values.Sort();
                }
            }
            catch (System.ArgumentException)
            {
            }
            finally
            {
                // Runs on every exit path, so the cursor is reset even when an exception other
                // than ArgumentException leaves the method.
                if (propertyGrid != null)
                {
                    propertyGrid.Cursor = Cursors.Default;
                }
            }

            return new StandardValuesCollection(values);
        }
    }
}
