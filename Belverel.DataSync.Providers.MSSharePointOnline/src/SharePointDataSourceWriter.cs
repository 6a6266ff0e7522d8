using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSSharePointOnline
{
    /// <summary>
    /// Writes the compare results to the SharePoint Online list item by item through the REST API:
    /// POST items to add, MERGE items(id) to update, and DELETE or recycle() items(id) to delete,
    /// as DeleteOperationBehaviour says. In a document library an item is a file: it is added by posting the source
    /// row's file, then its fields are set; updates post the file again only when DocumentLibraryUpdateBehaviour is FileAndMetadata.
    /// </summary>
    public class SharePointDataSourceWriter : DataWriterProviderBase
    {
        private SharePointDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private HttpWebRequestHelper WebRequestHelper { get; set; }
        private Dictionary<string, string> FieldNames { get; set; }
        private ISharePointFileUpload FileUpload { get; set; }

        private string ItemsUrl => $"{DataSourceReader.ListApiUrl(DataSourceReader.ListName)}/items";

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

        private Dictionary<string, object> NewItem()
        {
            return new Dictionary<string, object>
            {
                { "__metadata", new Dictionary<string, object> { { "type", DataSourceReader.ListItemEntityTypeFullName } } }
            };
        }

        /// <summary>Posts to an item URL, with X-HTTP-Method standing for MERGE or DELETE.</summary>
        private string PostItem(string url, string httpMethod, Dictionary<string, object> item)
        {
            var webHelper = WebRequestHelper.Copy();
            if (httpMethod != null)
            {
                webHelper.AddRequestHeader("X-HTTP-Method", httpMethod);
                webHelper.AddRequestHeader("IF-MATCH", "*");
            }

            return webHelper.PostRequest(item == null ? null : webHelper.ToJsonString(item), SharePointDataSourceReader.ODataVerbose, SharePointDataSourceReader.ODataVerbose, url);
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var compareItem in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var compareItemInvariant = new DataCompareItemInvariant(compareItem);

                try
                {
                    Automation?.BeforeAddItem(this, compareItemInvariant, null);

                    if (compareItemInvariant.Sync)
                    {
                        var targetItemToSend = NewItem();

                        ProcessAddItem(Mapping, compareItemInvariant, (dcci, columnName, value) =>
                        {
                            var targetValue = ToTargetValue(dcci, value);
                            if (targetValue != null)
                                targetItemToSend[SharePointDataSourceReader.GetInternalName(FieldNames, columnName)] = targetValue;
                        });

                        var id = DataSourceReader.IsDocumentLibrary ? AddDocument(compareItem, targetItemToSend) : HttpWebRequestHelper.FromJson(PostItem(ItemsUrl, null, targetItemToSend))["d"]?["ID"]?.ToObject<int>();

                        Automation?.AfterAddItem(this, compareItemInvariant, id);
                    }

                    ClearSyncStatus(compareItem);
                }
                catch (WebException e)
                {
                    Automation?.ErrorItem(this, compareItemInvariant, null, e);
                    HandleError(status, e);
                }
                catch (SystemException e)
                {
                    Automation?.ErrorItem(this, compareItemInvariant, null, e);
                    HandleError(status, e);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        /// <summary>Posts the source row's file into the library folder, then sets the fields on the item the file made.</summary>
        private int AddDocument(DataCompareItem item, Dictionary<string, object> fields)
        {
            var itemUrl = Utility.CombineWebPath(Utility.CombineWebPath(DataSourceReader.RootFolder, DataSourceReader.ListFolder), DataCompare.SourceObject.GetFileName(item, 0));
            UploadFile(item, itemUrl);

            var id = SharePointDataSourceReader.GetJson(WebRequestHelper, $"{DataSourceReader.WebApiUrl}/GetFileByServerRelativeUrl('{SharePointDataSourceReader.EscapeODataString(itemUrl)}')/ListItemAllFields?$select=ID")["d"]["ID"].ToObject<int>();
            PostItem($"{ItemsUrl}({id})", "MERGE", fields);
            return id;
        }

        /// <summary>Uploads the source row's file (its blob data, as a temp file) to the document at itemUrl.</summary>
        private void UploadFile(DataCompareItem item, string itemUrl)
        {
            var sourceFile = DataCompare.SourceObject.GetBlobTempFile(item, 0);

            try
            {
                if (!FileUpload.CanUploadFile(sourceFile))
                    throw new FileNotFoundException("The source file cannot be uploaded.", sourceFile);

                FileUpload.UploadFile(WebRequestHelper.Copy(), itemUrl, sourceFile);
            }
            finally
            {
                File.Delete(sourceFile);
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var compareItem in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var compareItemInvariant = new DataCompareItemInvariant(compareItem);
                var id = compareItemInvariant.GetTargetIdentifier<int>();

                try
                {
                    Automation?.BeforeUpdateItem(this, compareItemInvariant, id);

                    if (compareItemInvariant.Sync)
                    {
                        var targetItemToSend = NewItem();

                        ProcessUpdateItem(Mapping, compareItemInvariant, (dcci, columnName, value) =>
                        {
                            if (columnName.Equals("ID", StringComparison.OrdinalIgnoreCase))
                                return;

                            // Nulls are sent on update, so a mapped column can be cleared.
                            targetItemToSend[SharePointDataSourceReader.GetInternalName(FieldNames, columnName)] = ToTargetValue(dcci, value);
                        });

                        if (DataSourceReader.IsDocumentLibrary && DataSourceReader.DocumentLibraryUpdateBehaviour == LibraryUpdateBehaviour.FileAndMetadata)
                            UploadFile(compareItem, SharePointDataSourceReader.GetJson(WebRequestHelper, $"{ItemsUrl}({id})?$select=FileRef")["d"]["FileRef"].ToObject<string>());

                        PostItem($"{ItemsUrl}({id})", "MERGE", targetItemToSend);

                        Automation?.AfterUpdateItem(this, compareItemInvariant, id);
                    }

                    ClearSyncStatus(compareItem);
                }
                catch (WebException e)
                {
                    Automation?.ErrorItem(this, compareItemInvariant, id, e);
                    HandleError(status, e);
                }
                catch (SystemException e)
                {
                    Automation?.ErrorItem(this, compareItemInvariant, id, e);
                    HandleError(status, e);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var compareItem in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var compareItemInvariant = new DataCompareItemInvariant(compareItem);
                var id = compareItemInvariant.GetTargetIdentifier<int>();

                try
                {
                    Automation?.BeforeDeleteItem(this, compareItemInvariant, id);

                    if (compareItemInvariant.Sync)
                    {
                        if (DataSourceReader.DeleteOperationBehaviour == SharePointDeleteOperationBehaviour.Recycle)
                            PostItem($"{ItemsUrl}({id})/recycle()", null, null);
                        else
                            PostItem($"{ItemsUrl}({id})", "DELETE", null);

                        Automation?.AfterDeleteItem(this, compareItemInvariant, id);
                    }

                    ClearSyncStatus(compareItem);
                }
                catch (WebException e)
                {
                    Automation?.ErrorItem(this, compareItemInvariant, id, e);
                    HandleError(status, e);
                }
                catch (SystemException e)
                {
                    Automation?.ErrorItem(this, compareItemInvariant, id, e);
                    HandleError(status, e);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as SharePointDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                WebRequestHelper = DataSourceReader.GetWebRequestHelper();
                FileUpload = new SharePointFileUpload(DataSourceReader.WebApiUrl);

                // Items are written as the list's entity type, read with the list.
                if (string.IsNullOrEmpty(DataSourceReader.ListItemEntityTypeFullName))
                    DataSourceReader.LoadListInfo(WebRequestHelper);

                // Columns go by the fields' display names; items are written by internal names.
                FieldNames = DataSourceReader.GetFieldInternalNames(WebRequestHelper);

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
