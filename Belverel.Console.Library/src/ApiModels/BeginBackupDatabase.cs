/*
 * Request and response messages for a database backup; the request names a file and a timeout, and
 * the response returns a file size.
 */
using Belverel.DataSync.Serializers;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("BeginBackupDatabaseRequest", "")]
    public class BeginBackupDatabaseRequest
    {
        public string FileName { get; set; }

        public int Timeout { get; set; }
    }

    [SupportsXsDynamicSerializer("BeginBackupDatabaseResponse", "")]
    public class BeginBackupDatabaseResponse
    {
        public long FileSize { get; set; }
    }
}
