using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// Writes files into the reader's bucket: new and changed rows upload the source's blob to the object key (the
    /// Prefix plus the mapped FullFileName, or Path and FileName), deleted rows remove the object by its key. With
    /// UseCustomMetaDataForDates the mapped DateCreated/DateModified are kept in the object's metadata, where the
    /// reader reads them back.
    /// </summary>
    public class AmazonS3DataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        private AmazonS3DataSourceReader Reader;

        /// <summary>
        /// The source side of the comparison, which supplies the file bodies.
        /// </summary>
        private IDataSourceReader SourceReader
        {
            get { return ((DataCompareBase)DataCompare).SourceObject; }
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            using (var client = Reader.GetAmazonS3Client())
            {
                int total = items.Count;
                int done = 0;

                foreach (DataCompareItem item in items)
                {
                    var xItem = new DataCompareItemInvariant(item);
                    string key = GetObjectKey(mapping, item);

                    try
                    {
                        Automation?.BeforeAddItem(this, xItem, key);

                        if (xItem.Sync)
                        {
                            PutObject(client, mapping, item, key);

                            Automation?.AfterAddItem(this, xItem, key);
                        }

                        done++;
                        if (status != null)
                        {
                            status.Progress(total, done);
                            if (!status.ContinueProcessing)
                                return;
                        }

                        ClearSyncStatus(item);
                    }
                    catch (Exception ex)
                    {
                        Automation?.ErrorItem(this, xItem, key, ex);

                        if (status.FailOnError)
                            throw;

                        status.LogMessage(ex.Message);
                    }
                }

                status?.Progress(total, done);
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            using (var client = Reader.GetAmazonS3Client())
            {
                int total = items.Count;
                int done = 0;

                foreach (DataCompareItem item in items)
                {
                    var xItem = new DataCompareItemInvariant(item);
                    // The target identifier is the full object key of the existing object.
                    string key = xItem.GetTargetIdentifier<string>();

                    try
                    {
                        Automation?.BeforeUpdateItem(this, xItem, key);

                        if (xItem.Sync)
                        {
                            PutObject(client, mapping, item, key);

                            Automation?.AfterUpdateItem(this, xItem, key);
                        }

                        done++;
                        if (status != null)
                        {
                            status.Progress(total, done);
                            if (!status.ContinueProcessing)
                                return;
                        }

                        ClearSyncStatus(item);
                    }
                    catch (Exception ex)
                    {
                        Automation?.ErrorItem(this, xItem, key, ex);

                        if (status.FailOnError)
                            throw;

                        status.LogMessage(ex.Message);
                    }
                }

                status?.Progress(total, done);
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            using (var client = Reader.GetAmazonS3Client())
            {
                int total = items.Count;
                int done = 0;

                foreach (DataCompareItem item in items)
                {
                    var xItem = new DataCompareItemInvariant(item);
                    string key = xItem.GetTargetIdentifier<string>();

                    try
                    {
                        Automation?.BeforeDeleteItem(this, xItem, key);

                        if (xItem.Sync)
                        {
                            client.DeleteObject(new DeleteObjectRequest { BucketName = Reader.BucketName, Key = key });

                            Automation?.AfterDeleteItem(this, xItem, key);
                        }

                        done++;
                        if (status != null)
                        {
                            status.Progress(total, done);
                            if (!status.ContinueProcessing)
                                return;
                        }

                        ClearSyncStatus(item);
                    }
                    catch (Exception ex)
                    {
                        Automation?.ErrorItem(this, xItem, key, ex);

                        if (status.FailOnError)
                            throw;

                        status.LogMessage(ex.Message);
                    }
                }

                status?.Progress(total, done);
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            Reader = reader as AmazonS3DataSourceReader;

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
        /// Uploads the source's blob of the row to the key, with the mapped dates as metadata when the reader keeps
        /// dates in metadata.
        /// </summary>
        private void PutObject(AmazonS3Client client, DataSchemaMapping mapping, DataCompareItem item, string key)
        {
            var tempFileName = SourceReader.GetBlobTempFile(item, 0);

            try
            {
                // The body is signed whole, not aws-chunked, which every S3-compatible store accepts.
                var request = new PutObjectRequest { BucketName = Reader.BucketName, Key = key, UseChunkEncoding = false };

                if (tempFileName != null && File.Exists(tempFileName))
                {
                    request.FilePath = tempFileName;
                }
                else
                {
                    request.InputStream = new MemoryStream(SourceReader.GetBlobData(item, 0) ?? new byte[0]);
                }

                if (Reader.UseCustomMetaDataForDates)
                {
                    foreach (var column in item.SourceRow)
                    {
                        if (!mapping.ColumnMapsToDestination(column) || column.BeforeColumnValue == null)
                            continue;

                        switch (mapping.MapColumnToDestination(column))
                        {
                            case "DateModified":
                                request.Metadata.Add("x-amz-meta-sourcemodifieddate", column.BeforeColumnValue.ConvertTo<DateTime>(CultureInfo.InvariantCulture).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
                                break;
                            case "DateCreated":
                                request.Metadata.Add("x-amz-meta-sourcecreateddate", column.BeforeColumnValue.ConvertTo<DateTime>(CultureInfo.InvariantCulture).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
                                break;
                        }
                    }
                }

                client.PutObject(request);
            }
            finally
            {
                try
                {
                    if (tempFileName != null && File.Exists(tempFileName))
                        File.Delete(tempFileName);
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// The key of a new object: the mapped FullFileName, else Path and FileName (each from the source reader when
        /// not mapped), with forward slashes, under the reader's Prefix.
        /// </summary>
        private string GetObjectKey(DataSchemaMapping mapping, DataCompareItem item)
        {
            string full = null, path = null, name = null;

            foreach (var column in item.SourceRow)
            {
                if (!mapping.ColumnMapsToDestination(column))
                    continue;

                switch (mapping.MapColumnToDestination(column))
                {
                    case "FullFileName":
                        full = column.BeforeColumnValue.ConvertTo<string>(CultureInfo.InvariantCulture);
                        break;
                    case "Path":
                        path = column.BeforeColumnValue.ConvertTo<string>(CultureInfo.InvariantCulture);
                        break;
                    case "FileName":
                        name = column.BeforeColumnValue.ConvertTo<string>(CultureInfo.InvariantCulture);
                        break;
                }
            }

            if (string.IsNullOrEmpty(full))
            {
                path = path ?? SourceReader.GetFilePath(item, 0);
                name = name ?? SourceReader.GetFileName(item, 0);
                full = string.IsNullOrEmpty(path) ? name : path.Replace("\\", "/").TrimEnd('/') + "/" + name;
            }

            full = full.Replace("\\", "/").TrimStart('/');

            if (!string.IsNullOrEmpty(Reader.Prefix))
            {
                full = (Reader.Prefix.EndsWith("/", StringComparison.Ordinal) ? Reader.Prefix : Reader.Prefix + "/") + full;
            }

            return full;
        }
    }
}
