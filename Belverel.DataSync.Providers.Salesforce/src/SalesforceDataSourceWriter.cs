/*
 * Writes compare results back to one Salesforce object through its REST API. Execute binds the
 * reader, a schema mapping and a connection. It then runs adds, updates and deletes in that order,
 * and each stage is skipped once status.ContinueProcessing is false. For every item the add or
 * update method builds a JSON body from the mapped columns, sends POST, PATCH or DELETE to the
 * sobjects URL, and calls the Automation hooks before, after and on error. After each item the
 * Sforce-Limit-Info response header is saved in ApiInfo, and Execute copies that value to the
 * connection at the end.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync.Providers.Salesforce
{
    public class SalesforceDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// These four properties are set only by Execute, so AddItems, UpdateItems and DeleteItems
        /// expect Execute to have run first.
        /// </summary>
        private SalesforceDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private SalesforceClientConnection Connection { get; set; }
        /// <summary>
        /// Holds the last Sforce-Limit-Info header seen. It is kept across items because GetApiInfo
        /// returns this value when a response lacks the header.
        /// </summary>
        private string ApiInfo { get; set; }

        /// <summary>
        /// Add Items to the Target.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list returns before any request helper is created.
            if (items == null || items.Count <= 0)
                return;

            var progress = 0;

            // One helper serves every item in the loop, so its ResponseHeaders always belong to
            // the most recent request.
            var helper = Connection.GetRequestHelper();

            foreach (var diffRow in items)
            {
                // Checked before each item. Returning here leaves the remaining items unsent and
                // skips their progress reports.
                if (!status.ContinueProcessing)
                    return;

                var i = new DataCompareItemInvariant(diffRow);

                try
                {
                    // The hook runs for every item, before Sync is read.
                    Automation?.BeforeAddItem(this, i, null);

                    // Items with Sync false send no request but still reach ClearSyncStatus below.
                    if (i.Sync)
                    {
                        var targetItem = new Dictionary<string, object>();

                        // ProcessAddItem calls this lambda once per mapped column. Read-only
                        // columns and null values are left out of the POST body entirely.
                        ProcessAddItem(Mapping, i, (dcci, columnName, value) =>
                        {
                            if (dcci.ReadOnly)
                                return;

                            if (value != null)
                            {
                                if (value is DateTime)
                                {
                                    var dateValue = (DateTime)value;

                                    // SpecifyKind only relabels the kind and keeps the clock
                                    // value, so an Unspecified 10:00 is sent as 10:00Z. In the
                                    // else branch the serializer's DateTimeZoneHandling.Utc
                                    // converts a Local value instead: 10:00 Local at UTC+2 is sent
                                    // as 08:00Z.
                                    if (DataSourceReader.DateTimeHandling == DateTimeKind.Utc)
                                    {
                                        targetItem[columnName] = DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
                                    }
                                    else
                                    {
                                        targetItem[columnName] = dateValue;
                                    }
                                }
                                else
                                {
                                    targetItem[columnName] = value;
                                }
                            }
                        });

                        // The object name is URI-escaped into the path. The "id" of the created
                        // record, read from the response, is handed to AfterAddItem as the new
                        // target identifier.
                        var jsonToken = helper.PostRequestAsJson(JsonConvert.SerializeObject(targetItem, DefaultJsonSerializerSettings),
                            $"{Connection.InstanceUrl}{Connection.ApiVersion}/sobjects/{Uri.EscapeDataString(DataSourceReader.ObjectName)}");

                        Automation?.AfterAddItem(this, i, jsonToken["id"].ToObject<string>());

                    }

                    // Reached only when nothing above threw, whether or not a request was sent.
                    ClearSyncStatus(diffRow);
                }
                catch (SystemException e)
                {
                    // Only SystemException is caught here. Any other exception type leaves the
                    // loop and the method.
                    Automation?.ErrorItem(this, i, null, e);
                    HandleError(status, e);
                }
                finally
                {
                    // Runs in finally, so failed items also advance the counter. Progress
                    // therefore counts items processed, not items that succeeded.
                    status.Progress(items.Count, ++progress);
                    ApiInfo = GetApiInfo(helper);
                }
            }
        }

        /// <summary>
        /// Update the target with the items.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            var progress = 0;

            var helper = Connection.GetRequestHelper();

            foreach (var diffRow in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var i = new DataCompareItemInvariant(diffRow);

                // Read outside the try so the error hook can receive it. An exception thrown here
                // is not caught by the handler below.
                var id = i.GetTargetIdentifier<string>();

                try
                {
                    Automation?.BeforeUpdateItem(this, i, id);

                    if (i.Sync)
                    {
                        var targetItem = new Dictionary<string, object>();

                        // Unlike AddItems, this lambda also writes null values, so the PATCH body
                        // carries explicit nulls for them.
                        ProcessUpdateItem(Mapping, i, (dcci, columnName, value) =>
                        {
                            if (dcci.ReadOnly)
                                return;

                            if (value != null)
                            {
                                if (value is DateTime)
                                {
                                    var dateValue = (DateTime)value;

                                    if (DataSourceReader.DateTimeHandling == DateTimeKind.Utc)
                                    {
                                        targetItem[columnName] = DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
                                    }
                                    else
                                    {
                                        targetItem[columnName] = dateValue;
                                    }
                                }
                                else
                                {
                                    targetItem[columnName] = value;
                                }
                            }
                            else
                            {
                                // Handle null values.
                                targetItem[columnName] = value;
                            }
                        });

                        // PATCH to the record URL. The object name is escaped, but the id is
                        // appended as it is.
                        helper.PatchRequestAsJson(JsonConvert.SerializeObject(targetItem, DefaultJsonSerializerSettings),
                            $"{Connection.InstanceUrl}{Connection.ApiVersion}/sobjects/{Uri.EscapeDataString(DataSourceReader.ObjectName)}/{id}");

                        Automation?.AfterUpdateItem(this, i, id);

                    }

                    ClearSyncStatus(diffRow);
                }
                catch (SystemException e)
                {
                    Automation?.ErrorItem(this, i, id, e);
                    HandleError(status, e);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                    ApiInfo = GetApiInfo(helper);
                }
            }
        }

        /// <summary>
        /// With FailOnError false the message is logged and the caller's loop moves on to the next
        /// item. With FailOnError true the exception is rethrown, which ends the loop and Execute.
        /// </summary>
        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            if (!status.FailOnError)
            {
                status.LogMessage(e.Message);
            }

            if (status.FailOnError)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the header when present and otherwise the previous value, so a response without
        /// the header never clears ApiInfo.
        /// </summary>
        private string GetApiInfo(HttpWebRequestHelper helper)
        {
            if (helper.ResponseHeaders == null)
                return ApiInfo;

            if (helper.ResponseHeaders.TryGetValue("Sforce-Limit-Info", out string apiInfo))
            {
                return apiInfo;
            }

            return ApiInfo;
        }

        /// <summary>
        /// Delete the items in the target based on the playback status of the compare item.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            var progress = 0;

            var helper = Connection.GetRequestHelper();

            foreach (var diffRow in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var i = new DataCompareItemInvariant(diffRow);

                // Read before the try, as in UpdateItems, so ErrorItem can receive it.
                var id = i.GetTargetIdentifier<string>();

                try
                {
                    Automation?.BeforeDeleteItem(this, i, id);

                    if (i.Sync)
                    {
                        // Sends DELETE with no body to the record URL.
                        helper.DeleteRequestAsJson(null, $"{Connection.InstanceUrl}{Connection.ApiVersion}/sobjects/{Uri.EscapeDataString(DataSourceReader.ObjectName)}/{id}");

                        Automation?.AfterDeleteItem(this, i, id);
                    }

                    ClearSyncStatus(diffRow);
                }
                catch (SystemException e)
                {
                    Automation?.ErrorItem(this, i, id, e);
                    HandleError(status, e);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                    ApiInfo = GetApiInfo(helper);
                }
            }
        }

        /// <summary>
        /// Execute the steps to playback the differences to the target.
        /// </summary>
        /// <param name="addItems"></param>
        /// <param name="updateItems"></param>
        /// <param name="deleteItems"></param>
        /// <param name="reader"></param>
        /// <param name="status"></param>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // With any reader other than a Salesforce one, Execute returns silently and nothing is
            // written.
            DataSourceReader = reader as SalesforceDataSourceReader;

            if (DataSourceReader == null)
                return;

            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
            Connection = DataSourceReader.GetConnection();

            // Each stage checks ContinueProcessing again, so a cancellation during adds also skips
            // updates and deletes.
            if (addItems != null && status.ContinueProcessing)
                AddItems(addItems, status);

            if (updateItems != null && status.ContinueProcessing)
                UpdateItems(updateItems, status);

            if (deleteItems != null && status.ContinueProcessing)
                DeleteItems(deleteItems, status);

            // Publishes the last limit info captured during the run. If no request was made, the
            // value is whatever this writer last held.
            Connection.ApiInfo = ApiInfo;
        }

        /// <summary>
        /// Used for every request body. Utc zone handling serializes Local DateTime values
        /// converted to UTC.
        /// </summary>
        private JsonSerializerSettings DefaultJsonSerializerSettings { get; } = new()
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        };
    }
}
