/*
 * Writes add, update and delete changes to a JSON data source in batches by handing each batch to
 * caller-supplied callbacks, not by sending requests itself. Execute is the entry point: it takes
 * the reader, builds the column mapping, the request context and the operation definitions, then
 * runs AddItems, UpdateItems and DeleteItems in that order. Each of those splits its list into
 * chunks of UpdateBatchSize and builds a ProjectAutomationBatchInfo holding an expanded target
 * URL, invariant item copies and one value dictionary per item. It then invokes the matching
 * callback. The context and data source set by Execute are shared state that the three methods
 * depend on, and they are cleared when Execute finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Json
{
    public class JsonDataSourceBatchCallbackWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Items per callback invocation; a value below 1 makes Chunk throw
        /// ArgumentOutOfRangeException. With 10 and 25 items the callback receives batches of 10,
        /// 10 and 5.
        /// </summary>
        public int UpdateBatchSize { get; set; } = 10;

        /// <summary>
        /// Set in Execute and nulled in its finally block; supplies parameters, the source reader
        /// and the web request helper passed to each callback.
        /// </summary>
        private JsonDataContext JsonDataContext { get; set; }

        /// <summary>
        /// Holds the add, update and delete operation definitions; only populated while Execute
        /// runs.
        /// </summary>
        private JsonDatasource JsonDatasource { get; set; }

        private JsonDatasourceReader DataSourceReader { get; set; }

        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Must be set before Execute runs; each operation's callback is checked separately, and
        /// only when that operation has items.
        /// </summary>
        public JsonWriterBatchCallback BatchCallback { get; set; }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            // Checked after the empty-list return, so an empty add list never requires this
            // callback.
            if (BatchCallback.AddItemCallback == null)
                throw new ArgumentNullException("AddItemCallback");

            int progress = 0;

            foreach (var segment in items.Chunk(UpdateBatchSize))
            {
                // Checked before each batch, so a stop request ends the loop between batches
                // without reporting further progress.
                if (!status.ContinueProcessing)
                    return;

                try
                {
                    // ExpandUrl is given no identifier, so any {Identifier0} placeholder becomes
                    // an empty string.
                    var operationBatchInfo = new ProjectAutomationBatchInfo
                    {
                        Target = ExpandUrl(JsonDatasource.AddItem, null),
                        Items = segment.Select(p => new DataCompareItemInvariant(p)).ToList()
                    };

                    // Built from the invariant copies in the same order, so Data[i] describes
                    // Items[i].
                    operationBatchInfo.Data =
                        operationBatchInfo.Items.Select(p => AddItemToDictionary(Mapping, p)).ToList();
                    
                    BatchCallback.AddItemCallback(JsonDataContext.GetWebRequestHelper(), operationBatchInfo);

                    // Reached only when the callback returns normally, so items in a failed batch
                    // keep their sync status.
                    ClearSyncStatus(segment);
                }
                catch (SystemException ex)
                {
                    // Only SystemException-derived errors are routed here; with FailOnError the
                    // exception leaves the loop, but only after the finally block has still
                    // reported progress.
                    HandleError(status, ex);
                }
                finally
                {
                    // Runs for failed batches too, so progress counts items attempted, not items
                    // written; with 25 items and size 10 it reports 10, 20 and 25 of 25.
                    progress += segment.Count();
                    status.Progress(items.Count, progress);
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            if (BatchCallback.UpdateItemCallback == null)
                throw new ArgumentNullException("UpdateItemCallback");

            int progress = 0;

            foreach (var segment in items.Chunk(UpdateBatchSize))
            {
                if (!status.ContinueProcessing)
                    return;

                try
                {
                    var operationBatchInfo = new ProjectAutomationBatchInfo()
                    {
                        Target = ExpandUrl(JsonDatasource.UpdateItem, null),
                        Items = segment.Select(p => new DataCompareItemInvariant(p)).ToList()
                    };

                    // The update mode decides each item's dictionary; a mode matching none of
                    // these branches leaves Data unassigned here.
                    if (JsonDatasource.UpdateItem.Mode == JsonOperationMode.Comparison)
                    {
                        operationBatchInfo.Data = operationBatchInfo.Items
                            .Select(p => UpdateItemToDictionary(Mapping, p)).ToList();
                    }
                    else if (JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllColumns)
                    {
                        operationBatchInfo.Data = operationBatchInfo.Items
                            .Select(p => AddItemToDictionary(Mapping, p)).ToList();
                    }
                    else if (JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllKeys)
                    {
                        // Key columns of the source row go in first under their destination names,
                        // then the update values are laid over them. Because the comparer ignores
                        // case, an update value whose name differs from a key column only in case
                        // replaces that key value.
                        operationBatchInfo.Data = new List<Dictionary<string, object>>();
                        foreach (var item in segment)
                        {
                            var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            foreach (var column in item.SourceRow.Where(p => p.IsKey))
                            {
                                if(Mapping.ColumnMapsToDestination(column))
                                {
                                    var dstColumn = Mapping.MapColumnToDestination(column);
                                    dictionary[dstColumn] = column.AfterColumnValue;
                                }
                            }
                            var itemValues = UpdateItemToDictionary(Mapping, item);
                            foreach (var pair in itemValues)
                            {
                                dictionary[pair.Key] = pair.Value;
                            }
                            operationBatchInfo.Data.Add(dictionary);
                        }
                    }
                    else if (JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllIdentifiers)
                    {
                        // Identifier names come from the operation in order and are paired with
                        // the item's target identifiers by index, so Identifiers[0] receives
                        // GetTargetIdentifier(0); update values are then laid over them.
                        operationBatchInfo.Data = new List<Dictionary<string, object>>();
                        foreach (var item in segment)
                        {
                            var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            for (int i = 0; i < JsonDatasource.UpdateItem.Identifiers.Length; i++)
                            {
                                dictionary[JsonDatasource.UpdateItem.Identifiers[i]] = item.GetTargetIdentifier<object>(i);
                            }
                            var itemValues = UpdateItemToDictionary(Mapping, item);
                            foreach (var pair in itemValues)
                            {
                                dictionary[pair.Key] = pair.Value;
                            }
                            operationBatchInfo.Data.Add(dictionary);
                        }
                    }

                    // Called once per batch with the whole segment, not once per item.
                    BatchCallback.UpdateItemCallback(JsonDataContext.GetWebRequestHelper(), operationBatchInfo);

                    ClearSyncStatus(segment);
                }
                catch (SystemException ex)
                {
                    HandleError(status, ex);
                }
                finally
                {
                    progress += segment.Count();
                    status.Progress(items.Count, progress);
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            if (BatchCallback.DeleteItemCallback == null)
                throw new ArgumentNullException("DeleteItemCallback");

            int progress = 0;

            foreach (var segment in items.Chunk(UpdateBatchSize))
            {
                if (!status.ContinueProcessing)
                    return;

                try
                {
                    var operationBatchInfo = new ProjectAutomationBatchInfo()
                    {
                        Target = ExpandUrl(JsonDatasource.DeleteItem, null),
                        Items = segment.Select(p => new DataCompareItemInvariant(p)).ToList()
                    };

                    // Unlike updates there is no Comparison branch; AllKeys and AllIdentifiers
                    // send only key or identifier values, with no other column data.
                    if (JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllColumns)
                    {
                        operationBatchInfo.Data = operationBatchInfo.Items
                            .Select(p => AddItemToDictionary(Mapping, p)).ToList();
                    }
                    else if (JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllKeys)
                    {
                        operationBatchInfo.Data = new List<Dictionary<string, object>>();
                        foreach (var item in segment)
                        {
                            var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            foreach (var column in item.SourceRow.Where(p => p.IsKey))
                            {
                                if(Mapping.ColumnMapsToDestination(column))
                                {
                                    var dstColumn = Mapping.MapColumnToDestination(column);
                                    dictionary[dstColumn] = column.AfterColumnValue;
                                }
                            }
                            operationBatchInfo.Data.Add(dictionary);
                        }
                    }
                    else if (JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllIdentifiers)
                    {
                        operationBatchInfo.Data = new List<Dictionary<string, object>>();
                        foreach (var item in segment)
                        {
                            var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            for (int i = 0; i < JsonDatasource.DeleteItem.Identifiers.Length; i++)
                            {
                                dictionary[JsonDatasource.DeleteItem.Identifiers[i]] = item.GetTargetIdentifier<object>(i);
                            }
                            operationBatchInfo.Data.Add(dictionary);
                        }
                    }
                    
                    BatchCallback.DeleteItemCallback(JsonDataContext.GetWebRequestHelper(), operationBatchInfo);

                    ClearSyncStatus(segment);
                }
                catch (SystemException ex)
                {
                    HandleError(status, ex);
                }
                finally
                {
                    progress += segment.Count();
                    status.Progress(items.Count, progress);
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems,
                List<DataCompareItem> updateItems,
                List<DataCompareItem> deleteItems,
                IDataSourceReader reader,
                IDataSynchronizationStatus status)
        {

            // A reader of any other type makes the whole call a no-op.
            DataSourceReader = reader as JsonDatasourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                try
                {
                    var engine = DataSourceReader.GetEngine(false);

                    // ToDictionary throws on duplicate parameter names, which stops Execute before
                    // any item is written.
                    JsonDataContext = new JsonDataContext()
                    {
                        SourceReader = DataSourceReader,
                        Parameters = engine.Parameters.ToDictionary(k => k.Name, v => v.Value),
                        SchemaMap = SchemaMap,
                        Authentication = engine.Authentication,
                        EnableTrace = DataSourceReader.EnableTrace
                    };

                    JsonDatasource = engine.GetDatasource(DataSourceReader.Datasource);

                    // Checked after the context is built but before any operation runs, so a
                    // missing callback aborts without partial writes.
                    if (BatchCallback == null)
                        throw new ArgumentNullException("BatchCallback");

                    // Adds, then updates, then deletes; each phase is skipped once the status asks
                    // to stop.
                    if(addItems != null && status.ContinueProcessing)
                        AddItems(addItems, status);

                    if (updateItems != null && status.ContinueProcessing)
                        UpdateItems(updateItems, status);

                    if (deleteItems != null && status.ContinueProcessing)
                         DeleteItems(deleteItems, status);
                }
                finally
                {
                    // Cleared even on failure; DataSourceReader and Mapping keep their values
                    // until the next Execute.
                    JsonDatasource = null;
                    JsonDataContext = null;
                }
            }
        }

        private string ExpandUrl(JsonOperation operation, object id)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            return ExpandUrl(operation.Url, id);
        }

        /// <summary>
        /// Substitution runs in three passes: parameters first, then {Datasource.Name}, then
        /// {Identifier0} with the id URL-escaped. For "/{project}/items/{Identifier0}" with project
        /// = "abc" and a null id, the result is "/abc/items/".
        /// </summary>
        private string ExpandUrl(string url, object id)
        {
            url = Expand(url, JsonDataContext.Parameters);
            url = url.Replace("{Datasource.Name}", JsonDataContext.SourceReader.Datasource);
            url = url.Replace("{Identifier0}", Uri.EscapeDataString(id?.ToString() ?? string.Empty));
            return url;
        }

        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            // Logs the message and lets the batch loop continue when FailOnError is off; otherwise
            // rethrows to the caller.
            if (!status.FailOnError)
                status.LogMessage(e.Message);

            if (status.FailOnError)
                throw e;
        }

        private string Expand(string value, IDictionary<string, string> parameters)
        {
            // Null or empty values are returned unchanged. Replacements are ordinal and
            // case-sensitive, so "{Project}" does not match the key "project".
            if (!string.IsNullOrEmpty(value))
            {
                foreach (var key in parameters.Keys)
                {
                    value = value.Replace("{" + key + "}", parameters[key]);
                }
            }

            return value;
        }
    }
}
