using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Amazon.SimpleDB;
using Amazon.SimpleDB.Model;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// Writes rows into the reader's SimpleDB domain: the column mapped to SimpleDBNameColumn gives the item name,
    /// every other mapped column one attribute (stored as invariant text). Adds and updates are sent with
    /// BatchPutAttributes (replacing values), cleared values and deleted rows with BatchDeleteAttributes, in batches
    /// of the reader's UpdateBatchSize (at most 25, the service limit).
    /// </summary>
    public class AmazonSimpleDbDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        private AmazonSimpleDbDataSourceReader Reader;

        private int BatchSize => Math.Max(1, Math.Min(25, Reader.UpdateBatchSize));

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            WriteInBatches(items, status, (client, batch) =>
            {
                var puts = new List<ReplaceableItem>();

                foreach (var item in batch)
                {
                    var xItem = new DataCompareItemInvariant(item);
                    string name = null;
                    var attributes = new List<ReplaceableAttribute>();

                    foreach (var column in xItem.SourceRow)
                    {
                        if (!mapping.ColumnMapsToDestination(column))
                            continue;

                        var destination = mapping.MapColumnToDestination(column);
                        var value = FormatValue(column.BeforeColumnValue);

                        if (destination.Equals(Reader.SimpleDBNameColumn, StringComparison.OrdinalIgnoreCase))
                        {
                            name = value;
                        }
                        else if (value != null)
                        {
                            attributes.Add(new ReplaceableAttribute(destination, value, true));
                        }
                    }

                    // Without a mapped name column a new item gets a new unique name.
                    name = name ?? Guid.NewGuid().ToString();

                    Automation?.BeforeAddItem(this, xItem, name);
                    if (xItem.Sync)
                    {
                        puts.Add(new ReplaceableItem(name, attributes));
                    }
                }

                if (puts.Count > 0)
                {
                    client.BatchPutAttributes(new BatchPutAttributesRequest(Reader.Domain, puts));
                }
            });
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            WriteInBatches(items, status, (client, batch) =>
            {
                var puts = new List<ReplaceableItem>();
                var clears = new List<DeletableItem>();

                foreach (var item in batch)
                {
                    var xItem = new DataCompareItemInvariant(item);
                    var name = xItem.GetTargetIdentifier<string>();
                    var attributes = new List<ReplaceableAttribute>();
                    var cleared = new List<Amazon.SimpleDB.Model.Attribute>();

                    foreach (var column in xItem.SourceRow)
                    {
                        if (!mapping.ColumnMapsToDestination(column))
                            continue;

                        var destination = mapping.MapColumnToDestination(column);
                        if (destination.Equals(Reader.SimpleDBNameColumn, StringComparison.OrdinalIgnoreCase))
                            continue;

                        var value = FormatValue(column.BeforeColumnValue);
                        if (value == null)
                        {
                            cleared.Add(new Amazon.SimpleDB.Model.Attribute { Name = destination });
                        }
                        else
                        {
                            attributes.Add(new ReplaceableAttribute(destination, value, true));
                        }
                    }

                    Automation?.BeforeUpdateItem(this, xItem, name);
                    if (xItem.Sync)
                    {
                        if (attributes.Count > 0)
                            puts.Add(new ReplaceableItem(name, attributes));
                        if (cleared.Count > 0)
                            clears.Add(new DeletableItem(name, cleared));
                    }
                }

                if (puts.Count > 0)
                    client.BatchPutAttributes(new BatchPutAttributesRequest(Reader.Domain, puts));
                if (clears.Count > 0)
                    client.BatchDeleteAttributes(new BatchDeleteAttributesRequest(Reader.Domain, clears));
            });
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            WriteInBatches(items, status, (client, batch) =>
            {
                var deletes = new List<DeletableItem>();

                foreach (var item in batch)
                {
                    var xItem = new DataCompareItemInvariant(item);
                    var name = xItem.GetTargetIdentifier<string>();

                    Automation?.BeforeDeleteItem(this, xItem, name);
                    if (xItem.Sync)
                    {
                        // No attributes: the whole item is removed.
                        deletes.Add(new DeletableItem(name, null));
                    }
                }

                if (deletes.Count > 0)
                    client.BatchDeleteAttributes(new BatchDeleteAttributesRequest(Reader.Domain, deletes));
            });
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            Reader = reader as AmazonSimpleDbDataSourceReader;

            if (Reader == null)
                return;

            if (addItems != null && status.ContinueProcessing)
                AddItems(addItems, status);

            if (updateItems != null && status.ContinueProcessing)
                UpdateItems(updateItems, status);

            if (deleteItems != null && status.ContinueProcessing)
                DeleteItems(deleteItems, status);
        }

        /// <summary>
        /// Sends the items batch by batch; a failed batch is logged (or rethrown with FailOnError) and the next one
        /// goes on.
        /// </summary>
        private void WriteInBatches(List<DataCompareItem> items, IDataSynchronizationStatus status, Action<AmazonSimpleDBClient, List<DataCompareItem>> write)
        {
            int total = items.Count;
            int done = 0;

            using (var client = Reader.GetAmazonSimpleDBClient())
            {
                client.CreateDomain(new CreateDomainRequest(Reader.Domain));

                foreach (var batch in items.ChunkList(BatchSize))
                {
                    var list = batch.ToList();
                    try
                    {
                        write(client, list);
                        ClearSyncStatus(list);
                    }
                    catch (Exception ex)
                    {
                        if (status.FailOnError)
                            throw;

                        status.LogMessage(ex.Message);
                    }

                    done += list.Count;
                    status.Progress(total, done);
                    if (!status.ContinueProcessing)
                        return;
                }
            }
        }

        private static string FormatValue(object value)
        {
            if (value == null)
                return null;

            if (value is DateTime date)
                return date.ToString("o", CultureInfo.InvariantCulture);

            return value.ConvertTo<string>(CultureInfo.InvariantCulture);
        }
    }
}
