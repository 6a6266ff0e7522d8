namespace Belverel.Console.Library
{
    /// <summary>
    /// Holds the current schema version for this product
    /// </summary>
    public static class SchemaVersion
    {
        /// <summary>
        /// Current schema version
        /// </summary>
        public static string Version => "3.1";
    }
}
