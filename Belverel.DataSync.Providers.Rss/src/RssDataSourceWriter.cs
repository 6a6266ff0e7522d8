/*
 * Rewrites the feed file in full from the reader's current rows and the comparison results. Rows
 * whose key is in the delete list are dropped, rows in the update list are written with their new
 * values, other rows are copied as they are, and added items are appended after them. The channel
 * header comes from the reader's Channel properties and OutputDateFormat, and item and child
 * element names come from the reader's XPath settings through NodeElementName. Output goes to a
 * .tmp file beside the target, which replaces the original only once the whole document is
 * written; the swap goes through a .copy backup that is put back if the swap fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Rss
{
    public class RssDataSourceWriter: DataWriterProviderBase
    {
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {

        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {

        }

        /// <summary>
        /// Needs the reader to be an RssDataSourceReader for its path, channel values, column list
        /// and date format. A cancel through status, or a row error with FailOnError set, leaves
        /// the original file untouched, because the temp file is then deleted without a swap.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems,
            List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            RssDataSourceReader _reader = reader as RssDataSourceReader;

            if (_reader == null)
                throw new ArgumentException("Reader must be a RssDataSourceReader.");

            // When either table treats empty string and null as equal, a null value is written as
            // an empty element; otherwise its element is left out.
            bool emptyStringAndNullMatch = (DataCompare.TableA.EmptyStringAndNullAreEqual || DataCompare.TableB.EmptyStringAndNullAreEqual);

            // LocalPath turns a file URI or absolute path into a file-system path; for
            // C:\feeds\news.xml the temp file is C:\feeds\news.xml.tmp.
            string path = new Uri(_reader.XmlDocumentUrl).LocalPath;

            // Keyed by each item's Key as object, so lookups use the key's Equals. Two items with
            // the same key make ToDictionary throw ArgumentException, and a null list counts as
            // empty.
            Dictionary<object, DataCompareItem> deleteKeysDict = deleteItems == null ? new Dictionary<object, DataCompareItem>() : deleteItems.ToDictionary(k => (object)k.Key);

            Dictionary<object, DataCompareItem> updateKeysDict = updateItems == null ? new Dictionary<object, DataCompareItem>() : updateItems.ToDictionary(k => (object)k.Key);

            // Only delete, update and add items count toward progress; unchanged rows are copied
            // without moving the count. For example, 3 deletes, 5 updates and 12 adds give a total
            // of 20.
            int TotalItemCount = deleteKeysDict.Count + updateKeysDict.Count + (addItems == null ? 0 : addItems.Count);
            int TotalItemProcessed = 0;

            string tempFile = path + ".tmp";
            bool completed = false;

            // Optimization - Don't write record we don't want to..
            try
            {
                // The table is disposed when writing ends. Its rows are the existing items, which
                // are matched against the delete and update lists by row key.
                using (var dt = reader.GetDataTable())
                {
                    // Only these columns are written; excluded schema columns produce no child
                    // elements.
                    List<DataSchemaItem> includedColumns =  SchemaMap.GetIncludedColumns();

                    // Maps each schema column to its destination name, which must match a reader
                    // column Name for a child element to be written.
                    DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                    //Overwrite the file 
                    using (FileStream stream = File.Open(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
                    {
                        // Only the channel elements below and the item columns are written, so any
                        // other content of the old document is not kept.
                        writer.Formatting = Formatting.Indented;
                        writer.WriteStartDocument();

                        writer.WriteStartElement("rss");
                        writer.WriteAttributeString("version", "2.0");
                        writer.WriteStartElement("channel");
                        
                        // Each channel element is written only when the reader holds a non-empty
                        // value for it.
                        if (!string.IsNullOrEmpty(_reader.ChannelTitle))
                            writer.WriteElementString("title", _reader.ChannelTitle);

                        if (!string.IsNullOrEmpty(_reader.ChannelLink))
                            writer.WriteElementString("link", _reader.ChannelLink);

                        if (!string.IsNullOrEmpty(_reader.ChannelDescription))
                            writer.WriteElementString("description", _reader.ChannelDescription);

                        if (!string.IsNullOrEmpty(_reader.ChannelTtl))
                            writer.WriteElementString("ttl", _reader.ChannelTtl);

                        // lastBuildDate is always the current local time, formatted with
                        // OutputDateFormat.
                        writer.WriteElementString("lastBuildDate", DateTime.Now.ToString(_reader.OutputDateFormat));

                        foreach (var row in dt.Rows)
                        {
                            try
                            {
                                // Deleted rows are not written but still count as processed. At a
                                // batch boundary, progress is reported, and a cancel request ends
                                // Execute with the original file left in place.
                                if (deleteKeysDict.ContainsKey(row.Table.GetKey(row.RowIndex)))
                                {
                                    // Don't write in on the Delete list
                                    TotalItemProcessed += 1;

                                    // Update the Status Bar
                                    if (TotalItemProcessed % GetBatchCount(TotalItemCount) == 0)
                                    {
                                        if (status != null) status.Progress(TotalItemCount, TotalItemProcessed);

                                        if (status != null && !status.ContinueProcessing) return;
                                    }
                                    continue;
                                }

                                // Updated rows count and check for cancel the same way as deleted
                                // rows.
                                if (updateKeysDict.ContainsKey(row.Table.GetKey(row.RowIndex)))
                                {
                                    // Write the updated item
                                    TotalItemProcessed += 1;

                                    // Update the Status Bar
                                    if (TotalItemProcessed % GetBatchCount(TotalItemCount) == 0)
                                    {
                                        if (status != null) status.Progress(TotalItemCount, TotalItemProcessed);

                                        if (status != null && !status.ContinueProcessing) return;
                                    }
                                    // Update the Update List Items

                                    DataCompareItem diff = updateKeysDict[row.Table.GetKey(row.RowIndex)];

                                    // The element name comes from the item XPath, so //item gives
                                    // item.
                                    writer.WriteStartElement(NodeElementName(_reader.XmlItemElementXPath));

                                    foreach (DataSchemaItem dci in includedColumns)
                                    {
                                        // Columns changed by the comparison take their
                                        // AfterColumnValue; columns absent from the diff keep the
                                        // row's current value.
                                        DataCompareColumnItem thisColumn = diff.Row.Find((p) => p.ColumnName == dci.ColumnName);

                                        var value = (thisColumn == null) ? row[dci.ColumnName] : thisColumn.AfterColumnValue;

                                        // A schema column whose mapped name matches no reader
                                        // column is skipped.
                                        var col = _reader.Columns.Find((p) => p.Name == mapping.MapColumnToDestination(dci));

                                        if (col != null)
                                        {
                                            // The child element name is the column XPath with
                                            // leading slashes removed, or the column Name when the
                                            // XPath is empty; pubDate stays pubDate and /title
                                            // becomes title.
                                            string colName =
                                                NodeElementName(string.IsNullOrEmpty(col.XPathExpression) ? col.Name : col.XPathExpression);

                                            if (dci.DataType == typeof(string))
                                            {
                                                if (value != null)
                                                    writer.WriteElementString(colName, value.ToString());
                                                else if (emptyStringAndNullMatch)
                                                    writer.WriteElementString(colName, string.Empty);
                                            }
                                            else if (dci.DataType == typeof(DateTime))
                                            {
                                                // The value must really be a DateTime, or the cast
                                                // throws InvalidCastException, which the row catch
                                                // below handles.
                                                if (value != null)
                                                    writer.WriteElementString(colName, ((DateTime) value).ToString(_reader.OutputDateFormat));
                                                else if (emptyStringAndNullMatch)
                                                    writer.WriteElementString(colName, string.Empty);
                                            }
                                            else
                                            {
                                                if (value != null)
                                                    writer.WriteElementString(colName, value.ToString());
                                                else if (emptyStringAndNullMatch)
                                                    writer.WriteElementString(colName, string.Empty);
                                            }
                                        }
                                    }

                                    // Closing the item and continuing means an updated row is
                                    // written once and skips the plain copy below.
                                    writer.WriteEndElement();
                                    continue;
                                }

                                // Write in the Data..
                                writer.WriteStartElement(NodeElementName(_reader.XmlItemElementXPath));

                                // Unchanged rows are copied column by column, with the same
                                // naming, date format and null rules as updated rows.
                                foreach (DataSchemaItem dci in includedColumns)
                                {
                                    var col = _reader.Columns.Find((p) => p.Name == mapping.MapColumnToDestination(dci));

                                    if (col != null)
                                    {
                                        string colName = NodeElementName(string.IsNullOrEmpty(col.XPathExpression) ? col.Name : col.XPathExpression);

                                        if (dci.DataType == typeof(string))
                                        {
                                            if (row[dci.ColumnName] != null)
                                                writer.WriteElementString(colName, (row[dci.ColumnName]).ToString());
                                            else if (emptyStringAndNullMatch)
                                                writer.WriteElementString(colName, string.Empty);
                                        }
                                        else if (dci.DataType == typeof(DateTime))
                                        {
                                            if (row[dci.ColumnName] != null)
                                                writer.WriteElementString(colName, ((DateTime)row[dci.ColumnName]).ToString(_reader.OutputDateFormat));
                                            else if (emptyStringAndNullMatch)
                                                writer.WriteElementString(colName, string.Empty);
                                        }
                                        else
                                        {
                                            if (row[dci.ColumnName] != null)
                                                writer.WriteElementString(colName, (row[dci.ColumnName]).ToString());
                                            else if (emptyStringAndNullMatch)
                                                writer.WriteElementString(colName, string.Empty);
                                        }
                                    }
                                }

                                writer.WriteEndElement();
                            }
                            catch (Exception ex)
                            {
                                // With FailOnError off, the error is logged and writing moves on
                                // to the next row. With it on, the exception leaves Execute, and
                                // the temp file is deleted.
                                if (!status.FailOnError)
                                    status.LogMessage(ex.Message);

                                if (status.FailOnError)
                                    throw;
                            }
                            finally
                            {
                                // Update the Status Bar
                                if (status != null && TotalItemProcessed % GetBatchCount(TotalItemCount) == 0)
                                    status.Progress(TotalItemCount, TotalItemProcessed);
                            }
                        }

                        // Add Items..
                        if (addItems != null)
                        {
                            // Added items are appended after all existing rows, in list order, and
                            // each counts toward progress as it starts.
                            foreach (DataCompareItem diff in addItems)
                            {
                                TotalItemProcessed += 1;

                                // Update the Status Bar
                                if (TotalItemProcessed % GetBatchCount(TotalItemCount) == 0)
                                {
                                    if (status != null) status.Progress(TotalItemCount, TotalItemProcessed);

                                    if (status != null && !status.ContinueProcessing) return;
                                }

                                // Tracks an open item element so the catch can close it; otherwise
                                // later items would end up nested inside the failed one.
                                bool itemOpen = false;
                                try
                                {
                                    writer.WriteStartElement(NodeElementName(_reader.XmlItemElementXPath));
                                    itemOpen = true;

                                    foreach (DataSchemaItem dci in includedColumns)
                                    {
                                        // Added values come from the item's SourceRow, using
                                        // BeforeColumnValue of the column with the same schema
                                        // name.
                                        DataCompareColumnItem thisColumn =
                                            diff.SourceRow.Find(delegate(DataCompareColumnItem p) { return p.ColumnName == dci.ColumnName; });

                                        var value = thisColumn.BeforeColumnValue;

                                        var col = _reader.Columns.Find(delegate(XmlColumnProperty p) { return p.Name == mapping.MapColumnToDestination(dci); });
                                       
                                        if (col != null)
                                        {
                                            string colName =
                                                NodeElementName(string.IsNullOrEmpty(col.XPathExpression) ? col.Name : col.XPathExpression);

                                            if (dci.DataType == typeof(string))
                                            {
                                                if (value != null)
                                                    writer.WriteElementString(colName, (value).ToString());
                                                else if (emptyStringAndNullMatch)
                                                    writer.WriteElementString(colName, string.Empty);
                                            }
                                            else if (dci.DataType == typeof(DateTime))
                                            {
                                                if (value != null)
                                                    writer.WriteElementString(colName, ((DateTime) value).ToString(_reader.OutputDateFormat));
                                                else if (emptyStringAndNullMatch)
                                                    writer.WriteElementString(colName, string.Empty);
                                            }
                                            else if (value != null)
                                            {
                                                writer.WriteElementString(colName, value.ToString());
                                            }
                                            else if (emptyStringAndNullMatch)
                                                writer.WriteElementString(colName, string.Empty);
                                        }
                                    }

                                    writer.WriteEndElement();
                                    itemOpen = false;
                                }
                                catch (Exception ex)
                                {
                                    // Closes the half-written item only while the writer can still
                                    // accept output.
                                    if (itemOpen && writer.WriteState != WriteState.Error)
                                        writer.WriteEndElement();

                                    if (!status.FailOnError)
                                        status.LogMessage(ex.Message);

                                    if (status.FailOnError)
                                        throw;
                                }
                                finally
                                {
                                    // Update the Status Bar                                
                                    if (status != null && TotalItemProcessed % GetBatchCount(TotalItemCount) == 0)
                                        status.Progress(TotalItemCount, TotalItemProcessed);
                                }
                            }
                        }

                        // Closes channel and rss, in that order.
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }
                }

                // Set only after the document is finished and both streams are closed, so a partly
                // written file is never swapped in.
                completed = true;
            }
            finally
            {
                // The swap runs only after a complete write; otherwise the temp file is removed.
                if (completed && File.Exists(tempFile))
                {
                    // Swap Files..
                    var backupFile = path + ".copy";

                    // The original moves to .copy first so it can be restored if moving the temp
                    // file fails; the backup is deleted once the new file is in place.
                    try
                    {
                        if (File.Exists(path))
                            File.Move(path, backupFile);

                        if (File.Exists(tempFile))
                            File.Move(tempFile, path);

                        if (File.Exists(backupFile))
                            File.Delete(backupFile);
                    }
                    catch (IOException)
                    {
                        //Rollback the File Swap
                        if ((!File.Exists(path)) && File.Exists(backupFile))
                        {
                            // If the original was already moved away, it is put back before the
                            // IOException is rethrown.
                            File.Move(backupFile, path);
                        }

                        throw;
                    }

                    if (File.Exists(tempFile))
                        File.Delete(tempFile);
                }
                else if (File.Exists(tempFile))
                    File.Delete(tempFile);

                // A final progress report is sent whether writing finished, was cancelled or
                // failed.
                if (status != null) status.Progress(TotalItemCount, TotalItemProcessed);
            }
        }

        /// <summary>
        /// Strips leading / and \ characters one at a time, so //item gives item. A value starting
        /// with @ returns null, and null stays null. Only leading characters are removed, so
        /// channel/item comes back unchanged.
        /// </summary>
        private string NodeElementName(string val)
        {
            if (val == null) return null;

            if ((val.StartsWith("@", StringComparison.Ordinal)))
                return null;

            if ((val.StartsWith("/", StringComparison.Ordinal)))
                return NodeElementName(val.Substring(1));

            if ((val.StartsWith("\\", StringComparison.Ordinal)))
                return NodeElementName(val.Substring(1));

            return val;
        }

        /// <summary>
        /// The tests run in order and each one that passes overwrites iCount. So counts up to 50
        /// give 50, and larger counts give count/10 capped at 50: 80 gives 8, 300 gives 30, 2000
        /// gives 50. The result is never below 5, so the modulo in Execute never divides by zero.
        /// </summary>
        private int GetBatchCount(int count)
        {
            int iCount = 50;

            if (count > 1000) iCount = count / 100;

            if (count > 100) iCount = count / 100;

            if (count > 50) iCount = count / 10;

            return (iCount > 50) ? 50 : iCount;
        }
    }
}
