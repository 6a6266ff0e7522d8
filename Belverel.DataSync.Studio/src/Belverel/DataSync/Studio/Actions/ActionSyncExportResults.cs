/*
 * Exports the current sync comparison results to an Excel workbook at a path the user picks. After
 * the save dialog returns OK, any existing file is removed and a workbook is built with one shared
 * string table and a small stylesheet. AddSheet then adds one worksheet for each non-empty change
 * set: added, deleted and updated. AddSheet fills cells through InsertSharedStringItem,
 * GetExcelColumnName and StripInvalidXmlChars. All sheets share one string table and one
 * text-to-index dictionary, so each distinct text is stored once in the workbook.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Studio.Properties;

using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionSyncExportResults : UIAction
    {
        /// <summary>
        /// Errors are caught and shown in a message box instead of being thrown, so the method
        /// returns Success whether the export completes, fails or the dialog is cancelled.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            try
            {
                using (var saveFile = new SaveFileDialog())
                {
                    saveFile.CheckPathExists = true;
                    saveFile.FileName = string.Format("{0}.xlsx", "Results");
                    saveFile.Filter = "Excel Documents (*.xlsx)|*.xlsx";

                    if (saveFile.ShowDialog() == DialogResult.OK)
                    {
                        // The wait cursor is set only after the dialog closes with OK, and the
                        // finally block restores the default cursor on every path.
                        state.MainForm.Cursor = Cursors.WaitCursor;

                        // SpreadsheetDocument.Create writes a new package at this path, so any
                        // existing file there is removed first.
                        if (System.IO.File.Exists(saveFile.FileName))
                        {
                            System.IO.File.Delete(saveFile.FileName);
                        }

                        var changes = state.GetSyncChanges();

                        using (SpreadsheetDocument document = SpreadsheetDocument.Create(saveFile.FileName, SpreadsheetDocumentType.Workbook))
                        {
                            var workbookPart = (WorkbookPart)document.AddWorkbookPart();

                            workbookPart.Workbook = new Workbook();
                            // Declares the relationships namespace under the prefix "r", which the
                            // Id attribute of each Sheet element uses to point at its worksheet
                            // part.
                            workbookPart.Workbook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                            // Sheets starts empty, and AddSheet appends one entry per worksheet it
                            // creates.
                            workbookPart.Workbook.AppendChild(new Sheets());

                            var sharedStringPart = workbookPart.AddNewPart<SharedStringTablePart>();
                            sharedStringPart.SharedStringTable = new SharedStringTable();

                            // The order of CellFormats matters: index 0 is the default format and
                            // index 1 applies built-in number format 14, a date format. Date cells
                            // select it with StyleIndex 1.
                            Stylesheet stylesheet = new Stylesheet(
                                new Fonts(
                                    new Font(
                                        new FontSize() { Val = (DoubleValue)11 },
                                        new Color() { Theme = (UInt32Value)1U },
                                        new FontName() { Val = (StringValue)"Calibri" },
                                        new FontFamily() { Val = (Int32Value)2 },
                                        new FontScheme() { Val = FontSchemeValues.Minor })
                                ) { Count = (UInt32Value)1U },
                                new Fills(
                                    new Fill(
                                        new PatternFill() { PatternType = PatternValues.None }
                                    ),
                                     new Fill(
                                        new PatternFill() { PatternType = PatternValues.None }
                                    )
                                ) { Count = (UInt32Value)2U },
                                new Borders(
                                    new Border(
                                        new LeftBorder(),
                                        new RightBorder(),
                                        new TopBorder(),
                                        new BottomBorder(),
                                        new DiagonalBorder()
                                    )
                                ) { Count = (UInt32Value)1U },
                                new CellFormats(
                                    new CellFormat() { NumberFormatId = (UInt32Value)0U, FormatId = 0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, ApplyNumberFormat = false },
                                    new CellFormat() { NumberFormatId = (UInt32Value)14U, ApplyNumberFormat = BooleanValue.FromBoolean(true), FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U }
                                 )
                            );

                            var stylesheetPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                            stylesheetPart.Stylesheet = stylesheet;

                            // Fetches the table just assigned to sharedStringPart; every sheet
                            // writes its text into this one table.
                            var stringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;

                            // Maps each text already in the shared string table to its position.
                            // It is shared across sheets, so the same text on two sheets reuses
                            // one entry.
                            var stringDictionary = new Dictionary<string, int>();

                            var dataCompare = changes.DataCompare.GetChangeSets();

                            // Empty change sets get no sheet, so the workbook holds between zero
                            // and three sheets.
                            if (dataCompare.Added.Rows.Count > 0)
                            {
                                AddSheet(workbookPart, dataCompare.Added, stringTable, stringDictionary, "Add to Target");
                            }

                            if (dataCompare.Deleted.Rows.Count > 0)
                            {
                                AddSheet(workbookPart, dataCompare.Deleted, stringTable, stringDictionary, "Delete from Target");
                            }

                            if (dataCompare.Updated.Rows.Count > 0)
                            {
                                AddSheet(workbookPart, dataCompare.Updated, stringTable, stringDictionary, "Changed on Target");
                            }

                            // Each part is saved before Close so that the stylesheet, strings and
                            // sheet list built in memory are written into the package.
                            workbookPart.WorkbookStylesPart.Stylesheet.Save();
                            stringTable.Save();
                            workbookPart.Workbook.Save();
                            document.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                state.MainForm.Cursor = Cursors.Default;
            }

            return UIActionResult.Success;
        }

        /// <summary>
        /// Adds a worksheet called name that holds dt. Row 1 is a header of the column display
        /// names, and each data row of dt follows from row 2. Text goes into the shared string
        /// table, while numbers and dates are stored inline as numbers.
        /// </summary>
        private static void AddSheet(WorkbookPart workbookPart, DataTableStore dt, SharedStringTable stringTable, Dictionary<string, int> stringDictionary, string name)
        {
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            workbookPart.Workbook.Sheets.Append(new[]
            {
                new Sheet {
                    // Id links the Sheet entry to its worksheet part by relationship id. SheetId
                    // is one more than the number of sheets already listed, so the first sheet
                    // added gets 1 and the second gets 2.
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = (UInt32Value)(uint)workbookPart.Workbook.Sheets.Count() + 1,
                    Name = name
                }
            });
            
            var sheetData = worksheetPart.Worksheet.Elements<SheetData>().First();

            var columnReference = new Dictionary<string, string>();

            // Maps each column name to its letters by position once per sheet, e.g. the first
            // column is "A" and the 27th is "AA".
            for(int i = 0; i < dt.Columns.Count; i++)
            {
                columnReference[dt.Columns[i].ColumnName] = GetExcelColumnName(i + 1);
            }
            
            UInt32 rowIndex = 1;

            Row row1 = new Row() { RowIndex = rowIndex };

            foreach (DataTableStoreColumn column in dt.Columns)
            {
                Cell cell = new Cell()
                {
                    CellReference = columnReference[column.ColumnName] + rowIndex,
                    CellValue = new CellValue(InsertSharedStringItem(StripInvalidXmlChars(column.DisplayName.ConvertTo<string>()), stringDictionary, stringTable)),
                    DataType = new EnumValue<CellValues>(CellValues.SharedString),
                };
                row1.AppendChild(cell);
            }

            sheetData.AppendChild(row1);
            
            foreach (DataTableStoreRow dr in dt.Rows)
            {
                // The pre-increment puts the first data row at 2, directly below the header.
                var row = new Row() { RowIndex = ++rowIndex };

                foreach (DataTableStoreColumn dtc in dt.Columns)
                {
                    // The reference joins the column letters and the row number, e.g. the third
                    // column in row 5 gives "C5".
                    var cell = new Cell() { CellReference = columnReference[dtc.ColumnName] + rowIndex };
                    
                    var val = dr[dtc.ColumnName];
                    
                    // A null value gets no cell, which leaves that position blank in the sheet;
                    // the row itself is still appended.
                    if (val != null)
                    {
                        // The branch is picked by the full type name of the column, not by the
                        // runtime type of the value.
                        switch (dtc.DataType.ToString())
                        {
                            case "System.Byte":
                            case "System.Int16":
                            case "System.Int32":
                            case "System.Int64":
                            case "System.Single":
                            case "System.Double":
                            case "System.Decimal":
                                {
                                    // Numeric types are written as their string form with the
                                    // Number data type, so Excel treats them as numbers and not as
                                    // text.
                                    cell.CellValue = new CellValue(val.ConvertTo<string>());
                                    cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                                    break;
                                }
                            case "System.DateTime":
                                {
                                    // Dates are stored as an OLE Automation serial number in the
                                    // invariant culture, so the decimal separator is a dot.
                                    // StyleIndex 1 selects the date format from the stylesheet so
                                    // the number displays as a date.
                                    cell.CellValue = new CellValue(val.ConvertTo<DateTime>().ToOADate().ToString(CultureInfo.InvariantCulture));
                                    cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                                    cell.StyleIndex = 1U;
                                    break;
                                }
                            case "System.Guid":
                                {
                                    // Format "B" writes the hyphenated digits inside braces; the
                                    // result is stored as a shared string.
                                    cell.CellValue = new CellValue(InsertSharedStringItem(val.ConvertTo<Guid>().ToString("B"), stringDictionary, stringTable));
                                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                                    break;
                                }
                            default:
                                {
                                    // All other types are converted to a string, stripped of
                                    // characters the regex rejects and stored as a shared string.
                                    cell.CellValue = new CellValue(InsertSharedStringItem(StripInvalidXmlChars(val.ConvertTo<string>()), stringDictionary, stringTable));
                                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                                    break;
                                }
                        }

                        row.AppendChild(cell);
                    }
                }

                sheetData.AppendChild(row);
            }
        }

        /// <summary>
        /// Returns the zero-based index of value in the shared string table as a string, appending
        /// value only the first time it is seen. A new entry's index is dictionary.Count before the
        /// add, which matches its position in the table because both grow together. For example,
        /// "Name" gives "0", "Id" gives "1" and "Name" again gives "0". Value must be non-null,
        /// because the dictionary lookup throws on a null key.
        /// </summary>
        private static string InsertSharedStringItem(string value, Dictionary<string, int> dictionary, SharedStringTable stringTable)
        {
            if (!dictionary.ContainsKey(value))
            {
                stringTable.AppendChild(new SharedStringItem(new Text(value)));
                dictionary.Add(value, dictionary.Count);
            }

            return dictionary[value].ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a 1-based column number to column letters in bijective base 26. For 28, modulo
        /// is 27 % 26 = 1, which gives "B", and dividend becomes (28 - 1) / 26 = 1. Then modulo is
        /// 0, which gives "A", and dividend becomes 0, so the result is "AB". For 26, modulo is 25,
        /// which gives "Z", and the loop ends.
        /// </summary>
        private static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Matches any character outside tab, line feed, carriage return and the listed ranges, so
        /// that each match can be removed.
        /// </summary>
        private static readonly Regex _InvalidXmlCharsExpression = new Regex(@"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]", RegexOptions.Compiled | RegexOptions.Multiline);

        private static string StripInvalidXmlChars(string objectValue)
        {
            // A null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(objectValue)) { return objectValue; }

            return _InvalidXmlCharsExpression.Replace(objectValue, string.Empty);
        }
    }
}
