/*
 * Fills a property-grid drop-down with the sorted worksheet names of the workbook named by the
 * edited object's FileName. The choices are exclusive, and the list stays empty until a file name
 * is set.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections.Generic;

namespace Belverel.DataSync.Providers.OpenXML.TypeConverters
{
    class WorksheetTypeConverter : StringConverter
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
            // OwnerGrid is fetched by reflection only to show a wait cursor while the workbook is
            // read. If it is absent, that step is skipped.
            var propertyGrid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var arrayList = new List<string>();

            try
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.WaitCursor;

                dynamic self = context.Instance;

                if (self != null)
                {
                    // FileName is resolved dynamically at run time. A null or empty name skips
                    // opening any file and returns an empty list.
                    if (!string.IsNullOrEmpty(self.FileName))
                    {
                        // Copying into a typed string makes the GetWorksheets call bind statically
                        // instead of being dispatched dynamically.
                        string fileName = self.FileName;
                        // An ArgumentException raised while reading the workbook is swallowed
                        // below and leaves the list empty. Other exceptions propagate after the
                        // cursor is reset.
                        arrayList.AddRange(OpenXMLDataSourceReader.GetWorksheets(fileName));
                        arrayList.Sort();
                    }
                }
            }
            catch (ArgumentException)
            {

            }
            finally
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.Default;
            }

            // Because the values are exclusive, an empty collection leaves the grid with nothing
            // to pick.
            return new StandardValuesCollection(arrayList);
        }
    }
}
