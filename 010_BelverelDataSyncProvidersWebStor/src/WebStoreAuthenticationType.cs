namespace Belverel.DataSync.Providers.WebStore
{
    /// <summary>
    /// The login methods the connector can use.
    /// </summary>
    public enum WebStoreAuthenticationType
    {
        Windows,
        BasicAuth,
        Oauth
    }
}
