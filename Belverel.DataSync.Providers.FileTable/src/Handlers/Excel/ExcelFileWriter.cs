/*
 * Writes added, changed and deleted comparison items into one worksheet of an Excel workbook
 * through the Open XML SDK. Execute must run first: it opens or creates the file and loads the
 * shared state the other methods read. That state is the sheet data, the shared string table with
 * a lookup of its texts, the header-to-column-letter maps and the style indexes for dates and
 * times. Execute then calls AddItems, UpdateItems and DeleteItems in that order. Each method
 * reports progress through the status object, and each either logs a failing item or rethrows it,
 * depending on FailOnError.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Data;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel
{
    internal class ExcelFileWriter : IDataSourceWriter
    {
        #region Fields

        /// <summary>
        /// Matches characters that XML cannot hold: a low surrogate without a high surrogate before
        /// it, a high surrogate without a low surrogate after it, and control or special characters
        /// other than tab, line feed and carriage return.
        /// </summary>
        private static readonly Regex _InvalidXmlCharsExpression = new Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
            RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Built by Execute for the reader's side, and used to decide which columns reach the file
        /// and to apply any transform before a value is written.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Takes the schema and the cache file path from the reader, so the writer targets the same
        /// file the reader loaded.
        /// </summary>
        public ExcelFileWriter(ITableReader reader)
        {
            this.DataSourceReader = reader;
            this.SchemaMap = reader.SchemaMap;
            this.FileName = reader.CacheFile;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Comparison Engine
        /// </summary>
        public DataCompare DataCompare { get; set; }

        /// <summary>
        /// The Project Schema Map
        /// </summary>
        public DataSchema SchemaMap { get; set; }

        /// <summary>
        /// DataSync Project Automation 
        /// </summary>
        public ProjectAutomationBase Automation { get; set; }

        #endregion

        #region Private Properties

        private string FileName { get; set; }

        /// <summary>
        /// Uses the worksheet named in the file options, or Sheet1 when that option is null or
        /// empty.
        /// </summary>
        private string Worksheet => !string.IsNullOrEmpty(DataSourceReader.ExcelFileOptions.Worksheet)
            ? DataSourceReader.ExcelFileOptions.Worksheet
            : @"Sheet1";

        private ITableReader DataSourceReader { get; set; }

        /// <summary>
        /// Set by Execute; all row work in the item methods reads and changes this element.
        /// </summary>
        private SheetData Sheet { get; set; }
        private SharedStringTable StringTable { get; set; }

        /// <summary>
        /// Maps each shared string text to its position in the table, so an equal value reuses one
        /// entry instead of adding another.
        /// </summary>
        private Dictionary<string, int> StringDictionary { get; set; }

        /// <summary>
        /// Maps a schema column name, without regard to case, to the column letters of its header
        /// cell, for example a column whose header sits in C1 maps to C.
        /// </summary>
        private Dictionary<string, string> ColumnIndex { get; set; }

        /// <summary>
        /// Column letters of every header cell in sheet order, including headers with no schema
        /// match; UpdateItems uses the positions to keep new cells in column order.
        /// </summary>
        private List<string> ColumnPositionalIndex { get; set; }
        
        /// <summary>
        /// Index into the stylesheet's cell formats, set in Execute; null leaves a new date and
        /// time cell without a style.
        /// </summary>
        private uint? DateTimeStyleFormat { get; set; }

        private uint? DateStyleFormat { get; set; }

        private uint? TimeSpanStyleFormat { get; set; }

        /// <summary>
        /// Next free position in the shared string table; it counts every item, duplicates
        /// included, so positions match the table order.
        /// </summary>
        private int StringDictionaryIndex { get; set; }

        #endregion

        #region Methods

        public void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list writes nothing and reports no progress.
            if (items != null && items.Count > 0)
            {
                var total = items.Count;
                var index = 0;

                var columnReferences = new List<string>();

                foreach (var c in ColumnIndex.Keys)
                {
                    columnReferences.Add(c);
                }

                // New row numbers continue from the count of existing row elements, so a sheet
                // with a header and three data rows gets rows 5, 6 and onward.
                var rowIndex = (uint) Sheet.Elements<Row>().Count();

                var lastStatusUpdate = DateTime.Now;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                    {
                        break;
                    }

                    try
                    {
                        index++;

                        // Progress is reported at most about once a second to keep status traffic
                        // low on large lists, and a stop request seen there leaves the method at
                        // once.
                        if (DateTime.Now.Subtract(lastStatusUpdate).TotalSeconds > 1) // only update on 1 second period..
                        {
                            status?.Progress(total, index);

                            if (!status?.ContinueProcessing == true)
                            {
                                return;
                            }

                            lastStatusUpdate = DateTime.Now;
                        }

                        var newRow = new Row() {RowIndex = ++rowIndex};

                        for (var i = 0; i < columnReferences.Count; i++)
                        {
                            var sourceColumn = item.SourceRow[columnReferences[i]];

                            if (!Mapping.ColumnMapsToDestination(sourceColumn))
                            {
                                continue;
                            }

                            // Runs before the value is read so a transform can change the value
                            // that gets written.
                            Mapping.MapColumnToDestination(
                                sourceColumn); // For transforms, or any other mapping based update..

                            // Cells with a null value are left out, so the column stays blank in
                            // the new row.
                            if (sourceColumn.BeforeColumnValue == null)
                            {
                                continue;
                            }

                            // The reference joins the header column letters with the new row
                            // number, for example C and 5 give C5.
                            var newCell = new Cell {CellReference = ColumnIndex[sourceColumn.ColumnName] + rowIndex};

                            UpdateCell(sourceColumn.ColumnDataType, sourceColumn.BeforeColumnValue, newCell);

                            newRow.AppendChild(newCell);
                        }

                        Sheet.AppendChild(newRow);
                    }
                    catch (Exception ex)
                    {
                        // With FailOnError off, the item's error is logged and the loop moves on;
                        // with it on, the exception leaves the method.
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

                // Final report so the caller sees the full count even when the last timed update
                // was skipped.
                status?.Progress(total, index);
            }
        }

        public void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var index = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                    {
                        return;
                    }

                    try
                    {
                        // The target identifier is the worksheet row number found by the reader;
                        // First throws when no row has it, and the catch below handles that.
                        var row_index = item.GetTargetIdentifier<int>();
                       
                        var row = Sheet.Elements<Row>().First(r => r.RowIndex == row_index);

                        foreach (var dataCompareColumnItem in item.Row)
                        {
                            if (!Mapping.ColumnMapsToDestination(dataCompareColumnItem))
                            {
                                continue;
                            }

                            Mapping.MapColumnToDestination(dataCompareColumnItem);

                            // Finds the existing cell by its full reference, for example C7,
                            // compared without regard to case.
                            var cell = row.Elements<Cell>().FirstOrDefault(c =>
                                string.Compare(c.CellReference.Value, ColumnIndex[dataCompareColumnItem.ColumnName] + row_index,
                                    StringComparison.OrdinalIgnoreCase) == 0);

                            if (cell != null)
                            {
                                // An existing cell is removed when the new value is null, so the
                                // column reads as blank.
                                if (dataCompareColumnItem.AfterColumnValue == null)
                                {
                                    // Need to remove as null is not supported value
                                    row.RemoveChild(cell);
                                    continue;
                                }

                                UpdateCell(dataCompareColumnItem.ColumnDataType, dataCompareColumnItem.AfterColumnValue, cell);
                            }
                            else
                            {
                                // A null value needs no cell, so the column stays blank.
                                if (dataCompareColumnItem.AfterColumnValue == null)
                                {
                                    continue;
                                }

                                // Cell Not Found lets create it.
                                cell = new Cell { CellReference = ColumnIndex[dataCompareColumnItem.ColumnName] + row_index };

                                UpdateCell(dataCompareColumnItem.ColumnDataType, dataCompareColumnItem.AfterColumnValue, cell);

                                // Position of the new cell's column among the header columns, used
                                // to find the first existing cell that lies to its right.
                                var columnIndex = ColumnPositionalIndex.IndexOf(ColumnIndex[dataCompareColumnItem.ColumnName]);

                                var rowIndexString = row.RowIndex.ToString();

                                var inserted = false;
                                // Walks the row's cells in order and inserts before the first one
                                // whose column sits further right; with headers A, B, C, D and
                                // cells A7, B7, D7, a new C7 goes before D7.
                                foreach (Cell rowCell in row)
                                {
                                    var columnLetters = rowCell.CellReference.Value;
                                    // Strips the row number from the reference to leave the column
                                    // letters, which assumes every reference ends in this row's
                                    // number.
                                    columnLetters = columnLetters.Substring(0, columnLetters.Length - rowIndexString.Length);

                                    var rowColumnIndex = ColumnPositionalIndex.IndexOf(columnLetters);

                                    if (rowColumnIndex <= columnIndex)
                                    {
                                        continue;
                                    }

                                    inserted = true;

                                    row.InsertBefore(cell, rowCell);
                                    break;
                                }

                                if (!inserted)
                                {
                                    // Couldnt find where to insert it so lets just append it to the end..
                                    row.AppendChild(cell);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!status.FailOnError)
                        {
                            status.LogMessage(ex.Message);
                        }

                        if (status.FailOnError)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Progress is reported after every item, whether it succeeded, failed or
                        // was skipped.
                        status.Progress(items.Count, ++index);
                    }
                }
            }
        }

        public void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                uint rowOffset = 0;

                var itemsToDeleteHashSet = new Dictionary<uint, uint>();

                foreach (var s in items)
                {
                    // Row numbers of the rows to delete; a duplicate identifier in the list makes
                    // Add throw before any row is removed.
                    itemsToDeleteHashSet.Add((uint)s.GetTargetIdentifier<int>(), (uint)s.GetTargetIdentifier<int>());
                }

                // Iterates a copy of the rows so removing one does not disturb the loop.
                foreach (var row in Sheet.Elements<Row>().ToArray())
                {
                    if (!status.ContinueProcessing)
                    {
                        break;
                    }

                    try
                    {
                        if (itemsToDeleteHashSet.ContainsKey(row.RowIndex))
                        {
                            row.Remove();
                            // Counts the rows removed so far, which is how far every later row
                            // must move up.
                            rowOffset++;
                        }
                        else
                        {
                            if (rowOffset > 0)
                            {
                                // Renumbers the row and rewrites each cell reference; deleting
                                // rows 3 and 5 turns row 4 into 3 and row 6 into 4.
                                row.RowIndex -= rowOffset;
                                
                                foreach (Cell cell in row.Elements<Cell>())
                                {
                                    cell.CellReference =
                                        ExcelFileHandler.GetCellColumn(cell.CellReference) + row.RowIndex.ToString();
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!status.FailOnError)
                        {
                            status.LogMessage(ex.Message);
                        }

                        if (status.FailOnError)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Progress counts deleted rows against the item count, so it advances only
                        // when a row is removed.
                        status.Progress(items.Count, (int) rowOffset);
                    }
                }
            }
        }

        public void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems,
            List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Mapping is created here, so the item methods only work after Execute has started.
            Mapping = new DataSchemaMapping(SchemaMap, DataSourceReader.Side);

            // A missing file is created with the worksheet and mapped header columns before it is
            // opened.
            if (!DataSourceReader.FileExists)
            {
                ExcelHelper.CreateExcelFile(FileName, Worksheet, SchemaMap.ToColumnMappingInfo(Mapping));
            }

            using (var doc = SpreadsheetDocument.Open(FileName, true))
            {
                var workbookPart = doc.WorkbookPart;

                var worksheetIdNames = ExcelFileHandler.GetWorksheetIdNames(workbookPart);

                // Looks up the worksheet part by sheet name; a name that is not in the workbook
                // makes the indexer throw.
                var worksheetPart = (WorksheetPart) workbookPart.GetPartById(worksheetIdNames[Worksheet]);

                // A workbook without a shared string table gets an empty one, since every text
                // cell written here points into that table.
                if (workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault() == null)
                {
                    workbookPart.AddNewPart<SharedStringTablePart>().SharedStringTable =
                        new SharedStringTable();
                }

                StringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;


                StringDictionary = new Dictionary<string, int>();

                // Duplicate texts keep their first position, but the counter still advances for
                // each item so later entries keep their true positions.
                foreach (SharedStringItem s in StringTable.Elements<SharedStringItem>())
                {
                    if (!StringDictionary.ContainsKey(s.InnerText))
                    {
                        StringDictionary.Add(s.InnerText,StringDictionaryIndex);
                    }

                    StringDictionaryIndex++;
                }

                Sheet = worksheetPart.Worksheet.Elements<SheetData>().First();

                // Finds the header row by the configured row number; First throws when that row is
                // absent.
                var headerRow = Sheet.Elements<Row>().First(r => r.RowIndex == DataSourceReader.ExcelFileOptions.HeaderRowIndex);

                var styles = ExcelFileHandler.GetStyles(workbookPart.WorkbookStylesPart.Stylesheet.CellFormats);
                var dateTimeFormatIds = ExcelFileHandler.GetDateTimeFormats(workbookPart.WorkbookStylesPart.Stylesheet, styles);

                var dateTimeStyleCode = ExcelFileHandler.GetDateTimeStyleCode(DataSourceReader.ExcelFileOptions.DateTimeFormatStyle);
                var dateStyleCode = ExcelFileHandler.GetDateTimeStyleCode(DataSourceReader.ExcelFileOptions.DateFormatStyle);
                var timeSpanStyleCode = ExcelFileHandler.GetDateTimeStyleCode(DataSourceReader.ExcelFileOptions.TimeSpanFormatStyle);

                // Looks for an existing cell format that already uses each number format code, so
                // the workbook reuses it.
                DateTimeStyleFormat = IndexOf(styles, dateTimeStyleCode);
                DateStyleFormat = IndexOf(styles, dateStyleCode);
                TimeSpanStyleFormat = IndexOf(styles, timeSpanStyleCode);

                // Create any custom styles as needed..
                if (!DateTimeStyleFormat.HasValue ||
                    !DateTimeStyleFormat.HasValue)
                {
                    // Appends a cell format for the code; it is taken to land at styles.Count - 1
                    // in the cell formats, which is the index cells use as StyleIndex.
                    styles.Add(dateTimeStyleCode);
                    DateTimeStyleFormat = (uint) (styles.Count - 1);

                    workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat()
                    {
                        NumberFormatId = dateTimeStyleCode,
                        ApplyNumberFormat = BooleanValue.FromBoolean(true)
                    });
                }

                if (!DateStyleFormat.HasValue ||
                    !DateStyleFormat.HasValue)
                {
                    styles.Add(dateStyleCode);
                    DateStyleFormat = (uint) (styles.Count - 1);

                    workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat()
                    {
                        NumberFormatId = dateStyleCode,
                        ApplyNumberFormat = BooleanValue.FromBoolean(true)
                    });
                }

                if (!TimeSpanStyleFormat.HasValue ||
                    !TimeSpanStyleFormat.HasValue)
                {
                    styles.Add(timeSpanStyleCode);
                    TimeSpanStyleFormat = (uint) (styles.Count - 1);

                    workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat()
                    {
                        NumberFormatId = timeSpanStyleCode,
                        ApplyNumberFormat = BooleanValue.FromBoolean(true)
                    });
                }

                // Rebuilt on each call from the current header row, so renamed or moved headers
                // are picked up.
                ColumnIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                ColumnPositionalIndex = new List<string>();

                // convert to a string list for non-linq operations..
                var sharedStringItems = StringTable.Select(p => p.InnerText).ToList();

                // Each header cell's text is matched to a schema item; headers with no match still
                // take a place in the positional list.
                foreach (var cell in headerRow.Elements<Cell>())
                {
                    var schemaItem = ExcelFileHandler.GetDataSchemaItem(SchemaMap, Mapping.Side,
                        DataSchemaTypeConverter.ConvertTo<string>(ExcelFileHandler.GetCellValue(sharedStringItems,
                            dateTimeFormatIds, cell)));

                    if (schemaItem != null)
                    {
                        ColumnIndex[schemaItem.ColumnName] = ExcelFileHandler.GetCellColumn(cell.CellReference); 
                    }

                    ColumnPositionalIndex.Add(ExcelFileHandler.GetCellColumn(cell.CellReference));
                }

                // Adds run first and only append rows; updates run next and find rows by number;
                // deletes run last, because they renumber the rows the other two steps rely on.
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
                }

                // we just delete this as it gets regenerated when the file is opened..
                if (workbookPart.CalculationChainPart != null)
                {
                    workbookPart.DeletePart(workbookPart.CalculationChainPart);
                }

               
                // Saves the styles, the shared strings and the worksheet before the document is
                // disposed and written to disk.
                workbookPart.WorkbookStylesPart.Stylesheet.Save();
                StringTable.Save();
                worksheetPart.Worksheet.Save();
            }
        } 


        /// <summary>
        /// Linear search that returns the position of the first matching format code, or null when
        /// none matches.
        /// </summary>
        private UInt32? IndexOf(IList<uint> styles, uint value)
        {
            for (int i = 0; i < styles.Count; i++) if (styles[i] == value) return (uint)i;
            return null;
        }

        private void UpdateCell(Type columnDataType, object value, Cell row_cell)
        {
            // Chooses how to store the value from the full name of the column's type.
            switch (columnDataType.ToString())
            {
                case @"System.Byte":
                case @"System.Int16":
                case @"System.Int32":
                case @"System.Int64":
                case @"System.Single":
                case @"System.Double":
                case @"System.Decimal":
                    // Numbers are written in invariant culture so the decimal point is always a
                    // dot whatever the machine's locale.
                    row_cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<string>(value, CultureInfo.InvariantCulture));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    break;
                case @"Belverel.DataSync.Date":
                    // Dates are stored as OLE Automation serial numbers, where the whole part
                    // counts days and the fraction is the time of day, so noon adds 0.5.
                    row_cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    // An existing style is kept, so updating a cell does not override formatting
                    // already in the workbook.
                    if (row_cell.StyleIndex == null)
                    {
                        row_cell.StyleIndex = DateStyleFormat.HasValue ? (UInt32Value)DateStyleFormat.Value : null; // Aplies the format to a date only time.
                    }
                    break;
                case @"System.DateTime":
                    row_cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    if (row_cell.StyleIndex == null)
                    {
                        row_cell.StyleIndex = DateTimeStyleFormat.HasValue ? (UInt32Value)DateTimeStyleFormat.Value : null;
                    }
                    break;
                case @"System.TimeSpan":
                    row_cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    if (row_cell.StyleIndex == null)
                    {
                        row_cell.StyleIndex = TimeSpanStyleFormat.HasValue ? (UInt32Value)TimeSpanStyleFormat.Value : null; // Applies the format to a time only date..needs hours to work though
                    }
                    break;
                case @"System.Guid":
                    // Guids are stored as shared strings in the configured format, not as numbers.
                    row_cell.CellValue =
                        new CellValue(InsertSharedStringItem(DataSchemaTypeConverter
                            .ConvertTo<Guid>(value)
                            .ToString(DataSourceReader.ExcelFileOptions.GuidFormatStyle)));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    break;
                default:
                    // All other types become text with invalid XML characters removed, stored
                    // through the shared string table.
                    row_cell.CellValue =
                        new CellValue(InsertSharedStringItem(StripInvalidXmlChars(DataSchemaTypeConverter
                            .ConvertTo<string>(value, CultureInfo.InvariantCulture))));
                    row_cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    break;
            }
        }


        /// <summary>
        /// Returns the table position as a string, adding the text only when new; with ten items
        /// already present, a new text is appended and gets position 10.
        /// </summary>
        string InsertSharedStringItem(string value)
        {
            if (!StringDictionary.ContainsKey(value))
            {
                StringTable.AppendChild(new SharedStringItem(new Text(value)));
                StringDictionary.Add(value, StringDictionaryIndex++);
            }
            return StringDictionary[value].ToString(CultureInfo.InvariantCulture);
        }


        private static string StripInvalidXmlChars(string objectValue)
        {
            // Null and empty strings are returned unchanged; otherwise every matched character is
            // removed.
            return string.IsNullOrEmpty(objectValue) ? objectValue : _InvalidXmlCharsExpression.Replace(objectValue, string.Empty);
        }

        #endregion
    }
}
