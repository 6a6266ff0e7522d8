namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// The batch writer for servers up to 8.2.2 (before the 365 messages). It writes the records
    /// one request at a time, as MSCrmDataSourceWriter does.
    /// </summary>
    public class MSCrmDataSourceWriterThreaded : MSCrmDataSourceWriter
    {
    }
}
