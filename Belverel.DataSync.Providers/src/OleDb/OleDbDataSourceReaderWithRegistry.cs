/*
 * Exposes an OleDbDataSourceReader's settings as an editable property sheet. Each property reads
 * and writes straight through to the wrapped reader, so the wrapper keeps no copy of its own and
 * an edit shows on the reader at once. The Category, Description and Editor attributes group the
 * properties and give the SQL text fields a multi-line editor. The constructor hands the reader to
 * the generic base view.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.OleDb
{
    public class OleDbDataSourceReaderWithRegistry : DataReaderRegistryView<OleDbDataSourceReader>
    {
        [Category("Connection.Library")]
        [DisplayName("Key")]
        [Description("Key Name of the Item in the Connection Library")]
        public string RegistryKey
        {
            // Picks the connection library item for the reader, and the value passes through
            // unchanged.
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command { 
            // The multi-line editor from the Editor attribute lets a long statement be entered
            // over several lines in the property grid.
            get { return _reader.Command; }
            set { _reader.Command = value; }
        }

        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy
        {
            // Give only the sort list, for example "Name DESC" rather than "ORDER BY Name DESC",
            // because the description says the keywords are left out.
            get { return _reader.CommandOrderBy; }
            set { _reader.CommandOrderBy = value; }
        }

        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string CommandWhere
        {
            // Nothing in this wrapper stops both CommandWhere and Command from being set, since
            // the exclusion is only stated in the description.
            get { return _reader.CommandWhere; }
            set { _reader.CommandWhere = value; }
        }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout { 
            get { return _reader.CommandTimeout; }
            set { _reader.CommandTimeout = value; }
        }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable { 
            get { return _reader.SourceTable; }
            set { _reader.SourceTable = value; }
        }

        [ReadOnly(true)]
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public DataSyncSqlConnectionString ConnectionString {
            // ReadOnly(true) makes a property grid show the connection string as not editable, yet
            // the setter still forwards to the reader, so code can still assign it.
            get { return _reader.ConnectionString; }
            set { _reader.ConnectionString = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("SQL Parameter Marker Character")]
        public string ParameterMarker { 
            // The marker and the quote characters below are strings rather than chars, so each may
            // hold more than one character or none at all.
            get { return _reader.ParameterMarker; }
            set { _reader.ParameterMarker = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier Start Character")]
        public string StartQuoteChar {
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

        /// <summary>
        /// Adds no setup of its own, and the properties above reach the reader given here through
        /// _reader.
        /// </summary>
        public OleDbDataSourceReaderWithRegistry(OleDbDataSourceReader reader) : base(reader)
        {
        }
    }
}
