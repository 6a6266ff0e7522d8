using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.FileSystem
{
    /// <summary>
    /// Property-grid view of the Files reader; every property writes straight through to it.
    /// </summary>
    class ConnectionProperties
    {
        private readonly FileSystemDataSourceReader _reader;

        public ConnectionProperties(FileSystemDataSourceReader reader)
        {
            _reader = reader;
        }

        [Category("Connection")]
        [Description("The base path.")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string Path
        {
            get => _reader.Path;
            set => _reader.Path = value;
        }

        [Category("Connection")]
        [Description("The reciurse down the directory tree.")]
        public bool RecuirseFolders
        {
            get => _reader.RecuirseFolders;
            set => _reader.RecuirseFolders = value;
        }

        [Category("Connection")]
        [Description("List of Regex's to filter out unwanted files.")]
        [Editor(typeof(TextEditTypeEditor), typeof(UITypeEditor))]
        public string IgnorePattern
        {
            get => _reader.IgnorePattern;
            set => _reader.IgnorePattern = value;
        }

        [Category("Connection")]
        [Description("Standard Windows File Filter i.e. *.csv or multiple *.csv;*.txt")]
        public string FilterPattern
        {
            get => _reader.FilterPattern;
            set => _reader.FilterPattern = value;
        }

        [Category("Connection")]
        [Description("Include only files that we're modified since. Format yyyy-MM-dd HH:mm:ss")]
        public string ModifiedSinceUTC
        {
            get => _reader.ModifiedSinceUTC;
            set => _reader.ModifiedSinceUTC = value;
        }

        [Category("Connection")]
        [Description("The Algorithm to use when hashing files.")]
        public FileSystemDataSourceReader.HashType HashAlgorithm
        {
            get => _reader.HashAlgorithm;
            set => _reader.HashAlgorithm = value;
        }

        [Category("Connection")]
        [Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths
        {
            get => _reader.WebFriendlyPaths;
            set => _reader.WebFriendlyPaths = value;
        }
    }
}
