using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.AmazonS3.TypeConverters;
using Belverel.DataSync.Providers.AmazonS3.TypeEditors;

namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// Property-grid view over a SimpleDB reader that takes its credentials from the connection library: the
    /// credentials and region are read-only here, the domain settings stay editable.
    /// </summary>
    public class AmazonSimpleDbDataSourceReaderWithRegistry : DataReaderRegistryView<AmazonSimpleDbDataSourceReader>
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
        [Description("The Amazon SimpleDB Access Key")]
        [ReadOnly(true)]
        public string AccessKeyID
        {
            get { return _reader.AccessKeyID; }
            set { _reader.AccessKeyID = value; }
        }

        [Category("Connection")]
        [Description("The Amazon SimpleDB Region for this Domain")]
        [ReadOnly(true)]
        public AmazonS3Region Region
        {
            get { return _reader.Region; }
            set { _reader.Region = value; }
        }

        [Category("Connection")]
        [Description("The Amazon SimpleDB Domain")]
        [TypeConverter(typeof(AmazonSimpleDbDomainTypeConverter))]
        public string Domain
        {
            get { return _reader.Domain; }
            set { _reader.Domain = value; }
        }

        [Description("List of Columns in Data source")]
        [Category("Connection")]
        [Editor(typeof(AmazonSimpleDbColumnPropertyEditor), typeof(UITypeEditor))]
        public List<AmazonSimpleDbColumnProperty> Columns
        {
            get { return _reader.Columns; }
            set { _reader.Columns = value; }
        }

        [Category("Connection")]
        [Description("Name to use for SimpleDB itemName() column")]
        public string SimpleDBNameColumn
        {
            get { return _reader.SimpleDBNameColumn; }
            set { _reader.SimpleDBNameColumn = value; }
        }

        [Category("Connection.Writer")]
        [Description("The number of entities to add/update per request.")]
        public int UpdateBatchSize
        {
            get { return _reader.UpdateBatchSize; }
            set { _reader.UpdateBatchSize = value; }
        }

        [Category("Connection.Reader")]
        [Description("The number of items to return per request.")]
        public int RequestLimit
        {
            get { return _reader.RequestLimit; }
            set { _reader.RequestLimit = value; }
        }

        [Category("Connection.Reader")]
        [Description("SimpleDB SQL WHERE filter to apply to query.")]
        public string WhereFilter
        {
            get { return _reader.WhereFilter; }
            set { _reader.WhereFilter = value; }
        }

        public AmazonSimpleDbDataSourceReaderWithRegistry(AmazonSimpleDbDataSourceReader reader) : base(reader)
        {
        }

        public IEnumerable<string> GetDomains()
        {
            return _reader.GetDomains();
        }
    }
}
