/*
 * Lists operation modes; Default is first, so it is zero.
 */
namespace Belverel.DataSync.Providers.Json
{
    internal enum JsonOperationMode
    {
        Default,
        AllKeys,
        AllColumns,
        AllIdentifiers,
        DirtyColumns,
        Comparison
    }
}
