/*
 * Internal view of a configured table source, read by handlers and writers: its path, per-format
 * options, SharePoint settings, schema and side, local cache file, and an access token.
 */
using Belverel.DataSync.Providers.FileTable.Handlers.Csv;
using Belverel.DataSync.Providers.FileTable.Handlers.Excel;
using Belverel.DataSync.Providers.FileTable.Handlers.Xml;
using Belverel.DataSync.Providers.FileTable.Providers.SharePoint;

namespace Belverel.DataSync.Providers.FileTable.Interfaces
{
    internal interface ITableReader
    {
        string Path { get; }
        CsvFileOptions CsvFileOptions { get; }
        XmlFileOptions XmlFileOptions { get; }
        ExcelFileOptions ExcelFileOptions { get; }
        SharePointConfiguration SharePointConfiguration { get; }
        DataSchema SchemaMap { get; }
        DataSchemaSide Side { get; }
        /// <summary>
        /// CsvFileWriter rewrites the file at this path and takes its schema from SchemaMap.
        /// </summary>
        string CacheFile { get; }
        bool FileExists { get; }
        string GetAccessToken();
    }
}
