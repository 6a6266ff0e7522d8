using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Belverel.DataSync.Providers.FileTable.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel
{
	/// <summary>
	/// Reads a spreadsheet workbook as a table: infers a schema from the header row and a sample
	/// below it, then loads every row under the header into a table store.
	/// </summary>
	internal class ExcelFileHandler : ITableHandler
	{
		private readonly ITableFileProvider _dataSourceHandler;

		/// <summary>
		/// This code uses the OpenXML SDK to read from the file.
		/// </summary>
		/// <param name="handler"></param>
		public ExcelFileHandler(ITableFileProvider handler)
		{
			_dataSourceHandler = handler;
		}

		public DataSchema GetDataSchema(ITableReader reader)
		{
			// The file is fetched into the cache first; when it cannot be found, FileExists is
			// false and an empty schema is returned.
			_dataSourceHandler.GetFile(reader);

			var schema = new DataSchema();

			if (reader.FileExists)
			{
				using (SpreadsheetDocument document = SpreadsheetDocument.Open(reader.CacheFile, false))
				{
					WorkbookPart workbookPart = document.WorkbookPart;

					var sheetIdMap = GetWorksheetIdNames(workbookPart);

					if (string.IsNullOrEmpty(reader.ExcelFileOptions.Worksheet))
					{
						// An empty worksheet option is filled with the first sheet in workbook
						// order, and that choice stays on the reader's options for later loads.
						reader.ExcelFileOptions.Worksheet = sheetIdMap.Keys.First();
					}

					if (!sheetIdMap.ContainsKey(reader.ExcelFileOptions.Worksheet))
						throw new ArgumentException(string.Format("The Worksheet named '{0}' does not exist in document '{1}'", reader.ExcelFileOptions.Worksheet, reader.CacheFile));

					// Sheet names map to relationship ids, and the id resolves the worksheet part
					// that holds the cell data.
					var data = ((WorksheetPart)workbookPart.GetPartById(sheetIdMap[reader.ExcelFileOptions.Worksheet])).Worksheet.Elements<SheetData>().First();

					List<string> stringTable = new List<string>();

					var sharedStringPart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

					if (sharedStringPart != null)
					{
						// Shared string cells store only an index into this list, so its order
						// must match the shared string table exactly.
						stringTable = sharedStringPart.SharedStringTable.Select(p => p.InnerText).ToList();
					}

					// Get the Style Codes for the Cell Formats
					IList<uint> styleCodes = GetStyles(workbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats);

					// Get the Date/Time Style Codes
					IList<uint> dateTimeFormats = GetDateTimeFormats(workbookPart.WorkbookStylesPart?.Stylesheet, styleCodes);

					// A Map of the columns by the Column Name -> DataSchemaItem;
					Dictionary<string, DataSchemaItem> columnsMap = new Dictionary<string, DataSchemaItem>();

					// First throws when no row has the header index, so the null check below never
					// sees a missing header row.
					var columns = data.Elements<Row>().First(r => r.RowIndex == reader.ExcelFileOptions.HeaderRowIndex);

					// The 1000-row sample is taken in document order from the rows after the
					// header, so a column whose values start beyond the sample stays inferred from
					// earlier rows only.
					var rows = data.Elements<Row>().Where(r => r.RowIndex >= reader.ExcelFileOptions.HeaderRowIndex + 1).Take(1000); // Only Sample 1000 Rows to calculate the Schema for Performance Reasons.

					// First create the schema from the Column Headers
					if (columns != null)
					{
						foreach (Cell cell in columns.Elements<Cell>())
						{
							// A blank header cell falls back to its cell reference, e.g. "C1", as
							// the column name; a repeated column letter would make Add throw.
							columnsMap.Add(GetCellColumn(cell.CellReference), new DataSchemaItem((GetCellValue(stringTable, dateTimeFormats, cell) ?? cell.CellReference).ConvertTo<string>(), typeof(string), false, false, true, -1));
						}
					}

					Dictionary<string, ExcelSchemaColumnInfo> columnInfos = new Dictionary<string, ExcelSchemaColumnInfo>(StringComparer.OrdinalIgnoreCase);

					foreach (string key in columnsMap.Keys)
					{
						columnInfos[key] = new ExcelSchemaColumnInfo();
					}

					foreach (Row row in rows)
					{
						foreach (Cell cell in row.Elements<Cell>())
						{
							var cellValue = GetCellValue(stringTable, dateTimeFormats, cell);
							var column = GetCellColumn(cell.CellReference);
							// Cells in columns with no header cell are ignored during type
							// inference.
							if (columnInfos.TryGetValue(column, out var info))
							{
								info.AddValue(cellValue, IsDateTimeStyle(dateTimeFormats, cell));
							}
						}
					}

					foreach (string key in columnsMap.Keys)
					{
						var item = columnsMap[key];

						if (columnInfos.TryGetValue(key, out var info))
						{
							item.DataType = info.GetSchemaType();
						}

						schema.Map.Add(item);
					}
				}
			}

			return schema;
		}

		public DataTableStore GetDataTable(ITableReader reader, DataTableStore dt)
		{
			_dataSourceHandler.GetFile(reader);

			return GetDataTableFromCacheFile(reader, dt);
		}

		public DataTableStore GetDataTableFromCacheFile(ITableReader reader, DataTableStore dt)
		{
			// Add the Row Identifier Column
			dt.AddIdentifierColumn(typeof(int));

			DataSchemaMapping columns = new DataSchemaMapping(reader.SchemaMap, reader.Side);  // Generate the Columns from the Map

			reader.SchemaMap.ToColumnMappingInfo(columns);

			if (reader.FileExists)
			{
				using (SpreadsheetDocument document = SpreadsheetDocument.Open(reader.CacheFile, false))
				{
					WorkbookPart workbookPart = document.WorkbookPart;

					var sheetIdMap = GetWorksheetIdNames(workbookPart);

					if (!sheetIdMap.ContainsKey(reader.ExcelFileOptions.Worksheet))
						throw new ArgumentException(string.Format("The Worksheet named '{0}' does not exist in document '{1}'", reader.ExcelFileOptions.Worksheet, reader.CacheFile));

					var data = ((WorksheetPart)workbookPart.GetPartById(sheetIdMap[reader.ExcelFileOptions.Worksheet])).Worksheet.Elements<SheetData>().First();

					List<string> stringTable = new List<string>();

					var sharedStringPart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

					if (sharedStringPart != null)
					{
						stringTable = sharedStringPart.SharedStringTable.Select(p => p.InnerText).ToList();
					}

					// Get the Style Codes for the Cell Formats
					IList<uint> styleCodes = GetStyles(workbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats);

					// Get the Date/Time Style Codes
					IList<uint> dateTimeStyles = GetDateTimeFormats(workbookPart.WorkbookStylesPart?.Stylesheet, styleCodes);

					var columnHeaders = data.Elements<Row>().First(r => r.RowIndex == reader.ExcelFileOptions.HeaderRowIndex);

					// A Map of the columns by the Column Name -> Index
					Dictionary<string, DataSchemaItem> columnsMap = GetColumnHeaderIndex(reader.SchemaMap, reader.Side, stringTable, dateTimeStyles, columnHeaders.Elements<Cell>());

					// Only rows below the header are loaded; rows above it are skipped rather than
					// read.
					foreach (Row row in data.Elements<Row>())
					{
						if (row.RowIndex > reader.ExcelFileOptions.HeaderRowIndex)
						{
							DataTableStoreRow newRow = dt.NewRow();
							foreach (Cell cell in row.Elements<Cell>())
							{
								string column = GetCellColumn(cell.CellReference);
								// Columns whose header is not in the schema map to null and their
								// cells are dropped.
								if (columnsMap.ContainsKey(column))
								{
									var columnDataSchema = columnsMap[column];
									if (columnDataSchema != null)
									{
										object cellValue = GetCellValue(stringTable, dateTimeStyles, cell);
										if (cellValue != null)
										{
											try
											{
												if (columnDataSchema.DataType == typeof(decimal))
												{
                                                    // Decimals are rounded to RoundingDecimalPlaces,
                                                    // e.g. 1.123456789 becomes 1.12345679 with the
                                                    // default 8; double and float are not rounded here.
                                                    newRow[columnDataSchema.ColumnName] = Math.Round(cellValue.ConvertTo<decimal>(CultureInfo.InvariantCulture), reader.ExcelFileOptions.RoundingDecimalPlaces);
                                                }
                                                else if (columnDataSchema.DataType == typeof(double))
												{
                                                    newRow[columnDataSchema.ColumnName] = cellValue.ConvertTo<double>(CultureInfo.InvariantCulture);
                                                }
                                                else if (columnDataSchema.DataType == typeof(float))
												{
                                                    newRow[columnDataSchema.ColumnName] = cellValue.ConvertTo<float>(CultureInfo.InvariantCulture);
                                                }
                                                else
												{
                                                    newRow[columnDataSchema.ColumnName] = cellValue.ConvertTo(columnDataSchema.DataType, CultureInfo.InvariantCulture);
                                                }
                                            }
                                            catch (FormatException ex)
                                            {
                                                // The rethrow adds the cell reference and expected
                                                // type so the failing cell can be found.
                                                throw new FormatException(string.Format("Input string was not in a correct format. Couldn't convert '{0}' in {1}. Expected type is {2}.", cellValue, cell.CellReference, columnDataSchema.DataType), ex);
                                            }
										}
									}
								}

							}

							// Rows where every value is null are skipped, and the worksheet row
							// number becomes the identifier, so identifiers follow sheet rows even
							// with gaps; an ABORT result stops the load.
							if (!AreAllNull(newRow.ItemArray) && dt.Rows.AddWithIdentifier(newRow, (int)row.RowIndex.Value) == DataTableStore.ABORT) // Add the Row using the Excel RowIndex as a Unique ID - if abort then stop!
								break;
						}
					}
				}
			}

			return dt;
		}

		public IDataSourceWriter GetWriter(ITableReader reader)
		{
			return new ExcelFileWriter(reader);
		}

		internal static DataSchemaItem GetDataSchemaItem(DataSchema schema, DataSchemaSide side, string name)
		{
			// Matches on the A or B column name depending on side; returns null when no item
			// matches.
			return schema.Map.Find(delegate (DataSchemaItem dsi)
			{
				if (side == DataSchemaSide.A)
					return dsi.ColumnNameA == name;
				else
					return dsi.ColumnNameB == name;
			});
		}

		/// <summary>
		/// Get the Value, from the StringTable if approperate.
		/// This gets the raw value, and tries to convert it what the DataType of the Cell is.
		/// </summary>
		/// <param name="stringTable"></param>
		/// <param name="cell"></param>
		/// <returns></returns>
		internal static object GetCellValue(IList<string> stringTable, IList<uint> dateTimeStyles, Cell cell)
		{
			// The cell is used directly below, so a null cell throws despite the null-conditional
			// read here.
			string str = cell?.CellValue?.Text;

			if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
				str = cell.InlineString?.InnerText;

			if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && stringTable != null)
			{
				// Shared string cells hold an integer index; a non-numeric or out-of-range index
				// throws.
				str = stringTable[int.Parse(str)];
			}

			if (string.IsNullOrWhiteSpace(str))
				return null;

			if (IsDateTimeStyle(dateTimeStyles, cell) && double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
			{
				// Serial values under 1 carry no date part, so they are returned as a time of day;
				// e.g. 0.5 gives 12:00:00.
				if (result < 1)
				{
					return DateTime.FromOADate(result).TimeOfDay;
				}

				return DateTime.FromOADate(result);
			}

			return str;
		}


		/// <summary>
		/// Given a cell name, parses the specified cell to get the column name.
		/// </summary>
		/// <param name="cellName">Address name of the cell (for example, A1)</param>
		/// <returns>Column Name (for example, A)</returns>
		internal static string GetCellColumn(string cellName)
		{
			// Returns the letters before the first digit, e.g. "AB12" gives "AB"; a reference with
			// no digits is returned whole.
			for (int i = 0; i < cellName.Length; i++)
			{
				if (char.IsNumber(cellName[i]))
				{
					return cellName.Substring(0, i);
				}
			}

			return cellName;
		}

		internal static uint GetRowIndex(string cellName)
		{
			for (int i = 0; i < cellName.Length; i++)
			{
				if (char.IsNumber(cellName[i]))
				{
					// Returns the digits from the first digit onward, e.g. "AB12" gives 12; a
					// reference with no digits is parsed whole and throws when it has letters.
					return uint.Parse(cellName.Substring(i));
				}
			}

			return uint.Parse(cellName);
		}

		/// <summary>
		/// The result is indexed by cell format position, which is what a cell's StyleIndex refers
		/// to; entries without a number format count as format 0.
		/// </summary>
		internal static IList<uint> GetStyles(CellFormats cellFormats)
		{
			var result = new List<uint>();

			if (cellFormats == null)
				return result;

			foreach (OpenXmlElement cellFormat in cellFormats)
			{
				CellFormat format = cellFormat as CellFormat;
				if (format != null && format.NumberFormatId != null)
				{
					result.Add(format.NumberFormatId.Value);
				}
				else
					result.Add(0);
			}

			return result;
		}

		/// <summary>
		/// Identifies the DateTime formats that are used from the stylesheet.
		/// </summary>
		/// <param name="stylesheet"></param>
		/// <param name="styleCodes"></param>
		/// <returns></returns>
		internal static IList<uint> GetDateTimeFormats(Stylesheet stylesheet, IList<uint> styleCodes)
		{						
			// Built-in number format ids 14 to 22 are date and time formats.
			var dateTimeNumFmts = new List<uint>(new uint[] { 14, 15, 16, 17, 18, 19, 20, 21, 22 });

			// Find any additional Date Time Styles included from the Stylesheet																 
			if (stylesheet?.NumberingFormats != null)
			{				
				foreach (NumberingFormat node in stylesheet.NumberingFormats)
				{
					// Find any fields that contain date or time characters
					if (!string.IsNullOrEmpty(node?.FormatCode?.Value))
					{						
						if (node != null && node.NumberFormatId is { HasValue: true })
						{
							// A custom format counts as date or time if its code contains any of
							// d, m, y, h or s, so any other format whose code holds one of these
							// letters is treated as a date as well.
							string code = Regex.Replace(node.FormatCode.Value, "\"[^\"]*\"|\\[(?![hms]+\\])[^\\]]*\\]", string.Empty);
							bool isDateTimeFormat =
								code.Contains('d') ||
								code.Contains('m') ||
								code.Contains('y') ||
								code.Contains('h') ||
								code.Contains('m') ||
								code.Contains('s');							

							if (isDateTimeFormat)
							{
								dateTimeNumFmts.Add((uint)node.NumberFormatId.Value);
							}
						}
					}
				}
			}

			// Check the styles marked as DateTime against the style code list
			var result = new List<uint>();
			// The returned values are style indexes, not number format ids, so they can be
			// compared directly with a cell's StyleIndex.
			for (int i = 0; i < styleCodes.Count; i++)
			{
				if (dateTimeNumFmts.Contains(styleCodes[i]))
				{
					result.Add((uint)i);
				}
			}

			return result;
		}


		/// <summary>
		/// Returns the number format id for the given style
		/// </summary>
		/// <param name="style"></param>
		/// <returns></returns>
		internal static uint GetDateTimeStyleCode(string style)
		{
			foreach (uint key in _styleCodes.Keys)
			{
				if (_styleCodes[key].Equals(style))
					return key;
			}

			return 22; // "M/d/yyyy H:mm"
		}

		/// <summary>
		/// This gets the Columns from the header in one go.
		/// It also takes the opportunity to convert the Cell Header values to a Schema, and then uses this to cast to the correct type in the DataTable.
		/// </summary>
		/// <param name="schema"></param>
		/// <param name="stringTable"></param>
		/// <param name="cells"></param>
		/// <returns></returns>
		internal static Dictionary<string, DataSchemaItem> GetColumnHeaderIndex(DataSchema schema, DataSchemaSide side, IList<string> stringTable, IList<uint> dateTimeStyles, IEnumerable<Cell> cells)
		{
			// Column letters are compared without case, so "a" and "A" address the same column.
			var result = new Dictionary<string, DataSchemaItem>(StringComparer.OrdinalIgnoreCase);

			foreach (Cell cell in cells)
			{
				result[GetCellColumn(cell.CellReference)] = GetDataSchemaItem(schema, side, (GetCellValue(stringTable, dateTimeStyles, cell) ?? cell.CellReference).ConvertTo<string>());
			}

			return result;
		}

		public static IEnumerable<string> GetWorksheets(string fileName)
		{
			// The query runs before the document is disposed only if the caller enumerates it
			// first; it is built inside the using block but returned lazily.
			using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
			{
				return document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().Where(sheet => sheet.Name.HasValue).Select(sheet => sheet.Name.Value);
			}
		}

		public static Dictionary<string, string> GetWorksheetIdNames(WorkbookPart workbookPart)
		{
			var result = new Dictionary<string, string>();
			foreach (Sheet sheet in workbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>())
			{
				// A later sheet with the same name replaces the earlier entry.
				result[sheet.Name] = sheet.Id;
			}

			return result;
		}

		private static bool AreAllNull(object[] array)
		{
			return array.All(item => item == null);
		}

		private static bool IsDateTimeStyle(IList<uint> dateTimeFormats, Cell cell)
		{
			if (cell.StyleIndex != null && cell.StyleIndex.HasValue)
			{
				uint styleIndex = cell.StyleIndex.Value;
				return dateTimeFormats.Contains(styleIndex);
			}

			return false;
		}

		// Number Code to Style mapping, built-in styles
		private static Dictionary<uint, string> _styleCodes = new Dictionary<uint, string>()
		{
			{ 0, string.Empty },
			{ 1, "0" }, // 0
			{ 2, "0.00" }, // 0.00
			{ 3, "#,##0" },	// #,##0
			{ 4, "#,##0.00" }, // #,##0.00
			{ 7, "$#,##0.00_);($#,##0.00)" }, // $#,##0.00_);($#,##0.00)
			{ 9, "0%" }, // 0%
			{ 10, "0.00%" }, // 0.00%
			{ 11, "0.00E+00" }, // 0.00E+00			
			{ 12, "# ?/?" }, // # ?/?
			{ 13, "# ??/??" }, // # ??/??	
			// DateTime System
			{ 14, "M/d/yyyy" }, // M/d/yyyy
			{ 15, "d-MMM-yy" }, // d-MMM-yy
			{ 16, "d-MMM" }, // d-MMM
			{ 17, "MMM-yy" }, // MMM-yy
			{ 18, "h:mm tt" }, // h:mm tt
			{ 19, "h:mm:ss tt" }, // h:mm:ss tt
			{ 20, "H:mm" }, // H:mm
			{ 21, "H:mm:ss" }, // H:mm:ss
			{ 22, "M/d/yyyy H:mm" }, // M/d/yyyy H:mm			
			// Continue
			{ 37, "#,##0 ;(#,##0)" }, // #,##0 ;(#,##0)
			{ 38, "#,##0 ;[Red](#,##0)" }, // #,##0 ;[Red](#,##0)
			{ 39, "#,##0.00;(#,##0.00)" }, // #,##0.00;(#,##0.00)
			{ 40, "#,##0.00;[Red](#,##0.00)" }, // #,##0.00;[Red](#,##0.00)
			{ 45, "mm:ss" }, // mm:ss
			{ 46, "[h]:mm:ss" }, // [h]:mm:ss
			{ 47, "mmss.0" }, // mmss.0
			{ 48, "##0.0E+0" }, // ##0.0E+0
			{ 49, "@" },// @
		};
	}
}
