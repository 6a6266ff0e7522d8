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
        Or,
        /// <summary>
        /// The name the reader uses for In: one "key IN (...)" clause per key batch
        /// </summary>
        SqlInClause = In
    }
}
