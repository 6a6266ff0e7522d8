/*
 * Exposes a reader's account, key and table name to a property grid, with every getter and setter
 * going straight to the wrapped reader. Edits made in the configuration UI therefore change the
 * reader itself, with no separate copy to save back.
 */
using Belverel.DataSync.Providers.Azure.TypeConverters;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Azure
{
    internal class AzureTableConnectionProperties
    {
        /// <summary>
        /// The reader whose fields every property reads and writes. It is set once in the
        /// constructor.
        /// </summary>
        private readonly AzureTableDataSourceReader _reader;

        [Category("Connection"), Description("The Azure Account Name")]
        public string AccountName
        {
            get { return _reader.AccountName; }
            set { _reader.AccountName = value; }
        }

        [Category("Connection"), Description("The Azure Access Key")]
        public string AccessKey
        {
            get { return _reader.AccessKey; }
            set { _reader.AccessKey = value; }
        }

        [Category("Table"), Description("The Azure Table to Connect")]
        [TypeConverter(typeof(AzureTableTypeConverter))]
        public string TableName
        {
            get { return _reader.TableName; }
            set { _reader.TableName = value; }
        }

        public AzureTableConnectionProperties(AzureTableDataSourceReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Forwards to the reader, which decrypts the key before listing table names.
        /// </summary>
        public IEnumerable<string> GetTables(string accountName, string accessKey)
        {
            return _reader.GetTables(accountName, accessKey);
        }
    }
}
