/*
 * Internal contract for a file format handler that fills a given DataTableStore, either directly
 * or from the cache file, reports the schema and supplies a writer.
 */
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Interfaces
{
    internal interface ITableHandler
    {
        DataTableStore GetDataTable(ITableReader reader, DataTableStore dt);
        DataTableStore GetDataTableFromCacheFile(ITableReader reader, DataTableStore dt);
        DataSchema GetDataSchema(ITableReader reader);
        IDataSourceWriter GetWriter(ITableReader reader);
    }
}
