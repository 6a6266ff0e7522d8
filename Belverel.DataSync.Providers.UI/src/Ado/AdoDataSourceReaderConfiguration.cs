/*
 * Exposes the settings of an ADO.NET data source reader to a property grid in two variants: one
 * where the connection is edited in place, and one tied to an entry in the connection library.
 * Each property is a thin pass-through that reads and writes the matching member of the inherited
 * `_reader`, so an edit in the grid takes effect on the reader at once and nothing is copied or
 * cached here. The component-model attributes only decide how the grid groups, labels, edits and
 * locks each value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Providers.UI.TypeConverters;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.UI.Ado
{
    /// <summary>
    /// View for a connection edited in place; ConnectionString and ProviderName stay editable here,
    /// unlike in the registry variant below.
    /// </summary>
    public class AdoDataSourceReaderConfiguration : DataReaderView<AdoDataSourceReader>
    {
        /// <summary>
        /// DisplayName only relabels the grid row as Key, while the property keeps the name
        /// RegistryKey, so any lookup by property name must still use RegistryKey.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// MultiLineEditor is registered as the UITypeEditor, so the grid opens a multi-line box
        /// instead of a single-line text cell.
        /// </summary>
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command
        {
            get { return _reader.Command; }
            set { _reader.Command = value; }
        }

        /// <summary>
        /// The text goes to the reader exactly as typed; nothing here checks that it leaves out the
        /// ORDER BY keyword or is valid SQL.
        /// </summary>
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy
        {
            get { return _reader.CommandOrderBy; }
            set { _reader.CommandOrderBy = value; }
        }

        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string CommandWhere
        {
            get { return _reader.CommandWhere; }
            set { _reader.CommandWhere = value; }
        }

        /// <summary>
        /// No range check is made here; any int the grid parses, including zero or a negative
        /// number, is stored on the reader as it is.
        /// </summary>
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout
        {
            get { return _reader.CommandTimeout; }
            set { _reader.CommandTimeout = value; }
        }

        /// <summary>
        /// ReadOnly(false) matches the default for a property with a setter, so it changes nothing
        /// in the grid; setting it to true would lock the cell.
        /// </summary>
        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable
        {
            get { return _reader.SourceTable; }
            set { _reader.SourceTable = value; }
        }

        /// <summary>
        /// The grid edits a DataSyncSqlConnectionString object rather than a raw string, so how it
        /// is shown and whether it can be typed in is decided by that type, not by this property.
        /// </summary>
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]

        public DataSyncSqlConnectionString ConnectionString
        {
            get { return _reader.ConnectionString; }
            set { _reader.ConnectionString = value; }
        }

        /// <summary>
        /// DbProviderTypeConverter governs how the provider name is converted for the grid; the
        /// registry variant does not use it.
        /// </summary>
        [Category("Connection")]
        [Description("The ADO.NET Provider to use.")]
        [TypeConverter(typeof( DbProviderTypeConverter ) )]
        public string ProviderName
        {
            get { return _reader.ProviderName; }
            set { _reader.ProviderName = value; }
        }

        /// <summary>
        /// Parameter marker and quote characters are overwritten from the schema provider each time
        /// AdoDataSourceReaderUI.GetReader completes a browse, so values edited here can be
        /// replaced later.
        /// </summary>
        [Category("Database Properties")]
        [Description("SQL Parameter Marker Character")]
        public string ParameterMarker
        {
            get { return _reader.ParameterMarker; }
            set { _reader.ParameterMarker = value; }
        }

        [Category("Database Properties")]
        [Description("Quoted Identifier Start Character")]
        public string StartQuoteChar
        {
            get { return _reader.StartQuoteChar; }
            set { _reader.StartQuoteChar = value; }
        }

        [Category("Database Properties")]
        [Description("Quoted Identifier End Character")]
        public string EndQuoteChar
        {
            get { return _reader.EndQuoteChar; }
            set { _reader.EndQuoteChar = value; }
        }

        /// <summary>
        /// Incremental settings are stored as given; how they shape the generated queries is
        /// decided by the reader, not here.
        /// </summary>
        [Category("Incremental")]
        [Description("Incremental Mode to use SQL IN or OR conditions.")]
        public AdoIncrementalModeEnum IncrementalMode
        {
            get { return _reader.IncrementalMode; }
            set { _reader.IncrementalMode = value; }
        }

        [Category("Incremental")]
        [Description("Number of rows to return for each SQL Query.")]
        public int IncrementalBatchSize
        {
            get { return _reader.IncrementalBatchSize; }
            set { _reader.IncrementalBatchSize = value; }
        }

        /// <summary>
        /// Writer settings also live on this reader view and pass straight through with no range
        /// check, so zero or negative values are kept.
        /// </summary>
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
        /// The reader is handed to the base view; every property above goes through the inherited
        /// `_reader`, and each getter throws if that member is null.
        /// </summary>
        public AdoDataSourceReaderConfiguration(AdoDataSourceReader reader)
            : base(reader)
        {
        }
    }

    /// <summary>
    /// Variant for a reader drawn from the connection library: ConnectionString and ProviderName
    /// are marked ReadOnly(true), so the grid shows them but blocks edits, while the SQL, database
    /// and incremental settings stay editable.
    /// </summary>
    public class AdoDataSourceReaderConfigurationWithRegistry : DataReaderRegistryView<AdoDataSourceReader>
    {
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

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

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable
        {
            get { return _reader.SourceTable; }
            set { _reader.SourceTable = value; }
        }

        /// <summary>
        /// ReadOnly(true) only stops edits made through the grid; the setter still works when
        /// called from code.
        /// </summary>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public DataSyncSqlConnectionString ConnectionString
        {
            get { return _reader.ConnectionString; }
            set { _reader.ConnectionString = value; }
        }

        /// <summary>
        /// No TypeConverter is set here, unlike in the first view, so the provider name is shown as
        /// plain text.
        /// </summary>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("The ADO.NET Provider to use.")]
        public string ProviderName
        {
            get { return _reader.ProviderName; }
            set { _reader.ProviderName = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("SQL Parameter Marker Character")]
        public string ParameterMarker
        {
            get { return _reader.ParameterMarker; }
            set { _reader.ParameterMarker = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier Start Character")]
        public string StartQuoteChar
        {
            get { return _reader.StartQuoteChar; }
            set { _reader.StartQuoteChar = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier End Character")]
        public string EndQuoteChar
        {
            get { return _reader.EndQuoteChar; }
            set { _reader.EndQuoteChar = value; }
        }

        [ReadOnly(false)]
        [Category("Incremental")]
        [Description("Incremental Mode to use SQL IN or OR conditions.")]
        public AdoIncrementalModeEnum IncrementalMode
        {
            get { return _reader.IncrementalMode; }
            set { _reader.IncrementalMode = value; }
        }

        [ReadOnly(false)]
        [Category("Incremental")]
        [Description("Number of rows to return for each SQL Query.")]
        public int IncrementalBatchSize
        {
            get { return _reader.IncrementalBatchSize; }
            set { _reader.IncrementalBatchSize = value; }
        }

        /// <summary>
        /// These writer settings, like CommandWhere and RegistryKey, carry no ReadOnly attribute,
        /// which leaves them editable just like the properties marked ReadOnly(false).
        /// </summary>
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
        /// Same as in the first view: the reader goes to the registry base view, and every property
        /// reads and writes through `_reader`.
        /// </summary>
        public AdoDataSourceReaderConfigurationWithRegistry(AdoDataSourceReader reader)
            : base(reader)
        {
        }
    }
}
