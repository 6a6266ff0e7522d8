namespace Belverel.DataSync
{
    public static partial class ProductInfo
    {
        /// <summary>The product's display name (also the event log source of the run tool).</summary>
        public static string ProductName => "Data Synchronisation Studio";

        /// <summary>The licence key file in the common settings folder (the name the licence provider reads).</summary>
        public const string LICENSE_FILENAME = "Belverel.DataSync.Studio.lic";

        /// <summary>The per-user licence (subscription) file (the name the licence provider reads).</summary>
        public const string LICENSE_USER_FILENAME = "Belverel.DataSync.Studio.sub";
    }
}
