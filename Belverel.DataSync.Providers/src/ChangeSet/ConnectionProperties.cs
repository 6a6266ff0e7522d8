/*
 * Exposes the changeset reader's four settings to a property grid, with each property reading and
 * writing straight through to the wrapped reader. It uses the same categories, descriptions and
 * path editor as the reader's own properties.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.ChangeSet
{
    internal class ConnectionProperties
    {
        /// <summary>
        /// Keeps no copy of any setting, so the grid and the reader always show the same values.
        /// </summary>
        private readonly ChangeSetDataSourceReader _reader;

        [Category("Connection")]
        [Description("Location of Changeset File")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get => _reader.FileName; set => _reader.FileName = value; }

        [Category("Connection")]
        [Description("Include Created rows.")]
        public bool IncludeCreated { get => _reader.IncludeCreated; set => _reader.IncludeCreated = value; }

        [Category("Connection")]
        [Description("Include Deleted rows.")]
        public bool IncludeDeleted { get => _reader.IncludeDeleted; set => _reader.IncludeDeleted = value; }

        [Category("Connection")]
        [Description("Include Updated rows either Before or After update value.")]
        public IncludeUpdatedOption IncludeUpdated { get => _reader.IncludeUpdated; set => _reader.IncludeUpdated = value; }

        public ConnectionProperties(ChangeSetDataSourceReader reader)
        {
            _reader = reader;
        }

    }
}
