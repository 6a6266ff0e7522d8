/*
 * Applies synchronization changes to the in-memory XML data held by a StaticDataSourceReader.
 * Execute rebuilds a destination table from the reader's current XML. Each existing row is
 * replaced by its merged update, dropped when deleted, or copied unchanged, and added items are
 * appended after them. The table is then written back as the reader's initialization XML.
 * AddItems, UpdateItems and DeleteItems do nothing, so all work happens in Execute, and nothing
 * happens at all when the reader is of another type.
 */
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Static
{
    /// <summary>
    /// Implements a static data writer object
    /// </summary>
    public class StaticDataSourceWriter : DataWriterProviderBase
    {
        private StaticDataSourceReader DataSourceReader { get; set; }

        private DataSchemaMapping Mapping { get; set; }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as StaticDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                using (var sourceTableResults = DataSourceReader.GetDataTableFromXml(DataSourceReader.DataInitializeXml))
                using (var destinationTableResults = DataSourceReader.GetDefaultDataSchema().GetDataTable())
                {
                    // Unique schema-map columns become the key columns, so GetKey builds from each
                    // source row a key that can be compared with the items' Key values.
                    foreach (var key in SchemaMap.Map.Where(p => p.Unique))
                        destinationTableResults.KeyColumns.Add(key);

                    var count = 0;
                    // Total is the combined size of the non-null lists; for example, 2 adds, 3
                    // updates and 1 delete give 6.
                    var total = 0;

                    if (addItems != null)
                        total += addItems.Count;

                    if (updateItems != null)
                        total += updateItems.Count;

                    if (deleteItems != null)
                        total += deleteItems.Count;

                    foreach (var dr in sourceTableResults.Rows)
                    {
                        var key = destinationTableResults.GetKey(dr);
                        // Each row runs a linear search that takes the first item with an equal
                        // key; an update wins over a delete for the same key.
                        var update = updateItems != null ? updateItems.FirstOrDefault(p => p.Key.Equals(key)) : null;
                        var delete = deleteItems != null ? deleteItems.FirstOrDefault(p => p.Key.Equals(key)) : null;

                        if (update != null)
                        {
                            //Update
                            var ndr = destinationTableResults.NewRow();

                            foreach (var c in sourceTableResults.Columns)
                            {
                                var value = dr[c.ColumnName];
                                // Columns are merged one by one: a column present in the update
                                // row takes its after-value, and any other column keeps the source
                                // value.
                                if (update.Row[c.ColumnName] != null)
                                    value = update.Row[c.ColumnName].AfterColumnValue;

                                ndr[c.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, c.DataType);
                            }

                            destinationTableResults.Rows.Add(ndr);

                            ClearSyncStatus(update);
                            // Count advances only for update or delete items whose key matches an
                            // existing row, so unmatched items leave count below total.
                            status.Progress(total, ++count);
                        }
                        else if (delete != null)
                        {
                            // Leaving the row out of the rebuilt table is what removes it.
                            ClearSyncStatus(delete);
                            status.Progress(total, ++count);
                        }
                        else
                        {
                            // Rows with no pending change are copied so they survive the rebuild.
                            var ndr = destinationTableResults.NewRow();

                            foreach (var c in sourceTableResults.Columns)
                            {
                                ndr[c.ColumnName] = DataSchemaTypeConverter.ConvertTo(dr[c.ColumnName], c.DataType);
                            }

                            destinationTableResults.Rows.Add(ndr);
                        }
                    }

                    if (addItems != null)
                    {
                        foreach (var item in addItems)
                        {
                            //Insert
                            var ndr = destinationTableResults.NewRow();

                            foreach (var c in sourceTableResults.Columns)
                            {
                                // Only source columns are filled; a null entry in the item's
                                // SourceRow leaves that column unset in the new row.
                                var value = item.SourceRow[c.ColumnName];

                                if (value != null)
                                    ndr[c.ColumnName] = DataSchemaTypeConverter.ConvertTo(value.AfterColumnValue, c.DataType);
                            }

                            // Adds come after all existing rows, so they end up last in the
                            // rebuilt table.
                            destinationTableResults.Rows.Add(ndr);

                            ClearSyncStatus(item);
                            status.Progress(total, ++count);
                        }
                    }

                    //Set the initialization properties to be re-used.
                    DataSourceReader.DataInitializeXml = DataSourceReader.GetInitializationXmlFromTable(destinationTableResults);
                }
            }
        }
    }
}
