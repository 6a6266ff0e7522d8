using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.WebStore
{
    /// <summary>
    /// Pushes add, update and delete batches to the configured list as JSON requests, sending up
    /// to the reader's UpdateBatchSize items per request.
    /// </summary>
    public class WebStoreDataSourceWriter : DataWriterProviderBase
    {
        private WebStoreDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private HttpWebRequestHelper WebRequestHelper { get; set; }

        private object ToTargetValue(DataCompareColumnItem dcci, object value)
        {
            if (value != null && dcci.ColumnDataType == typeof(DateTime))
            {
                var datetime = DataSchemaTypeConverter.ConvertTo<DateTime?>(value);

                if (!datetime.HasValue)
                    return null;

                return DataSourceReader.DateTimeHandling == DateTimeKind.Utc ? DateTime.SpecifyKind(datetime.Value, DateTimeKind.Utc) : datetime.Value;
            }

            return value;
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var chunk in LinqHelper.ChunkList(items, DataSourceReader.UpdateBatchSize))
            {
                if (!status.ContinueProcessing)
                    return;

                var batch = new List<Dictionary<string, object>>();
                var batchItems = new List<DataCompareItemInvariant>();

                foreach (var compareItem in chunk)
                {
                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);

                    Automation?.BeforeAddItem(this, compareItemInvariant, null);

                    if (compareItemInvariant.Sync)
                    {
                        var targetItemToSend = new Dictionary<string, object>();

                        ProcessAddItem(Mapping, compareItemInvariant, (dcci, columnName, value) =>
                        {
                            // Null values are left out of the added record entirely.
                            var targetValue = ToTargetValue(dcci, value);
                            if (targetValue != null)
                                targetItemToSend[columnName] = targetValue;
                        });

                        if (targetItemToSend.Any())
                        {
                            batch.Add(targetItemToSend);
                            batchItems.Add(compareItemInvariant);
                        }
                    }

                    ClearSyncStatus(compareItem);
                }

                try
                {
                    if (batch.Count > 0)
                    {
                        var response = WebRequestHelper.PostRequestAsJson(new { returnResult = Automation != null, items = batch }, WebRequestHelper.CombinePaths(DataSourceReader.Url, "list", DataSourceReader.ListName));

                        // The new keys come back in the order the items were sent.
                        var returned = response["items"]?.ToList();
                        for (var i = 0; i < batchItems.Count; i++)
                        {
                            int? newUpdateKeyId = returned != null && i < returned.Count ? returned[i][DataSourceReader.UpdateKeyColumn]?.ToObject<int>() : null;
                            Automation?.AfterAddItem(this, batchItems[i], newUpdateKeyId);
                        }
                    }
                }
                catch (WebException e)
                {
                    foreach (var item in batchItems)
                        Automation?.ErrorItem(this, item, null, e);
                    HandleError(status, e);
                }
                catch (SystemException e)
                {
                    foreach (var item in batchItems)
                        Automation?.ErrorItem(this, item, null, e);
                    HandleError(status, e);
                }
                finally
                {
                    progress += chunk.Count();
                    status.Progress(items.Count, progress);
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var chunk in LinqHelper.ChunkList(items, DataSourceReader.UpdateBatchSize))
            {
                if (!status.ContinueProcessing)
                    return;

                var batch = new List<Dictionary<string, object>>();
                var batchItems = new List<DataCompareItemInvariant>();

                foreach (var compareItem in chunk)
                {
                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);
                    var idColumnValue = compareItemInvariant.GetTargetIdentifier<int>();

                    Automation?.BeforeUpdateItem(this, compareItemInvariant, idColumnValue);

                    if (compareItemInvariant.Sync)
                    {
                        // The key goes in first, converted to the type named by UpdateKeyColumnDataType.
                        var targetItemToSend = new Dictionary<string, object>
                        {
                            {DataSourceReader.UpdateKeyColumn, DataSchemaTypeConverter.ConvertTo(compareItemInvariant.GetTargetIdentifier<object>(), Type.GetType(DataSourceReader.UpdateKeyColumnDataType))}
                        };

                        ProcessUpdateItem(Mapping, compareItemInvariant, (dcci, columnName, value) =>
                        {
                            if (columnName.Equals(DataSourceReader.UpdateKeyColumn))
                                return;

                            // Nulls are sent on update, so a mapped column can be cleared on the target.
                            targetItemToSend[columnName] = ToTargetValue(dcci, value);
                        });

                        batch.Add(targetItemToSend);
                        batchItems.Add(compareItemInvariant);
                    }

                    ClearSyncStatus(compareItem);
                }

                try
                {
                    if (batch.Count > 0)
                    {
                        WebRequestHelper.PutRequestAsJson(new { items = batch }, WebRequestHelper.CombinePaths(DataSourceReader.Url, "list", DataSourceReader.ListName));

                        foreach (var item in batchItems)
                            Automation?.AfterUpdateItem(this, item, item.GetTargetIdentifier<int>());
                    }
                }
                catch (WebException e)
                {
                    foreach (var item in batchItems)
                        Automation?.ErrorItem(this, item, item.GetTargetIdentifier<int>(), e);
                    HandleError(status, e);
                }
                catch (SystemException e)
                {
                    foreach (var item in batchItems)
                        Automation?.ErrorItem(this, item, item.GetTargetIdentifier<int>(), e);
                    HandleError(status, e);
                }
                finally
                {
                    progress += chunk.Count();
                    status.Progress(items.Count, progress);
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var chunk in LinqHelper.ChunkList(items, DataSourceReader.UpdateBatchSize))
            {
                if (!status.ContinueProcessing)
                    return;

                var ids = new List<int>();
                var batchItems = new List<DataCompareItemInvariant>();

                foreach (var compareItem in chunk)
                {
                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);
                    var idColumnValue = compareItemInvariant.GetTargetIdentifier<int>();

                    Automation?.BeforeDeleteItem(this, compareItemInvariant, idColumnValue);

                    if (compareItemInvariant.Sync)
                    {
                        ids.Add(idColumnValue);
                        batchItems.Add(compareItemInvariant);
                    }

                    ClearSyncStatus(compareItem);
                }

                try
                {
                    if (ids.Count > 0)
                    {
                        WebRequestHelper.DeleteRequestAsJson(new { items = ids }, WebRequestHelper.CombinePaths(DataSourceReader.Url, "list", DataSourceReader.ListName));

                        foreach (var item in batchItems)
                            Automation?.AfterDeleteItem(this, item, item.GetTargetIdentifier<int>());
                    }
                }
                catch (WebException e)
                {
                    foreach (var item in batchItems)
                        Automation?.ErrorItem(this, item, item.GetTargetIdentifier<int>(), e);
                    HandleError(status, e);
                }
                catch (SystemException e)
                {
                    foreach (var item in batchItems)
                        Automation?.ErrorItem(this, item, item.GetTargetIdentifier<int>(), e);
                    HandleError(status, e);
                }
                finally
                {
                    progress += chunk.Count();
                    status.Progress(items.Count, progress);
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as WebStoreDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                WebRequestHelper = DataSourceReader.GetWebRequestHelper();

                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }

        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            if (status.FailOnError)
                throw e;

            status.LogMessage(e.Message);
        }

        private static void HandleError(IDataSynchronizationStatus status, WebException e)
        {
            if (status.FailOnError)
                throw e;

            if (e.Response != null)
            {
                using (var dataStream = e.Response.GetResponseStream())
                using (var reader = new StreamReader(dataStream))
                {
                    status.LogMessage(e.Message + Environment.NewLine + reader.ReadToEnd());
                }
            }
            else
            {
                status.LogMessage(e.Message);
            }
        }
    }
}
