/*
 * Internal contract for a table file source: it exposes a local cache file, fetches and uploads
 * the file for a reader, and supplies a writer.
 */
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Interfaces
{
    internal interface ITableFileProvider
    {
        string CacheFile { get; }
        bool FileExists { get; }
        void GetFile(ITableReader reader);
        void UploadFile( ITableReader reader );
        IDataSourceWriter GetWriter(ITableReader reader, ITableHandler handler);
    }
}
