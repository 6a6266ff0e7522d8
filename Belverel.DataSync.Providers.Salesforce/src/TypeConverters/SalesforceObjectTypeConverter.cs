/*
 * Supplies a PropertyGrid drop-down of object names while still allowing free text. When the grid
 * asks for values, it shows a wait cursor on the owning grid and gets a reader from the edited
 * instance. It then fetches names through a cache keyed by the reader's ConsumerKey and returns
 * them sorted.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Belverel.DataSync.Providers.Salesforce.TypeConverters
{
    class SalesforceObjectTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning false lets the user type a name that is not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        //Provides Drop Down
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            //get the grid control that owns this propery
            PropertyGrid gridControl = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as
                                       PropertyGrid;

            var get_objectnames = new List<string>();
            try
            {
                // The finally block restores the default cursor even when fetching throws.
                if (gridControl != null) gridControl.Cursor = Cursors.WaitCursor;

                dynamic reader = context.Instance;

                if (reader != null)
                {
                    if (reader is ConnectionProperties)
                    {
                        // ConnectionProperties is swapped for its reader, so ConsumerKey and
                        // GetObjectNames are called on the reader.
                        reader = reader.GetReader();
                    }

                    List<string> objectNames = Cache.GetCacheItem<List<string>>("Salesforce.SalesforceObjectTypeConverter." + (string)reader.ConsumerKey,
                        () => reader.GetObjectNames());

                    // Names are copied into a new list before sorting, so the cached list itself
                    // is not reordered.
                    foreach (var item in objectNames)
                    {
                        get_objectnames.Add(item);
                    }

                    get_objectnames.Sort();
                }
            }
            catch(ArgumentException)
            {

            }
            finally
            {
                if (gridControl != null)
                    gridControl.Cursor = Cursors.Default;
            }

            // The list is empty when the instance is null or an ArgumentException was caught.
            return new StandardValuesCollection(get_objectnames);
        }
    }
}
