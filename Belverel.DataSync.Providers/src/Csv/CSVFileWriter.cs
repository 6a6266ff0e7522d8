using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Csv
{
    /// <summary>
    /// Writes a CSV file by rebuilding it into a temporary file and swapping that in: existing
    /// records are copied (deleted ones skipped, updated ones changed), then added records go at
    /// the end. Fields of columns that are not mapped are kept as they are.
    /// </summary>
    public class CSVFileWriter : DataWriterProviderBase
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
            if (!(reader is CSVFileReader csvReader))
            {
                return;
            }

            var file = csvReader.FileName;
            var seperator = GenericSingleton<CSVFileSeperator>.Current.Get(csvReader.CsvSeperator);
            var mapping = new DataSchemaMapping(SchemaMap, DataCompare);
            var readMapping = new DataSchemaMapping(SchemaMap, csvReader.Side);
            var columnInfo = SchemaMap.ToColumnMappingInfo(readMapping);
            var fileExists = File.Exists(file);

            // A new file takes the mapped column names in map order.
            var fileColumns = fileExists ? csvReader.GetFileColumnNames() : columnInfo.Select(c => c.SourceColumnName).ToArray();
            var ordinals = columnInfo.Select(c => Array.FindIndex(fileColumns, n => string.Equals(n, c.SourceColumnName, StringComparison.OrdinalIgnoreCase))).ToArray();

            var deleteKeys = deleteItems == null ? new Dictionary<object, DataCompareItem>() : deleteItems.ToDictionary(k => k.Key);
            var updateKeys = updateItems == null ? new Dictionary<object, DataCompareItem>() : updateItems.ToDictionary(k => k.Key);

            var total = deleteKeys.Count + updateKeys.Count + (addItems?.Count ?? 0);
            var count = 0;

            var tempFileName = file + ".tmp";
            var completed = false;

            try
            {
                using (var keyStore = SchemaMap.GetDataTable())
                using (var fs = File.Open(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var sw = new StreamWriter(fs, CSVFileReader.GetTextEncoding(csvReader.TextEncoding)))
                {
                    if (csvReader.HeaderRowContainsColumnNames)
                    {
                        WriteRecord(sw, fileColumns, seperator, csvReader.EnableQuotedStrings, null);
                    }

                    if (fileExists)
                    {
                        using (var r = csvReader.OpenReader())
                        {
                            if (csvReader.HeaderRowContainsColumnNames)
                            {
                                r.GetCSVLine();
                            }

                            string[] values;
                            while ((values = r.GetCSVLine()) != null)
                            {
                                if (values.Length == 1 && string.IsNullOrEmpty(values[0]) && fileColumns.Length > 1)
                                {
                                    continue;
                                }

                                var row = keyStore.NewRow();
                                for (var i = 0; i < ordinals.Length; i++)
                                {
                                    if (ordinals[i] >= 0 && values.Length > ordinals[i])
                                    {
                                        row[columnInfo[i].TableColumnName] = DataSchemaTypeConverter.ConvertTo(values[ordinals[i]], columnInfo[i].DataType);
                                    }
                                }

                                var key = keyStore.GetKey(row);

                                if (deleteKeys.TryGetValue(key, out var deleteItem))
                                {
                                    // DELETED: the record is not copied.
                                    ClearSyncStatus(deleteItem);
                                    count++;
                                    status?.Progress(total, count);
                                    continue;
                                }

                                if (updateKeys.TryGetValue(key, out var updateItem))
                                {
                                    var fields = new string[Math.Max(values.Length, fileColumns.Length)];
                                    Array.Copy(values, fields, values.Length);

                                    var stringColumns = new bool[fields.Length];
                                    foreach (var change in UpdateItemToDictionary(mapping, updateItem))
                                    {
                                        var index = Array.FindIndex(fileColumns, n => string.Equals(n, change.Key, StringComparison.OrdinalIgnoreCase));
                                        if (index >= 0)
                                        {
                                            fields[index] = ToField(change.Value);
                                            stringColumns[index] = change.Value is string;
                                        }
                                    }

                                    WriteRecord(sw, fields, seperator, csvReader.EnableQuotedStrings, stringColumns);

                                    ClearSyncStatus(updateItem);
                                    count++;
                                    status?.Progress(total, count);
                                }
                                else
                                {
                                    WriteRecord(sw, values, seperator, csvReader.EnableQuotedStrings, null);
                                }

                                if (status != null && status.ContinueProcessing == false)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    if (addItems != null)
                    {
                        foreach (var item in addItems)
                        {
                            var fields = new string[fileColumns.Length];
                            var stringColumns = new bool[fields.Length];

                            foreach (var value in AddItemToDictionary(mapping, item))
                            {
                                var index = Array.FindIndex(fileColumns, n => string.Equals(n, value.Key, StringComparison.OrdinalIgnoreCase));
                                if (index >= 0)
                                {
                                    fields[index] = ToField(value.Value);
                                    stringColumns[index] = value.Value is string;
                                }
                            }

                            WriteRecord(sw, fields, seperator, csvReader.EnableQuotedStrings, stringColumns);

                            ClearSyncStatus(item);
                            count++;
                            status?.Progress(total, count);

                            if (status != null && status.ContinueProcessing == false)
                            {
                                return;
                            }
                        }
                    }
                }

                completed = true;
            }
            finally
            {
                // A partly written temporary file never replaces the original.
                if (!completed)
                {
                    File.Delete(tempFileName);
                }

                if (File.Exists(tempFileName))
                {
                    // The original is moved aside first, so it can be put back if the swap fails.
                    var copyFileName = file + ".copy";

                    try
                    {
                        if (File.Exists(file))
                        {
                            File.Move(file, copyFileName);
                        }

                        File.Move(tempFileName, file);
                        File.Delete(copyFileName);
                    }
                    catch (IOException)
                    {
                        if (!File.Exists(file) && File.Exists(copyFileName))
                        {
                            File.Move(copyFileName, file);
                        }

                        throw;
                    }
                    finally
                    {
                        File.Delete(tempFileName);
                    }
                }

                status?.Progress(total, count);
            }
        }

        private static string ToField(object value)
        {
            return value == null ? null : DataSchemaTypeConverter.ConvertTo<string>(value);
        }

        /// <summary>
        /// With quoting on, string values and any field holding the separator, a quote or a line
        /// break go in double quotes, with embedded quotes doubled.
        /// </summary>
        private static void WriteRecord(TextWriter sw, string[] fields, string seperator, bool quoted, bool[] stringColumns)
        {
            var sb = new StringBuilder();

            for (var i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(seperator);
                }

                var s = fields[i];
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }

                var mustQuote = s.Contains(seperator) || s.Contains("\"") || s.Contains("\n") || s.Contains("\r");
                if (quoted && (mustQuote || (stringColumns != null && stringColumns[i])))
                {
                    sb.Append('"').Append(s.Replace("\"", "\"\"")).Append('"');
                }
                else
                {
                    sb.Append(s);
                }
            }

            sw.Write(sb.ToString());
            sw.Write(Environment.NewLine);
        }
    }
}
