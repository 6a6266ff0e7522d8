/*
 * Writes synchronisation results into the directory of a FileSystemDataSourceReader. Execute
 * stores that reader, then runs adds, updates and deletes in that order while status allows, and
 * after deletes removes empty subfolders. Adds and updates fetch file contents from the source
 * reader as a temp file, copy it over the target, then apply any mapped DateCreated or
 * DateModified values. Each item passes through the Automation hooks, and failures are logged or
 * rethrown depending on status.FailOnError. Add targets are built from source values relative to
 * the base path, while updates and deletes use the target identifier as it stands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.FileSystem
{
    public class FileSystemDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Set only by Execute. AddItems and Cleanup read its Path, so they depend on Execute
        /// having received a FileSystemDataSourceReader.
        /// </summary>
        private FileSystemDataSourceReader Reader;

        /// <summary>
        /// Pull the parent source reader from the DataCompare Object.
        /// </summary>
        private IDataSourceReader SourceReader
        {
            get { return ((DataCompareBase)DataCompare).SourceObject; }
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                var total = items.Count;
                int done = 0;

                foreach (DataCompareItem item in items)
                {
                    // The mapped FullFileName value is preferred. Only when it is null or empty is
                    // the target built from the Path and FileName values.
                    string full = GetFileNameAndPath(mapping, item);

                    string fileName;
                    if (string.IsNullOrEmpty(full))
                    {
                        // Example: source Path value "/sub/dir" becomes "sub\dir" through FixPath,
                        // so FileName "a.txt" lands at Reader.Path\sub\dir\a.txt. When a column is
                        // not mapped, the source reader's own GetFilePath or GetFileName is used
                        // instead.
                        var subPath = FixPath(GetFilePath(mapping, item) ?? SourceReader.GetFilePath(item, 0));
                        fileName = System.IO.Path.Combine(Reader.Path, subPath, GetFileName(mapping, item) ?? SourceReader.GetFileName(item, 0));
                    }
                    else
                    {
                        // If full is rooted, Combine returns full unchanged; the base-path check
                        // below then decides whether it may be written.
                        fileName = System.IO.Path.Combine(Reader.Path, full);
                    }

                    var xItem = new DataCompareItemInvariant(item);
                    try
                    {
                        // Runs before any hook or copy. A target outside Reader.Path throws
                        // UnauthorizedAccessException, which the catch below treats like any other
                        // item failure.
                        EnsureWithinBasePath(Reader.Path, fileName);

                        Automation?.BeforeAddItem(this, xItem, fileName);

                        // Sync is read only after BeforeAddItem has run. When it is false, nothing
                        // is written, yet the item is still counted and its sync status cleared.
                        if (xItem.Sync)
                        {
                            // Temp File contains data from the source as it was a blob, pull in via Temp file to satisfy multi-source types.
                            var tempFileName = SourceReader.GetBlobTempFile(item, 0);

                            try
                            {
                                // If the source gives no temp file, nothing is written and
                                // AfterAddItem is not raised, but the item still counts as done.
                                if (tempFileName != null && File.Exists(tempFileName))
                                {
                                    // Creates any missing folders on the way to the target.
                                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));

                                    File.Copy(tempFileName, fileName, true);

                                    FileInfo fi = new FileInfo(fileName);

                                    // The mapped timestamps are applied after the copy so that
                                    // they are the values left on the written file.
                                    foreach (var iitem in xItem.SourceRow)
                                    {
                                        if (mapping.ColumnMapsToDestination(iitem))
                                        {
                                            if (iitem.AfterColumnValue != null)
                                            {
                                                var destinationColumn = mapping.MapColumnToDestination(iitem);

                                                if (destinationColumn.Equals("DateCreated"))
                                                {
                                                    fi.CreationTimeUtc = (DateTime)iitem.AfterColumnValue.ConvertTo(typeof(DateTime));
                                                }

                                                if (destinationColumn.Equals("DateModified"))
                                                {
                                                    fi.LastWriteTimeUtc = (DateTime)iitem.AfterColumnValue.ConvertTo(typeof(DateTime));
                                                }
                                            }
                                        }
                                    }

                                    Automation?.AfterAddItem(this, xItem, fileName);
                                }
                            }
                            finally
                            {
                                // The temp file is removed whether or not the copy succeeded. An
                                // IOException while deleting it is ignored so it cannot fail the
                                // item.
                                try
                                {
                                    if (File.Exists(tempFileName))
                                    {
                                        File.Delete(tempFileName);
                                    }
                                }
                                catch (IOException) { }
                            }
                        }

                        done++;
                        if (status != null)
                        {
                            status.Progress(total, done);
                            if (!status.ContinueProcessing)
                            {
                                // Stopping here leaves the current item's sync status uncleared
                                // and skips the final progress report.
                                return;
                            }
                        }

                        // Reached only after a successful item, so items that failed keep their
                        // sync status.
                        ClearSyncStatus(item);
                    }
                    catch (Exception ex)
                    {
                        Automation?.ErrorItem(this, xItem, fileName, ex);

                        // When FailOnError is false, the error message is logged and processing
                        // continues with the next item; otherwise the exception is rethrown with
                        // its original stack.
                        if (!status.FailOnError)
                        {
                            status.LogMessage(ex.Message);
                        }

                        if (status.FailOnError)
                        {
                            throw;
                        }
                    }
                }

                if (status != null)
                {
                    status.Progress(total, done);
                }
            }
        }

        /// <summary>
        /// Overwrites the file named by the target identifier, the full path recorded when the
        /// target was read. No folders are created here, so that path's directory must already
        /// exist for File.Copy to succeed.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                var total = items.Count;
                int done = 0;

                foreach (DataCompareItem item in items)
                {
                    string fileName = item.GetTargetIdentifier<string>();
                    var xItem = new DataCompareItemInvariant(item);
                    try
                    {
                        Automation?.BeforeUpdateItem(this, xItem, fileName);

                        if (xItem.Sync)
                        {
                            // Temp File contains data from the source as it was a blob, pull in via Temp file to satisfy multi-source types.
                            var tempFileName = SourceReader.GetBlobTempFile(item, 0);

                            try
                            {
                                if (tempFileName != null && File.Exists(tempFileName))
                                {
                                    File.Copy(tempFileName, fileName, true);

                                    FileInfo fi = new FileInfo(fileName);

                                    foreach (var iitem in xItem.SourceRow)
                                    {
                                        if (mapping.ColumnMapsToDestination(iitem))
                                        {
                                            if (iitem.AfterColumnValue != null)
                                            {
                                                var destinationColumn = mapping.MapColumnToDestination(iitem);

                                                if (destinationColumn.Equals("DateCreated"))
                                                {
                                                    fi.CreationTimeUtc = (DateTime)iitem.AfterColumnValue.ConvertTo(typeof(DateTime));
                                                }

                                                if (destinationColumn.Equals("DateModified"))
                                                {
                                                    fi.LastWriteTimeUtc = (DateTime)iitem.AfterColumnValue.ConvertTo(typeof(DateTime));
                                                }
                                            }
                                        }
                                    }

                                    Automation?.AfterUpdateItem(this, xItem, fileName);
                                }
                            }
                            finally
                            {
                                try
                                {
                                    if (File.Exists(tempFileName))
                                    {
                                        File.Delete(tempFileName);
                                    }
                                }
                                catch (IOException) { }
                            }
                        }

                        done++;
                        if (status != null)
                        {
                            status.Progress(total, done);
                            if (!status.ContinueProcessing)
                            {
                                return;
                            }
                        }

                        ClearSyncStatus(item);
                    }
                    catch (Exception ex)
                    {
                        Automation?.ErrorItem(this, xItem, fileName, ex);

                        if (!status.FailOnError)
                        {
                            status.LogMessage(ex.Message);
                        }

                        if (status.FailOnError)
                        {
                            throw;
                        }
                    }
                }

                if (status != null)
                {
                    status.Progress(total, done);
                }
            }
        }

        /// <summary>
        /// Deletes each target file by its identifier. A file that is already missing is not an
        /// error, and AfterDeleteItem is still raised for it.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var total = items.Count;
                int done = 0;

                foreach (DataCompareItem compareItem in items)
                {
                    var item = new DataCompareItemInvariant(compareItem);

                    string fileName = item.GetTargetIdentifier<string>();
                    try
                    {
                        Automation?.BeforeDeleteItem(this, item, fileName);

                        if (item.Sync)
                        {
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }

                            Automation?.AfterDeleteItem(this, item, fileName);
                        }

                        done++;
                        if (status != null)
                        {
                            status.Progress(total, done);
                            if (!status.ContinueProcessing)
                            {
                                return;
                            }
                        }

                        ClearSyncStatus(compareItem);
                    }
                    catch (Exception ex)
                    {
                        Automation?.ErrorItem(this, item, fileName, ex);

                        if (!status.FailOnError)
                        {
                            status.LogMessage(ex.Message);
                        }

                        if (status.FailOnError)
                        {
                            throw;
                        }
                    }
                }

                if (status != null)
                {
                    status.Progress(total, done);
                }
            }
        }

        /// <summary>
        /// Runs the three phases in the fixed order add, update, delete, checking
        /// ContinueProcessing before each. The cast yields null when reader is not a
        /// FileSystemDataSourceReader.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            Reader = reader as FileSystemDataSourceReader;

            if (addItems != null && status.ContinueProcessing)
            {
                AddItems(addItems, status);
            }

            if (updateItems != null && status.ContinueProcessing)
            {
                UpdateItems(updateItems, status);
            }

            if (deleteItems != null && status.ContinueProcessing)
            {
                DeleteItems(deleteItems, status);

                // Empty folders are removed only when a delete list was supplied, after all
                // deletes have run.
                Cleanup(Reader.Path, Reader.Path);
            }
        }

        /// <summary>
        /// This function will remove any empty folders below the base path.
        /// </summary>
        private void Cleanup(string basePath, string path)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(path);

                foreach (DirectoryInfo dir in d.GetDirectories())
                {
                    Cleanup(basePath, dir.FullName);
                }

                if ((basePath != path) && (IsEmpty(d)))
                {
                    Directory.Delete(d.FullName);
                }
            }
            catch (UnauthorizedAccessException) { }
        }

        private static void EnsureWithinBasePath(string basePath, string fileName)
        {
            // An empty base means the current directory. Example: base "C:\Data" and file
            // "C:\Data\..\Other\x.txt" resolve to root "C:\Data\" and full path "C:\Other\x.txt",
            // which fails the prefix test and throws.
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(fileName);

            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException(string.Format("The file ({0}) is outside the base path ({1}).", fileName, basePath));
            }
        }

        private static bool IsEmpty(DirectoryInfo directoryInfo)
        {
            // A folder counts as empty only with no files and no subfolders at all.
            return (directoryInfo.GetFiles().Length == 0 && directoryInfo.GetDirectories().Length == 0);
        }

        /// <summary>
        /// Repeats until no '/' and no leading '\' remain. Example: "/a/b" becomes "\a\b" and then
        /// "a\b", and "\\x" becomes "x".
        /// </summary>
        private string FixPath(string path)
        {
            if (path.Contains("/"))
            {
                return FixPath(path.Replace("/", @"\"));
            }

            if (path.StartsWith(@"\", StringComparison.Ordinal))
            {
                return FixPath(path.Substring(1));
            }

            return path;
        }

        /// <summary>
        /// Returns the Before value of the first source column that maps to FileName, or null when
        /// none does. GetFilePath and GetFileNameAndPath below work the same way for Path and
        /// FullFileName.
        /// </summary>
        private string GetFileName(DataSchemaMapping mapping, DataCompareItem item)
        {
            foreach (var iitem in item.SourceRow)
            {
                var destinationColumn = mapping.MapColumnToDestination(iitem);

                if (destinationColumn == "FileName")
                {
                    return iitem.BeforeColumnValue.ConvertTo<String>();
                }
            }
            return null;
        }

        private string GetFilePath(DataSchemaMapping mapping, DataCompareItem item)
        {
            foreach (var iitem in item.SourceRow)
            {
                var destinationColumn = mapping.MapColumnToDestination(iitem);

                if (destinationColumn == "Path")
                {
                    return iitem.BeforeColumnValue.ConvertTo<String>();
                }
            }
            return null;
        }

        private string GetFileNameAndPath(DataSchemaMapping mapping, DataCompareItem item)
        {
            foreach (var iitem in item.SourceRow)
            {
                var destinationColumn = mapping.MapColumnToDestination(iitem);

                if (destinationColumn == "FullFileName")
                {
                    return iitem.BeforeColumnValue.ConvertTo<String>();
                }
            }
            return null;
        }       
    }
}
