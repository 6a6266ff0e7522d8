using Belverel.DataSync.Providers.Azure.TypeConverters;
using Belverel.DataSync.Providers.Azure.TypeEditors;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.Azure
{
    /// <summary>
    /// Connection-library view of a reader. Each property forwards to the wrapped reader, so edits
    /// here change that reader directly.
    /// </summary>
    public class AzureTableDataSourceReaderWithRegistry : DataReaderRegistryView<AzureTableDataSourceReader>
    {
        /// <summary>
        /// Key Name of the Item in the Connection Library
        /// </summary>
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// The Azure Account Name
        /// </summary>
        [Category("Connection"), Description("The Azure Account Name"), ReadOnly(true)]
        public string AccountName
        {
            get { return _reader.AccountName; }
            set { _reader.AccountName = value; }
        }

        /// <summary>
        /// The Azure Access Key
        /// </summary>
        [Browsable(false)]
        internal string AccessKey
        {
            get { return _reader.AccessKey; }
            set { _reader.AccessKey = value; }
        }

        /// <summary>
        /// The Azure Table to Connect
        /// </summary>
        [Category("Table")]
        [Description("The Azure Table to Connect")]
        [TypeConverter(typeof(AzureTableTypeConverter))]
        public string TableName
        {
            get { return _reader.TableName; }
            set { _reader.TableName = value; }
        }

        /// <summary>
        /// The Azure Table filter to apply
        /// </summary>
        [Category("Table")]
        [Description("The Azure Table filter to apply")]
        public string TableFilter
        {
            get { return _reader.TableFilter; }
            set { _reader.TableFilter = value; }
        }

        /// <summary>
        /// List of available columns  on source table.
        /// </summary>
        [Description("List of Columns in Datasource")]
        [Category("Table")]
        [Editor(typeof(AzureColumnPropertyEditor), typeof(UITypeEditor))]
        public List<AzureColumnProperty> Columns
        {
            get { return _reader.Columns; }
            set { _reader.Columns = value; }
        }

        /// <summary>
        /// The number of entities to return per request in Incremental mode.
        /// </summary>
        [Category("Connection.Reader"), Description("The number of entities to return per request in Incremental mode.")]
        public int RequestLimit
        {
            get { return _reader.RequestLimit; }
            set { _reader.RequestLimit = value; }
        }

        /// <summary>
        /// The number of entities to add/update per request.
        /// </summary>
        [Category("Connection.Writer"), Description("The number of entities to add/update per request.")]
        public int UpdateBatchSize
        {
            get { return _reader.UpdateBatchSize; }
            set { _reader.UpdateBatchSize = value; }
        }

        /// <summary>
        /// The Default Partition Key to use when not available, the default is 0.
        /// </summary>
        [Category("Table"), Description("The Default Partition Key to use when not available.")]
        public string DefaultPartitionKey
        {
            get { return _reader.DefaultPartitionKey; }
            set { _reader.DefaultPartitionKey = value; }
        }

        /// <summary>
        /// All state lives in the wrapped reader; this view holds none of its own.
        /// </summary>
        public AzureTableDataSourceReaderWithRegistry(AzureTableDataSourceReader reader) : base(reader)
        {
        }
    }
}
