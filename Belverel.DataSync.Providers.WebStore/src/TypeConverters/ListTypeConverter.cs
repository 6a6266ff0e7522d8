/*
 * Offers a sorted, non-exclusive drop-down of table names for a string property edited in a
 * PropertyGrid. The names come from the edited object's GetSchemaTables, fetched through Cache
 * under a key built from its Url. The grid shows a wait cursor during the lookup, and the finally
 * block always resets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Providers.WebStore;

namespace Belverel.DataSync.Providers.WebStore.TypeConverters
{
    class ListTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning false lets the user type a value that is not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Reflection reads an OwnerGrid property from the context; when it is absent, grid
            // stays null and the cursor is left unchanged.
            PropertyGrid grid = context.GetType().GetProperty("OwnerGrid", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(context, null) as PropertyGrid;
            List<string> list = new List<string>();
            // An ArgumentException is swallowed, so the list built up to that point is still
            // returned.
            try
            {
                if (grid != null)
                {
                    grid.Cursor = Cursors.WaitCursor;
                }
                // Dynamic binding requires the edited object to expose Url and GetSchemaTables; a
                // null object or an empty Url gives an empty list.
                dynamic reader = context.Instance;
                if (reader != null && !string.IsNullOrEmpty(reader.Url))
                {
                    var contents = Cache.GetCacheItem($"WebStoreDataSourceReader.ListTypeConverter.{(string) reader.Url}", () => reader.GetSchemaTables());

                    list.AddRange(contents);

                    list.Sort();
                }

            }
            catch (ArgumentException)
            {
            }
            finally
            {
                if (grid != null)
                {
                    grid.Cursor = Cursors.Default;
                }
            }
            return new StandardValuesCollection(list);
        }
    }
}
