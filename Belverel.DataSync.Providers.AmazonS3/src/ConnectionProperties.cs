using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// Shadow class over the Amazon S3 reader for the PropertyGrid: every property reads and writes straight through
    /// to the reader, and the secret key can be edited here.
    /// </summary>
    internal class ConnectionProperties
    {
        private readonly AmazonS3DataSourceReader _reader;

        [Category("Credentials")]
        [Description("The Amazon S3 Access Key")]
        public String AccessKeyID { get { return _reader.AccessKeyID; } set { _reader.AccessKeyID = value; } }

        [Category("Credentials")]
        [Description("The Amazon S3 Secret Key")]
        public String SecretAccessKey { get { return _reader.SecretAccessKey; } set { _reader.SecretAccessKey = value; } }

        [Category("Connection")]
        [Description("The Amazon S3 Region for this bucket")]
        [ProviderCacheSetting(Name = "AmazonS3DataSourceReader.Region")]
        public AmazonS3Region Region { get { return _reader.Region; } set { _reader.Region = value; } }

        [Category("Connection")]
        [Description("The Amazon S3 Bucket to Connect")]
        [TypeConverter(typeof(TypeConverters.AmazonS3BucketTypeConverter))]
        public String BucketName { get { return _reader.BucketName; } set { _reader.BucketName = value; } }

        [Category("Connection")]
        [Description("The Amazon S3 Bucket Prefix to Apply")]
        public String Prefix { get { return _reader.Prefix; } set { _reader.Prefix = value; } }

        [Category("Settings")]
        [Description("Remove the Prefix from the Path")]
        public Boolean PrefixPathRemove { get { return _reader.PrefixPathRemove; } set { _reader.PrefixPathRemove = value; } }

        [Category("Settings")]
        [Description("Use Data Sync custom MetaData for Created and Modified")]
        public Boolean UseCustomMetaDataForDates { get { return _reader.UseCustomMetaDataForDates; } set { _reader.UseCustomMetaDataForDates = value; } }

        [Category("Settings")]
        [Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths { get { return _reader.WebFriendlyPaths; } set { _reader.WebFriendlyPaths = value; } }

        public ConnectionProperties(AmazonS3DataSourceReader reader)
        {
            _reader = reader;
        }

        public IEnumerable<String> GetBuckets()
        {
            return _reader.GetBuckets();
        }
    }
}
