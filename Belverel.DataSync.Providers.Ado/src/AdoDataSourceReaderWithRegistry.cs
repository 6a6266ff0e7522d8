/*
 * Presents the settings of a wrapped AdoDataSourceReader as properties that a property grid can
 * group, label and edit. Each getter and setter reads or writes the matching member of _reader
 * directly, so an edit made here changes that reader at once and nothing is stored in this class.
 * The reader given to the constructor is handed to the base class, and _reader, which is
 * inherited, is the object every property works on. The attributes only control how the grid shows
 * each value; they add no checks of their own.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.Ado
{
    public class AdoDataSourceReaderWithRegistry : DataReaderRegistryView<AdoDataSourceReader>
    {
        /// <summary>
        /// Names the item in the connection library; DisplayName makes the grid label it Key
        /// instead of RegistryKey.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public String RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        /// <summary>
        /// MultiLineEditor lets a long SQL statement be typed over several lines in the grid
        /// instead of one text box.
        /// </summary>
        [ReadOnlyAttribute(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public String Command
        {
            get => _reader.Command;
            set => _reader.Command = value;
        }

        /// <summary>
        /// The text is appended after the ORDER BY keywords, so a value such as "Name, Id" is
        /// expected, not "ORDER BY Name, Id".
        /// </summary>
        [ReadOnlyAttribute(false)]
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public String CommandOrderBy
        {
            get => _reader.CommandOrderBy;
            set => _reader.CommandOrderBy = value;
        }

        /// <summary>
        /// Its description says it cannot be combined with Command, but this property passes any
        /// value to the reader unchecked.
        /// </summary>
        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public String CommandWhere
        {
            get => _reader.CommandWhere;
            set => _reader.CommandWhere = value;
        }

        [ReadOnlyAttribute(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public Int32 CommandTimeout
        {
            get => _reader.CommandTimeout;
            set => _reader.CommandTimeout = value;
        }

        [ReadOnlyAttribute(false)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public String SourceTable
        {
            get => _reader.SourceTable;
            set => _reader.SourceTable = value;
        }

        /// <summary>
        /// Marked read-only so the grid displays the value without allowing edits, though code can
        /// still call the setter and it writes through to the reader.
        /// </summary>
        [ReadOnlyAttribute(true)]
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public DataSyncSqlConnectionString ConnectionString
        {
            get => _reader.ConnectionString;
            set => _reader.ConnectionString = value;
        }

        /// <summary>
        /// Read-only in the grid for the same reason as ConnectionString; the setter still reaches
        /// the reader.
        /// </summary>
        [ReadOnlyAttribute(true)]
        [Category("Connection")]
        [Description("The ADO.NET Provider to use.")]
        public String ProviderName
        {
            get => _reader.ProviderName;
            set => _reader.ProviderName = value;
        }

        [ReadOnlyAttribute(false)]
        [Category("Database Properties")]
        [Description("SQL Parameter Marker Character")]
        public String ParameterMarker
        {
            get => _reader.ParameterMarker;
            set => _reader.ParameterMarker = value;
        }

        [ReadOnlyAttribute(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier Start Character")]
        public String StartQuoteChar
        {
            get => _reader.StartQuoteChar;
            set => _reader.StartQuoteChar = value;
        }

        [ReadOnlyAttribute(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier End Character")]
        public String EndQuoteChar
        {
            get => _reader.EndQuoteChar;
            set => _reader.EndQuoteChar = value;
        }

        /// <summary>
        /// Selects whether incremental queries are built with SQL IN or OR conditions, and works
        /// with IncrementalBatchSize, which caps the rows each query returns.
        /// </summary>
        [ReadOnlyAttribute(false)]
        [Category("Incremental")]
        [Description("Incremental Mode to use SQL IN or OR conditions.")]
        public AdoIncrementalModeEnum IncrementalMode
        {
            get => _reader.IncrementalMode;
            set => _reader.IncrementalMode = value;
        }

        [ReadOnlyAttribute(false)]
        [Category("Incremental")]
        [Description("Number of rows to return for each SQL Query.")]
        public Int32 IncrementalBatchSize
        {
            get => _reader.IncrementalBatchSize;
            set => _reader.IncrementalBatchSize = value;
        }

        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each update.")]
        public Int32 CommandBatchSize
        {
            get => _reader.CommandBatchSize;
            set => _reader.CommandBatchSize = value;
        }

        /// <summary>
        /// Per its description, 0 turns transactions off; any other value is the number of commands
        /// grouped into each transaction.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each transaction, 0=No Transaction.")]
        public Int32 Transaction
        {
            get => _reader.Transaction;
            set => _reader.Transaction = value;
        }

        /// <summary>
        /// Holds no state of its own; everything depends on the reader passed to the base class.
        /// </summary>
        public AdoDataSourceReaderWithRegistry(AdoDataSourceReader reader) : base(reader)
        {
        }
    }
}
