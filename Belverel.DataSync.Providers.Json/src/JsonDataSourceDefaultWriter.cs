/*
 * Sends compare results to a JSON web service as HTTP requests. Execute loads the connector, the
 * request context, the datasource operations and the column mapping from a JSON reader, then runs
 * AddItems, UpdateItems and DeleteItems in that order. Each item method walks its records, runs
 * the automation hooks, builds a data dictionary according to the operation's mode, and passes it
 * to ExecuteRequest. ExecuteRequest expands the URL, optionally wraps the body under a path key,
 * and picks the HTTP verb. The item methods read JsonDataContext, JsonDatasource and Mapping,
 * which Execute sets before any stage runs and clears afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Json
{
    /// <summary>
    /// Writes compare results by sending HTTP requests built from the datasource's add, update and
    /// delete operations.
    /// </summary>
    public class JsonDataSourceDefaultWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Holds the parameters, source reader and authentication for one Execute call. It supplies
        /// URL parameters and a web request helper for each request, and is null outside Execute.
        /// </summary>
        private JsonDataContext JsonDataContext { get; set; }

        /// <summary>
        /// The named datasource's add, update and delete operations, each with its method, URL,
        /// body path, mode and identifier names.
        /// </summary>
        private JsonDatasource JsonDatasource { get; set; }

        /// <summary>
        /// Set from the reader on every Execute and, unlike the context and datasource, not cleared
        /// afterwards.
        /// </summary>
        private JsonDatasourceReader DataSourceReader { get; set; }

        /// <summary>
        /// Translates source columns to destination names for the dictionary builders. It is
        /// rebuilt on each Execute.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// A null or empty list does nothing. Every synced record is sent with all of its mapped
        /// columns.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {

                // Counts every record that reaches the try block, whether it was sent, skipped or
                // failed, and feeds the progress report.
                var totalItems = 0;

                foreach (var item in items)
                {
                    // Checked outside the try block, so a stop leaves without a progress report
                    // for the remaining records.
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        // Hooks and dictionary builders work on the invariant wrapper, while
                        // ClearSyncStatus takes the original item.
                        var invariant = new DataCompareItemInvariant(item);

                        // The hook runs before the Sync check, so it can clear Sync to skip the
                        // record. The record's sync status is still cleared afterwards.
                        Automation?.BeforeAddItem(this, invariant, null);

                        if (invariant.Sync)
                        {
                            var itemValues = AddItemToDictionary(Mapping, invariant);

                            // The response is ignored and the identity passed on is null, so the
                            // after-add hook never gets an identity for the new record.
                            ExecuteRequest(this.JsonDatasource.AddItem, itemValues, null);

                            Automation?.AfterAddItem(this, invariant, null);
                        }

                        // Reached only when nothing threw, so a failed record keeps its sync
                        // status.
                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        // Only SystemException is caught here. HandleError then either logs the
                        // message and moves on, or rethrows.
                        HandleError(status, e);
                    }
                    finally
                    {
                        totalItems = totalItems + 1;

                        // Runs even when HandleError rethrows. For three records the reports are
                        // 3/1, 3/2 and 3/3.
                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        /// <summary>
        /// The body depends on UpdateItem.Mode. A mode that matches no branch sends nothing and
        /// still clears the record's sync status.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {

                var totalItems = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);
                        // Read before the before-update hook and not read again, so the URL and
                        // both hooks use the same identity.
                        var invariantIdentity = invariant.GetTargetIdentifier<object>();

                        Automation?.BeforeUpdateItem(this, invariant, invariantIdentity);

                        if (invariant.Sync)
                        {
                            if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.DirtyColumns)
                            {
                                // Only the mapped columns that changed.
                                var itemValues = UpdateItemToDictionary(Mapping, invariant);

                                // For each update mode the sent data matches the callback writer.
                                // The request uses the identity in {Identifier0}.
                                ExecuteRequest(this.JsonDatasource.UpdateItem, itemValues, invariantIdentity);

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllColumns)
                            {
                                // AllColumns sends every mapped column, just as an add does.
                                var itemValues = AddItemToDictionary(Mapping, invariant);

                                ExecuteRequest(this.JsonDatasource.UpdateItem, itemValues, invariantIdentity);

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllKeys)
                            {
                                // Build a Source Key dictionary with Before Identifiers
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Only key columns that map to a destination are included, using
                                // their after values.
                                foreach (var columnItem in item.SourceRow.Where(p => p.IsKey))
                                {
                                    // Get the Mapped Column Name & Replace
                                    if (Mapping.ColumnMapsToDestination(columnItem))
                                    {
                                        var targetName = Mapping.MapColumnToDestination(columnItem);

                                        // Key values can be overwritten when a changed column has
                                        // the same mapped name, because of the case-insensitive
                                        // merge below.
                                        dictionary[targetName] = columnItem.AfterColumnValue;
                                    }
                                }

                                // The changed columns are merged over the keys. If key Id holds 5
                                // and a changed column maps to id with 6, the entry stays under Id
                                // but now holds 6.
                                var itemValues = UpdateItemToDictionary(Mapping, invariant);

                                foreach (var pair in itemValues)
                                {
                                    dictionary[pair.Key] = pair.Value;
                                }

                                ExecuteRequest(this.JsonDatasource.UpdateItem, dictionary, invariantIdentity);

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllIdentifiers)
                            {
                                // Build a dictionary of the identifiers
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Identifier name i is paired with target identifier i of the
                                // record. Identifiers must not be null.
                                for (var i = 0; i < this.JsonDatasource.UpdateItem.Identifiers.Length; i++)
                                {
                                    dictionary[this.JsonDatasource.UpdateItem.Identifiers[i]] = item.GetTargetIdentifier<object>(i);
                                }

                                var itemValues = UpdateItemToDictionary(Mapping, invariant);

                                foreach (var pair in itemValues)
                                {
                                    dictionary[pair.Key] = pair.Value;
                                }

                                ExecuteRequest(this.JsonDatasource.UpdateItem, dictionary, invariantIdentity);

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                        }

                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        HandleError(status, e);
                    }
                    finally
                    {

                        totalItems = totalItems + 1;

                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty list does nothing. The data sent depends on DeleteItem.Mode.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var totalItems = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);

                        // Read before the before-delete hook and used unchanged for the URL and
                        // both hooks.
                        var invariantIdentity = invariant.GetTargetIdentifier<object>();

                        Automation?.BeforeDeleteItem(this, invariant, invariantIdentity);

                        if (invariant.Sync)
                        {
                            if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.DirtyColumns)
                            {
                                // DirtyColumns deletes pass null data. With DELETE or POST the
                                // body is serialized from null, and how that looks depends on the
                                // web request helper.
                                ExecuteRequest(this.JsonDatasource.DeleteItem, null, invariantIdentity);

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllColumns)
                            {
                                // Sends every mapped column of the record along with the delete.
                                var itemValues = AddItemToDictionary(Mapping, invariant);

                                ExecuteRequest(this.JsonDatasource.DeleteItem, itemValues, invariantIdentity);

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllKeys)
                            {
                                // Only the mapped key columns are sent. No changed columns are
                                // merged in, unlike an AllKeys update.
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Build a Source Key dictionary with Before Identifiers
                                foreach (var columnItem in item.SourceRow.Where(p => p.IsKey))
                                {
                                    // Get the Mapped Column Name & Replace
                                    if (Mapping.ColumnMapsToDestination(columnItem))
                                    {
                                        var targetName = Mapping.MapColumnToDestination(columnItem);

                                        dictionary[targetName] = columnItem.AfterColumnValue;
                                    }
                                }

                                ExecuteRequest(this.JsonDatasource.DeleteItem, dictionary, invariantIdentity);

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllIdentifiers)
                            {
                                // Build a dictionary of the identifiers
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Sends only the named identifiers, with no column values.
                                for (var i = 0; i < this.JsonDatasource.DeleteItem.Identifiers.Length; i++)
                                {
                                    dictionary[this.JsonDatasource.DeleteItem.Identifiers[i]] = item.GetTargetIdentifier<object>(i);
                                }

                                ExecuteRequest(this.JsonDatasource.DeleteItem, dictionary, invariantIdentity);

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                        }

                        // Also reached when no mode matched and nothing was sent.
                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        HandleError(status, e);
                    }
                    finally
                    {
                        totalItems = totalItems + 1;

                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        /// <summary>
        /// Runs adds, then updates, then deletes for a JSON reader only. A stop between stages
        /// skips the remaining stages.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Any reader other than a JSON reader makes Execute do nothing: no requests, no
            // progress and no error.
            DataSourceReader = reader as JsonDatasourceReader;

            if (DataSourceReader != null)
            {
                // Built before the try block, so it outlives the run, unlike the datasource and
                // the context.
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                try
                {
                    var connector = DataSourceReader.GetEngine(false);

                    // ToDictionary throws on duplicate parameter names. That happens outside the
                    // per-record handling, so the error escapes Execute before any record is
                    // written.
                    JsonDataContext = new JsonDataContext
                    {
                        SourceReader = DataSourceReader,
                        Parameters = connector.Parameters.ToDictionary(k => k.Name, v => v.Value),
                        SchemaMap = SchemaMap,
                        Authentication = connector.Authentication,
                        EnableTrace = DataSourceReader.EnableTrace
                    };

                    // Looked up by the reader's datasource name. Its name also replaces
                    // {Datasource.Name} in URLs.
                    JsonDatasource = connector.GetDatasource(DataSourceReader.Datasource);

                    // A null list skips its stage. An empty list enters the stage but does
                    // nothing.
                    if (addItems != null && status.ContinueProcessing)
                    {
                        AddItems(addItems, status);
                    }

                    if (updateItems != null && status.ContinueProcessing)
                    {
                        UpdateItems(updateItems, status);
                    }

                    if (deleteItems != null && status.ContinueProcessing)
                    {
                        DeleteItems(deleteItems, status);
                    }
                }
                finally
                {
                    // Cleared whatever the outcome, so no request context lives beyond one Execute
                    // call.
                    this.JsonDatasource = null;
                    this.JsonDataContext = null;
                }
            }
        }

        /// <summary>
        /// A null operation throws ArgumentNullException inside the record's try block, so
        /// HandleError logs it or rethrows it like any record error. Every caller in this class
        /// discards the returned token.
        /// </summary>
        private JToken ExecuteRequest(JsonOperation operation, Dictionary<string, object> data, object id)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            return ExecuteRequest(operation.Method, operation.Url, operation.Path, data, id);
        }

        /// <summary>
        /// The URL is expanded as in the callback writer: parameters first, then the datasource
        /// name, then the escaped identifier.
        /// </summary>
        private JToken ExecuteRequest(string method, string url, string path, Dictionary<string, object> data, object id)
        {
            // Parameters are expanded first, so a parameter value that holds {Datasource.Name} or
            // {Identifier0} is expanded again below.
            url = Expand(url, JsonDataContext.Parameters);

            // Replace {Datasource.Name}
            url = url.Replace("{Datasource.Name}", JsonDataContext.SourceReader.Datasource);

            // Replace Webservice Identifier
            url = url.Replace("{Identifier0}", Uri.EscapeDataString(id?.ToString() ?? string.Empty));

            // Add Data
            if (!String.IsNullOrEmpty(path))
            {
                // A non-empty path wraps the body under that one key. For example, path "item"
                // sends {"item": {...}}. A null body is wrapped as {"item": null}.
                data = new Dictionary<string, object>
                {
                    {
                        path, data
                    }
                };
            }

            // A new helper is taken from the context for each request. Authentication and tracing
            // come from the context built in Execute.
            var webRequestHelper = this.JsonDataContext.GetWebRequestHelper();

            // The method must not be null. The comparison ignores case. Any method not listed, GET
            // included, sends a GET without the data.
            switch (method.ToUpper())
            {
                case "DELETE":
                    return webRequestHelper.DeleteRequestAsJson(data, url);
                case "POST":
                    return webRequestHelper.PostRequestAsJson(data, url);
                case "PUT":
                    return webRequestHelper.PutRequestAsJson(data, url);
                case "PATCH":
                    return webRequestHelper.PatchRequestAsJson(data, url);
                default:
                    // GET sends no body, so any data built for a GET operation is dropped.
                    return webRequestHelper.GetRequestAsJson(url);
            }
        }

        /// <summary>
        /// Logs the message only when FailOnError is off, and rethrows only when it is on, so every
        /// error is either logged or thrown, never both.
        /// </summary>
        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            if (!status.FailOnError)
            {
                status.LogMessage(e.Message);
            }

            // If fail on error rethrow or set status.
            if (status.FailOnError)
            {
                // Rethrowing with throw e restarts the stack trace here. The caller's finally
                // block still reports progress before the exception leaves the loop.
                throw e;
            }
        }

        /// <summary>
        /// Returns null or empty input unchanged. Otherwise every {key} placeholder is replaced
        /// with its parameter value.
        /// </summary>
        private string Expand(string value, IDictionary<string, string> parameters)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // Keys are applied in dictionary order, so a value inserted by an earlier key can
                // be replaced by a later key's placeholder.
                foreach (var k in parameters.Keys)
                {
                    // The match is ordinal and case-sensitive. With parameter tenant set to x,
                    // /api/{tenant}/items becomes /api/x/items. A null parameter value removes the
                    // placeholder.
                    value = value.Replace("{" + k + "}", parameters[k]);
                }
            }
            return value;
        }
    }
}
