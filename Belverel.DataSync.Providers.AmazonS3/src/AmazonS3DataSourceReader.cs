/*
 * Lists the objects of one S3 bucket, optionally under a key prefix, as rows of a file-style table
 * with full name, path, name, dates, length and checksum, and downloads an object's bytes on
 * request. A full read pages through ListObjectsV2 results. An incremental read looks up each
 * requested FullFileName with one metadata call. Both reads map S3 data onto the same seven
 * destination columns and key each row by the full S3 key, which GetBlobData, GetFileName and
 * GetFilePath later read back. Settings arrive through Initialize, a connection library entry or
 * the property grid, and each S3 call opens its own client from GetAmazonS3Client using those
 * settings. The class also hands out a writer, lists buckets for the registry view and checks
 * license claims.
 */
using System;
using System.IO;
using System.Net;
using System.Data;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// The attributes register the provider and the two SDK assemblies it loads. One class serves
    /// as reader, setup UI and connection-library source, so GetReader and GetRegistryInterface can
    /// hand back this same instance.
    /// </summary>
    [ProviderInfo(Name = "AmazonS3", Description = "Upload and Download Files with Amazon S3 Storage.", Group = "Amazon")]
    [DataTransformAssemblyReference(AssemblyReference = "AWSSDK.Core.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "AWSSDK.S3.dll")]
    public class AmazonS3DataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceRegistryView
    {

        /// <summary>
        /// Created on the first DisplayConfigurationUI call and kept afterwards, so later calls
        /// reattach the same control and property grid instead of building a new one.
        /// </summary>
        private ConnectionInterface _connectionIf;

        [Category("Credentials")]
        [Description("The Amazon S3 Access Key")]
        public String AccessKeyID { get; set; }

        /// <summary>
        /// Internal and carrying no grid attributes, so it is set only through Initialize or
        /// InitializeFromRegistry. SecurityService.DecyptValue is applied to it before a client is
        /// built, and EncryptValue is applied when it is exported as a parameter.
        /// </summary>
        internal String SecretAccessKey { get; set; }

        /// <summary>
        /// Defaults to USWest1 in the constructor. GetRegion turns it into an SDK endpoint and
        /// throws for a value it has no case for.
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon S3 Region for this bucket")]
        [ProviderCacheSetting(Name = "AmazonS3DataSourceReader.Region")]
        public AmazonS3Region Region { get; set; }

        /// <summary>
        /// Required, because Validate returns false when it is empty. Every list, metadata and get
        /// request targets this bucket.
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon S3 Bucket to Connect")]
        [TypeConverter(typeof(TypeConverters.AmazonS3BucketTypeConverter))]
        public String BucketName { get; set; }

        /// <summary>
        /// Treated as a folder: both read paths append '/' when it is missing, so "data" and
        /// "data/" select the same keys, such as "data/a.txt" but not "database.txt".
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon S3 Bucket Prefix to Apply")]
        public String Prefix { get; set; }

        /// <summary>
        /// Defaults to true. It affects only the displayed path columns; the row identifier always
        /// keeps the full key.
        /// </summary>
        [Category("Settings")]
        [Description("Remove the Prefix from the Path")]
        public Boolean PrefixPathRemove { get; set; }

        /// <summary>
        /// When set and a DateModified or DateCreated column is mapped, the dates come from the
        /// x-amz-meta-sourcemodifieddate and x-amz-meta-sourcecreateddate object metadata. In a
        /// full read this costs one extra metadata request per object.
        /// </summary>
        [Category("Settings")]
        [Description("Use Data Sync custom MetaData for Created and Modified")]
        public Boolean UseCustomMetaDataForDates { get; set; }

        /// <summary>
        /// When false, each '/' in a key is shown as '\' in the FullFileName and Path columns.
        /// </summary>
        [Category("Settings")]
        [Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths { get; set; }
        
        /// <summary>
        /// Sets the defaults used when no parameters are loaded: region USWest1, backslash paths
        /// and prefix removal on. SupportsIncrementalReconciliation is also switched on for the
        /// keyset overload of GetDataTable.
        /// </summary>
        public AmazonS3DataSourceReader() : base()
        {
            Region = AmazonS3Region.USWest1;
            WebFriendlyPaths = false;
            PrefixPathRemove = true;
            SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// Builds the full listing. It pages through the bucket 100 keys at a time, turns each
        /// non-empty object into a row and keys that row by its S3 key. It fills and returns the
        /// same store it was given.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The identifier column holds the raw S3 key as a string. GetBlobData, GetFileName and
            // GetFilePath read it back to address the object.
            dt.AddIdentifierColumn(typeof(String));

            DataSchemaMapping schemaMapping = new DataSchemaMapping(base.SchemaMap, this.Side);

            bool isTruncated = false;
            // Page size for each ListObjectsV2 call. The loop keeps requesting while the response
            // reports more keys, so 250 objects take three calls returning 100, 100 and 50.
            int maxKeys = 100;
            string continuationToken = null;

            // Decided once before the loop, so the per-object metadata request is made only when a
            // date column is actually mapped. Without a mapped date column, the custom dates would
            // be fetched and never used.
            bool populateCustomMetaData = false;
            if (UseCustomMetaDataForDates)
            {
                foreach (DataSchemaItem column in base.SchemaMap.GetIncludedColumns())
                {
                    string mappedColumn = schemaMapping.MapColumnToDestination(column);
                    if (mappedColumn.Equals("DateModified") || mappedColumn.Equals("DateCreated"))
                    {
                        populateCustomMetaData = true;
                        break;
                    }
                }
            }

            // List objects
            using (var client = GetAmazonS3Client())
            {
                // Each request passes back the continuation token from the previous page. The
                // token starts as null, which asks for the first page.
                do
                {
                    ListObjectsV2Request request = new ListObjectsV2Request
                    {
                        BucketName = BucketName,
                        ContinuationToken = continuationToken,
                        MaxKeys = maxKeys
                    };

                    if (!string.IsNullOrEmpty(Prefix))
                    {
                        // The prefix is normalized to end with '/', so "reports" becomes
                        // "reports/". Prefix removal then also drops the separator and leaves
                        // "q1/a.csv" rather than "/q1/a.csv".
                        request.Prefix = Prefix.EndsWith("/", StringComparison.Ordinal) ? Prefix : Prefix + "/";
                    }

                    var response = client.ListObjectsV2(request);

                    // A missing IsTruncated is treated as the last page, so the do-while ends
                    // after this page.
                    isTruncated = response.IsTruncated ?? false;
                    continuationToken = response.NextContinuationToken;

                    // A missing or empty object list ends the listing even when IsTruncated was
                    // set, which stops any further token requests.
                    if (response.S3Objects == null)
                        break;

                    if (response.S3Objects.Count == 0)
                        break;

                    foreach (S3Object s3Object in response.S3Objects)
                    {
                        // Ignore folder objects
                        if (s3Object.Size == 0)
                        {
                            // Every zero-byte object is skipped by this check, including empty
                            // files, so such objects never appear in the table.
                            continue;
                        }

                        string entryName = s3Object.Key;

                        // Remove the starting prefix if set and requested
                        if (PrefixPathRemove && !string.IsNullOrEmpty(request.Prefix))
                        {
                            // Only keys that actually start with the prefix are shortened. With
                            // prefix "docs/", the key "docs/x/y.txt" becomes "x/y.txt".
                            if (entryName.StartsWith(request.Prefix, StringComparison.Ordinal))
                            {
                                entryName = entryName.Substring(request.Prefix.Length);
                            }
                        }

                        // A missing LastModified becomes DateTime.MinValue. The created date
                        // starts equal to the modified date because the listing carries no
                        // creation time.
                        DateTime modifiedDate = s3Object.LastModified ?? DateTime.MinValue;
                        DateTime createdDate = modifiedDate;

                        if (UseCustomMetaDataForDates && populateCustomMetaData)
                        {
                            // One extra GetObjectMetadata call per object. It uses the full key,
                            // not the shortened entryName, so the request addresses the real
                            // object.
                            GetObjectMetaData(client, s3Object.Key, out modifiedDate, out createdDate);
                        }

                        DataTableStoreRow row = dt.NewRow();

                        foreach (DataSchemaItem column in base.SchemaMap.GetIncludedColumns())
                        {
                            // Each included column is filled according to the destination column
                            // it maps to. Columns mapped to any other name are left unset in the
                            // row.
                            switch (schemaMapping.MapColumnToDestination(column))
                            {
                                case "FullFileName":
                                    if (WebFriendlyPaths)
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(entryName, column.DataType);
                                    }
                                    else
                                    {
                                        // Backslash form: "x/y.txt" is stored as "x\y.txt".
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(entryName.Replace("/", "\\"), column.DataType);
                                    }
                                    break;
                                case "Path":
                                    if (WebFriendlyPaths)
                                    {
                                        // On Windows, Path.GetDirectoryName returns backslash
                                        // separators, so they are turned back into '/'. For
                                        // "x/y.txt" this gives "x", and for a top-level "y.txt" it
                                        // gives an empty string.
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(Path.GetDirectoryName(entryName).Replace("\\", "/"), column.DataType);
                                    }
                                    else
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(Path.GetDirectoryName(entryName), column.DataType);
                                    }
                                    break;
                                case "FileName":
                                    // Path.GetFileName accepts both separators, so "x/y.txt" gives
                                    // "y.txt" in either path mode.
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(Path.GetFileName(entryName), column.DataType);
                                    break;
                                case "DateModified":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(modifiedDate, column.DataType);
                                    break;
                                case "DateCreated":
                                    if (UseCustomMetaDataForDates && populateCustomMetaData)
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(createdDate, column.DataType);
                                    }
                                    else
                                    {
                                        // Without custom metadata, the creation date falls back to
                                        // the modified date.
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(modifiedDate, column.DataType);                                       
                                    }
                                    break;
                                case "Length":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(s3Object.Size, column.DataType);
                                    break;
                                case "Checksum":
                                    // The ETag is stored without its surrounding double quotes
                                    // (see FormatETag).
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(FormatETag(s3Object.ETag), column.DataType);
                                    break;
                            }
                        }

                        // The identifier is s3Object.Key, not entryName, so it keeps the prefix even
                        // when the displayed path drops it.
                        if (dt.Rows.AddWithIdentifier(row, s3Object.Key) == DataTableStore.ABORT)
                        {
                            // Clearing isTruncated also stops the do-while, so an abort ends the
                            // whole listing, not just the current page.
                            isTruncated = false;
                            break;
                        }
                    }

                } while (isTruncated);
            }

            return dt;
        }

        /// <summary>
        /// Builds rows only for the FullFileName values in the keyset, fetching each object's
        /// metadata directly instead of listing the bucket. Composite keysets go to the base
        /// implementation, and any other single key column throws. Keys that S3 reports as not
        /// found are skipped.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            if (keyset.IsCompositeKeySet)
            {
                return base.GetDataTable(dt, keyset);
            }

            // The lookups below rebuild an S3 key from the key value, and only the FullFileName
            // column holds the object's path in that form.
            if (!keyset.KeyColumn.ColumnName.Equals("FullFileName", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Incremental Mode only works for for FullFileName column");
            }

            dt.AddIdentifierColumn(typeof(String));

            DataSchemaMapping schemaMapping = new DataSchemaMapping(base.SchemaMap, this.Side);

            bool populateCustomMetaData = false;
            if (UseCustomMetaDataForDates)
            {
                foreach (DataSchemaItem column in base.SchemaMap.GetIncludedColumns())
                {
                    string mappedColumn = schemaMapping.MapColumnToDestination(column);
                    if (mappedColumn.Equals("DateModified") || mappedColumn.Equals("DateCreated"))
                    {
                        populateCustomMetaData = true;
                        break;
                    }
                }
            }

            using (var client = GetAmazonS3Client())
            {
                // KeyValues is cast to List<object>. Each value produces one metadata request and
                // at most one row.
                foreach (object keyValue in ((List<object>)keyset.KeyValues))
                {
                    try
                    {
                        // Backslashes become '/', so "x\y.txt" addresses key "x/y.txt". A null
                        // converted value stays null.
                        string Key = DataSchemaTypeConverter.ConvertTo<string>(keyValue)?.Replace("\\", "/");

                        if (!string.IsNullOrEmpty(Prefix))
                        {
                            // Make sure prefix ends with a path separator
                            Key = (Prefix.EndsWith("/", StringComparison.Ordinal) ? Prefix : Prefix + "/") + Key;
                        }

                        Amazon.S3.Model.GetObjectMetadataRequest request = new GetObjectMetadataRequest();
                        request.BucketName = BucketName;
                        request.Key = Key;

                        // A missing key raises an AmazonS3Exception, which is caught below. The
                        // response carries size, ETag, date and user metadata, so no listing is
                        // needed.
                        var metaDataResponse = client.GetObjectMetadata(request);
                        
                        string entryName = request.Key;

                        // Remove the starting prefix if set and requested
                        if (PrefixPathRemove && !string.IsNullOrEmpty(Prefix))
                        {
                            if (entryName.StartsWith(Prefix, StringComparison.Ordinal))
                            {
                                // The key was built with a '/' added when Prefix lacks one, so one
                                // extra character is cut in that case. Prefix "docs" with key
                                // "docs/x.txt" gives "x.txt", the same as prefix "docs/".
                                entryName = entryName.Substring(Prefix.EndsWith("/", StringComparison.Ordinal) ? Prefix.Length : Prefix.Length + 1);
                            }
                        }

                        DateTime modifiedDate = metaDataResponse.LastModified ?? DateTime.MinValue;
                        DateTime createdDate = modifiedDate;

                        if (UseCustomMetaDataForDates && populateCustomMetaData)
                        {
                            // Reuses the metadata response already fetched instead of sending a
                            // second request.
                            GetObjectMetaData(metaDataResponse, out modifiedDate, out createdDate);
                        }

                        DataTableStoreRow row = dt.NewRow();

                        foreach (DataSchemaItem column in base.SchemaMap.GetIncludedColumns())
                        {
                            switch (schemaMapping.MapColumnToDestination(column))
                            {
                                case "FullFileName":
                                    if (WebFriendlyPaths)
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(entryName, column.DataType);
                                    }
                                    else
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(entryName.Replace("/", "\\"), column.DataType);
                                    }
                                    break;
                                case "Path":
                                    if (WebFriendlyPaths)
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(Path.GetDirectoryName(entryName).Replace("\\", "/"), column.DataType);
                                    }
                                    else
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(Path.GetDirectoryName(entryName), column.DataType);
                                    }
                                    break;
                                case "FileName":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(Path.GetFileName(entryName), column.DataType);
                                    break;
                                case "DateModified":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(modifiedDate, column.DataType);
                                    break;
                                case "DateCreated":
                                    if (UseCustomMetaDataForDates && populateCustomMetaData)
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(createdDate, column.DataType);
                                    }
                                    else
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(modifiedDate, column.DataType);
                                    }
                                    break;
                                case "Length":
                                    // ContentLength takes the place of Size from the listing, so
                                    // Length means the same in both read modes.
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(metaDataResponse.ContentLength, column.DataType);
                                    break;
                                case "Checksum":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(FormatETag(metaDataResponse.ETag), column.DataType);
                                    break;
                            }
                        }

                        // The identifier is the full key including the prefix, matching the full
                        // read. On ABORT, the break leaves the loop over key values, so the
                        // remaining keys are not looked up.
                        if (dt.Rows.AddWithIdentifier(row, request.Key) == DataTableStore.ABORT)
                        {
                            break;
                        }
                    }
                    catch (AmazonS3Exception ex)
                    {
                        // NotFound means the key is absent, so no row is added and the next key
                        // value is tried. Any other S3 error propagates to the caller.
                        if (ex.StatusCode == HttpStatusCode.NotFound)
                        {
                            // The object does not exist.                            
                        }
                        else
                        {
                            // Something else went wrong, rethrow the error
                            throw;
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Fetches the object's metadata with its own request and passes it to the overload below
        /// for parsing.
        /// </summary>
        private void GetObjectMetaData(AmazonS3Client client, string key, out DateTime modifiedDate, out DateTime createdDate)
        {
            GetObjectMetadataRequest request = new GetObjectMetadataRequest();
            request.BucketName = BucketName;
            request.Key = key;

            var objectMetadata = client.GetObjectMetadata(request);

            GetObjectMetaData(objectMetadata, out modifiedDate, out createdDate);
        }

        /// <summary>
        /// Both dates start from LastModified, or DateTime.MinValue when it is missing. Each is
        /// then replaced by its custom metadata value, converted to UTC, when that entry is
        /// non-empty. An object with only the modified entry set therefore keeps LastModified as
        /// its creation date.
        /// </summary>
        private void GetObjectMetaData(GetObjectMetadataResponse metaDataResponse, out DateTime modifiedDate, out DateTime createdDate)
        {
            modifiedDate = metaDataResponse.LastModified ?? DateTime.MinValue;
            createdDate = metaDataResponse.LastModified ?? DateTime.MinValue;

            // See if the meta data is available
            if (!string.IsNullOrEmpty(metaDataResponse.Metadata["x-amz-meta-sourcemodifieddate"]))
            {
                modifiedDate = DataSchemaTypeConverter.ConvertTo<DateTime>(metaDataResponse.Metadata["x-amz-meta-sourcemodifieddate"]).ToUniversalTime();
            }
            if (!string.IsNullOrEmpty(metaDataResponse.Metadata["x-amz-meta-sourcecreateddate"]))
            {
                createdDate = DataSchemaTypeConverter.ConvertTo<DateTime>(metaDataResponse.Metadata["x-amz-meta-sourcecreateddate"]).ToUniversalTime();
            }
        }

        /// <summary>
        /// Downloads the whole object named by the row identifier into one array sized from
        /// ContentLength. It reads in chunks of at most 32768 bytes until a read returns 0.
        /// </summary>
        public override byte[] GetBlobData(DataCompareItem item, Int32 index)
        {
            String f = item.GetSourceIdentifier<String>();

            try
            {
                GetObjectRequest request = new GetObjectRequest
                {
                    BucketName = BucketName,
                    Key = f
                };

                using (var client = GetAmazonS3Client())
                {
                    using (var response = client.GetObject(request))
                    {
                        // Allocating an array with a long size beyond the array limit throws
                        // OverflowException, which the catch below reports as a file that is too
                        // large.
                        byte[] contents = new byte[response.ContentLength];

                        Int32 bytesRead = 0;
                        Int32 pos = 0;

                        do
                        {
                            // Remaining bytes, capped at 32768 per read. A 70000-byte object takes
                            // reads of up to 32768, 32768 and 4464 bytes, and a final read of 0
                            // ends the loop.
                            Int32 bytesToRead = (Int32)response.ContentLength - pos;

                            if (bytesToRead > 32768)
                                bytesToRead = 32768;

                            bytesRead = response.ResponseStream.Read(contents, pos, bytesToRead);
                            pos = pos + bytesRead;

                        }
                        while (bytesRead > 0);

                        return contents;
                    }
                }
            }
            catch (OverflowException)
            {
                throw new ArgumentException(String.Format("ERROR: File ({0}) is too large to synchronise", f));
            }
        }
        /// <summary>
        /// File name part of the stored key: "docs/x/y.txt" gives "y.txt".
        /// </summary>
        public override String GetFileName(DataCompareItem item, int index)
        {
            return Path.GetFileName(item.GetSourceIdentifier<String>());
        }
        public override String GetFilePath(DataCompareItem item, int index)
        {
            // Directory part of the stored key, which still includes any prefix, passed through
            // Utility.StripStartSlash.
            return Utility.StripStartSlash(Path.GetDirectoryName(item.GetSourceIdentifier<String>(0)));
        }
        /// <summary>
        /// The default columns match the destination names that the GetDataTable switches
        /// recognize. FullFileName is the unique, non-null key column, and the three string path
        /// columns are limited to 260 characters.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            DataTable table = new DataTable
            {
                TableName = "AmazonS3",
                Columns =
                {
                    CreateStringColumn("FullFileName", 260, true, false),
                    CreateStringColumn("Path", 260, false, false),
                    CreateStringColumn("FileName", 260, false, false),
                    CreateColumn("DateCreated", typeof(DateTime), false),
                    CreateColumn("DateModified", typeof(DateTime), false),
                    CreateColumn("Length", typeof(long), false),
                    CreateColumn("Checksum", typeof(string), false)
                }
            };

            return new DataSchema(table);
        }
        public override IDataSourceWriter GetWriter()
        {
            // The writer is given this reader's schema map, so both sides map columns the same
            // way.
            return new AmazonS3DataSourceWriter() { SchemaMap = this.SchemaMap };
        }
        /// <summary>
        /// Serializes the settings into parameters that Initialize reads back. The secret passes
        /// through SecurityService.EncryptValue, and the booleans are written as "True" or "False"
        /// so that bool.TryParse accepts them.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter> {
                new ProviderParameter("RegistryKey", this.RegistryKey),
                new ProviderParameter("AccessKeyID", this.AccessKeyID, this.GetConfigKey("AccessKeyID")),
                new ProviderParameter("SecretAccessKey", SecurityService.EncryptValue(this.SecretAccessKey), this.GetConfigKey("SecretAccessKey")),
                new ProviderParameter("Region", this.Region.ToString(), GetConfigKey("Region")),
                new ProviderParameter("BucketName", this.BucketName, this.GetConfigKey("BucketName")),
                new ProviderParameter("Prefix", this.Prefix, this.GetConfigKey("Prefix")),
                new ProviderParameter("PrefixPathRemove", this.PrefixPathRemove.ToString(System.Globalization.CultureInfo.InvariantCulture), this.GetConfigKey("PrefixPathRemove")),
                new ProviderParameter("UseCustomMetaDataForDates", this.UseCustomMetaDataForDates.ToString(System.Globalization.CultureInfo.InvariantCulture), this.GetConfigKey("UseCustomMetaDataForDates")),
                new ProviderParameter("WebFriendlyPaths", this.WebFriendlyPaths.ToString(), this.GetConfigKey("WebFriendlyPaths"))
            };
        }
        /// <summary>
        /// Reads parameters back by name and ignores unknown names. An unparsable Region or boolean
        /// value leaves the current setting in place. The config key is recorded for each parameter
        /// before its value is applied.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var item in parameters)
            {
                this.AddConfigKey(item.Name, item.ConfigKey);

                switch (item.Name)
                {                    
                    case "RegistryKey":
                        this.RegistryKey = item.Value;
                        break;
                    case "AccessKeyID":
                        this.AccessKeyID = item.Value;
                        break;
                    case "SecretAccessKey":
                        this.SecretAccessKey = item.Value;
                        break;
                    case "Region":
                        if (Enum.TryParse(item.Value, true, out AmazonS3Region region))
                        {
                            this.Region = region;
                        }
                        break;
                    case "BucketName":
                        this.BucketName = item.Value;
                        break;
                    case "Prefix":
                        this.Prefix = item.Value;
                        break;
                    case "PrefixPathRemove":
                        if (bool.TryParse(item.Value, out bool prefixPathRemove))
                        {
                            this.PrefixPathRemove = prefixPathRemove;
                        }
                        break;
                    case "UseCustomMetaDataForDates":
                        if (bool.TryParse(item.Value, out bool useCustomMetaDataForDates))
                        {
                            this.UseCustomMetaDataForDates = useCustomMetaDataForDates;
                        }
                        break;
                    case "WebFriendlyPaths":
                        if (Boolean.TryParse(item.Value, out bool webFriendly))
                        {
                            this.WebFriendlyPaths = webFriendly;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Hosts the property-grid control inside the window given by the handle. The grid edits a
        /// ConnectionProperties wrapper around this reader, and docking fills the host.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            Control host = Control.FromHandle(parent);
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = host.Font;
            _connectionIf.Size = new System.Drawing.Size(host.Width, host.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            host.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Returns false when no bucket is set. An exception is shown in a message box and reported
        /// as false rather than thrown.
        /// </summary>
        public Boolean Validate()
        {
            try
            {
                if (String.IsNullOrEmpty(BucketName))
                {
                    return false;
                }

                GetDefaultDataSchema();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Amazon S3", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }

        public IDataSourceReader GetReader() => this;

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }
        /// <summary>
        /// Fills only the credentials and region from the library entry named by RegistryKey;
        /// bucket, prefix and settings are left unchanged. A missing entry changes nothing.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var item = provider.Get(this.RegistryKey);

            if (item != null)
            {
                foreach (var param in item.Parameters)
                {
                    switch (param.Name)
                    {
                        case "AccessKeyID":
                            this.AccessKeyID = param.Value;
                            break;
                        case "SecretAccessKey":
                            this.SecretAccessKey = param.Value;
                            break;
                        case "Region":
                            if (Enum.TryParse(param.Value, true, out AmazonS3Region region))
                            {
                                this.Region = region;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Without a RegistryKey, the reader itself is returned. Otherwise a wrapper is returned
        /// whose grid shows the credential and region properties as read-only.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(this.RegistryKey))
            {
                return this;
            }

            return new AmazonS3DataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// The library entry holds only the three values that InitializeFromRegistry reads back,
        /// with the secret passed through EncryptValue.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter> {
               new ProviderParameter("AccessKeyID", this.AccessKeyID),
               new ProviderParameter("SecretAccessKey", SecurityService.EncryptValue(this.SecretAccessKey)),
               new ProviderParameter("Region", this.Region.ToString())
            };
        }

        /// <summary>
        /// With no AccessKeyID, the SDK's default credential lookup is used. Otherwise the stored
        /// secret is decrypted first. Callers dispose each client they get.
        /// </summary>
        public AmazonS3Client GetAmazonS3Client()
        {
            if (string.IsNullOrEmpty(AccessKeyID))
            {
                return new AmazonS3Client(GetRegion(Region));
            }

            return new AmazonS3Client(AccessKeyID, SecurityService.DecyptValue(SecretAccessKey), GetRegion(Region));
        }

        /// <summary>
        /// Maps the provider's region enum onto SDK endpoints one value at a time. A value with no
        /// case throws ArgumentException.
        /// </summary>
        public static RegionEndpoint GetRegion(AmazonS3Region regionCode)
        {
            switch (regionCode)
            {
                case AmazonS3Region.APNortheast1:
                    return RegionEndpoint.APNortheast1;
                case AmazonS3Region.APNortheast2:
                    return RegionEndpoint.APNortheast2;
                case AmazonS3Region.APNortheast3:
                    return RegionEndpoint.APNortheast3;
                case AmazonS3Region.APSoutheast1:
                    return RegionEndpoint.APSoutheast1;
                case AmazonS3Region.APSoutheast2:
                    return RegionEndpoint.APSoutheast2;
                case AmazonS3Region.APSouth1:
                    return RegionEndpoint.APSouth1;
                case AmazonS3Region.CNNorth1:
                    return RegionEndpoint.CNNorth1;
                case AmazonS3Region.CACentral1:
                    return RegionEndpoint.CACentral1;
                case AmazonS3Region.MESouth1:
                    return RegionEndpoint.MESouth1;
                case AmazonS3Region.EUCentral1:
                    return RegionEndpoint.EUCentral1;
                case AmazonS3Region.EUNorth1:
                    return RegionEndpoint.EUNorth1;
                case AmazonS3Region.EUWest1:
                    return RegionEndpoint.EUWest1;
                case AmazonS3Region.EUWest2:
                    return RegionEndpoint.EUWest2;
                case AmazonS3Region.EUWest3:
                    return RegionEndpoint.EUWest3;
                case AmazonS3Region.SAEast1:
                    return RegionEndpoint.SAEast1;
                case AmazonS3Region.USEast1:
                    return RegionEndpoint.USEast1;
                case AmazonS3Region.USEast2:
                    return RegionEndpoint.USEast2;
                case AmazonS3Region.USGovCloudWest1:
                    return RegionEndpoint.USGovCloudWest1;
                case AmazonS3Region.USGovCloudEast1:
                    return RegionEndpoint.USGovCloudEast1;
                case AmazonS3Region.USWest1:
                    return RegionEndpoint.USWest1;
                case AmazonS3Region.USWest2:
                    return RegionEndpoint.USWest2;
                default:
                    throw new ArgumentException($"Invalid Amazon S3 Region: {regionCode}");
            }
        }

        public IEnumerable<String> GetBuckets()
        {
            // Uses the reader's current credentials and region, so it can be called from the grid
            // before any bucket is chosen.
            return GetBuckets(this.SecurityService, this.AccessKeyID, this.SecretAccessKey, this.Region);
        }

        public static IEnumerable<String> GetBuckets(IDataSourceSecurityService securityService, String accessKey, String accessSecret, String region)
        {
            // Parses the region name case-insensitively; Enum.Parse throws for an unknown name.
            return GetBuckets(securityService, accessKey, accessSecret, (AmazonS3Region)Enum.Parse(typeof(AmazonS3Region), region, true));
        }

        public static IEnumerable<String> GetBuckets(IDataSourceSecurityService securityService, String accessKey, String accessSecret, AmazonS3Region region)
        {
            List<String> buckets = new List<string>();

            // Same credential rule as GetAmazonS3Client: anonymous default lookup without an
            // access key, otherwise the key plus the decrypted secret.
            using (var client = String.IsNullOrEmpty(accessKey) ? new AmazonS3Client(GetRegion(region)) : new AmazonS3Client(accessKey, securityService.DecyptValue(accessSecret), GetRegion(region)))
            {
                foreach (S3Bucket buck in client.ListBuckets().Buckets)
                {
                    buckets.Add(buck.BucketName);
                }
            }

            return buckets;
        }

        private DataColumn CreateStringColumn(String name, Int32 length, Boolean unique, Boolean allowNull)
        {
            return new DataColumn(name, typeof(String)) { MaxLength = length, Unique = unique, AllowDBNull = allowNull };
        }
        private DataColumn CreateColumn(String name, Type t, Boolean allowNull)
        {
            return new DataColumn(name, t) { AllowDBNull = allowNull };
        }

        /// <summary>
        /// Strips any number of leading and then trailing double quotes, one per recursive call, so
        /// "\"abc\"" becomes "abc". Null or empty values are returned unchanged.
        /// </summary>
        private string FormatETag(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("\"", StringComparison.Ordinal))
                {
                    return FormatETag(value.Substring(1));
                }

                if (value.EndsWith("\"", StringComparison.Ordinal))
                {
                    return FormatETag(value.Substring(0, value.Length - 1));
                }
            }

            return value;
        }

        #region License Verification
        /// <summary>
        /// Verification mode always passes. Otherwise at least one "Amazon" claim is required.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.Verification)
            {
                return new LicenseValidatorResponse(true);
            }

            // Check for a connection context
            if (request.GetClaims("Amazon").Count != 0)
            {
                return new LicenseValidatorResponse(true);
            }

            return new LicenseValidatorResponse(false, "Amazon", "A Amazon Runtime License is required.");
        }
        #endregion

        #region Connection Registry
        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo
            {
                GroupName = "AWS Connections",
                ConnectionGroupImage = RegistryImageEnum.Amazon,
                ConnectionImage = RegistryImageEnum.Amazon
            };
        }

        /// <summary>
        /// Builds the registry folder by listing buckets with the current credentials, so each call
        /// makes one ListBuckets request. Each bucket becomes a folder item tied to the BucketName
        /// parameter.
        /// </summary>
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            RegistryFolderType folder = new RegistryFolderType
            {
                DataType = Core.InstanceHelper.GetTypeNameString(GetType()),
                Image = RegistryImageEnum.Folder,
                Preview = true,
                ParameterName = "BucketName"
            };

            folder.AddFolderItems(GetBuckets());
            return new RegistryViewContainer(folder);
        }
        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }
        #endregion
    }
}
