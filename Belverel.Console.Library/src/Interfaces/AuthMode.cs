namespace Belverel.Console.Library.Interfaces
{
    /// <summary>
    /// Lists the authentication modes a configuration can select.
    /// </summary>
    public enum AuthMode
    {
        Forms,
        WindowsForms,
        AzureAD,
        Windows,
        Local,
        HMAC,
        Internal,
        WindowsIntegrated,
    }
}
