namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// AdoIncrementalModeEnum
    /// </summary>
    public enum AdoIncrementalModeEnum
    {
        /// <summary>
        /// In
        /// </summary>
        In,
        /// <summary>
        /// Or
        /// </summary>
        Or
    }
}
