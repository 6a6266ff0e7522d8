/*
 * Supplies the drop-down of source column names for ColumnName properties on objects that carry a
 * Reader. The list comes from the reader's GetSourceColumns and is cached under a key built from
 * the hash code of reader.Sources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.Analysis.TypeConverters
{
    internal class SourceColumnTypeConverter : StringConverter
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
            // OwnerGrid is read by reflection only to show a wait cursor; when it is absent, the
            // cursor steps are skipped.
            PropertyGrid propertyGrid = context.GetType().GetProperty("OwnerGrid", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            List<string> cols = new List<string>();
            try
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.WaitCursor;
                // The edited object is reached dynamically, so any type with a Reader property
                // works here.
                dynamic reader = ((dynamic)context.Instance).Reader;
                if (reader != null)
                {
                    // The cached list is copied into cols before sorting, so the cached list keeps
                    // its own order.
                    foreach (string col in Cache.GetCacheItem<List<string>>(string.Format("Belverel.DataSync.Providers.Analysis.TypeConverters.{0}", (int)reader.Sources.GetHashCode()), () => reader.GetSourceColumns()))
                    {
                        cols.Add(col);
                    }
                    cols.Sort();
                }
            }
            catch (ArgumentException)
            {
            }
            finally
            {
                // Restores the cursor whether the lookup succeeded or not.
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.Default;
            }

            return new StandardValuesCollection(cols);
        }
    }
}
