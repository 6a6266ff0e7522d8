namespace Belverel.DataSync.Providers.MSSharePointOnline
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

    /// <summary>
    /// How should we delete records.
    /// </summary>
    public enum SharePointDeleteOperationBehaviour
    {
        /// <summary>
        /// Delete the records in SharePoint.
        /// </summary>
        Delete = 0,
        /// <summary>
        /// Recycle the item in SharePoint.
        /// </summary>
        Recycle = 1
    }

    /// <summary>
    /// Connection Mode To Use For SharePoint OAuth
    /// </summary>
    /// <remarks>
    /// You can use a Custom OAuth Client ID and Secret to connect to SharePoint or use the Belverel OAuth App, Belverel OAuth App is recommended.
    ///
    /// Using your own Custom OAuth Settings allows you to audit and control who has access to SharePoint.
    ///
    /// To Install the Belverel OAuth Application only a SharePoint Administrator can open the acceptance URL from a browser to install the App.
    ///
    /// A link is also available in the System Menu to access SharePoint.
    ///
    /// You can also use the old Client ID and Secret Credentials to connect to SharePoint, using App Permissions.
    /// </remarks>
    public enum OAuth2ConnectionModeEnum
    {
        /// <summary>
        /// Connect with our old legacy Client ID and Secret
        /// </summary>
        Acs = 0,
        /// <summary>
        /// Connect with Custom OAuth provided by the user.
        /// </summary>
        CustomOAuth = 1,
        /// <summary>
        /// Connect with Belverel Common OAuth Service.
        /// </summary>
        BelverelOAuth = 2
    }
}
