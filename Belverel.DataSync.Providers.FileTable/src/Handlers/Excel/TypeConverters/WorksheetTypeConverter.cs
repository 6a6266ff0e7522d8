/*
 * Fills a dropdown with the worksheet names of the reader being edited in a PropertyGrid, reading
 * them from the locally cached file and sorting them alphabetically.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel.TypeConverters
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
            // The grid comes from a public OwnerGrid property found by reflection on the context's
            // runtime type; if there is none, grid is null and the list stays empty.
            PropertyGrid grid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var sheets = new List<string>();

            try
            {
                if (grid != null)
                {
                    grid.Cursor = Cursors.WaitCursor;

                    if (grid.SelectedObject is FileTableDataSourceReader reader)
                    {
                        // Worksheets are listed only when a cached copy exists; otherwise the
                        // dropdown is empty.
                        if (reader.FileExists && !String.IsNullOrEmpty(reader.CacheFile))
                        {
                            sheets.AddRange(ExcelFileHandler.GetWorksheets(reader.CacheFile));
                            sheets.Sort();
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            finally
            {
                // The cursor is restored even if reading fails, and an ArgumentException while
                // reading the workbook leaves the dropdown without worksheets.
                if (grid != null)
                {
                    grid.Cursor = Cursors.Default;
                }
            }

            return new StandardValuesCollection(sheets);
        }
    }
}
