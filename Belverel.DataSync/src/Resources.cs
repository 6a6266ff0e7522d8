namespace Belverel.DataSync
{
    /// <summary>
    /// The core's message strings.
    /// </summary>
    internal static class Resources
    {
        internal const string ConnectionRegistry_GetItem_ItemNotFound = "Connection Library item '{0}' was not found.";
        internal const string ConnectionRegistry_GetItem_NoParametersFound = "Connection Library item '{0}' has no parameters.";
        internal const string InvalidRegistryFile = "Invalid Connection Library file.";
        internal const string RegistryProviderNoItemFound = "No Connection Library item was found with the key '{0}'.";
        internal const string DataTableStoreRowCollection_BadIdentifierColumnLength = "The row does not hold the number of identifier values the DataTableStore expects; use AddWithIdentifier.";
        internal const string DataTableStoreRowCollection_ExpectedZeroIdentifiers = "The DataTableStore has no identifier columns, so no identifier values may be given.";
    }
}
