/*
 * Exposes the settings of a wrapped SqlAzureDataSourceReader as properties for a property-grid
 * style editor. Every property reads or writes straight through to the inherited _reader field, so
 * this view keeps no copy of its own, and an edit takes effect on the reader at once. The
 * attributes only shape how the editor groups, describes and edits each value, using multi-line
 * editors and type converters where they are set. The constructor hands the reader to the base
 * class, and all members depend on that reader.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.SqlAzure.TypeConverters;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.SqlAzure
{
    /// <summary>
    /// Specialises the generic registry view for the SQL Azure reader, which gives _reader its
    /// SqlAzureDataSourceReader type here.
    /// </summary>
    public class SqlDataSourceReaderWithRegistry : DataReaderRegistryView<SqlAzureDataSourceReader>
    {
        /// <summary>
        /// Browsable(false) keeps this out of the editor, but the cache-setting attribute still
        /// tags it with the given name.
        /// </summary>
        [ProviderCacheSetting(Name = "SqlAzureDataSourceReader.ServerName")]
        [Browsable(false)]
        public string ServerName {
            get { return _reader.ServerName; }
            set { _reader.ServerName = value; }
        }

        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// Uses the multi-line editor so a full SQL statement can be typed over several lines.
        /// </summary>
        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command
        {
            get { return _reader.Command; }
            set { _reader.Command = value; }
        }

        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy
        {
            get { return _reader.CommandOrderBy; }
            set { _reader.CommandOrderBy = value; }
        }

        /// <summary>
        /// Plain pass-through; this view does not check the conflict with Command stated in the
        /// description.
        /// </summary>
        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string CommandWhere
        {
            get { return _reader.CommandWhere; }
            set { _reader.CommandWhere = value; }
        }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout
        {
            get { return _reader.CommandTimeout; }
            set { _reader.CommandTimeout = value; }
        }

        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable
        {
            get { return _reader.SourceTable; }
            set { _reader.SourceTable = value; }
        }

        /// <summary>
        /// ReadOnly(true) only locks the value in the editor; the public setter still lets code
        /// assign it.
        /// </summary>
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        [ReadOnly(true)]
        public DataSyncSqlConnectionString ConnectionString
        {
            get { return _reader.ConnectionString; }
            set { _reader.ConnectionString = value; }
        }

        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each update.")]
        public int CommandBatchSize
        {
            get { return _reader.CommandBatchSize; }
            set { _reader.CommandBatchSize = value; }
        }

        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each transaction, 0=No Transaction.")]
        public int Transaction
        {
            get { return _reader.Transaction; }
            set { _reader.Transaction = value; }
        }

        /// <summary>
        /// BlobTypeConverter decides how this column name is shown and converted in the editor.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The column in the Table that stores Blob data.")]
        [TypeConverter(typeof(BlobTypeConverter))]
        public string BlobColumn
        {
            get { return _reader.BlobColumn; }
            set { _reader.BlobColumn = value; }
        }

        /// <summary>
        /// Uses its own converter, BlobNameTypeConverter, separate from the one on BlobColumn.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The column in the schema that returns the Name of the Blob (i.e. FileName).")]
        [TypeConverter(typeof(BlobNameTypeConverter))]
        public string BlobName {
            get { return _reader.BlobName; }
            set { _reader.BlobName = value; }
        }

        [Category("Connection")]
        [Description("Automatically Trim Text/String values from the Database.")]
        public TextTrimMode TextTrimMode
        {
            get { return _reader.TextTrimMode; }
            set { _reader.TextTrimMode = value; }
        }

        /// <summary>
        /// Has no setter, so the editor shows it read-only; the value comes from the reader's
        /// Credentials object at each read.
        /// </summary>
        [Category("Connection")]
        [Description("Connection OAuth ClientID")]
        public string ClientID
        {
            get { return _reader.Credentials.ClientID; }
        }

        [Category("Bulk Copy")]
        [Description("Use SqlBulkCopy Mode to Add rows to table.")]
        public bool UseSqlBulkCopy
        {
            get { return _reader.UseSqlBulkCopy; }
            set { _reader.UseSqlBulkCopy = value; }
        }

        [Category("Bulk Copy")]
        [Description("BatchSize to use with SqlBulkCopy Mode.")]
        public int SqlBulkCopyBatchSize
        {
            get { return _reader.SqlBulkCopyBatchSize; }
            set { _reader.SqlBulkCopyBatchSize = value; }
        }

        /// <summary>
        /// Adds no state of its own; the reader given here is the one every property later
        /// delegates to.
        /// </summary>
        public SqlDataSourceReaderWithRegistry(SqlAzureDataSourceReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Casts to DataReaderProviderBase to call that type's GetDefaultDataSchema, passing the
        /// cache flag on unchanged; being internal, it is only reachable from this assembly.
        /// </summary>
        internal DataSchema GetDefaultDataSchema(bool cache)
        {
            return ((DataReaderProviderBase)_reader).GetDefaultDataSchema(cache);
        }
    }
}
