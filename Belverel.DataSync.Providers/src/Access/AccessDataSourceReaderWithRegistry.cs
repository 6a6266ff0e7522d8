/*
 * Shows an AccessDataSourceReader in the property grid when it is tied to a connection-library
 * entry. Each property reads and writes straight through to the wrapped reader, so edits take
 * effect on it at once. FileName, WorkgroupFileName and Username are read-only here because
 * InitializeFromRegistry fills them from the library. Command, SourceTable and CommandTimeout stay
 * editable, and Password is not shown at all.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Drawing.Design;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.Access
{
    public class AccessDataSourceReaderWithRegistry : DataReaderRegistryView<AccessDataSourceReader>
    {
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command { get => _reader.Command; set => _reader.Command = value; }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout { get => _reader.CommandTimeout; set => _reader.CommandTimeout = value; }

        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable { get => _reader.SourceTable; set => _reader.SourceTable = value; }

        [Category("Connection")]
        [Description("The path to the SqlCe 4.0 sdf Database file.")]
        [ReadOnly(true)]
        public string FileName { get => _reader.FileName; set => _reader.FileName = value; }

        [Category("Connection")]
        [Description("The path to the Access Database Workgroup file.")]
        [ReadOnly(true)]
        public string WorkgroupFileName { get => _reader.WorkgroupFileName; set => _reader.WorkgroupFileName = value; }

        [Category("Connection")]
        [ReadOnly(true)]
        public string Username { get => _reader.Username; set => _reader.Username = value; }

        /// <summary>
        /// Holds no state of its own; all values live in the reader passed to the base class.
        /// </summary>
        public AccessDataSourceReaderWithRegistry(AccessDataSourceReader reader) : base(reader)
        {
        }
    }
}
