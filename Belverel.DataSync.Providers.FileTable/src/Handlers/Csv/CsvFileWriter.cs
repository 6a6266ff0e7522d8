/*
 * Rewrites a CSV cache file so that it reflects a batch of deletes, updates and adds. Execute
 * loads the existing rows through the table handler and streams them to a temporary file in schema
 * column order. Deleted rows are dropped, updated rows get the new values, other rows are copied,
 * and then the added rows are appended. Only when the whole pass finishes is the temporary file
 * swapped in for the original, which is kept aside until the swap succeeds. The status object
 * receives progress as rows are processed, can cancel the pass, and decides whether a failed row
 * stops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv
{
    /// <summary>
    /// The separate add, delete and update methods throw NotSupportedException, so changes reach
    /// the file only through Execute, which rewrites it whole in one pass.
    /// </summary>
    class CsvFileWriter : IDataSourceWriter
    {
        public DataCompare DataCompare { get; set; }
        /// <summary>
        /// Taken from the reader; its column info sets which columns are written, in what order,
        /// and how each value is formatted by type.
        /// </summary>
        public DataSchema SchemaMap { get; set; }
        public ProjectAutomationBase Automation { get; set; }
        /// <summary>
        /// The reader's CacheFile, set in the constructor; this is the path that is replaced at the
        /// end of Execute.
        /// </summary>
        string FileName { get; set; }
        private ITableHandler DataSourceFileHandler { get; set; }
        private ITableReader DataSourceReader { get; set; }

        /// <summary>
        /// Both the schema and the target path are read from the reader here, so they must already
        /// be set on it when the writer is built.
        /// </summary>
        public CsvFileWriter(ITableReader reader, ITableHandler dataSourceFileHandler)
        {
            DataSourceReader = reader;
            SchemaMap = reader.SchemaMap;
            FileName = reader.CacheFile;
            DataSourceFileHandler = dataSourceFileHandler;
        }
        
        public void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }

        public void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new NotSupportedException();
        }
        
        public void Execute(
            List<DataCompareItem> addItems
            , List<DataCompareItem> updateItems
            , List<DataCompareItem> deleteItems
            , IDataSourceReader reader
            , IDataSynchronizationStatus status)
        {
            var file = FileName;
            // Format string used for every DateTime value written; a null DateTime cell produces
            // an empty field instead.
            var dFormat = DataSourceReader.CsvFileOptions.DateTimeFormat;
            var isQuoted = DataSourceReader.CsvFileOptions.EnableQuotedStrings;
            // The separator text comes from the configured option through
            // CsvFileOptions.GetSeperator and is placed between fields, never after the last one.
            var seperator = CsvFileOptions.GetSeperator(DataSourceReader.CsvFileOptions.CsvSeperator);
            // Rows end with the platform line ending, so the output uses CRLF on Windows and LF
            // elsewhere.
            var newLine = Environment.NewLine;

            //Get the Delete and Update Items
            var deleteSourceKeys = deleteItems == null ? new Dictionary<object, DataCompareItem>() : deleteItems.ToDictionary(k => (object)k.Key);
            var updateSourceKeys = updateItems == null ? new Dictionary<object, DataCompareItem>() : updateItems.ToDictionary(k => (object)k.Key);

            // Total counts only changes: 2 deletes, 3 updates and 1 add give 6, and unchanged rows
            // never advance count.
            int total = deleteSourceKeys.Count + updateSourceKeys.Count + ( addItems == null ? 0 : addItems.Count ) ;
            int count = 0;

            // Output goes to a sibling file with a .tmp suffix, so the original stays intact until
            // the swap in the finally block.
            var tempFileName = file + ".tmp";
            // Set only after every stream has been disposed; the finally block uses it to choose
            // between discarding and installing the temporary file.
            bool completed = false;
            
            try
            {
                //Open the existing "target" file.
                using (var ds = DataSourceFileHandler.GetDataTableFromCacheFile(DataSourceReader, SchemaMap.GetDataTable()))
                {
                    DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, DataSourceReader.Side);

                    // The mapping for the reader's side turns the schema into column info whose
                    // order fixes the field order for the header and for every row.
                    var columns = SchemaMap.ToColumnMappingInfo(mapping);
                    
                    // True once a field has been written on the current line; it decides when a
                    // separator is needed and, in the catch blocks, whether a partial line must be
                    // ended.
                    bool shouldSeperatorInsert = false;

                    // FileShare.None keeps other handles off the temporary file while it is
                    // written, and FileMode.Create truncates any existing file of that name.
                    using ( FileStream fs = File.Open(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None) )
                    {
                        // The text encoding is resolved from the configured TextEncoding by
                        // CsvFileOptions.GetTextEncoding.
                        using (var sw = new StreamWriter(fs, CsvFileOptions.GetTextEncoding( DataSourceReader.CsvFileOptions.TextEncoding)))
                        {
                            if (DataSourceReader.CsvFileOptions.HeaderRowContainsColumnNames)
                            {
                                foreach (var column in columns)
                                {
                                    if (shouldSeperatorInsert)
                                    {
                                        sw.Write(seperator);
                                    }

                                    // Header names are the source column names and are written
                                    // without quotes, even when quoted strings are enabled.
                                    sw.Write(column.SourceColumnName);

                                    shouldSeperatorInsert = true;
                                }

                                sw.Write(newLine);
                            }
                            
                            // Each existing row takes exactly one path: deleted and skipped,
                            // updated and written with new values, or copied as is.
                            foreach (DataTableStoreRow row in ds.Rows)
                            {
                                try
                                {
                                    shouldSeperatorInsert = false;

                                    // A key that is in both the delete and the update set counts
                                    // as deleted, because this check runs first; deleting a row
                                    // means leaving it out of the new file.
                                    if (deleteSourceKeys.ContainsKey(row.Table.GetKey(row.RowIndex)))
                                    {
                                        // DELETED
                                        count++;

                                        if (status != null)
                                        {
                                            status.Progress(total, count);

                                            if (status.ContinueProcessing == false)
                                            {
                                                // Returning here leaves the using blocks, so the
                                                // streams are closed, completed stays false, and the
                                                // finally block discards the temporary file while
                                                // the original stays untouched.
                                                return;
                                            }
                                        }

                                        //Skip these rows they are already deleted.
                                        continue;

                                    }
                                    
                                    if (updateSourceKeys.ContainsKey(row.Table.GetKey(row.RowIndex))) // UPDATE
                                    {
                                        count++;

                                        if (status != null)
                                        {
                                            status.Progress(total, count);

                                            if (status.ContinueProcessing == false)
                                            {
                                                return;
                                            }
                                        }
                                        

                                        //Get the changes to apply.
                                        var item = updateSourceKeys[row.Table.GetKey(row.RowIndex)];

                                        shouldSeperatorInsert = false;

                                        foreach (var column in columns)
                                        {
                                            // A column takes AfterColumnValue only if the item's
                                            // Row has a diff for it; every other column keeps the
                                            // value already in the row.
                                            var columnDiff = item.Row.Find(p => p.ColumnName == column.TableColumnName);

                                            if (shouldSeperatorInsert)
                                            {
                                                sw.Write(seperator);
                                            }

                                            if (column.DataType == typeof(string))
                                            {
                                                if (isQuoted)
                                                {
                                                    // Quoting doubles embedded quotes, so He said "hi"
                                                    // is written as "He said ""hi""", while a null or
                                                    // empty string writes nothing between the
                                                    // separators.
                                                    var s = DataSchemaTypeConverter.ConvertTo<string>(columnDiff == null ? row[column.TableColumnName] : columnDiff.AfterColumnValue);
                                                    
                                                    if (!string.IsNullOrEmpty(s))
                                                    {
                                                        sw.Write("\"{0}\"", s.Replace("\"", "\"\""));
                                                    }

                                                }
                                                else
                                                {
                                                    sw.Write(columnDiff == null ? row[column.TableColumnName] : columnDiff.AfterColumnValue);
                                                }
                                            }
                                            else if (column.DataType == typeof(DateTime))
                                            {
                                                // A DateTime column uses the diff's new value when
                                                // there is one; otherwise a null stored value leaves
                                                // the field empty.
                                                if (columnDiff == null)
                                                {
                                                    if (row[column.TableColumnName] != null)
                                                    {
                                                        sw.Write(((DateTime)row[column.TableColumnName]).ToString(dFormat));
                                                    }
                                                }
                                                else if (columnDiff != null)
                                                {
                                                    // The new value is cast straight to DateTime, so it
                                                    // must hold a DateTime here; anything else throws
                                                    // and is handled by the catch below.
                                                    sw.Write(((DateTime)columnDiff.AfterColumnValue).ToString(dFormat));
                                                }
                                            }
                                            else
                                            {
                                                // Other types go through TextWriter.Write(object),
                                                // which formats them with the writer's culture and
                                                // writes nothing for null.
                                                sw.Write(columnDiff == null ? row[column.TableColumnName] : columnDiff.AfterColumnValue);
                                            }

                                            shouldSeperatorInsert = true;
                                        }

                                        sw.Write(newLine);
                                    }
                                    else
                                    {
                                        //NO CHANGE
                                        shouldSeperatorInsert = false;

                                        // Unchanged rows go through the same per-type formatting
                                        // as updates, so a copied row's text can differ from the
                                        // source file, for example in its date format.
                                        foreach (var column in columns)
                                        {
                                            if (shouldSeperatorInsert)
                                            {
                                                sw.Write(seperator);
                                            }

                                            if (column.DataType == typeof(string))
                                            {
                                                if (isQuoted)
                                                {
                                                    var s = DataSchemaTypeConverter.ConvertTo<string>(row[column.TableColumnName]);

                                                    if (!string.IsNullOrEmpty(s))
                                                    {
                                                        sw.Write("\"{0}\"", s.Replace("\"", "\"\""));
                                                    }

                                                }
                                                else
                                                {
                                                    sw.Write(row[column.TableColumnName]);
                                                }
                                            }
                                            else if (column.DataType == typeof(DateTime))
                                            {
                                                if (row[column.TableColumnName] != null)
                                                {
                                                    sw.Write(((DateTime)row[column.TableColumnName]).ToString(dFormat));
                                                }
                                            }
                                            else
                                            {
                                                sw.Write(row[column.TableColumnName]);
                                            }

                                            shouldSeperatorInsert = true;
                                        }

                                        sw.Write(newLine);
                                    }
                                }
                                catch (Exception ex)
                                {

                                    // With FailOnError off, the error is logged and the run goes
                                    // on; if some fields were already written, the partial line
                                    // stays in the output and is ended here so the next row starts
                                    // on its own line.
                                    if ( status.FailOnError == false)
                                    {
                                        status.LogMessage(ex.Message);

                                        if (shouldSeperatorInsert)
                                        {
                                            sw.Write(newLine);
                                        }
                                    }

                                    // With FailOnError on, the rethrow leaves completed false, so
                                    // the temporary file is discarded and the original is kept.
                                    if (status.FailOnError)
                                    {
                                        throw;
                                    }
                                    
                                }
                                finally
                                {
                                    // Runs after every existing row, including deleted, unchanged
                                    // and failed rows; count moves only for deletes and updates.
                                    if (status != null)
                                    {
                                        status.Progress(total, count);
                                    }
                                }
                            }
                            
                            // Added rows are appended after all existing rows, in list order, with
                            // no check against keys already in the file.
                            if (addItems != null)
                            {
                                //ADDS
                                foreach (var item in addItems.Select(i => new DataCompareItemInvariant(i)))
                                {
                                    // Progress is counted and cancellation is checked before the
                                    // row is written; cancelling here discards the whole temporary
                                    // file.
                                    count++;

                                    if (status != null)
                                    {
                                        status.Progress(total, count);

                                        if (status.ContinueProcessing == false)
                                        {
                                            return;
                                        }
                                    }

                                    try
                                    {
                                        shouldSeperatorInsert = false;

                                        foreach (var column in columns)
                                        {
                                            // A new row's values come from the source side's
                                            // BeforeColumnValue, matched by table column name.
                                            object itemValue = item.SourceRow.Find(p => p.ColumnName == column.TableColumnName).BeforeColumnValue;

                                            if (shouldSeperatorInsert)
                                            {
                                                sw.Write(seperator);
                                            }

                                            if (column.DataType == typeof(string))
                                            {
                                                if (isQuoted)
                                                {
                                                    var s = DataSchemaTypeConverter.ConvertTo<string>(itemValue);

                                                    if (!string.IsNullOrEmpty(s))
                                                    {
                                                        sw.Write("\"{0}\"", s.Replace("\"", "\"\""));
                                                    }
                                                }
                                                else
                                                {
                                                    sw.Write(itemValue);
                                                }

                                            }
                                            else if (column.DataType == typeof(DateTime))
                                            {
                                                if (itemValue != null)
                                                {
                                                    sw.Write(((DateTime)itemValue).ToString(dFormat));
                                                }
                                            }
                                            else
                                            {
                                                sw.Write(itemValue);
                                            }

                                            shouldSeperatorInsert = true;
                                        }

                                        sw.Write(newLine);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (status.FailOnError == false)
                                        {
                                            status.LogMessage(ex.Message);

                                            if (shouldSeperatorInsert)
                                            {
                                                sw.Write(newLine);
                                            }
                                        }

                                        if (status.FailOnError)
                                        {
                                            throw;
                                        }
                                    }
                                    finally
                                    {
                                        if (status != null)
                                        {
                                            status.Progress(total, count);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only when the pass ends without a cancel or an error escaping; by then
                // every stream has been disposed, so the file is flushed and closed before the
                // swap.
                completed = true;
            }
            finally
            {
                // Runs on success, on cancel and on error alike. The temporary file replaces the
                // original only when every row was written; otherwise it is removed.
                if (!completed)
                {
                    // Removing the incomplete temporary file also makes the File.Exists check
                    // below false, so the original is left as it was.
                    File.Delete(tempFileName);
                }

                if (File.Exists(tempFileName))
                {
                    // The original is renamed to this .copy name rather than deleted so that it
                    // can be put back if installing the new file fails.
                    var copyFileName = file + ".copy";

                    try
                    {
                        if (File.Exists(file))
                        {
                            File.Move(file, copyFileName);
                        }

                        // File.Move without an overwrite flag throws if the target exists, which
                        // is why the original is moved aside first; the copy is deleted only after
                        // the new file is in place.
                        File.Move(tempFileName, file);
                        File.Delete(copyFileName);
                    }
                    catch (IOException)
                    {
                        //Restore the original file if the replace failed.
                        if (!File.Exists(file) && File.Exists(copyFileName))
                        {
                            // The copy is restored only when nothing sits at the original path, so
                            // a new file that was already moved in is not overwritten; the
                            // IOException is then rethrown.
                            File.Move(copyFileName, file);
                        }

                        throw;
                    }
                    finally
                    {
                        // Runs on both outcomes; after a successful move the temporary file no
                        // longer exists, and File.Delete does nothing for a missing path.
                        File.Delete(tempFileName);
                    }
                }

                if (status != null)
                {
                    // Final report after cleanup whether the pass completed, was cancelled or hit
                    // a row error; it is skipped when the swap above rethrows.
                    status.Progress(total, count);
                }
            }
        }
    }
}
