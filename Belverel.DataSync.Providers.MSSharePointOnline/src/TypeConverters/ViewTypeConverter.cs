using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSSharePointOnline.TypeConverters
{
    /// <summary>
    /// Offers the site's views of the chosen list as dropdown suggestions while still allowing any typed string.
    /// </summary>
    class ViewTypeConverter : StringConverter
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
            PropertyGrid grid = context.GetType().GetProperty("OwnerGrid", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;
            List<string> list = new List<string>();
            try
            {
                if (grid != null)
                {
                    grid.Cursor = Cursors.WaitCursor;
                }

                // The reader itself, or the connection library view over it.
                if (context.Instance is SharePointDataSourceReader reader)
                {
                    list.AddRange(reader.GetViews(reader.ListName));
                }
                else if (context.Instance is SharePointDataSourceReaderWithRegistry view)
                {
                    list.AddRange(view.GetViews(view.ListName));
                }

                list.Sort();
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
