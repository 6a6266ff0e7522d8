namespace Belverel.DataSync.Providers.WebStore
{
    /// <summary>
    /// The answer of the list create and truncate calls.
    /// </summary>
    public class WebStoreDefaultListResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
