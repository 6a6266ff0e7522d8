using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Xml
{
    /// <summary>
    /// Reads and writes an XML table file laid out as XmlFileOptions describes. The column names
    /// are the child element names of the rows.
    /// </summary>
    class XmlFileHandler : ITableHandler
    {
        readonly ITableFileProvider _dataSourceHandler;

        public XmlFileHandler(ITableFileProvider handler)
        {
            _dataSourceHandler = handler;
        }

        public DataSchema GetDataSchema(ITableReader reader)
        {
            _dataSourceHandler.GetFile(reader);

            var schema = new DataSchema();

            if (reader.FileExists)
            {
                var names = new List<string>();
                foreach (var row in XDocument.Load(reader.CacheFile).Root.Elements(reader.XmlFileOptions.RowElementName))
                {
                    foreach (var column in row.Elements())
                    {
                        if (!names.Contains(column.Name.LocalName))
                            names.Add(column.Name.LocalName);
                    }
                }

                foreach (var name in names)
                {
                    schema.Map.Add(new DataSchemaItem(name, typeof(string), false, false, true, -1));
                }
            }

            return schema;
        }

        public DataTableStore GetDataTable(ITableReader reader, DataTableStore dt)
        {
            _dataSourceHandler.GetFile(reader);

            return GetDataTableFromCacheFile(reader, dt);
        }

        public DataTableStore GetDataTableFromCacheFile(ITableReader reader, DataTableStore dt)
        {
            dt.EmptyStringAndNullAreEqual = true;

            if (!reader.FileExists)
            {
                return dt;
            }

            var mappedSchema = new DataSchemaMapping(reader.SchemaMap, reader.Side);
            var columnInfo = reader.SchemaMap.ToColumnMappingInfo(mappedSchema);

            foreach (var row in XDocument.Load(reader.CacheFile).Root.Elements(reader.XmlFileOptions.RowElementName))
            {
                var newRow = dt.NewRow();

                for (var columnIndex = 0; columnIndex < columnInfo.Count; columnIndex++)
                {
                    var element = row.Element(columnInfo[columnIndex].SourceColumnName);
                    if (element != null)
                    {
                        newRow[columnIndex] = DataSchemaTypeConverter.ConvertTo(element.Value, columnInfo[columnIndex].DataType);
                    }
                }

                if (dt.Rows.Add(newRow) == DataTableStore.ABORT)
                {
                    return dt;
                }
            }

            return dt;
        }

        public IDataSourceWriter GetWriter(ITableReader reader)
        {
            return new XmlFileWriter(reader, this);
        }
    }

    /// <summary>
    /// Rewrites the cached XML file: rows to delete are dropped, rows to update get their changed
    /// values and new rows are appended.
    /// </summary>
    class XmlFileWriter : IDataSourceWriter
    {
        public DataCompare DataCompare { get; set; }
        public DataSchema SchemaMap { get; set; }
        public ProjectAutomationBase Automation { get; set; }

        private readonly ITableReader DataSourceReader;
        private readonly ITableHandler DataSourceFileHandler;

        public XmlFileWriter(ITableReader reader, ITableHandler dataSourceFileHandler)
        {
            DataSourceReader = reader;
            SchemaMap = reader.SchemaMap;
            DataSourceFileHandler = dataSourceFileHandler;
        }

        public void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            var options = DataSourceReader.XmlFileOptions;
            var deleteSourceKeys = deleteItems == null ? new Dictionary<object, DataCompareItem>() : deleteItems.ToDictionary(k => (object)k.Key);
            var updateSourceKeys = updateItems == null ? new Dictionary<object, DataCompareItem>() : updateItems.ToDictionary(k => (object)k.Key);

            var mapping = new DataSchemaMapping(SchemaMap, DataSourceReader.Side);
            var columns = SchemaMap.ToColumnMappingInfo(mapping);

            var root = new XElement(options.RootElementName);

            using (var ds = DataSourceFileHandler.GetDataTableFromCacheFile(DataSourceReader, SchemaMap.GetDataTable()))
            {
                foreach (DataTableStoreRow row in ds.Rows)
                {
                    var key = row.Table.GetKey(row.RowIndex);

                    if (deleteSourceKeys.ContainsKey(key))
                        continue;

                    updateSourceKeys.TryGetValue(key, out var item);

                    var rowElement = new XElement(options.RowElementName);
                    foreach (var column in columns)
                    {
                        var columnDiff = item?.Row.Find(p => p.ColumnName == column.TableColumnName);
                        rowElement.Add(new XElement(column.SourceColumnName, ToText(columnDiff == null ? row[column.TableColumnName] : columnDiff.AfterColumnValue, options)));
                    }
                    root.Add(rowElement);
                }
            }

            if (addItems != null)
            {
                foreach (var item in addItems.Select(i => new DataCompareItemInvariant(i)))
                {
                    var rowElement = new XElement(options.RowElementName);
                    foreach (var column in columns)
                    {
                        var value = item.SourceRow.Find(p => p.ColumnName == column.TableColumnName)?.BeforeColumnValue;
                        rowElement.Add(new XElement(column.SourceColumnName, ToText(value, options)));
                    }
                    root.Add(rowElement);
                }
            }

            new XDocument(root).Save(DataSourceReader.CacheFile);

            status?.Progress(1, 1);
        }

        private static string ToText(object value, XmlFileOptions options)
        {
            if (value == null)
                return string.Empty;

            if (value is DateTime date)
                return date.ToString(options.DateTimeFormat, CultureInfo.InvariantCulture);

            return DataSchemaTypeConverter.ConvertTo<string>(value);
        }
    }
}
