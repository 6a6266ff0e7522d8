/*
 * Shows the settings of a wrapped Salesforce reader in a property grid. Every property forwards
 * its get and set straight to _reader, so editing a value here changes the reader itself.
 * Category, Description and DisplayName set how each property is grouped and labelled.
 * ReadOnly(true) properties are shown but cannot be edited, and the Browsable(false) consumer
 * credentials are hidden from the grid while staying settable from code.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Salesforce
{
    public class SalesforceDatasourceReaderWithRegistry : DataReaderRegistryView<SalesforceDataSourceReader>
    {
        /// <summary>
        /// Shown under the label "Key". It names the entry in the connection library that the
        /// reader uses.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        [Category("Connection")]
        [Description("Salesforce Instance Url")]
        [ReadOnly(true)]
        public string InstanceUrl
        {
            get => _reader.InstanceUrl;
            set => _reader.InstanceUrl = value;
        }

        [Browsable(false)]
        public string ConsumerKey
        {
            get => _reader.ConsumerKey;
            set => _reader.ConsumerKey = value;
        }

        [Browsable(false)]
        public string ConsumerSecret
        {
            get => _reader.ConsumerSecret;
            set => _reader.ConsumerSecret = value;
        }

        [Category("Connection")]
        [Description("Connect to Sandbox Login URL.")]
        [ReadOnly(true)]
        public bool IsSandboxUser
        {
            get => _reader.IsSandboxUser;
            set => _reader.IsSandboxUser = value;
        }

        [Category("Connection")]
        [TypeConverter(typeof(TypeConverters.SalesforceObjectTypeConverter))]
        [Description("Salesforce object to connect to.")]
        public string ObjectName
        {
            get => _reader.ObjectName;
            set => _reader.ObjectName = value;
        }

        /// <summary>
        /// Only used in incremental mode, where it sets how many records each request returns.
        /// </summary>
        [Category("Connection")]
        [Description("Number of records to return per Salesforce request in Incremental Mode.")]
        public int ReadBatchSize
        {
            get => _reader.ReadBatchSize;
            set => _reader.ReadBatchSize = value;
        }

        [Category("SOQL")]
        [Description("The SOQL WHERE condition to append to the SELECT Query.")]
        public string QueryWhereCommand
        {
            get => _reader.QueryWhereCommand;
            set => _reader.QueryWhereCommand = value;
        }

        [Category("API")]
        [Description("Salesforce API Version that DataSync is connected to.")]
        [ReadOnly(true)]
        public string ApiVersion
        {
            get => _reader.ApiVersion;
            set => _reader.ApiVersion = value;
        }

        [Category("API")]
        [Description("API call limit information from Salesforce.")]
        [ReadOnly(true)]
        public string ApiInfo
        {
            get => _reader.ApiInfo;
            set => _reader.ApiInfo = value;
        }

        [Description("Enable HTTP Request Tracing")]
        [Category("Debug")]
        public bool TraceEnabled
        {
            get => _reader.TraceEnabled;
            set => _reader.TraceEnabled = value;
        }
        
        /// <summary>
        /// The writer reads this value: with Utc, DateTime values are relabelled as UTC before they
        /// are sent.
        /// </summary>
        [Description("DateTime Handling Utc or Local")]
        [Category("Connection")]
        public System.DateTimeKind DateTimeHandling
        {
            get => _reader.DateTimeHandling;
            set => _reader.DateTimeHandling = value;
        }

        /// <summary>
        /// Delegates to the reader, which supplies the object names.
        /// </summary>
        public IList<string> GetObjectNames()
        {
            return _reader.GetObjectNames();
        }

        /// <summary>
        /// The wrapped reader is passed to the base class, and every property above reads and
        /// writes it through _reader.
        /// </summary>
        public SalesforceDatasourceReaderWithRegistry(SalesforceDataSourceReader reader) : base(reader)
        {
        }
    }
}
