/*
 * Wraps an AmazonS3DataSourceReader for use from the connection library. Each property reads and
 * writes straight through to the wrapped reader, so grid edits change that reader's settings.
 * Credentials and region are marked read-only here and are loaded from the library entry by
 * InitializeFromRegistry. The secret is hidden from the grid.
 */
using Belverel.DataSync;
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// _reader comes from the base class and is the reader passed to the constructor.
    /// </summary>
    public class AmazonS3DataSourceReaderWithRegistry : DataReaderRegistryView<AmazonS3DataSourceReader>
    {
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        [Category("Credentials")]
        [Description("The Amazon S3 Access Key")]
        [ReadOnly(true)]
        public String AccessKeyID
        {
            get { return _reader.AccessKeyID; }
            set { _reader.AccessKeyID = value; }
        }

        /// <summary>
        /// Hidden from the grid and internal, so the secret can only be read or set by code in this
        /// assembly.
        /// </summary>
        [Browsable(false)]
        internal String SecretAccessKey
        {
            get { return _reader.SecretAccessKey; }
            set { _reader.SecretAccessKey = value; }
        }

        [Category("Connection")]
        [Description("The Amazon S3 Region for this bucket")]
        [ReadOnly(true)]
        public AmazonS3Region Region
        {
            get { return _reader.Region; }
            set { _reader.Region = value; }
        }

        /// <summary>
        /// Stays editable, so a bucket can be chosen per use while the library supplies the
        /// credentials.
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon S3 Bucket to Connect")]
        [TypeConverter(typeof(TypeConverters.AmazonS3BucketTypeConverter))]
        public String BucketName
        {
            get { return _reader.BucketName; }
            set { _reader.BucketName = value; }
        }

        [Category("Connection")]
        [Description("The Amazon S3 Bucket Prefix to Apply")]
        public String Prefix
        {
            get { return _reader.Prefix; }
            set { _reader.Prefix = value; }
        }

        [Category("Settings")]
        [Description("Remove the Prefix from the Path")]
        public Boolean PrefixPathRemove
        {
            get { return _reader.PrefixPathRemove; }
            set { _reader.PrefixPathRemove = value; }
        }

        [Category("Settings")]
        [Description("Use Data Sync custom MetaData for Created and Modified")]
        public Boolean UseCustomMetaDataForDates
        {
            get { return _reader.UseCustomMetaDataForDates; }
            set { _reader.UseCustomMetaDataForDates = value; }
        }

        [Category("Settings")]
        [Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths
        {
            get { return _reader.WebFriendlyPaths; }
            set { _reader.WebFriendlyPaths = value; }
        }

        public AmazonS3DataSourceReaderWithRegistry(AmazonS3DataSourceReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Lists buckets using the wrapped reader's credentials and region.
        /// </summary>
        public IEnumerable<String> GetBuckets()
        {
            return _reader.GetBuckets();
        }
    }
}
