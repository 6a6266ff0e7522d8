/*
 * Reads delimited text tables for the sync provider. Each public entry first asks the injected
 * ITableFileProvider to fetch the file for the given ITableReader, then reads the local cache with
 * a CsvReader set up from reader.CsvFileOptions (encoding, separator and quoting). GetDataSchema
 * turns the first line into string columns. GetDataTableFromCacheFile finds where each mapped
 * schema column sits in a line, converts its field to the mapped type and adds rows one at a time
 * until the file ends or the table asks to abort. GetWriter passes this handler to a
 * CsvFileWriter.
 */
using System;
using System.Globalization;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv
{
    class CsvFileHandler : ITableHandler
    {
        /// <summary>
        /// Fetches the source into a local cache; GetDataSchema and GetDataTable call GetFile on it
        /// before any CsvReader is opened.
        /// </summary>
        readonly ITableFileProvider _dataSourceHandler;

        public CsvFileHandler(ITableFileProvider handler)
        {
            _dataSourceHandler = handler;
        }

        public DataSchema GetDataSchema(ITableReader reader)
        {
            // Fetching first means FileExists and the cache path below refer to the current
            // source; the schema is then read from the provider's CacheFile.
            _dataSourceHandler.GetFile(reader);

            var schema = new DataSchema();

            // With no file, an empty schema is returned rather than an error.
            if (reader.FileExists)
            {
                using (var r = new CsvReader(_dataSourceHandler.CacheFile, CsvFileOptions.GetTextEncoding(reader.CsvFileOptions.TextEncoding), null))
                {
                    r.Seperator = CsvFileOptions.GetSeperator(reader.CsvFileOptions.CsvSeperator);
                    r.EnableQuotedStrings = reader.CsvFileOptions.EnableQuotedStrings;

                    // Only the first line is read, whatever HeaderRowContainsColumnNames says;
                    // each field, in order, becomes a column of type string built with the same
                    // fixed arguments, so "Id;Name" with a semicolon separator gives the columns
                    // Id and Name.
                    foreach (var part in r.GetCSVLine())
                    {
                        schema.Map.Add(new DataSchemaItem(part, typeof(string), false, false, true, 255));
                    }
                }
            }

            return schema;
        }

        public DataTableStore GetDataTable(ITableReader reader, DataTableStore dt)
        {
            _dataSourceHandler.GetFile(reader);

            // Fills dt in place and returns the same instance.
            GetDataTableFromCacheFile(reader, dt);

            return dt;
        }

        /// <summary>
        /// Reads only the cache file already in place, without fetching, and adds its rows to dt.
        /// </summary>
        public DataTableStore GetDataTableFromCacheFile(ITableReader reader, DataTableStore dt)
        {
            // Set before the early return so that even an empty table treats empty strings and
            // nulls as equal.
            dt.EmptyStringAndNullAreEqual = true;

            if (!reader.FileExists)
            {
                return dt;
            }

            using (var r = new CsvReader(reader.CacheFile, CsvFileOptions.GetTextEncoding(reader.CsvFileOptions.TextEncoding), null))
            {
                r.Seperator = CsvFileOptions.GetSeperator(reader.CsvFileOptions.CsvSeperator);
                r.EnableQuotedStrings = reader.CsvFileOptions.EnableQuotedStrings;

                var columnIndex = 0;
                // Holds, for each schema column, the position of its field within every CSV line.
                var columnOrdinals = new int[reader.SchemaMap.Map.Count];

                var mappedSchema = new DataSchemaMapping(reader.SchemaMap, reader.Side);
                var columnInfo = reader.SchemaMap.ToColumnMappingInfo(mappedSchema);

                // With a header, columns are matched by name ignoring case, so file column order
                // doesn't matter: header "name,ID" with mapped source columns Id, Name gives
                // ordinals [1, 0]. A mapped name missing from the header makes IndexOf throw
                // before any data row is read.
                if (reader.CsvFileOptions.HeaderRowContainsColumnNames)
                {
                    var columnNames = r.GetCSVLine();

                    for (columnIndex = 0; columnIndex < columnInfo.Count; columnIndex++)
                    {
                        columnOrdinals[columnIndex] = IndexOf(columnNames, columnInfo[columnIndex].SourceColumnName);
                    }
                }
                else
                {
                    // Without a header, the i-th mapped column takes the i-th field of each line.
                    for (columnIndex = 0; columnIndex < columnInfo.Count; columnIndex++)
                    {
                        columnOrdinals[columnIndex] = columnIndex;
                    }
                }

                string[] values = null;
                // Counts data lines only, since any header line was consumed above; the count
                // appears in conversion error messages.
                int rowNumber = 0;

                while ((values = r.GetCSVLine()) != null)
                {
                    rowNumber++;

                    try
                    {                    
                        var newRow = dt.NewRow();

                        for (columnIndex = 0; columnIndex < columnOrdinals.Length; columnIndex++)
                        {
                            // An ordinal of -1, or one past the end of a short line, leaves that
                            // cell unset rather than failing.
                            if (columnOrdinals[columnIndex] != -1 && values.Length > columnOrdinals[columnIndex])
                            {
                                if (columnInfo[columnIndex].DataType == typeof(DateTime)) //Custom DateTime Handler
                                {
                                    // Empty dates become null; otherwise the configured
                                    // DateTimeFormat is tried with invariant culture and
                                    // surrounding whitespace allowed, and only on a miss does the
                                    // general converter get the value, which may still throw.
                                    if (string.IsNullOrEmpty(values[columnOrdinals[columnIndex]]))
                                    {
                                        newRow[columnIndex] = null;
                                    }
                                    else if (DateTime.TryParseExact(values[columnOrdinals[columnIndex]], reader.CsvFileOptions.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dtValue))  //Parse date with DateTimeFormat
                                    {
                                        newRow[columnIndex] = dtValue;
                                    }
                                    else //Try the default converter
                                    {
                                        newRow[columnIndex] = DataSchemaTypeConverter.ConvertTo(values[columnOrdinals[columnIndex]], columnInfo[columnIndex].DataType);
                                    }
                                }
                                else
                                {
                                    newRow[columnIndex] = DataSchemaTypeConverter.ConvertTo(values[columnOrdinals[columnIndex]], columnInfo[columnIndex].DataType);
                                }
                            }
                        }

                        // An ABORT result from Rows.Add stops reading and returns the rows added
                        // so far.
                        if (dt.Rows.Add(newRow) == DataTableStore.ABORT)
                        {
                            return dt;
                        }
                    }
                    catch (FormatException fEx)
                    {
                        // When columnIndex has reached the column count, the column loop had
                        // finished and no single value can be blamed, so the exception is rethrown
                        // unchanged; otherwise it is wrapped with the raw value, data line number,
                        // source column and target type.
                        if (columnIndex >= columnOrdinals.Length) //Don't know what raised it.
                        {
                            throw;
                        }
                        
                        throw new ArgumentException($"Input string was not in a correct format. Couldn't convert <{values[columnOrdinals[columnIndex]]}> line: {rowNumber} in <{columnInfo[columnIndex].SourceColumnName}> Column.  Expected type is {columnInfo[columnIndex].DataType}.", fEx);
                    }
                    catch (OverflowException oEx)
                    {
                        // Same handling for values outside the range of the target type.
                        if (columnIndex >= columnOrdinals.Length) //Don't know what raised it.
                        {
                            throw;
                        }

                        throw new ArgumentException($"Input string was not in a correct format. Couldn't convert <{values[columnOrdinals[columnIndex]]}> line: {rowNumber} in <{columnInfo[columnIndex].SourceColumnName}> Column.  Expected type is {columnInfo[columnIndex].DataType}.", oEx);
                    }
                }
            }
            return dt;
        }

        public IDataSourceWriter GetWriter(ITableReader reader)
        {
            // The writer receives this handler along with the reader.
            return new CsvFileWriter(reader, this);
        }
        
        /// <summary>
        /// Case-insensitive search over the header fields; the first match wins, so a duplicated
        /// header name resolves to the leftmost field, and a missing name throws instead of
        /// returning -1.
        /// </summary>
        int IndexOf(string[] parts, string name)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            throw new ApplicationException("Column Not Found '" + name + "'");
        }
    }
}
