/*
 * Turns a local or UNC directory into a table of files for the sync engine, with one row per file
 * and columns for relative name, folder, file name, UTC times, length and an optional checksum.
 * The full-scan GetDataTable walks the tree through the recursive FillDataTable helpers. Those
 * helpers apply folder recursion, ignore regexes, filter patterns and a modified-since cutoff,
 * then hand each remaining FileInfo to a callback that maps schema columns into a row keyed by the
 * file's full path. The keyset overload skips the walk and rebuilds rows from relative-name keys
 * in parallel chunks. The blob and file-name methods read the stored full path back. The
 * configuration properties round-trip through GetInitializationParameters and Initialize.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.FileSystem
{
    /// <summary>
    /// One instance acts as reader and as setup object, because GetReader returns this. It also
    /// creates the matching FileSystemDataSourceWriter, which is handed back this reader through
    /// Execute.
    /// </summary>
    [ProviderInfo(Name = "Files", Description = "Connects to Directory on the Local Machine or via a UNC Share", Group = "FileSystem")]
    public class FileSystemDataSourceReader : DataReaderProviderBase, IDataSourceReader, IDataSourceSetup
    {
        /// <summary>
        /// Created on the first DisplayConfigurationUI call and reused afterwards, so later calls
        /// re-parent the same property grid and its ConnectionProperties wrapper.
        /// </summary>
        private ConnectionInterface _connectionIf;

        /// <summary>
        /// Chooses what CalculateChecksum returns for the Checksum column; with None every checksum
        /// is the string "0". Initialize parses the member name case-insensitively.
        /// </summary>
        public enum HashType
        {
            None,
            CRC32,
            MD5,
            SHA1,
            SHA256
        }

        /// <summary>
        /// Base directory for reading. Relative values such as the FullFileName and Path columns
        /// and GetFilePath's result are made by cutting the length of this path, after
        /// StripEndSlash, off the front of full paths.
        /// </summary>
        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("The base path.")]
        [System.ComponentModel.Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string Path { get; set; }

        /// <summary>
        /// When false, only files directly inside Path are listed and subfolders are not visited.
        /// The constructor sets it to true.
        /// </summary>
        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("The reciurse down the directory tree.")]
        public bool RecuirseFolders { get; set; }

        /// <summary>
        /// Semicolon-separated regexes. Each is trimmed, then matched case-insensitively and
        /// unanchored against folder names and against file paths relative to Path; any match skips
        /// that folder or file.
        /// </summary>
        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("List of Regex's to filter out unwanted files.")]
        [System.ComponentModel.Editor(typeof(TextEditTypeEditor), typeof(UITypeEditor))]
        public string IgnorePattern { get; set; }

        /// <summary>
        /// Split on ';' and each part is passed to a separate file search in every visited folder.
        /// A null value is replaced by "*.*" in the constructor only.
        /// </summary>
        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("Standard Windows File Filter i.e. *.csv or multiple *.csv;*.txt")]
        public string FilterPattern { get; set; }

        /// <summary>
        /// Parsed with DateTime.Parse and then tagged as UTC without conversion. Null or empty
        /// disables the cutoff; otherwise files whose LastWriteTimeUtc is equal or later are kept.
        /// </summary>
        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("Include only files that we're modified since. Format yyyy-MM-dd HH:mm:ss")]
        public string ModifiedSinceUTC { get; set; }

        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("The Algorithm to use when hashing files.")]
        public HashType HashAlgorithm { get; set; }

        /// <summary>
        /// Only changes the values written to the FullFileName and Path columns; row identifiers
        /// remain native full paths with backslashes.
        /// </summary>
        [System.ComponentModel.Category("Connection")]
        [System.ComponentModel.Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths { get; set; }

        /// <summary>
        /// Supplies MaxThreads, which caps how many key chunks the keyset overload processes at
        /// once.
        /// </summary>
        private readonly ParallelExecutionOptions pOptions = new ParallelExecutionOptions();

        public FileSystemDataSourceReader()
        {
            RecuirseFolders = true;
            HashAlgorithm = HashType.None;
            WebFriendlyPaths = false;

            ModifiedSinceUTC = null;
            FilterPattern = "*.*";
            SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// Get all files from the root directory.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Checked before the identifier column is added, so a missing directory fails without
            // changing dt.
            if (!Directory.Exists(Path))
            {
                throw new DirectoryNotFoundException(Path);
            }

            // The identifier of each row is f.FullName. GetBlobData, GetFileName and GetFilePath
            // later read it back through GetSourceIdentifier.
            dt.AddIdentifierColumn(typeof(string));

            DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, Side);

            DateTime? ModifiedSince = string.IsNullOrEmpty(ModifiedSinceUTC) ? (DateTime?)null : DateTime.SpecifyKind(DateTime.Parse(ModifiedSinceUTC), DateTimeKind.Utc);

            // Holds the last result of AddWithIdentifier. Once it equals DataTableStore.ABORT, the
            // callback stops adding rows, and the continueLoad lambda makes FillDataTable stop
            // descending into further subfolders.
            int Load = 0;
            // Example: with Path "C:\Data" the length is 7, so a file "C:\Data\sub\a.txt" gives
            // Substring(7) = "\sub\a.txt", which StripStartSlash then trims at the front.
            int pathLength = Utility.StripEndSlash(Path).Length;

            FillDataTable(f =>
            {
                // Exists is checked again here because the file can disappear between enumeration
                // and this callback.
                if ((f.Exists) && (Load != DataTableStore.ABORT))
                {
                    DataTableStoreRow newRow = dt.NewRow();

                    // Only included columns are filled. An included column whose mapped name
                    // matches no case below is left unset in the row.
                    foreach (var column in SchemaMap.GetIncludedColumns())
                    {
                        var mappedColumn = mapping.MapColumnToDestination(column);

                        switch (mappedColumn)
                        {
                            case "FullFileName":

                                // This relative name is the key the keyset overload later combines
                                // with Path to find the file again, so both overloads must derive
                                // it the same way.
                                var fullFileName = Utility.StripStartSlash(f.FullName.Substring(pathLength));

                                if (WebFriendlyPaths)
                                {
                                    // In this branch the value is always a string, whatever the
                                    // column's DataType, because the replacement runs on the
                                    // converted text.
                                    newRow[column.ColumnName] = fullFileName?.ConvertTo<String>().Replace(@"\", "/");
                                }
                                else
                                {
                                    newRow[column.ColumnName] = fullFileName.ConvertTo(column.DataType);
                                }
                                break;

                            case "Path":

                                // For a file directly inside Path, DirectoryName is the base path
                                // itself, so this value becomes empty.
                                var path = Utility.StripStartSlash(f.DirectoryName.Substring(pathLength));

                                if (WebFriendlyPaths)
                                {
                                    newRow[column.ColumnName] = path?.ConvertTo<String>().Replace(@"\", "/");
                                }
                                else
                                {
                                    newRow[column.ColumnName] = path.ConvertTo(column.DataType);
                                }
                                break;

                            case "FileName":
                                newRow[column.ColumnName] = f.Name.ConvertTo(column.DataType);
                                break;

                            case "DateCreated":
                                newRow[column.ColumnName] = f.CreationTimeUtc.ConvertTo(column.DataType);
                                break;

                            case "DateModified":
                                newRow[column.ColumnName] = f.LastWriteTimeUtc.ConvertTo(column.DataType);
                                break;

                            case "Length":
                                newRow[column.ColumnName] = f.Length.ConvertTo(column.DataType);
                                break;

                            case "Checksum":
                                {
                                    // The file is hashed once per row, so choosing a HashType
                                    // other than None makes a scan read every matching file's
                                    // contents.
                                    newRow[column.ColumnName] = CalculateChecksum(f).ConvertTo(column.DataType);
                                    break;
                                }
                        }
                    }

                    // The full path is kept as the row identifier even when WebFriendlyPaths
                    // changes the displayed columns.
                    Load = dt.Rows.AddWithIdentifier(newRow, f.FullName);
                }
            }, () => Load, Path, Path, ModifiedSince);

            return dt;
        }

        /// <summary>
        /// Loads only the rows named in keyset. Composite keysets go to the base implementation.
        /// Single keys must be FullFileName values relative to Path, and each key is resolved
        /// directly to a file without walking the tree.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            if (!Directory.Exists(Path))
            {
                throw new DirectoryNotFoundException(Path);
            }

            if (keyset.IsCompositeKeySet)
            {
                return base.GetDataTable(dt, keyset);
            }

            dt.AddIdentifierColumn(typeof(string));

            // An empty keyset returns dt with only the identifier column added and no rows.
            if (keyset.KeyValues.Any())
            {
                int pathLength = Utility.StripEndSlash(Path).Length;

                DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, Side);

                if (mapping.MapColumnToDestination(keyset.KeyColumn) != "FullFileName")
                {
                    throw new ArgumentException("Incremental Sync is only supported with the 'FullFileName' column.");
                }

                var exceptionList = new ConcurrentQueue<Exception>();
                // Keys are processed in chunks of 500, with up to MaxThreads chunks running at the
                // same time. As a result, dt.NewRow and AddWithIdentifier are called from several
                // threads at once.
                Parallel.ForEach(keyset.KeyValues.ChunkList(500), new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads }, (chunk, loopState, index) =>
                {
                    // done is local to one chunk. An ABORT result stops this chunk, and
                    // loopState.Break keeps later chunks from starting, while chunks already
                    // running continue until they see their own ABORT or run out of keys.
                    int done = 0;
                    foreach (string key in chunk)
                    {
                        if (done == DataTableStore.ABORT)
                        {
                            loopState.Break();
                            return;
                        }

                        try
                        {
                            // Path.Combine returns the key itself when the key is rooted, and
                            // FileInfo resolves ".." segments. The IsUnderBasePath test below
                            // therefore sees the real target path; for example, "..\Other\x.txt"
                            // resolves outside Path and is skipped.
                            FileInfo f = new FileInfo(System.IO.Path.Combine(Utility.StripEndSlash(Path), key));

                            // Keys whose file no longer exists produce no row and raise no error.
                            if (f.Exists && IsUnderBasePath(f.FullName))
                            {
                                DataTableStoreRow newRow = dt.NewRow();

                                foreach (var column in SchemaMap.GetIncludedColumns())
                                {
                                    // This switch repeats the mapping in the full-scan overload;
                                    // changes must be made in both so the two overloads produce
                                    // identical rows.
                                    var mappedColumn = mapping.MapColumnToDestination(column);

                                    switch (mappedColumn)
                                    {
                                        case "FullFileName":

                                            var fullfilename = Utility.StripStartSlash(f.FullName.Substring(pathLength));

                                            if (WebFriendlyPaths)
                                            {
                                                newRow[column.ColumnName] = fullfilename?.ConvertTo<String>().Replace(@"\", "/");
                                            }
                                            else
                                            {
                                                newRow[column.ColumnName] = fullfilename.ConvertTo(column.DataType);
                                            }
                                            break;

                                        case "Path":

                                            var path = Utility.StripStartSlash(f.DirectoryName.Substring(pathLength));

                                            if (WebFriendlyPaths)
                                            {
                                                newRow[column.ColumnName] = path?.ConvertTo<String>().Replace(@"\", "/");
                                            }
                                            else
                                            {
                                                newRow[column.ColumnName] = path.ConvertTo(column.DataType);
                                            }
                                            break;

                                        case "FileName":
                                            newRow[column.ColumnName] = f.Name.ConvertTo(column.DataType);
                                            break;

                                        case "DateCreated":
                                            newRow[column.ColumnName] = f.CreationTimeUtc.ConvertTo(column.DataType);
                                            break;

                                        case "DateModified":
                                            newRow[column.ColumnName] = f.LastWriteTimeUtc.ConvertTo(column.DataType);
                                            break;

                                        case "Length":
                                            newRow[column.ColumnName] = f.Length.ConvertTo(column.DataType);
                                            break;

                                        case "Checksum":
                                            {
                                                newRow[column.ColumnName] = CalculateChecksum(f).ConvertTo(column.DataType);
                                                break;
                                            }
                                    }
                                }

                                done = dt.Rows.AddWithIdentifier(newRow, f.FullName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The first failure in a chunk ends that chunk, because Break also
                            // returns control to this key loop only after the catch, and stops new
                            // chunks from starting. Other running chunks may still queue their own
                            // exceptions.
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                    }
                });

                if (exceptionList.Any())
                {
                    // Only the first queued exception is thrown; any others collected by parallel
                    // chunks are discarded.
                    throw exceptionList.First();
                }
            }

            return dt;
        }

        /// <summary>
        /// FullFileName is the unique, non-null column. The 260-character string limits apply to
        /// the three path columns, and 100 characters to Checksum.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            DataTable dataTable = new DataTable("FileSystem")
            {
                Columns =
                {
                    CreateStringColumn("FullFileName", 260, true, false),
                    CreateStringColumn("Path", 260, false, false),
                    CreateStringColumn("FileName", 260, false, false),
                    CreateColumn("DateCreated", typeof(DateTime), false),
                    CreateColumn("DateModified", typeof(DateTime), false),
                    CreateColumn("Length", typeof(Int64), false),
                    CreateStringColumn("Checksum", 100, false, false),
                },
            };

            return new DataSchema(dataTable);
        }

        /// <summary>
        /// The writer shares this reader's SchemaMap. Its Reader field stays unset until Execute
        /// receives a reader.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            return new FileSystemDataSourceWriter
            {
                SchemaMap = SchemaMap,
            };
        }

        /// <summary>
        /// The enum and bool values are written with ToString so that Initialize can parse them
        /// back. The parameter names must match the case labels in Initialize.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("Path", Path, GetConfigKey("Path")),
                new ProviderParameter("IgnorePattern", IgnorePattern, GetConfigKey("IgnorePattern")),
                new ProviderParameter("FilterPattern", FilterPattern, GetConfigKey("FilterPattern")),
                new ProviderParameter("HashAlgorithm", HashAlgorithm.ToString(), GetConfigKey("HashAlgorithm")),
                new ProviderParameter("ModifiedSinceUTC", ModifiedSinceUTC, GetConfigKey("ModifiedSinceUTC")),
                new ProviderParameter("RecuirseFolders", RecuirseFolders.ToString(), GetConfigKey("RecuirseFolders")),
                new ProviderParameter("WebFriendlyPaths", WebFriendlyPaths.ToString(), GetConfigKey("WebFriendlyPaths")),
            };
        }

        /// <summary>
        /// Every parameter's config key is registered, even when its name matches no case. Invalid
        /// bool text leaves the current value unchanged, while an unknown HashAlgorithm name makes
        /// Enum.Parse throw.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (ProviderParameter p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "Path":
                        Path = p.Value;
                        break;

                    case "IgnorePattern":
                        IgnorePattern = p.Value;
                        break;

                    case "FilterPattern":
                        FilterPattern = p.Value;
                        break;

                    case "HashAlgorithm":
                        HashAlgorithm = (HashType)Enum.Parse(typeof(HashType), p.Value, true);
                        break;

                    case "RecuirseFolders":
                        if (bool.TryParse(p.Value, out var recuirseFolders))
                        {
                            RecuirseFolders = recuirseFolders;
                        }
                        break;

                    case "WebFriendlyPaths":
                        if (bool.TryParse(p.Value, out var webFriendlyPaths))
                        {
                            WebFriendlyPaths = webFriendlyPaths;
                        }
                        break;

                    case "ModifiedSinceUTC":
                        ModifiedSinceUTC = p.Value;
                        break;
                }
            }
        }

        public override byte[] GetBlobData(DataCompareItem item, int index)
        {
            // The file is found by identifier 0, the full path set while reading, regardless of
            // index.
            string fileName = item.GetSourceIdentifier<string>(0);

            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The buffer is sized from the long file length; a length too large for an
                    // array raises OverflowException, which is rethrown below as an
                    // ArgumentException.
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
            }
            catch (OverflowException)
            {
                throw new ArgumentException(string.Format("ERROR: File ({0}) is too large to synchronise", fileName));
            }
        }

        /// <summary>
        /// Copies the file to a fresh temp name, overwriting it. The caller takes ownership of the
        /// copy; the writer deletes it after use.
        /// </summary>
        public override string GetBlobTempFile(DataCompareItem item, int index)
        {
            string tempFile = FileCache.GetTempFileName();
            File.Copy(item.GetSourceIdentifier<string>(index), tempFile, true);
            return tempFile;
        }

        public override string GetFileName(DataCompareItem item, int index)
        {
            return System.IO.Path.GetFileName(item.GetSourceIdentifier<string>(0));
        }

        /// <summary>
        /// Example: identifier "C:\Data\sub\a.txt" with Path "C:\Data" gives directory
        /// "C:\Data\sub", Substring(7) gives "\sub", and the result is "sub". A file directly in
        /// Path yields an empty string.
        /// </summary>
        public override string GetFilePath(DataCompareItem item, int index)
        {
            string fullname = item.GetSourceIdentifier<string>(0);
            string directoryname = System.IO.Path.GetDirectoryName(fullname);
            string basepath = Utility.StripEndSlash(Path);

            string path = directoryname.Substring(basepath.Length);

            return Utility.StripStartSlash(path);
        }

        #region Helpers

        private DataColumn CreateStringColumn(string name, int length, bool unique, bool allowNull)
        {
            return new DataColumn(name, typeof(string))
            {
                MaxLength = length,
                Unique = unique,
                AllowDBNull = allowNull
            };
        }

        private bool IsUnderBasePath(string fullName)
        {
            // The root ends in exactly one separator, so base "C:\Data" does not match
            // "C:\Data2\x.txt". The comparison ignores case, and the base folder itself does not
            // count as under itself.
            string root = System.IO.Path.GetFullPath(Path)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return fullName.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private DataColumn CreateColumn(string name, Type t, bool allowNull)
        {
            return new DataColumn(name, t)
            {
                AllowDBNull = allowNull
            };
        }

        /// <summary>
        /// Builds the ignore regex list and starts the walk. Recursive calls for subfolders also
        /// come through this overload, so the list is rebuilt for each folder visited.
        /// </summary>
        private void FillDataTable(Action<FileInfo> fileInfoCallback, Func<int> continueLoad, string basePath, string path, DateTime? modifiedSince)
        {
            var ignorePattern = new List<Regex>();

            if (!string.IsNullOrEmpty(IgnorePattern))
            {
                foreach (var p in IgnorePattern.Split(';'))
                {
                    ignorePattern.Add(new Regex(p.Trim(), RegexOptions.IgnoreCase | RegexOptions.Singleline));
                }
            }

            FillDataTable(fileInfoCallback, continueLoad, basePath, path, modifiedSince, ignorePattern);
        }

        /// <summary>
        /// Walks depth-first: every subfolder is processed before the files of the current folder.
        /// The stop signal from continueLoad is checked only before each subfolder.
        /// </summary>
        private void FillDataTable(Action<FileInfo> fileInfoCallback, Func<int> continueLoad, string basePath, string path, DateTime? modifiedSince, List<Regex> ignorePattern)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(path);

                if (RecuirseFolders)
                {
                    foreach (DirectoryInfo f in FolderSearch.GetDirectories(d.FullName, "*.*", false))
                    {
                        // Ignore patterns are tested against the folder's own name here, not its
                        // relative path. A matching folder and all of its contents are skipped.
                        if (!IsIgnoredPattern(ignorePattern, f.Name) && continueLoad.Invoke() != DataTableStore.ABORT)
                        {
                            FillDataTable(fileInfoCallback, continueLoad, basePath, f.FullName, modifiedSince);
                        }
                    }
                }

                foreach (var pattern in FilterPattern.Split(';'))
                {
                    foreach (FileInfo f in FolderSearch.GetFiles(d.FullName, pattern, false))
                    {
                        try
                        {
                            // Example: base "C:\Data", path "C:\Data\sub" and file "a.txt" give
                            // "\sub\a.txt", which becomes "sub\a.txt" before the ignore patterns
                            // are applied.
                            string relativepath = System.IO.Path.Combine(path, f.Name).Substring(basePath.Length);
                            if (relativepath.StartsWith("\\", StringComparison.Ordinal))
                            {
                                relativepath = relativepath.Substring(1);
                            }

                            if (!IsIgnoredPattern(ignorePattern, relativepath))
                            {
                                if (modifiedSince.HasValue && (modifiedSince.HasValue))
                                {
                                    // A file is kept when its last write time is at or after the
                                    // cutoff.
                                    if (f.LastWriteTimeUtc >= modifiedSince)
                                    {
                                        fileInfoCallback(f);
                                    }
                                }
                                else
                                {
                                    fileInfoCallback(f);
                                }
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Ignore Files that we have no access to.
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Ignore Folders that we have no access to.
            }
        }

        /// <summary>
        /// Returns true on the first regex that matches anywhere in path; an empty list matches
        /// nothing.
        /// </summary>
        protected bool IsIgnoredPattern(List<Regex> ignorePattern, string path)
        {
            foreach (var regex in ignorePattern)
            {
                if (regex.IsMatch(path))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hashes the file at f.FullName with the algorithm selected by HashAlgorithm. CRC32
        /// returns its numeric value as text, and None or any unlisted value returns "0".
        /// </summary>
        protected string CalculateChecksum(FileInfo f)
        {
            switch (HashAlgorithm)
            {
                case HashType.SHA256:
                    return SHA256Hash.HashValue(f.FullName);

                case HashType.SHA1:
                    return SHA1Hash.HashValue(f.FullName);

                case HashType.MD5:
                    return MD5Hash.HashValue(f.FullName);

                case HashType.CRC32:
                    return Crc32Hash.CrcFile(f.FullName).ToString();

                default:
                    return "0";
            }
        }

        #endregion Helpers

        /// <summary>
        /// Builds the property-grid panel once, then on each call sizes it to the parent control,
        /// docks it to fill the parent and adds it to the parent's controls.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            Control parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parentControl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Passes only when Path names an existing directory; the other settings are not checked.
        /// </summary>
        public bool Validate()
        {
            if (Directory.Exists(Path))
            {
                return true;
            }

            return false;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }
}
