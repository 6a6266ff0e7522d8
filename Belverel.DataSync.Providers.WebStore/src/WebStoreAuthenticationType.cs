namespace Belverel.DataSync.Providers.WebStore
{
    /// <summary>
    /// The login methods the connector can use.
    /// </summary>
    public enum WebStoreAuthenticationType
    {
        Windows,
        BasicAuth,
        Oauth,
        // The reader names the Windows (default credentials) mode Default.
        Default = Windows
    }
}
