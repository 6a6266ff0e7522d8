/*
 * Exports the pending synchronisation changes to an .xlsx workbook at a path the user picks in a
 * save dialog. Execute builds the package, a stylesheet with a default cell format and a date cell
 * format, and a shared string table. It then calls CreateWorkbook once for each non-empty change
 * set (added, deleted, updated), and each call adds a sheet. All sheets write into one shared
 * string table and one text-to-index dictionary, so a string repeated across sheets is stored
 * once; GetSharedStringId keeps the table and the dictionary in step.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Studio.Actions;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

internal sealed class ExcelExporter2 : ActionBase
{
    /// <summary>
    /// The negated class matches runs of characters outside tab, line feed, carriage return and the
    /// listed code unit ranges, and the + lets one replacement remove a whole run.
    /// </summary>
    private static readonly Regex XmlInvalidCharRegex = new Regex(@"[^\x09\x0A\x0D\u0020-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]+", RegexOptions.Multiline | RegexOptions.Compiled);

    public override ActionResult2 Execute(IUIContext context)
    {
        try
        {
            using (var fileDialog = new SaveFileDialog())
            {
                fileDialog.CheckPathExists = true;
                fileDialog.FileName = string.Format("{0}.xlsx", SyncStrings.ChangesStudio);
                fileDialog.Filter = SyncStrings.ExcelFileFilter;
                
                // A cancelled dialog returns before the cursor changes, and the finally block
                // still resets it.
                if (fileDialog.ShowDialog() != DialogResult.OK)
                    return ActionResult2.None;
                
                context.MainForm.Cursor = Cursors.WaitCursor;

                // Any existing file at the chosen path is deleted before the package is created
                // there. If the delete fails, for example because the file is open, the exception
                // reaches the message box below.
                if (System.IO.File.Exists(fileDialog.FileName))
                {
                    System.IO.File.Delete(fileDialog.FileName);
                }
                
                // Get Changes
                var synchroniser = context.GetSyncChanges();

                using (SpreadsheetDocument document = SpreadsheetDocument.Create(fileDialog.FileName, SpreadsheetDocumentType.Workbook))
                {
                    // Add Worksheet
                    WorkbookPart workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();
                    workbookPart.Workbook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                    workbookPart.Workbook.AppendChild(new Sheets());
                    
                    SharedStringTablePart shareStringPart = workbookPart.AddNewPart<SharedStringTablePart>();
                    shareStringPart.SharedStringTable = new SharedStringTable();

                    // Create New Workbook Style
                    WorkbookStylesPart workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();

                    var stylesheet = new Stylesheet();

                    // This single font is index 0, which both cell formats reference through
                    // FontId = 0.
                    stylesheet.Fonts = new Fonts(
                        new Font(                                                               // Index 0 - default
                            new FontSize() { Val = 11 },
                            new Color() { Theme = (UInt32Value)1U },
                            new FontName() { Val = "Calibri" },
                            new FontFamily() { Val = 2 },
                            new FontScheme() { Val = FontSchemeValues.Minor })
                    ) { Count = 1 };

                    stylesheet.Fills = new Fills(
                        new Fill(                                                           // Index 0 - default
                            new PatternFill() { PatternType = PatternValues.None })
                    )
                    { Count = 2 };

                    stylesheet.Borders = new Borders(
                        new Border(                                                         // Index 0 - default
                            new LeftBorder(),
                            new RightBorder(),
                            new TopBorder(),
                            new BottomBorder(),
                            new DiagonalBorder())
                    )
                    { Count = 1 };

                    stylesheet.CellFormats = new CellFormats();

                    // Format 0 applies to every cell that has no StyleIndex, which covers text,
                    // number and Guid cells.
                    stylesheet.CellFormats.AppendChild(new CellFormat                       // Index 0 - default
                    {
                        NumberFormatId = 0,
                        FormatId = 0,
                        FontId = 0,
                        FillId = 0,
                        BorderId = 0
                    });

                    // Date cells select this format with StyleIndex = 1U. Built-in number format
                    // 14 is a date format, so the OADate serial numbers written for them show as
                    // dates.
                    stylesheet.CellFormats.AppendChild(new CellFormat                       // Index 1
                    {
                        NumberFormatId = 14U,
                        ApplyNumberFormat = true,
                        FontId = 0,
                        FillId = 0,
                        BorderId = 0
                    });

                    workbookStylesPart.Stylesheet = stylesheet;

                    // This is the same table created above; it is passed to every sheet together
                    // with the dictionary on the next line.
                    var shareStringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;
                    // Maps each text to its position in the shared string table. A value written
                    // through one sheet is reused by the later sheets.
                    var shardStringEntries = new Dictionary<string, int>();

                    var changes = synchroniser.Prepare().GetChangeSets();

                    // Sheets are added in the order Added, Deleted, Updated, and an empty change
                    // set gets no sheet. This sets both the tab order and the SheetId values of
                    // the sheets that are present.
                    if (changes.Added.Rows.Count > 0)
                    {
                        CreateWorkbook(workbookPart, changes.Added, shareStringTable, shardStringEntries, SyncStrings.AddedStudio);
                    }

                    if (changes.Deleted.Rows.Count > 0)
                    {
                        CreateWorkbook(workbookPart, changes.Deleted, shareStringTable, shardStringEntries, SyncStrings.DeletedStudio);
                    }

                    if (changes.Updated.Rows.Count > 0)
                    {
                        CreateWorkbook(workbookPart, changes.Updated, shareStringTable, shardStringEntries, SyncStrings.UpdatedStudio);
                    }

                    // Each part is saved before the document, so the stylesheet, shared strings
                    // and workbook XML are all written into the package.
                    workbookStylesPart.Stylesheet.Save();
                    shareStringTable.Save();
                    workbookPart.Workbook.Save();
                    document.Save();
                }

            }
        }
        catch (Exception ex)
        {
            // Any exception from the dialog through to the final save ends the export and shows
            // only its message.
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            context.MainForm.Cursor = Cursors.Default; 
        }            

        return ActionResult2.None;
    }

    /// <summary>
    /// Adds one worksheet holding the given store. Row 1 holds the column display names, and each
    /// later row holds one store row, with cells typed by the column's data type.
    /// </summary>
    private static void CreateWorkbook(WorkbookPart workbookPart, DataTableStore store, SharedStringTable shareStringTable, Dictionary<string, int> sharedStringEntries, string workSheetName)
    {
        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
        worksheetPart.Worksheet = new Worksheet(new SheetData());

        Sheets sheets = workbookPart.Workbook.Sheets;
        // The count is read before the append, so the first sheet added gets SheetId 1, the second
        // 2, and so on.
        Sheet sheet = new Sheet()
        {
            Id = workbookPart.GetIdOfPart(worksheetPart),
            SheetId = (uint)sheets.Count() + 1,
            Name = workSheetName // 31 character limit
        };

        sheets.Append(sheet);

        OpenXmlElement sheetElement = worksheetPart.Worksheet.Elements<SheetData>().First();
        
        uint rowIndex = 1;

        var columnNames = new Dictionary<string, string>();

        // Letters follow column position, so the column at c = 0 maps to "A" and the column at c =
        // 27 maps to "AB".
        for (int c = 0; c < store.Columns.Count; c++)
        {
            columnNames[store.Columns[c].ColumnName] = GetExcelColumnName(c + 1);
        }

        // Create Column Header Row
        var headerRow = new Row() { RowIndex = rowIndex };
        
        foreach (var column in store.Columns)
        {
            var cell = new Cell { CellReference = columnNames[column.ColumnName] + rowIndex.ToString() };
            // Header cells always use the shared string table, whatever the column's data type.
            cell.CellValue = new CellValue(GetSharedStringId(SafeString(DataSchemaTypeConverter.ConvertTo<string>(column.DisplayName)), sharedStringEntries, shareStringTable));
            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
            headerRow.AppendChild(cell);
        }

        sheetElement.AppendChild(headerRow);

        // Now Add Rows
        foreach (var row in store.Rows)
        {
            // The pre-increment makes the first data row 2, directly under the header row.
            var dataRow = new Row() {RowIndex = ++rowIndex};

            // Render Column Data
            foreach (var column in store.Columns)
            {
                var cell = new Cell() { CellReference = columnNames[column.ColumnName] + rowIndex.ToString(CultureInfo.InvariantCulture) };
                var value = row[column.ColumnName];

                // A null value produces no cell, which leaves that reference empty. The row itself
                // is still appended even if every value is null.
                if (value != null)
                {
                    // The switch matches on the full type name, so any type not listed, including
                    // bool, falls to the text branch.
                    switch (column.DataType.ToString())
                    {
                        case "System.Byte":
                        case "System.Int16":
                        case "System.Int32":
                        case "System.Int64":
                        case "System.Single":
                        case "System.Double":
                        case "System.Decimal":
                            // Numeric types are written as the cell's literal value rather than as
                            // shared strings, so the spreadsheet treats them as numbers.
                            cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<string>(value));
                            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                            break;
                        case "System.DateTime":
                            // A DateTime becomes its OLE Automation serial: 2000-01-01 00:00 gives
                            // 36526, and noon on that day gives 36526.5. Invariant culture keeps
                            // "." as the decimal separator that the XML requires.
                            cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
                            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                            cell.StyleIndex = 1U;
                            break;
                        case "System.Guid":
                            // The "D" format gives 32 hex digits in hyphenated groups, so these
                            // values are not passed through SafeString.
                            cell.CellValue = new CellValue(GetSharedStringId(DataSchemaTypeConverter.ConvertTo<Guid>(value).ToString("D"), sharedStringEntries, shareStringTable));
                            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                            break;
                        default:
                            cell.CellValue = new CellValue(GetSharedStringId(SafeString(DataSchemaTypeConverter.ConvertTo<string>(value)), sharedStringEntries, shareStringTable));
                            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                            break;
                    }

                    dataRow.AppendChild(cell);
                }
            }

            sheetElement.AppendChild(dataRow);
        }
    }

    /// <summary>
    /// Returns the index of text in the shared string table as a string and appends the text only
    /// the first time it is seen. The new index is the dictionary count before the add, which
    /// matches the item's position because this is the only place that appends. Example: "Name"
    /// gives 0, then "Id" gives 1, then "Name" again gives 0.
    /// </summary>
    static string GetSharedStringId(string text, Dictionary<string, int> sharedStringIdByName, SharedStringTable shareStringElements)
    {
        if (!sharedStringIdByName.ContainsKey(text))
        {
            shareStringElements.AppendChild(new SharedStringItem(new DocumentFormat.OpenXml.Spreadsheet.Text(text)));
            sharedStringIdByName.Add(text, sharedStringIdByName.Count);
        }

        return sharedStringIdByName[text].ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts a 1-based column number to spreadsheet letters in bijective base 26. Example: 28
    /// gives modulo 1, so "B", and dividend 1. That pass gives modulo 0, so "A", making "AB". For
    /// 26 the result is "Z".
    /// </summary>
    static string GetExcelColumnName(int columnNumber)
    {
        int dividend = columnNumber;
        string columnName = String.Empty;
        
        while (dividend > 0)
        {
            var modulo = (dividend - 1) % 26;
            columnName = Convert.ToChar(65 + modulo) + columnName;
            // Subtracting modulo before dividing keeps exact multiples of 26 from carrying an
            // extra digit.
            dividend = ((dividend - modulo) / 26);
        }

        return columnName;
    }

    private static string SafeString(string text)
    {
        // Null and empty strings are returned unchanged.
        if (string.IsNullOrEmpty(text))
            return text;

        return XmlInvalidCharRegex.Replace(text, string.Empty);
    }
}
