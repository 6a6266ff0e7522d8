/*
 * Writes adds, updates and deletes from a data sync back into one worksheet of an existing
 * spreadsheet package. Execute opens the file for writing, loads the shared string table, maps
 * header cells to column letters and resolves date and time cell formats into shared state, then
 * runs AddItems, UpdateItems and DeleteItems in that order before saving. Deletes run last because
 * they renumber rows, and UpdateItems locates rows by their stored row index. Cell contents are
 * built by UpdateCell, which puts numbers and dates in as numeric values and all other text into
 * the shared string table.
 */
namespace Belverel.DataSync.Providers.OpenXML
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using Belverel.DataSync.Engine;
    using Belverel.DataSync.Interfaces;

    public class OpenXMLDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Set by Execute from the reader passed in, and supplies the worksheet name, the header
        /// row index and the Guid and date format settings.
        /// </summary>
        private OpenXMLDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        /// <summary>
        /// The first SheetData of the target worksheet; every row edit in the three item methods
        /// goes through it.
        /// </summary>
        private SheetData Sheet { get; set; }
        private SharedStringTable StringTable { get; set; }
        /// <summary>
        /// Maps shared string text to the index of its first occurrence in StringTable, so repeated
        /// values reuse one entry instead of adding duplicates.
        /// </summary>
        private Dictionary<string, int> StringDictionary { get; set; }

        /// <summary>
        /// Schema column name to column letters, such as "C", taken from the header row and matched
        /// case-insensitively; only header cells that resolve to a schema item are included.
        /// </summary>
        private Dictionary<string, string> ColumnIndex { get; set; }
        /// <summary>
        /// Column letters of every header cell in sheet order, mapped or not, used to find where a
        /// missing cell belongs within a row.
        /// </summary>
        private List<string> ColumnPositionalIndex { get; set; }
        /// <summary>
        /// These hold positions in the stylesheet's CellFormats list, which become a cell's
        /// StyleIndex, not number format ids.
        /// </summary>
        private uint? DateTimeStyleFormat { get; set; }
        private uint? DateStyleFormat { get; set; }
        private uint? TimeSpanStyleFormat { get; set; }

        /// <summary>
        /// Index the next appended shared string will get; it counts every existing item,
        /// duplicates included, so it stays aligned with positions in the table.
        /// </summary>
        private int StringDictionaryIndex { get; set; }

        /// <summary>
        /// Appends one new row per item after the existing rows, writing a cell for each mapped
        /// column whose value is not null.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var progress_items = items.Count;
                var progress = 0;

                var column_names = new List<string>();
                foreach (var name in ColumnIndex.Keys)
                {
                    column_names.Add(name);
                }

                // New rows are numbered after the highest existing row index, so gaps in the
                // stored row numbers do not cause reuse.
                var row_index = Sheet.Elements<Row>().Where(r => r.RowIndex != null).Select(r => r.RowIndex.Value).DefaultIfEmpty(0u).Max();

                var last_toc = DateTime.Now;

                foreach (var sync_item in items)
                {
                    if (!status.ContinueProcessing)
                        break;
                    try
                    {
                        progress += 1;
                        // Progress is reported at most about once a second, and cancellation is
                        // checked again at that point.
                        if (DateTime.Now.Subtract(last_toc).TotalSeconds > 1)
                        {
                            if (status != null)
                                status.Progress(progress_items, progress);

                            if (status != null && !status.ContinueProcessing)
                                return;

                            last_toc = DateTime.Now;
                        }

                        // The pre-increment both numbers this row and advances the counter for the
                        // next item.
                        var row = new Row() { RowIndex = ++row_index };

                        for (var i = 0; i < column_names.Count; i++)
                        {
                            // Columns are read from the source side of the item, and only those
                            // found in the header are written.
                            var column = sync_item.SourceRow[column_names[i]];

                            if (!Mapping.ColumnMapsToDestination(column))
                                continue;

                            Mapping.MapColumnToDestination(column);

                            // A null value leaves no cell in the row, so the spreadsheet shows it
                            // blank.
                            if (column.BeforeColumnValue == null)
                                continue;

                            var cell = new Cell()
                            {
                                CellReference = ColumnIndex[column.ColumnName] + row_index
                            };
                            UpdateCell(column.ColumnDataType, column.BeforeColumnValue, cell);
                            row.AppendChild(cell);
                        }

                        // Append row
                        Sheet.AppendChild(row);

                        // Mark as Synced
                        this.ClearSyncStatus(sync_item);
                    }
                    catch (Exception ex)
                    {
                        // When FailOnError is off, the error is logged and the next item is
                        // processed; when on, the exception propagates out and ends the whole run.
                        if (!status.FailOnError)
                            status.LogMessage(ex.Message);
                        if (status.FailOnError)
                            throw;
                    }
                }

                status.Progress(progress_items, progress);
            }
        }

        /// <summary>
        /// Changes cells in existing rows, finding each row by the target identifier taken as its
        /// row index.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var progress = 0;
                foreach (DataCompareItem sync_item in items)
                {
                    if (!status.ContinueProcessing)
                        return;
                    try
                    {
                        int row_index = sync_item.GetTargetIdentifier<int>();
                        // First throws when no row has that index; the catch below then logs it or
                        // rethrows, depending on FailOnError.
                        Row row = Sheet.Elements<Row>().First(r => r.RowIndex == row_index);

                        foreach (DataCompareColumnItem dcci in sync_item.Row)
                        {
                            if (!Mapping.ColumnMapsToDestination(dcci))
                                continue;
                            Mapping.MapColumnToDestination(dcci);

                            // Matches the cell by its full reference, such as "D12", ignoring
                            // case.
                            var cell = row.Elements<Cell>().FirstOrDefault(c => string.Compare(c.CellReference.Value, ColumnIndex[dcci.ColumnName] + row_index, StringComparison.OrdinalIgnoreCase) == 0);

                            // Allow Nulling out the cell
                            if (cell != null)
                            {
                                if (dcci.AfterColumnValue == null)
                                {
                                    // A null new value removes the cell rather than writing an
                                    // empty one.
                                    row.RemoveChild(cell);
                                }
                                else
                                {
                                    // An existing cell keeps its StyleIndex, because UpdateCell
                                    // only sets a style when none is present.
                                    UpdateCell(dcci.ColumnDataType, dcci.AfterColumnValue, cell);
                                }
                            }
                            else
                            {
                                cell = new Cell()
                                {
                                    CellReference = ColumnIndex[dcci.ColumnName] + row_index
                                };
                                UpdateCell(dcci.ColumnDataType, dcci.AfterColumnValue, cell);

                                // Insert Missing Cell into the right place in the row
                                int current_index = ColumnPositionalIndex.IndexOf(ColumnIndex[dcci.ColumnName]);
                                var val = row.RowIndex.ToString();
                                bool inserted = false;
                                foreach (var c in row)
                                {

                                    string reference = ((Cell)c).CellReference.Value;
                                    // Strips the row number off the reference to get its column
                                    // letters, for example "D12" with row "12" gives "D".
                                    reference = reference.Substring(0, reference.Length - val.Length);

                                    // Cells whose column is not in the header give -1 here and are
                                    // never chosen as the insertion point.
                                    if (ColumnPositionalIndex.IndexOf(reference) > current_index)
                                    {
                                        inserted = true;
                                        row.InsertBefore(cell, c);
                                        break;
                                    }
                                }

                                // Append cell if we didn't insert it where we wanted it
                                if (!inserted)
                                    row.AppendChild(cell);
                            }

                        }

                        // Mark as Synced
                        this.ClearSyncStatus(sync_item);
                    }
                    catch (Exception ex)
                    {
                        if (!status.FailOnError)
                            status.LogMessage(ex.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Runs in finally so progress advances for failed items as well.
                        status.Progress(items.Count, ++progress);
                    }

                }
            }
        }
     

       

        /// <summary>
        /// Sets the value and data type of a cell from the column's runtime type name; types not
        /// listed fall to the shared string case.
        /// </summary>
        private void UpdateCell(Type columnDataType, object value, Cell row_cell)
        {
            var type = columnDataType.ToString();

            switch (type)
            {
                case "System.Byte":
                case "System.Int16":
                case "System.Int32":
                case "System.Int64":
                case "System.Single":
                case "System.Double":
                case "System.Decimal":
                    // Numbers are written with the invariant culture so the decimal separator is
                    // always a period, as the file format expects.
                    row_cell.CellValue = new CellValue(value.ConvertTo<string>(CultureInfo.InvariantCulture));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    break;
                case "Belverel.DataSync.Date":
                    // We have to handle CellStyle here - Only apply if no style is specified already
                    row_cell.CellValue = new CellValue(value.ConvertTo<DateTime>().ToOADate().ToString(CultureInfo.InvariantCulture));
                    row_cell.DataType = CellValues.Number;
                    if (row_cell.StyleIndex == null)
                        row_cell.StyleIndex = DateStyleFormat;
                    break;
                case "System.DateTime":
                    // We have to handle CellStyle here - Only apply if no style is specified already
                    
                    row_cell.CellValue = new CellValue(value.ConvertTo<DateTime>().ToOADate().ToString(CultureInfo.InvariantCulture));
                    row_cell.DataType = CellValues.Number;
                    if (row_cell.StyleIndex == null)
                        row_cell.StyleIndex = DateTimeStyleFormat;
                    break;
                case "System.TimeSpan":
                    // We have to handle CellStyle here - Only apply if no style is specified already
                    row_cell.CellValue = new CellValue(value.ConvertTo<DateTime>().ToOADate().ToString(CultureInfo.InvariantCulture));
                    row_cell.DataType = CellValues.Number;
                    if (row_cell.StyleIndex == null)
                        row_cell.StyleIndex = TimeSpanStyleFormat;
                    break;
                case "System.Guid":
                    // Guids are stored as text in the reader's configured format, so they read
                    // back in the same form.
                    row_cell.CellValue = new CellValue(InsertSharedStringItem(value.ConvertTo<Guid>().ToString(DataSourceReader.GuidFormatStyle)));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    break;
                default:
                    // Control characters and unpaired surrogates are removed first, since they
                    // cannot be written into the XML of the shared string table.
                    row_cell.CellValue = new CellValue(InsertSharedStringItem(StripInvalidXmlChars(value.ConvertTo<string>(CultureInfo.InvariantCulture))));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    break;
            }

        }

        /// <summary>
        /// Returns the shared string index as text for use as a cell value, adding the string only
        /// when it is not already known.
        /// </summary>
        private string InsertSharedStringItem(string value)
        {
            if (!StringDictionary.ContainsKey(value))
            {
                StringTable.AppendChild(new SharedStringItem(new Text(value)));
                // Example: with three existing items at indices 0 to 2, a new string is appended
                // as index 3 and the counter moves to 4.
                StringDictionary.Add(value, StringDictionaryIndex++);
            }

            return StringDictionary[value].ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Matches a low surrogate with no high surrogate before it, a high surrogate with no low
        /// surrogate after it, and control and noncharacter code points; tab, line feed and
        /// carriage return are not matched and stay.
        /// </summary>
        static readonly Regex _InvalidXmlCharsExpression =
     new Regex(@"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
         RegexOptions.Compiled | RegexOptions.Multiline);

        private static string StripInvalidXmlChars(string objectValue)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(objectValue))
                return objectValue;
            return _InvalidXmlCharsExpression.Replace(objectValue, string.Empty);
        }

        /// <summary>
        /// Removes the rows named by the items' target identifiers and shifts every later row up so
        /// the numbering stays continuous.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                uint offset = 0;

                var row_converted = new Dictionary<uint, uint>();

                foreach (var item in items)
                {
                    // A duplicate identifier makes Add throw here, before any row has been
                    // touched.
                    row_converted.Add((uint)item.GetTargetIdentifier<int>(), (uint)item.GetTargetIdentifier<int>());
                }

                // ToArray takes a snapshot because rows are removed from the sheet while it is
                // being walked.
                foreach (Row row in Sheet.Elements<Row>().ToArray())
                {
                    if (!status.ContinueProcessing)
                        break;
                    try
                    {
                        if (row_converted.ContainsKey(row.RowIndex))
                        {
                            row.Remove();
                            // The offset counts only deletions met earlier in document order, so
                            // the renumbering relies on rows being stored in ascending order.
                            offset++;
                        }
                        else
                        {
                            if (offset > 0)
                            {
                                // Example: deleting rows 3 and 5 makes row 4 become 3 and row 6
                                // become 4, with each cell reference rewritten to the new number.
                                row.RowIndex -= offset;
                                foreach (Cell cell in row.Elements<Cell>())
                                {
                                    cell.CellReference = OpenXMLDataSourceReader.GetCellColumn((string)cell.CellReference) + (string)row.RowIndex;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!status.FailOnError)
                            status.LogMessage(ex.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Reports the number of rows removed so far against the number of items
                        // requested.
                        status.Progress(items.Count, (int)offset);
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the shared state the three item methods depend on, runs them, then saves each
        /// changed part; it does nothing when the reader is not an OpenXMLDataSourceReader.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as OpenXMLDataSourceReader;

            if (DataSourceReader == null)
                return;

            Mapping = new DataSchemaMapping(SchemaMap, this.DataCompare);

            // Opened for editing; the parts are saved explicitly below, before the document is
            // disposed.
            using (var document = SpreadsheetDocument.Open(DataSourceReader.FileName, true))
            {
                var workbook = document.WorkbookPart;

                var workbookSheets = OpenXMLDataSourceReader.GetWorksheetIdNames(workbook);

                var workSheet = ((WorksheetPart)workbook.GetPartById(workbookSheets[DataSourceReader.Worksheet])).Worksheet;

                // A workbook with no shared strings gets an empty table, so text values always
                // have somewhere to go.
                if (workbook.GetPartsOfType<SharedStringTablePart>().FirstOrDefault() == null)
                    workbook.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable();

                StringTable = workbook.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;

                StringDictionary = new Dictionary<string, int>();

                foreach (var sv in StringTable.Elements<SharedStringItem>())
                {
                    if (!StringDictionary.ContainsKey(sv.InnerText))
                    {
                        // Only the first occurrence of a text is recorded, while the counter still
                        // advances for duplicates so indices match table positions.
                        StringDictionary.Add(sv.InnerText, StringDictionaryIndex);
                    }
                    StringDictionaryIndex++;
                }

                // Get Sheet
                Sheet = workSheet.Elements<SheetData>().First();

                // Find Header Row
                var header_row = Sheet.Elements<Row>().First(r => r.RowIndex == DataSourceReader.HeaderRowIndex);

                // Get Cell Styles for DateTime
                var styles = OpenXMLDataSourceReader.GetStyles(workbook.WorkbookStylesPart.Stylesheet.CellFormats);

                var formats = OpenXMLDataSourceReader.GetDateTimeFormats(workbook.WorkbookStylesPart.Stylesheet, styles);

                var DateTime_StyleCode = OpenXMLDataSourceReader.GetDateTimeStyleCode(DataSourceReader.DateTimeFormatStyle);

                var Date_StyleCode = OpenXMLDataSourceReader.GetDateTimeStyleCode(DataSourceReader.DateFormatStyle);

                var TimeSpan_StyleCode = OpenXMLDataSourceReader.GetDateTimeStyleCode(DataSourceReader.TimeSpanFormatStyle);


                // Returns the position of the first cell format using the given number format id,
                // or null when none does.
                uint? IndexOf(IList<uint> styles, uint value)
                {
                    for (int i = 0; i < styles.Count; i++)
                    {
                        if (styles[i] == value)
                        {
                            return (uint?)i;
                        }
                    }

                    return null;
                }

                DateTimeStyleFormat = IndexOf(styles, DateTime_StyleCode);
                DateStyleFormat = IndexOf(styles, Date_StyleCode);
                TimeSpanStyleFormat = IndexOf(styles, TimeSpan_StyleCode);


                // When no existing cell format uses the number format, a new one is appended; its
                // index is the list's new last position, which matches the appended CellFormat
                // only while the styles list mirrors CellFormats one to one.
                if (!DateTimeStyleFormat.HasValue || !DateTimeStyleFormat.HasValue)
                {
                    styles.Add(DateTime_StyleCode);
                    DateTimeStyleFormat = (uint)styles.Count - 1;
                    workbook.WorkbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat { NumberFormatId = DateTime_StyleCode, ApplyNumberFormat = BooleanValue.FromBoolean(true) });
                }

                if (!DateStyleFormat.HasValue || !DateStyleFormat.HasValue)
                {
                    styles.Add(Date_StyleCode);
                    DateStyleFormat = (uint)styles.Count - 1;
                    workbook.WorkbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat { NumberFormatId = Date_StyleCode, ApplyNumberFormat = BooleanValue.FromBoolean(true) });
                }

                if (!TimeSpanStyleFormat.HasValue || !TimeSpanStyleFormat.HasValue)
                {
                    styles.Add(TimeSpan_StyleCode);
                    TimeSpanStyleFormat = (uint)styles.Count - 1;
                    workbook.WorkbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat { NumberFormatId = TimeSpan_StyleCode, ApplyNumberFormat = BooleanValue.FromBoolean(true) });
                }


                ColumnIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                ColumnPositionalIndex = new List<string>();

                // Shared string texts in table order, used to resolve header cells that hold
                // shared string indices into their text.
                var columnNames = StringTable.Select(p => p.InnerText).ToList();

                // Enumerate all Cells and Store Cell Reference for Columns in a Dictionary
                foreach (Cell row_cell in header_row.Elements<Cell>())
                {
                    //Match the column name to the value in the sharedstrings
                    var schemaItem = OpenXMLDataSourceReader.GetDataSchemaItem(this.SchemaMap, Mapping.Side, OpenXMLDataSourceReader.GetCellValue(columnNames, formats, row_cell).ConvertTo<string>());
                    if (schemaItem != null)
                        ColumnIndex[schemaItem.ColumnName] = OpenXMLDataSourceReader.GetCellColumn(row_cell.CellReference);

                    // Every header cell is recorded here, even those with no matching schema item,
                    // so positions reflect the real column layout.
                    ColumnPositionalIndex.Add(OpenXMLDataSourceReader.GetCellColumn(row_cell.CellReference));
                }

                // Process AddItems
                if (addItems != null && status.ContinueProcessing)
                {
                    // Adds run first and number new rows from the highest index present before any
                    // deletion.
                    AddItems(addItems, status);
                }

                // Process UpdateItems
                if (updateItems != null && status.ContinueProcessing)
                {
                    UpdateItems(updateItems, status);
                }

                // Process DeleteItems
                if (deleteItems != null && status.ContinueProcessing)
                {
                    // Deletes run last because renumbering rows would change the row indices that
                    // UpdateItems looks rows up by.
                    DeleteItems(deleteItems, status);
                }

                //Remove the calculation chain to force Recalc of all formulas
                if (workbook.CalculationChainPart != null)
                    workbook.DeletePart(workbook.CalculationChainPart);

                // Save Stylesheet
                workbook.WorkbookStylesPart.Stylesheet.Save();

                // Save Shared Strings
                StringTable.Save();

                // Save Worksheet
                workSheet.Save();
            }
        }

    }
}
