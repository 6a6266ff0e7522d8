/*
 * Pushes add, update and delete changes from a sync comparison to a JSON target by passing each
 * item to caller-supplied callbacks instead of writing it directly. Execute must run first. It
 * builds the schema mapping, a context holding the flattened connector parameters and
 * authentication, and the datasource definition. That definition's per-operation URL template and
 * mode decide each callback's payload. Execute then runs adds, updates and deletes in that order,
 * each phase stopping early once the status asks to stop. Each item goes through a before-hook,
 * the callback, an after-hook, sync-status clearing and progress reporting, and errors are logged
 * or rethrown according to the status's FailOnError flag.
 */
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync.Providers.Json
{
    /// <summary>
    /// Per-run state lives in private properties that Execute sets, and Execute clears part of it
    /// when it finishes; the item methods rely on that state being present.
    /// </summary>
    public class JsonDataSourceCallbackWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Carries parameters, source reader, authentication and the request helper handed to
        /// callbacks; set at the start of Execute and reset to null when it ends, so it is null
        /// outside an Execute run.
        /// </summary>
        private JsonDataContext JsonDataContext { get; set; }

        /// <summary>
        /// Target datasource definition supplying the URL template, mode and identifier names for
        /// each operation; scoped to a single Execute call like the context.
        /// </summary>
        private JsonDatasource JsonDatasource { get; set; }

        /// <summary>
        /// Set from the reader passed to Execute; null when that reader is not a
        /// JsonDatasourceReader, in which case Execute does nothing.
        /// </summary>
        private JsonDatasourceReader DataSourceReader { get; set; }

        /// <summary>
        /// Column mapping built from SchemaMap and DataCompare; turns compare items into name-value
        /// dictionaries keyed by destination column name.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Caller-supplied delegates for the three operations; Execute rejects a null Callback, and
        /// each item method rejects a null delegate for its own operation, but only when it has
        /// items to process.
        /// </summary>
        public JsonWriterCallback Callback { get; set; }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list returns without reading Callback, so a missing AddItemCallback
            // is only reported when there is work to do.
            if (items != null && items.Count > 0)
            {
                if (Callback.AddItemCallback == null)
                {
                    throw new ArgumentNullException("AddItemCallback");
                }

                var totalItems = 0;

                foreach (var item in items)
                {
                    // Checked before each item, so a stop request ends the loop without counting
                    // or reporting progress for the remaining items.
                    if (!status.ContinueProcessing)
                        return;

                    // Only SystemException-derived errors reach HandleError; any other exception
                    // leaves the loop directly, though the finally block still reports progress
                    // for this item.
                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);

                        // Runs before the Sync check, so the hook is called even for items that
                        // end up not being sent.
                        Automation?.BeforeAddItem(this, invariant, null);

                        if (invariant.Sync)
                        {
                            // Adds always send the full mapped row built by AddItemToDictionary;
                            // no mode setting applies to adds.
                            var itemValues = AddItemToDictionary(Mapping, invariant);
                            // Target is the AddItem URL expanded with a null id, so any
                            // {Identifier0} token becomes an empty string.
                            var itemInfo = new ProjectAutomationItemInfo()
                            {
                                Target = ExpandUrl(this.JsonDatasource.AddItem, null),
                                Item = invariant,
                                Data = itemValues
                            };

                            Callback.AddItemCallback(this.JsonDataContext.GetWebRequestHelper(), itemInfo);

                            // The identity is read back from itemInfo after the callback, so the callback
                            // can set the new record's identity on itemInfo for the after-add hook.
                            Automation?.AfterAddItem(this, invariant, itemInfo.Identity);
                        }

                        // Runs whether or not Sync was set, but is skipped when anything above
                        // throws, leaving a failed item's sync status in place.
                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        // With FailOnError off the message is logged and the loop moves on;
                        // otherwise the exception propagates out of the method once the finally
                        // block has run.
                        HandleError(status, e);
                    }
                    finally
                    {

                        totalItems = totalItems + 1;

                        // Counts attempted items including failed ones; for three items the calls
                        // are Progress(3,1), Progress(3,2), Progress(3,3).
                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                if (Callback.UpdateItemCallback == null)
                {
                    throw new ArgumentNullException("UpdateItemCallback");
                }

                var totalItems = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);
                        // Computed once and reused for both hooks, the URL expansion and the
                        // payload's Identity in every mode.
                        var invariantIdentity = invariant.GetTargetIdentifier<object>();

                        Automation?.BeforeUpdateItem(this, invariant, invariantIdentity);

                        if (invariant.Sync)
                        {
                            // The UpdateItem mode picks the payload shape; a mode matching none of
                            // the four branches sends nothing and skips the after-hook, yet the
                            // item's sync status is still cleared.
                            if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.DirtyColumns)
                            {
                                // Payload comes from UpdateItemToDictionary, the same builder
                                // whose output the key and identifier modes merge on top of.
                                var itemValues = UpdateItemToDictionary(Mapping, invariant);

                                Callback.UpdateItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.UpdateItem, invariantIdentity),
                                    Item = invariant,
                                    Data = itemValues,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllColumns)
                            {
                                // Reuses the add builder, so the whole mapped row is sent for an
                                // update.
                                var itemValues = AddItemToDictionary(Mapping, invariant);

                                Callback.UpdateItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.UpdateItem, invariantIdentity),
                                    Item = invariant,
                                    Data = itemValues,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllKeys)
                            {
                                // Case-insensitive keys mean mapped names that differ only in case
                                // share one entry.
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Build a Source Key dictionary with Before Identifiers
                                foreach (var columnItem in item.SourceRow.Where(p => p.IsKey))
                                {
                                    // Get the Mapped Column Name & Replace
                                    if (Mapping.ColumnMapsToDestination(columnItem))
                                    {
                                        // Only key columns with a destination mapping reach here;
                                        // the value sent is the column's AfterColumnValue.
                                        var targetName = Mapping.MapColumnToDestination(columnItem);

                                        dictionary[targetName] = columnItem.AfterColumnValue;
                                    }
                                }

                                var itemValues = UpdateItemToDictionary(Mapping, invariant);

                                // Update values are written after the keys, so they override a key
                                // of the same name: key Id=5 followed by update value id=6 leaves
                                // one entry named Id with value 6.
                                foreach (var pair in itemValues)
                                {
                                    dictionary[pair.Key] = pair.Value;
                                }

                                Callback.UpdateItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.UpdateItem, invariantIdentity),
                                    Item = invariant,
                                    Data = dictionary,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.UpdateItem.Mode == JsonOperationMode.AllIdentifiers)
                            {
                                // Build a dictionary of the identifiers
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Identifier names and target identifiers are paired by position:
                                // with Identifiers [CustomerId, LineNo] the payload gets
                                // CustomerId from identifier 0 and LineNo from identifier 1, read
                                // from the item itself rather than the invariant.
                                for (var i = 0; i < this.JsonDatasource.UpdateItem.Identifiers.Length; i++)
                                {
                                    dictionary[this.JsonDatasource.UpdateItem.Identifiers[i]] = item.GetTargetIdentifier<object>(i);
                                }

                                var itemValues = UpdateItemToDictionary(Mapping, invariant);

                                // Same override order as the key mode: mapped update values
                                // replace identifier entries with an equal name.
                                foreach (var pair in itemValues)
                                {
                                    dictionary[pair.Key] = pair.Value;
                                }

                                Callback.UpdateItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.UpdateItem, invariantIdentity),
                                    Item = invariant,
                                    Data = dictionary,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                            }
                        }

                        // Skipped when any step above throws, so failed updates keep their sync
                        // status.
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

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                if (Callback.DeleteItemCallback == null)
                {
                    throw new ArgumentNullException("DeleteItemCallback");
                }

                var totalItems = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);

                        var invariantIdentity = invariant.GetTargetIdentifier<object>();

                        Automation?.BeforeDeleteItem(this, invariant, invariantIdentity);

                        if (invariant.Sync)
                        {
                            // Delete modes mirror the update modes but differ in payload;
                            // DirtyColumns sends no Data at all, only the expanded URL and the
                            // Identity.
                            if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.DirtyColumns)
                            {
                                Callback.DeleteItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.DeleteItem, invariantIdentity),
                                    Item = invariant,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllColumns)
                            {
                                // Sends the full mapped row, exactly as an add would.
                                var itemValues = AddItemToDictionary(Mapping, invariant);

                                Callback.DeleteItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.DeleteItem, invariantIdentity),
                                    Item = invariant,
                                    Data = itemValues,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllKeys)
                            {
                                // Key mode for deletes sends only the mapped key columns'
                                // AfterColumnValue, with no other values merged in.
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

                                Callback.DeleteItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.DeleteItem, invariantIdentity),
                                    Item = invariant,
                                    Data = dictionary,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                            }
                            else if (this.JsonDatasource.DeleteItem.Mode == JsonOperationMode.AllIdentifiers)
                            {
                                // Build a dictionary of the identifiers
                                var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                // Identifier mode sends only the positional name-identifier pairs,
                                // built as in UpdateItems.
                                for (var i = 0; i < this.JsonDatasource.DeleteItem.Identifiers.Length; i++)
                                {
                                    dictionary[this.JsonDatasource.DeleteItem.Identifiers[i]] = item.GetTargetIdentifier<object>(i);
                                }

                                Callback.DeleteItemCallback(this.JsonDataContext.GetWebRequestHelper(), new ProjectAutomationItemInfo()
                                {
                                    Target = ExpandUrl(this.JsonDatasource.DeleteItem, invariantIdentity),
                                    Item = invariant,
                                    Data = dictionary,
                                    Identity = invariantIdentity
                                });

                                Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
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

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Any other reader type leaves DataSourceReader null and turns the whole call into a
            // no-op, with no error or progress reported.
            DataSourceReader = reader as JsonDatasourceReader;

            if (DataSourceReader != null)
            {
                // Built before the try block, so it stays set after Execute returns, unlike the
                // datasource and context.
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                try
                {
                    var connector = DataSourceReader.GetEngine(false);

                    // Parameters are flattened to a name-value dictionary; duplicate parameter
                    // names make ToDictionary throw ArgumentException, which leaves Execute after
                    // the finally block runs.
                    JsonDataContext = new JsonDataContext
                    {
                        SourceReader = DataSourceReader,
                        Parameters = connector.Parameters.ToDictionary(k => k.Name, v => v.Value),
                        SchemaMap = SchemaMap,
                        Authentication = connector.Authentication,
                        EnableTrace = DataSourceReader.EnableTrace
                    };

                    // Looks up the definition named by the reader's Datasource; its AddItem,
                    // UpdateItem and DeleteItem operations supply every URL and mode used below.
                    JsonDatasource = connector.GetDatasource(DataSourceReader.Datasource);

                    // Checked inside the try after the context is built, so the finally block
                    // still clears state when Callback is missing.
                    if (this.Callback == null)
                    {
                        throw new ArgumentNullException("Callback");
                    }

                    // A stop request raised during one phase keeps the later phases from starting.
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
                    // Leaves the item methods without a datasource or context until the next
                    // Execute call.
                    this.JsonDatasource = null;
                    this.JsonDataContext = null;
                }
            }
        }

        /// <summary>
        ///     Expands the URL with optional field parameters
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>System.String.</returns>
        private string ExpandUrl(JsonOperation operation, object id)
        {
            // Called inside the item try blocks, so this ArgumentNullException is a
            // SystemException and goes to HandleError like any other item failure.
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            return ExpandUrl(operation.Url, id);
        }

        /// <summary>
        /// Substitutes connector parameters first, then {Datasource.Name}, then {Identifier0}. For
        /// example, template /{Datasource.Name}/{Identifier0} with Datasource orders and id "a b"
        /// becomes /orders/a%20b; only the id is URL-escaped, and a null id gives an empty segment.
        /// </summary>
        private string ExpandUrl(string url, object id)
        {
            url = Expand(url, JsonDataContext.Parameters);

            // Replace {Datasource.Name}
            url = url.Replace("{Datasource.Name}", JsonDataContext.SourceReader.Datasource);

            // Replace Webservice Identifier, Replace {Identifier0} with the id
            url = url.Replace("{Identifier0}", Uri.EscapeDataString(id?.ToString() ?? string.Empty));

            return url;
        }

        /// <summary>
        /// Logs and continues when FailOnError is off; rethrows when it is on, ending the current
        /// item method and, through it, Execute.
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
                throw e;
            }
        }

        /// <summary>
        /// Replaces each {name} token with its parameter value using case-sensitive matching; a
        /// null or empty value is returned unchanged, and tokens with no matching parameter stay in
        /// the string.
        /// </summary>
        private string Expand(string value, IDictionary<string, string> parameters)
        {
            if (!String.IsNullOrEmpty(value))
            {
                foreach (var k in parameters.Keys)
                {
                    value = value.Replace("{" + k + "}", parameters[k]);
                }
            }
            return value;
        }
    }
}
