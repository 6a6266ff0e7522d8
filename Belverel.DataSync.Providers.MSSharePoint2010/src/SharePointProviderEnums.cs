namespace Belverel.DataSync.Providers.MSSharePoint2010
{
    /// <summary>
    /// Library Update Behaviour
    /// </summary>
    /// <remarks>
    /// When updating the SharePoint Library what is the provider to do.
    /// </remarks>
    public enum LibraryUpdateBehaviour
    {
        /// <summary>
        /// Update the file and metadata
        /// </summary>
        FileAndMetadata = 0,
        /// <summary>
        /// Update metadata only.
        /// </summary>
        MetadataOnly = 1
    }
}
