using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.XmlDataSet
{
    /// <summary>
    /// Applies the changes to the table of an XML DataSet file and writes it back with its
    /// schema, swapping the new file in through a temporary file.
    /// </summary>
    public class XmlDataSetSourceWriter : DataWriterProviderBase
    {
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (!(reader is XmlDataSetSourceReader xmlReader))
            {
                return;
            }

            var mapping = new DataSchemaMapping(SchemaMap, DataCompare);
            var readMapping = new DataSchemaMapping(SchemaMap, xmlReader.Side);
            var columnInfo = SchemaMap.ToColumnMappingInfo(readMapping);

            var deleteKeys = deleteItems == null ? new Dictionary<object, DataCompareItem>() : deleteItems.ToDictionary(k => k.Key);
            var updateKeys = updateItems == null ? new Dictionary<object, DataCompareItem>() : updateItems.ToDictionary(k => k.Key);

            var total = deleteKeys.Count + updateKeys.Count + (addItems?.Count ?? 0);
            var count = 0;

            using (var table = xmlReader.LoadTable())
            using (var keyStore = SchemaMap.GetDataTable())
            {
                foreach (var row in table.Rows.Cast<DataRow>().ToList())
                {
                    var keyRow = keyStore.NewRow();
                    foreach (var column in columnInfo)
                    {
                        if (table.Columns.Contains(column.SourceColumnName))
                        {
                            var value = row[column.SourceColumnName];
                            keyRow[column.TableColumnName] = value == DBNull.Value ? null : DataSchemaTypeConverter.ConvertTo(value, column.DataType);
                        }
                    }

                    var key = keyStore.GetKey(keyRow);

                    if (deleteKeys.TryGetValue(key, out var deleteItem))
                    {
                        row.Delete();
                        ClearSyncStatus(deleteItem);
                        status?.Progress(total, ++count);
                    }
                    else if (updateKeys.TryGetValue(key, out var updateItem))
                    {
                        SetValues(table, row, UpdateItemToDictionary(mapping, updateItem));
                        ClearSyncStatus(updateItem);
                        status?.Progress(total, ++count);
                    }
                }

                if (addItems != null)
                {
                    foreach (var item in addItems)
                    {
                        var row = table.NewRow();
                        SetValues(table, row, AddItemToDictionary(mapping, item));
                        table.Rows.Add(row);
                        ClearSyncStatus(item);
                        status?.Progress(total, ++count);
                    }
                }

                table.AcceptChanges();

                var tempFileName = xmlReader.FileName + ".tmp";
                try
                {
                    table.WriteXml(tempFileName, XmlWriteMode.WriteSchema);

                    if (File.Exists(xmlReader.FileName))
                    {
                        File.Delete(xmlReader.FileName);
                    }

                    File.Move(tempFileName, xmlReader.FileName);
                }
                finally
                {
                    File.Delete(tempFileName);
                }
            }
        }

        private static void SetValues(DataTable table, DataRow row, Dictionary<string, object> values)
        {
            foreach (var value in values)
            {
                var column = table.Columns[value.Key];
                if (column != null)
                {
                    row[column] = value.Value == null ? DBNull.Value : DataSchemaTypeConverter.ConvertTo(value.Value, column.DataType);
                }
            }
        }
    }
}
