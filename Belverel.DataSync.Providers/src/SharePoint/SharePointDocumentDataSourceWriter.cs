/*
 * Writes synchronized documents into a SharePoint document library. Execute must be called first:
 * it stores the target reader and its key-to-ID map, then runs adds, updates and deletes in that
 * order. Adds and updates share one path. For each item, the file's bytes come from the source
 * reader and its folder chain is created with MKCOL. The file is then PUT, its list item ID is
 * looked up by FileRef, and a one-method Batch sets its title and dates. Deletes are sent as
 * batches of list-service Delete methods keyed by the IDs the reader collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Web;
using System.Xml;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.ListWS;

namespace Belverel.DataSync.Providers.SharePoint
{
    public class SharePointDocumentDataSourceWriter : SharePointWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Target-side reader set by Execute; it supplies the list URL, name, IDs, credentials and
        /// batch size used by every write, and stays null if Execute received another reader type.
        /// </summary>
        private SharePointDocumentDataSourceReader Reader;
        /// <summary>
        /// Maps each compare item's key to its SharePoint list item ID, copied from the reader in
        /// Execute; DeleteItems addresses rows only through this map.
        /// </summary>
        private Dictionary<Object, Int32> Keys { get; set; }
        private IList<DataSchemaItem> UniqueKeys { get; set; }

        /// <summary>
        /// Source side of the comparison, which provides each row's folder path, file name and file
        /// bytes.
        /// </summary>
        private IDataSourceReader SourceReader
        {
            get { return ((DataCompareBase)DataCompare).SourceObject; }
        }

        /// <summary>
        /// Adds and updates go through the same upload-and-set-fields routine.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            ProcessDocuments(items, status);
        }

        /// <summary>
        /// Uploads each item's file and then sets its list item fields, one item per request. With
        /// FailOnError false a failing item is logged and the loop moves on; with it true the first
        /// failure stops the run. Progress is reported every GetBatchCount items and once more at
        /// the end.
        /// </summary>
        private void ProcessDocuments(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                // One session serves the whole loop; the custom list service carries the field
                // updates while the plain list service is used for the ID lookup.
                SharePointSession sharePointSession =  new SharePointSession(session, Reader.Credentials);
                var customListService = sharePointSession.GetCustomListService(Reader.ListUrl);
                var listService = sharePointSession.GetListService(Reader.ListUrl);
                var webClient = sharePointSession.GetWebClient(Reader.ListUrl);
                
                var progressOrgCount = items.Count;
                var progressCount = 0;

                foreach (var row in items)
                {
                    try
                    {
                        // Target URL is list URL, list name, source folder path and file name
                        // joined, e.g. .../Docs with reports/q1 and a.pdf gives
                        // .../Docs/reports/q1/a.pdf.
                        var destinationPath = Utility.CombineWebPath(Utility.CombineWebPath(Utility.CombineWebPath(Reader.ListUrl, Reader.ListName), Utility.EnsureWebPath(SourceReader.GetFilePath(row, 0))), Utility.EnsureWebPath(SourceReader.GetFileName(row, 0)));
                        var fileData = SourceReader.GetBlobData(row, 0);

                        // Items without blob data upload nothing but still count toward progress.
                        if (fileData != null)
                        {
                            // Parent folders are created before the PUT so the upload has
                            // somewhere to land.
                            CreateDirectory(sharePointSession, Reader.ListUrl, new Uri(destinationPath));
                            webClient.UploadData(HttpUtility.UrlPathEncode(destinationPath), WebRequestMethods.Http.Put, fileData);

                            // The upload does not return the item ID, so it is fetched by FileRef;
                            // the result is null when no matching row is found.
                            var recordId = GetRecordID(listService, new Uri(destinationPath));

                            var attr = Reader.GetListAttributes();

                            var doc = new XmlDocument();

                            var batch = doc.CreateElement("Batch"); 
                            batch.SetAttribute("OnError", "Continue"); 
                            batch.SetAttribute("ListVersion", attr.Version);
                            batch.SetAttribute("PreCalc", "TRUE");
                            
                            var method = CreateMethodElement(doc, 1, SharePointUtility.GetUpdateCmd(attr, SharePointModeration.Pending));
                            method.AppendChild(CreateElement(doc, "ID", recordId));
                            method.AppendChild(CreateElement(doc, "FileRef", destinationPath));
                            // Title is the file name without extension, e.g. a.pdf becomes a.
                            method.AppendChild(CreateElement(doc, "Title", Path.GetFileNameWithoutExtension(SourceReader.GetFileName(row, 0))));
                                
                            // Created and Modified are only set when the source row carries
                            // DateCreated or DateModified columns, and they take the after-values
                            // of those columns.
                            if (row.SourceRow.Exists(cc => cc.ColumnName.Equals("DateCreated")))
                            {
                                method.AppendChild(CreateElement(doc, "Created", row.SourceRow.Find(cc => cc.ColumnName.Equals("DateCreated")).AfterColumnValue));
                            }

                            if (row.SourceRow.Exists(cc => cc.ColumnName.Equals("DateModified")))
                            {
                                method.AppendChild(CreateElement(doc, "Modified", row.SourceRow.Find(cc => cc.ColumnName.Equals("DateModified")).AfterColumnValue));
                            }

                            batch.AppendChild(method);

                            try
                            {
                                var result = customListService.UpdateListItems(Reader.ListId.ToString(), batch);
                                ValidateResults(result, status);
                            }
                            catch (Exception ex)
                            {
                                // Wrapped together with the batch XML so the failing request can
                                // be inspected; the outer catch then logs or rethrows it.
                                throw new SharePointUpdateException(ex, ex.Message, batch.OuterXml);
                            }
                        }

                        progressCount++;

                        // Progress goes out only on multiples of GetBatchCount, which is also the
                        // only point where a cancel request is honoured; returning here skips the
                        // final progress call.
                        if (progressCount % GetBatchCount(items.Count) == 0)
                        {
                            if (status != null)
                            {
                                status.Progress(progressOrgCount, progressCount);

                                if (!status.ContinueProcessing)
                                    return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // With FailOnError false the message is logged and the next item is
                        // processed.
                        if(status.FailOnError == false) 
                            status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                }

                // This final report covers a last stretch of items that did not end on a batch
                // boundary.
                if (status != null)
                {
                    status.Progress(progressOrgCount, progressCount);
                }
            }
        }
        

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            ProcessDocuments(items, status);
        }
        
        /// <summary>
        /// Deletes in requests of at most UpdateBatchSize methods. E.g. 5 items with
        /// UpdateBatchSize 2: the first pass takes items 0 and 1 and breaks on the third, the
        /// second takes 2 and 3, and the third takes 4. Method IDs restart at 1 in each batch, and
        /// a failed request aborts the remaining deletes.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                SharePointSession sharePointSession = new SharePointSession(session, Reader.Credentials);
                var customListService = sharePointSession.GetListService(Reader.ListUrl);
                var progressCount = 0;
                var batchCount = 0;

                while (progressCount < items.Count)
                {
                    batchCount = 0;
                    var batchNumber = 0;
                
                    var attr = Reader.GetListAttributes();

                    var doc = new XmlDocument();
                    var batch = doc.CreateElement("Batch"); 
                    batch.SetAttribute("OnError", "Continue"); 
                    batch.SetAttribute("ListVersion", attr.Version);

                    for (int i = progressCount; i < items.Count; i++)
                    {
                        var item = items[i];
                        var destinationPath = Utility.CombineWebPath(Utility.CombineWebPath(Utility.CombineWebPath(Reader.ListUrl, Reader.ListName), Utility.EnsureWebPath(SourceReader.GetFilePath(item, 0))), Utility.EnsureWebPath(SourceReader.GetFileName(item, 0)));

                        batchNumber++;
                        batchCount++;

                        // The item that overflows the batch is not consumed: progressCount still
                        // points at it, so the next pass starts there.
                        if (batchCount > Reader.UpdateBatchSize)
                        {
                            break;
                        }

                        progressCount++;

                        var method = CreateMethodElement(doc, batchNumber, "Delete");
                        // The ID comes from the reader's key map rather than a lookup, so the
                        // item's key must be present in Keys.
                        method.AppendChild(CreateElement(doc, "ID", Keys[item.Key]));
                        method.AppendChild(CreateElement(doc, "FileRef", destinationPath));

                        batch.AppendChild(method);
                    }

                    try
                    {
                        var result = customListService.UpdateListItems(Reader.ListId.ToString(), batch);
                        ValidateResults(result, status);
                    }
                    catch (Exception ex)
                    {
                        throw new SharePointUpdateException(ex, ex.Message, batch.OuterXml);
                    }

                    // Cancellation is only checked between batches.
                    status.Progress(items.Count, progressCount);

                    if (!status.ContinueProcessing)
                        break;
                }

                status.Progress(items.Count, items.Count);
            }
        }

        /// <summary>
        /// Finds a file's list item ID by its server-relative path. The CAML query matches FileRef
        /// exactly, searches subfolders through the recursive scope and asks for one row. The
        /// returned row's FileRef is compared again case-insensitively, and an ID is returned only
        /// when it matches and parses as an integer; otherwise the result is null.
        /// </summary>
        private Object GetRecordID(Lists listService, Uri fullFileName)
        {
            var xmlDoc = new XmlDocument();
            var query = xmlDoc.CreateElement("Query");
            var viewFields = xmlDoc.CreateElement("ViewFields");
            var queryOptions = xmlDoc.CreateElement("QueryOptions");

            // The path is decoded and loses its leading slash, e.g. /sites/a/Docs/x%20y.pdf
            // becomes sites/a/Docs/x y.pdf.
            var f = Utility.StripStartSlash(HttpUtility.UrlDecode(fullFileName.PathAndQuery));

            // Escaping keeps characters such as & or < in file names from breaking the query XML.
            query.InnerXml = String.Format("<Where><Eq><FieldRef Name='FileRef'/><Value Type='Text'>{0}</Value></Eq></Where>", SecurityElement.Escape(f));
            queryOptions.InnerXml += "<ViewAttributes Scope=\"Recursive\" />";
            
            xmlDoc.LoadXml(listService.GetListItems(Reader.ListId.ToString(), Reader.ListViewId.ToString(), query, viewFields, "1", queryOptions, Reader.WebId.ToString()).OuterXml);

            var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);

            nsmgr.AddNamespace("z", "#RowsetSchema");
            nsmgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");

            // Rows come back as z:row elements under rs:data, with field values in ows_-prefixed
            // attributes.
            var document = xmlDoc.SelectSingleNode("//rs:data/z:row", nsmgr);

            if (document != null && SharePointUtility.StripIDFromString(document.Attributes["ows_FileRef"].Value).Equals(f, StringComparison.OrdinalIgnoreCase))
            {
                var id = 0;

                if (int.TryParse(document.Attributes["ows_ID"].Value, out id))
                {
                    return id;
                }
            }

            return null;
        }

        /// <summary>
        /// Each stage runs only when its list is non-null and the status still allows processing,
        /// so a cancel during adds also skips updates and deletes.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            Reader = reader as SharePointDocumentDataSourceReader;

            if (Reader != null)
            {
                Keys = Reader.Keys;
            }

            UniqueKeys = SchemaMap.GetUniqueColumns();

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

        private void CreateDirectory(SharePointSession serviceHelper, String listUrl, Uri url)
        {
            string to = url.AbsoluteUri.Replace(url.AbsolutePath, "");

            for (int index = 0; index < url.Segments.Length - 1; index++)
            {
                to += url.Segments[index];
                
                if (index > 1)
                {
                    CreateDirectory(serviceHelper, listUrl, to);
                }
            }
        }

        /// <summary>
        /// Sends one MKCOL request; a WebException yields false, and the Uri overload ignores the
        /// result, so the upload is attempted either way.
        /// </summary>
        [DebuggerStepThrough]
        private bool CreateDirectory(SharePointSession serviceHelper, String listUrl, String folderURL)
        {
            try
            {
                WebRequest request = serviceHelper.GetWebRequest(listUrl, folderURL);
                request.Method = "MKCOL";
                using (WebResponse response = request.GetResponse())
                {
                    response.Close();
                }

                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
