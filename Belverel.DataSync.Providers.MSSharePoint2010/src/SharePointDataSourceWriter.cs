using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSSharePoint2010
{
    /// <summary>
    /// Writes the compare results to the SharePoint 2010 list through the Lists web service:
    /// UpdateListItems batches of UpdateBatchSize methods (New, Update, Delete), each answered by
    /// a Result with its ErrorCode and, for new items, the row that was made. In a document library
    /// an item is a file: it is added by PUTting the source row's file into the library folder, then
    /// its fields are updated; updates PUT the file again only when DocumentLibraryUpdateBehaviour
    /// is FileAndMetadata, and deletes name the item's FileRef.
    /// </summary>
    public class SharePointDataSourceWriter : DataWriterProviderBase
    {
        private const string NoError = "0x00000000";

        private SharePointDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private ListWS.Lists ListService { get; set; }
        private SharePointSession Session { get; set; }
        private Dictionary<string, string> FieldNames { get; set; }

        /// <summary>A value as the Lists service takes it: dates in UTC (the batch is DateInUtc), booleans 1/0, numbers invariant.</summary>
        private string ToTargetValue(DataCompareColumnItem dcci, object value)
        {
            if (value == null)
                return null;

            if (dcci.ColumnDataType == typeof(DateTime) || value is DateTime)
            {
                var datetime = DataSchemaTypeConverter.ConvertTo<DateTime?>(value);

                if (!datetime.HasValue)
                    return null;

                var utc = DataSourceReader.DateTimeHandling == DateTimeKind.Utc ? DateTime.SpecifyKind(datetime.Value, DateTimeKind.Utc) : datetime.Value.ToUniversalTime();
                return utc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }

            if (value is bool b)
                return b ? "1" : "0";

            if (value is IFormattable f)
                return f.ToString(null, CultureInfo.InvariantCulture);

            return value.ToString();
        }

        private static XmlElement AddMethod(XmlElement batch, int id, string cmd, string itemId)
        {
            var method = batch.OwnerDocument.CreateElement("Method");
            method.SetAttribute("ID", id.ToString(CultureInfo.InvariantCulture));
            method.SetAttribute("Cmd", cmd);
            batch.AppendChild(method);
            AddField(method, "ID", itemId);
            return method;
        }

        private static void AddField(XmlElement method, string name, string value)
        {
            var field = method.OwnerDocument.CreateElement("Field");
            field.SetAttribute("Name", name);
            field.InnerText = value ?? string.Empty;
            method.AppendChild(field);
        }

        /// <summary>
        /// Sends the items UpdateBatchSize at a time. addMethod fills an item's Method (and returns
        /// false to leave the item out); done gets each item with the ID of the row its Result
        /// names, or the error its ErrorCode gives.
        /// </summary>
        private void WriteBatches(List<DataCompareItem> items, IDataSynchronizationStatus status, Func<DataCompareItem, DataCompareItemInvariant, XmlElement, int, bool> addMethod, Action<DataCompareItemInvariant, int?> done, Action<DataCompareItemInvariant, Exception> failed)
        {
            var progress = 0;
            var batchSize = DataSourceReader.UpdateBatchSize > 0 ? DataSourceReader.UpdateBatchSize : 1;

            foreach (var chunk in items.Select((item, index) => new { item, index }).GroupBy(x => x.index / batchSize, x => x.item))
            {
                if (!status.ContinueProcessing)
                    return;

                var doc = new XmlDocument();
                var batch = doc.CreateElement("Batch");
                batch.SetAttribute("OnError", "Continue");
                batch.SetAttribute("DateInUtc", "TRUE");
                if (!string.IsNullOrEmpty(DataSourceReader.ListFolder))
                    batch.SetAttribute("RootFolder", Utility.CombineWebPath(DataSourceReader.RootFolder, DataSourceReader.ListFolder));
                doc.AppendChild(batch);

                var sent = new Dictionary<string, Tuple<DataCompareItem, DataCompareItemInvariant>>();
                var chunkItems = chunk.ToList();

                foreach (var compareItem in chunkItems)
                {
                    var compareItemInvariant = new DataCompareItemInvariant(compareItem);
                    var methodId = sent.Count + 1;

                    try
                    {
                        if (addMethod(compareItem, compareItemInvariant, batch, methodId))
                            sent[methodId.ToString(CultureInfo.InvariantCulture)] = Tuple.Create(compareItem, compareItemInvariant);
                        else
                            ClearSyncStatus(compareItem);
                    }
                    catch (SystemException e)
                    {
                        failed(compareItemInvariant, e);
                        HandleError(status, e);
                    }
                }

                try
                {
                    if (sent.Count > 0)
                    {
                        var results = ListService.UpdateListItems(DataSourceReader.ListName, batch) as XmlElement;

                        foreach (var result in results.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Result"))
                        {
                            // A Result's ID is "{method id},{Cmd}".
                            var methodId = result.GetAttribute("ID").Split(',')[0];
                            if (!sent.TryGetValue(methodId, out var sentItem))
                                continue;

                            var errorCode = result.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "ErrorCode")?.InnerText;
                            if (errorCode == NoError)
                            {
                                var row = result.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "row");
                                int? id = row != null && int.TryParse(row.GetAttribute("ows_ID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int?)null;

                                done(sentItem.Item2, id);
                                ClearSyncStatus(sentItem.Item1);
                            }
                            else
                            {
                                var errorText = result.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "ErrorText")?.InnerText;
                                var e = new ApplicationException(string.Format("SharePoint Error {0}: {1}", errorCode, errorText));
                                failed(sentItem.Item2, e);
                                HandleError(status, e);
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    HandleError(status, e);
                }
                catch (SoapException e)
                {
                    HandleError(status, e);
                }
                finally
                {
                    progress += chunkItems.Count;
                    status.Progress(items.Count, progress);
                }
            }
        }

        /// <summary>
        /// PUTs the source row's file to fileRef (server-relative), or when null into the library
        /// folder under the row's file name, and returns the ID of the item that holds it.
        /// </summary>
        private int UploadDocument(DataCompareItem item, string fileRef)
        {
            var data = DataCompare.SourceObject.GetBlobData(item, 0);
            if (data == null)
                throw new FileNotFoundException("The source row has no file to upload.", DataCompare.SourceObject.GetFileName(item, 0));

            if (fileRef == null)
                fileRef = Utility.CombineWebPath(Utility.CombineWebPath(DataSourceReader.RootFolder, DataSourceReader.ListFolder), DataCompare.SourceObject.GetFileName(item, 0));

            using (var client = Session.GetWebClient(DataSourceReader.SharePointUrl, DataSourceReader.Timeout))
            {
                client.UploadData(new Uri(new Uri(DataSourceReader.SharePointUrl), fileRef), WebRequestMethods.Http.Put, data);
            }

            var row = FindItem("FileRef", "Text", fileRef);
            if (row == null)
                throw new FileNotFoundException("The uploaded file has no list item.", fileRef);

            return int.Parse(row.GetAttribute("ows_ID"), CultureInfo.InvariantCulture);
        }

        /// <summary>The server-relative path of a library item's file.</summary>
        private string GetFileRef(int id)
        {
            var row = FindItem("ID", "Counter", id.ToString(CultureInfo.InvariantCulture));
            if (row == null)
                throw new FileNotFoundException("The list item does not exist.", id.ToString(CultureInfo.InvariantCulture));

            // FileRef comes as a lookup value, "id;#path", with no leading slash.
            var fileRef = row.GetAttribute("ows_FileRef");
            return "/" + fileRef.Substring(fileRef.IndexOf(";#", StringComparison.Ordinal) + 2).TrimStart('/');
        }

        /// <summary>The first item (ID, FileRef) whose field equals value, in any folder of the list.</summary>
        private XmlElement FindItem(string fieldName, string valueType, string value)
        {
            var doc = new XmlDocument();
            var query = doc.CreateElement("Query");
            query.InnerXml = string.Format("<Where><Eq><FieldRef Name='{0}'/><Value Type='{1}'>{2}</Value></Eq></Where>", fieldName, valueType, System.Security.SecurityElement.Escape(value));
            var viewFields = doc.CreateElement("ViewFields");
            viewFields.InnerXml = "<FieldRef Name='ID'/><FieldRef Name='FileRef'/>";
            var queryOptions = doc.CreateElement("QueryOptions");
            queryOptions.InnerXml = "<ViewAttributes Scope=\"Recursive\" />";

            var listItems = ListService.GetListItems(DataSourceReader.ListName, null, query, viewFields, "1", queryOptions, null) as XmlElement;
            return listItems.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "data").ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "row");
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            WriteBatches(items, status, (compareItem, compareItemInvariant, batch, methodId) =>
            {
                Automation?.BeforeAddItem(this, compareItemInvariant, null);

                if (!compareItemInvariant.Sync)
                    return false;

                // In a document library the item is made by uploading the source row's file; its fields are then updated.
                var method = DataSourceReader.IsDocumentLibrary
                    ? AddMethod(batch, methodId, "Update", UploadDocument(compareItem, null).ToString(CultureInfo.InvariantCulture))
                    : AddMethod(batch, methodId, "New", "New");

                ProcessAddItem(Mapping, compareItemInvariant, (dcci, columnName, value) =>
                {
                    var targetValue = ToTargetValue(dcci, value);
                    if (targetValue != null)
                        AddField(method, SharePointDataSourceReader.GetInternalName(FieldNames, columnName), targetValue);
                });

                return true;
            },
            (compareItemInvariant, id) => Automation?.AfterAddItem(this, compareItemInvariant, id),
            (compareItemInvariant, e) => Automation?.ErrorItem(this, compareItemInvariant, null, e));
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            WriteBatches(items, status, (compareItem, compareItemInvariant, batch, methodId) =>
            {
                var id = compareItemInvariant.GetTargetIdentifier<int>();
                Automation?.BeforeUpdateItem(this, compareItemInvariant, id);

                if (!compareItemInvariant.Sync)
                    return false;

                if (DataSourceReader.IsDocumentLibrary && DataSourceReader.DocumentLibraryUpdateBehaviour == LibraryUpdateBehaviour.FileAndMetadata)
                    UploadDocument(compareItem, GetFileRef(id));

                var method = AddMethod(batch, methodId, "Update", id.ToString(CultureInfo.InvariantCulture));

                ProcessUpdateItem(Mapping, compareItemInvariant, (dcci, columnName, value) =>
                {
                    if (columnName.Equals("ID", StringComparison.OrdinalIgnoreCase))
                        return;

                    // Nulls are sent as empty fields on update, so a mapped column can be cleared.
                    AddField(method, SharePointDataSourceReader.GetInternalName(FieldNames, columnName), ToTargetValue(dcci, value));
                });

                return true;
            },
            (compareItemInvariant, id) => Automation?.AfterUpdateItem(this, compareItemInvariant, compareItemInvariant.GetTargetIdentifier<int>()),
            (compareItemInvariant, e) => Automation?.ErrorItem(this, compareItemInvariant, compareItemInvariant.GetTargetIdentifier<int>(), e));
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            WriteBatches(items, status, (compareItem, compareItemInvariant, batch, methodId) =>
            {
                var id = compareItemInvariant.GetTargetIdentifier<int>();
                Automation?.BeforeDeleteItem(this, compareItemInvariant, id);

                if (!compareItemInvariant.Sync)
                    return false;

                var method = AddMethod(batch, methodId, "Delete", id.ToString(CultureInfo.InvariantCulture));

                // A document is deleted by its FileRef.
                if (DataSourceReader.IsDocumentLibrary)
                    AddField(method, "FileRef", GetFileRef(id));

                return true;
            },
            (compareItemInvariant, id) => Automation?.AfterDeleteItem(this, compareItemInvariant, compareItemInvariant.GetTargetIdentifier<int>()),
            (compareItemInvariant, e) => Automation?.ErrorItem(this, compareItemInvariant, compareItemInvariant.GetTargetIdentifier<int>(), e));
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as SharePointDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                Session = DataSourceReader.GetSession();
                ListService = DataSourceReader.GetListService(Session);

                // Columns go by the fields' display names; items are written by internal names.
                FieldNames = DataSourceReader.GetFieldInternalNames(DataSourceReader.LoadListInfo(ListService));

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
