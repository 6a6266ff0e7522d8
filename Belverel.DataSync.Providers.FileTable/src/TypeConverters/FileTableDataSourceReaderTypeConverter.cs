/*
 * Filters the reader's properties for a property grid, so that only the options matching its
 * settings appear. With FileType Xml, CsvFileOptions and ExcelFileOptions are hidden while
 * XmlFileOptions stays. SharePointConfiguration appears only when ProviderType is SharePoint.
 */
using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.FileTable.Models;

namespace Belverel.DataSync.Providers.FileTable.TypeConverters
{
    internal class FileTableDataSourceReaderTypeConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var items = TypeDescriptor.GetProperties(value, attributes);

            // For any value that is not a FileTableDataSourceReader, all properties are returned
            // unfiltered.
            if(value is FileTableDataSourceReader hasValue)
            {
                // Remove options that aren't applicable.
                var FilteredItems = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor item in items)
                {
                    if (item.Name == "CsvFileOptions" && hasValue.FileType != FileType.Csv)
                        continue;
                    if (item.Name == "XmlFileOptions" && hasValue.FileType != FileType.Xml)
                        continue;
                    if (item.Name == "ExcelFileOptions" && hasValue.FileType != FileType.Excel)
                        continue;
                    if (item.Name == "SharePointConfiguration" && hasValue.ProviderType != ProviderType.SharePoint)
                        continue;
                    FilteredItems.Add(item);
                }
                return FilteredItems;
            }

            return items;
        }
    }
}
