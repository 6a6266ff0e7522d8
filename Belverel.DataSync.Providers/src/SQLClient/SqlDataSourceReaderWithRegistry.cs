/*
 * Exposes the settings of a SqlDataSourceReader as editable properties for a component property
 * grid, with each property getting and setting the matching member of the wrapped reader in
 * _reader. The wrapper keeps no state of its own, so any value written through it is read back
 * from the reader. The Category, Description, DisplayName, ReadOnly, Editor and TypeConverter
 * attributes only shape how the grid groups, labels and edits each property; they do not change
 * what is stored. The reader is handed in through the constructor and passed on to the base view.
 */
using Belverel.DataSync;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.SQL;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.SQLClient
{
    /// <summary>
    /// <see cref="SqlDataSourceReader" /> with a reference to the providers registry key
    /// </summary>
    public class SqlDataSourceReaderWithRegistry : DataReaderRegistryView<SqlDataSourceReader>
    {
        /// <summary>
        /// Reads and writes the reader's RegistryKey; DisplayName makes the grid label it Key
        /// instead of the property name.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get
            {
                return _reader.RegistryKey;
            }
            set
            {
                _reader.RegistryKey = value;
            }
        }

        /// <summary>
        /// ReadOnly(false) keeps the statement editable in the grid, and the MultiLineEditor lets a
        /// SQL statement spanning several lines be typed there.
        /// </summary>
        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command
        {
            get
            {
                return _reader.Command;
            }
            set
            {
                _reader.Command = value;
            }
        }

        /// <summary>
        /// The description asks for the ordering text without the ORDER BY keywords, for example
        /// Name DESC; the value goes to the reader unchanged.
        /// </summary>
        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy
        {
            get
            {
                return _reader.CommandOrderBy;
            }
            set
            {
                _reader.CommandOrderBy = value;
            }
        }

        /// <summary>
        /// The description says this filter cannot be used with Command, but no check between the
        /// two is made here; both values reach the reader as given.
        /// </summary>
        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string CommandWhere
        {
            get
            {
                return _reader.CommandWhere;
            }
            set
            {
                _reader.CommandWhere = value;
            }
        }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout
        {
            get
            {
                return _reader.CommandTimeout;
            }
            set
            {
                _reader.CommandTimeout = value;
            }
        }

        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable
        {
            get
            {
                return _reader.SourceTable;
            }
            set
            {
                _reader.SourceTable = value;
            }
        }
        
        /// <summary>
        /// ReadOnly(true) only stops editing in the grid; code can still call the setter, which
        /// replaces the reader's connection string object.
        /// </summary>
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        [ReadOnly(true)]
        public DataSyncSqlConnectionString ConnectionString
        {
            get
            {
                return _reader.ConnectionString;
            }
            set
            {
                _reader.ConnectionString = value;
            }
        }

        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each update.")]
        public int CommandBatchSize
        {
            get
            {
                return _reader.CommandBatchSize;
            }
            set
            {
                _reader.CommandBatchSize = value;
            }
        }

        /// <summary>
        /// According to the description, this is a count of commands per transaction, and 0 means
        /// no transaction is used.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each transaction, 0=No Transaction.")]
        public int Transaction
        {
            get
            {
                return _reader.Transaction;
            }
            set
            {
                _reader.Transaction = value;
            }
        }

        /// <summary>
        /// The grid works with this value through BlobTypeConverter, while the reader stores it as
        /// a plain column name string.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The column in the Table that stores Blob data.")]
        [TypeConverter(typeof(BlobTypeConverter))]
        public string BlobColumn
        {
            get
            {
                return _reader.BlobColumn;
            }
            set
            {
                _reader.BlobColumn = value;
            }
        }

        [Category("Connection.Writer")]
        [Description("The column in the schema that returns the Name of the Blob (i.e. FileName).")]
        [TypeConverter(typeof(BlobNameTypeConverter))]
        public string BlobName
        {
            get
            {
                return _reader.BlobName;
            }
            set
            {
                _reader.BlobName = value;
            }
        }

        [Category("Connection")]
        [Description("Automatically Trim Text/String values from the Database.")]
        public TextTrimMode TextTrimMode
        {
            get
            {
                return _reader.TextTrimMode;
            }
            set
            {
                _reader.TextTrimMode = value;
            }
        }

        /// <summary>
        /// The bulk copy settings have their own grid category, and SqlBulkCopyBatchSize is a
        /// separate value from CommandBatchSize.
        /// </summary>
        [Category("Bulk Copy")]
        [Description("Use SqlBulkCopy Mode to Add rows to table.")]
        public bool UseSqlBulkCopy
        {
            get
            {
                return _reader.UseSqlBulkCopy;
            }
            set
            {
                _reader.UseSqlBulkCopy = value;
            }
        }

        [Category("Bulk Copy")]
        [Description("BatchSize to use with SqlBulkCopy Mode.")]
        public int SqlBulkCopyBatchSize
        {
            get
            {
                return _reader.SqlBulkCopyBatchSize;
            }
            set
            {
                _reader.SqlBulkCopyBatchSize = value;
            }
        }
        
        /// <summary>
        /// Passes the cache flag straight to the reader and returns its schema. Being internal and
        /// a method rather than a property, it is not shown in the grid.
        /// </summary>
        internal DataSchema GetDefaultDataSchema(bool cache)
        {
            return _reader.GetDefaultDataSchema(cache);
        }

        /// <summary>
        /// _reader is not declared in this class, so it comes from the base view that receives the
        /// reader here.
        /// </summary>
        public SqlDataSourceReaderWithRegistry(SqlDataSourceReader reader) : base(reader) { }
    }
}
