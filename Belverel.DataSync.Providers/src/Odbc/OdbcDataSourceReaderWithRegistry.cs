/*
 * Presents an ODBC reader's settings in a property grid, adding a connection-library key to the
 * inherited registry view. Each property forwards to the inherited _reader, so grid edits go
 * straight into the reader. The properties fall into Connection.Library, SQL, Connection and
 * Database Properties groups. The connection string is shown read-only, while the query, timeout
 * and quoting settings stay editable.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.Odbc
{
    /// <summary>
    /// The generic base is closed over OdbcDataSourceReader, which lets _reader expose
    /// ODBC-specific members such as RegistryKey and ParameterMarker.
    /// </summary>
    public class OdbcDataSourceReaderWithRegistry : Belverel.DataSync.DataReaderRegistryView<OdbcDataSourceReader>
    {
        public OdbcDataSourceReaderWithRegistry(OdbcDataSourceReader reader) : base(reader) { }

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

        /// <summary>
        /// This property has no ReadOnly attribute, unlike its SQL neighbours. Its description says
        /// it cannot be combined with Command.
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

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable
        {
            get { return _reader.SourceTable; }
            set { _reader.SourceTable = value; }
        }

        /// <summary>
        /// ReadOnly(true) only blocks editing in the grid; code can still call the setter.
        /// </summary>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public Belverel.DataSync.DataSyncSqlConnectionString ConnectionString
        {
            get { return _reader.ConnectionString; }
            set { _reader.ConnectionString = value; }
        }

        /// <summary>
        /// Held as a string, not a char, and passed to the reader unchanged with no length check.
        /// </summary>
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
    }
}
