/*
 * Pushes synchronization results to a WebStore list through JSON HTTP requests. Execute takes the
 * URL, list name, key column and date handling from the reader, builds the column mapping and the
 * request helper, then runs adds, updates and deletes in that order. It rechecks the status before
 * each phase. Each phase walks its items one at a time, wraps each in an invariant view, and fires
 * the Automation hooks around a single POST, PUT or DELETE. It then clears the item's sync status.
 * Failures go to Automation's error hook and are then logged or rethrown, depending on
 * FailOnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.WebStore
{
    public class WebStoreAutomationDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// These three properties are assigned only in Execute, so the item methods depend on
        /// Execute having set them first.
        /// </summary>
        private WebStoreDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private HttpWebRequestHelper WebRequestHelper { get; set; }
        
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                // Counts processed items for status.Progress. It is incremented in finally, so
                // failed items still advance it: with 3 items and the second failing, the reports
                // are 1, 2 and 3 of 3.
                var progress = 0;
                foreach (var compareItem in items)
                {
                    // Checked before each item; returning here leaves the remaining items
                    // unprocessed and not reported as progress.
                    if (!status.ContinueProcessing)
                        return;

                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);

                    try
                    {
                        // Runs before the Sync check, so the hook is called for items that end up
                        // skipped as well.
                        Automation?.BeforeAddItem(this, compareItemInvariant, null);

                        if (compareItemInvariant.Sync)
                        {
                            var targetItemToSend = new Dictionary<string, object>();

                            // ProcessAddItem calls this for each mapped column. Null values are
                            // left out of the payload entirely. DateTime columns are converted
                            // first, and a value that does not convert to a date is dropped.
                            var callback = new Action<DataCompareColumnItem, string, object>((dcci, columnName, value) =>
                            {
                                if (value == null)
                                    return;

                                if (dcci.ColumnDataType == typeof(DateTime))
                                {
                                    var datetime = DataSchemaTypeConverter.ConvertTo<DateTime?>(value);
                                    
                                    if (datetime.HasValue)
                                    {
                                        // SpecifyKind only marks the value as UTC without shifting
                                        // it, so 10:00 is sent as 10:00 UTC.
                                        if (DataSourceReader.DateTimeHandling == DateTimeKind.Utc)
                                        {
                                            targetItemToSend[columnName] = DateTime.SpecifyKind(datetime.Value, DateTimeKind.Utc);
                                            return;
                                        }

                                        targetItemToSend[columnName] = datetime.Value;
                                    }
                                    return;                                   
                                }
                                
                                targetItemToSend[columnName] = value;
                            });

                            ProcessAddItem(Mapping, compareItemInvariant, callback);
                            
                            // If every mapped value was null, no request is sent and AfterAddItem
                            // is not called.
                            if (targetItemToSend.Any())
                            {
                                // The single item is wrapped in an items array and posted to the
                                // path combined from Url, "list" and ListName.
                                var response = WebRequestHelper.PostRequestAsJson(new {items = new[] {targetItemToSend}}, WebRequestHelper.CombinePaths(DataSourceReader.Url, "list", DataSourceReader.ListName));
                                // Takes the key column of the first returned item as the new id.
                                // If the response has no items or no such field, null is passed to
                                // the hook.
                                int? newUpdateKeyId = response["items"]?.FirstOrDefault()?[DataSourceReader.UpdateKeyColumn]?.ToObject<int>();
                                Automation?.AfterAddItem(this, compareItemInvariant, newUpdateKeyId);        
                            }                            
                        }

                        // Clear the diff state after syncronization, this is so the data can be re-used
                        ClearSyncStatus(compareItem);
                    }
                    catch (WebException e)
                    {
                        // WebException is caught before SystemException because it also derives
                        // from it. This call binds to the WebException overload of HandleError,
                        // which can log the server's response body.
                        Automation?.ErrorItem(this, compareItemInvariant, null, e);
                        HandleError(status, e);
                    }
                    catch (SystemException e)
                    {
                        // Other system exceptions go to the Exception overload, which logs only
                        // the message. Exceptions outside SystemException are not caught here.
                        Automation?.ErrorItem(this, compareItemInvariant, null, e);
                        HandleError(status, e);
                    }
                    finally
                    {
                        // Runs on success, skip or error alike, so the count always ends equal to
                        // the number of items reached.
                        status.Progress(items.Count, ++progress);
                    }
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var progress = 0;
                foreach (var compareItem in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);
                    // Read before the try block so that the same id is available to the before,
                    // after and error hooks.
                    var idColumnValue = compareItemInvariant.GetTargetIdentifier<int>();
                    
                    try
                    {
                        Automation?.BeforeUpdateItem(this, compareItemInvariant, idColumnValue);

                        if (compareItemInvariant.Sync)
                        {
                            // The payload is seeded with the key column, converted to the type
                            // that Type.GetType resolves from UpdateKeyColumnDataType, so the
                            // request names the row to change.
                            var targetItemToSend = new Dictionary<string, object>
                            {
                                {DataSourceReader.UpdateKeyColumn, DataSchemaTypeConverter.ConvertTo(compareItemInvariant.GetTargetIdentifier<object>(), Type.GetType(DataSourceReader.UpdateKeyColumnDataType))}
                            };

                            var callback = new Action<DataCompareColumnItem, string, object>((dcci, columnName, value) =>
                            {
                                // Skips the key column, so a mapped value cannot overwrite the
                                // identifier set above.
                                if (columnName.Equals(DataSourceReader.UpdateKeyColumn))
                                    return;

                                // Unlike the add callback, null values are kept here, so a column
                                // that became empty is sent as null.
                                if (value != null && dcci.ColumnDataType == typeof(DateTime))
                                {
                                    var datetime = DataSchemaTypeConverter.ConvertTo<DateTime?>(value);

                                    if (datetime.HasValue)
                                    {
                                        if (DataSourceReader.DateTimeHandling == DateTimeKind.Utc)
                                        {
                                            targetItemToSend[columnName] = DateTime.SpecifyKind(datetime.Value, DateTimeKind.Utc);
                                            return;
                                        }
                                        
                                        targetItemToSend[columnName] = datetime.Value;
                                    }
                                    return;
                                }
                                    
                                targetItemToSend[columnName] = value;
                            });

                            ProcessUpdateItem(Mapping, compareItemInvariant, callback);
                            
                            // Sent even when only the key is in the payload; the body wraps the
                            // single item in an items array, as for adds.
                            WebRequestHelper.PutRequestAsJson(new { items = new[] { targetItemToSend } }, WebRequestHelper.CombinePaths(DataSourceReader.Url, "list", DataSourceReader.ListName));
                            Automation?.AfterUpdateItem(this, compareItemInvariant, idColumnValue);
                        }

                        // Clear the diff state after processing, so the data can be re-used.
                        ClearSyncStatus(compareItem);
                    }
                    catch (WebException e)
                    {
                        Automation?.ErrorItem(this, compareItemInvariant, idColumnValue, e);
                        HandleError(status, e);
                    }
                    catch (SystemException e)
                    {
                        Automation?.ErrorItem(this, compareItemInvariant, idColumnValue, e);
                        HandleError(status, e);
                    }
                    finally
                    {
                        status.Progress(items.Count, ++progress);
                    }
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var progress = 0;
                foreach (var compareItem in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);

                    var idColumnValue = compareItemInvariant.GetTargetIdentifier<int>();

                    try
                    {
                        Automation?.BeforeDeleteItem(this, compareItemInvariant, idColumnValue);

                        if (compareItemInvariant.Sync)
                        {
                            // The delete body carries only the integer target id, as {items:[id]}.
                            int[] ids = new[] {idColumnValue};

                            WebRequestHelper.DeleteRequestAsJson(new { items = ids }, WebRequestHelper.CombinePaths(DataSourceReader.Url, "list", DataSourceReader.ListName));
                            Automation?.AfterDeleteItem(this, compareItemInvariant, idColumnValue);    
                        }

                        // Clear the diff state after processing, so the data can be re-used.
                        ClearSyncStatus(compareItem);
                    }
                    catch (WebException e)
                    {
                        Automation?.ErrorItem(this, compareItemInvariant, idColumnValue, e);
                        HandleError(status, e);
                    }
                    catch (SystemException e)
                    {
                        Automation?.ErrorItem(this, compareItemInvariant, idColumnValue, e);
                        HandleError(status, e);
                    }
                    finally
                    {
                        status.Progress(items.Count, ++progress);
                    }
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // With any other reader type the cast yields null and the whole call does nothing.
            DataSourceReader = reader as WebStoreDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                // The mapping and request helper are rebuilt on every Execute call and are shared
                // by all three phases.
                WebRequestHelper = DataSourceReader.GetWebRequestHelper();

                // Add new items
                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                // Update changed items
                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                // delete unknown items
                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }

        /// <summary>
        /// Handles non-web failures: when FailOnError is off it only logs the message; otherwise it
        /// rethrows, which ends the current phase and Execute itself.
        /// </summary>
        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            if (!status.FailOnError)
                status.LogMessage(e.Message);

            if (status.FailOnError)
                throw e;
        }

        /// <summary>
        /// With FailOnError the exception is rethrown before anything is logged. Otherwise, if the
        /// server sent a response, the message is logged with the response body, and nothing is
        /// logged when the body is empty. Without a response, only the message is logged.
        /// </summary>
        private void HandleError(IDataSynchronizationStatus status, WebException e)
        {
            if (status.FailOnError)
                throw e;

            if (e.Response != null)
            {
                // The response stream and its reader are disposed once the body has been read to
                // the end.
                using (var dataStream = e.Response.GetResponseStream())
                {
                    if (dataStream != null)
                    {
                        using (var reader = new StreamReader(dataStream))
                        {
                            var responseFromServer = reader.ReadToEnd();
                            
                            if(!string.IsNullOrEmpty(responseFromServer))
                                status.LogMessage(e.Message + Environment.NewLine + responseFromServer);
                        }    
                    }
                }                
            }
            else
            {
                if (!status.FailOnError)
                    status.LogMessage(e.Message);
            }
        }
    }
}
