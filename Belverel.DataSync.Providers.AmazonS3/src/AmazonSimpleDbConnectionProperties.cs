namespace Belverel.DataSync.Providers.AmazonS3
{
    using Amazon;
    using Amazon.SimpleDB;
    using Amazon.SimpleDB.Model;
    using Belverel.DataSync.Providers.AmazonS3.TypeConverters;
    using System.ComponentModel;
    using System.Collections.Generic;

    /// <summary>
    /// Shadow class to wrap the underlying Amazon SimpleDB Provider, this allows us to selectively display properties in the PropertyGrid
    /// and handle Domain dynamic lists.
    /// </summary>
    internal class AmazonSimpleDbConnectionProperties
    {
        /// <summary>
        /// Every property reads and writes straight through to this reader, so edits in the grid
        /// change the live reader settings.
        /// </summary>
        private readonly AmazonSimpleDbDataSourceReader _reader;

        /// <summary>
        /// Unlike the reader, this wrapper exposes SecretAccessKey so the grid can edit it; on the
        /// reader it is hidden from browsing.
        /// </summary>
        [Category("Credentials")]
        [Description("The Amazon SimpleDB Access Key")]
        public string AccessKeyID { get { return _reader.AccessKeyID; } set { _reader.AccessKeyID = value; } }

        /// <summary>
        /// The Amazon SimpleDB Secret Key
        /// </summary>
        [Category("Credentials")]
        [Description("The Amazon SimpleDB Secret Key")]
        public string SecretAccessKey { get { return _reader.SecretAccessKey; } set { _reader.SecretAccessKey = value; } }

        /// <summary>
        /// The AWS Service Region
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon SimpleDB Region for this Domain")]
        [ProviderCacheSetting(Name = "AmazonS3DataSourceReader.Region")]
        public AmazonS3Region Region { get { return _reader.Region; } set { _reader.Region = value; } }

        /// <summary>
        /// The converter supplies the drop-down of domain names, using GetDomains below.
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon SimpleDB Domain")]
        [TypeConverter(typeof(AmazonSimpleDbDomainTypeConverter))]
        public string Domain { get { return _reader.Domain; } set { _reader.Domain = value; } }

        public AmazonSimpleDbConnectionProperties(AmazonSimpleDbDataSourceReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Lists domains using the reader's current key, secret and region, so the list follows
        /// whatever the grid holds at that moment.
        /// </summary>
        public IEnumerable<string> GetDomains()
        {
            return _reader.GetDomains();
        }
    }
}
