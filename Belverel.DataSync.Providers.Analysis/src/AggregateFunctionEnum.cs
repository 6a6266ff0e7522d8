namespace Belverel.DataSync.Providers.Analysis
{
    /// <summary>
    /// Aggregate applied to a value column. ValueColumnProperty reads members back by name with a
    /// case-insensitive Enum.Parse. Renaming a member makes saved settings fail to load.
    /// </summary>
    public enum AggregateFunctionEnum
    {
        /// <summary>
        /// Count Rows
        /// </summary>
        Count,
        /// <summary>
        /// Sum the values of the column
        /// </summary>
        Sum,
        /// <summary>
        /// Return the Minimum value for the column
        /// </summary>
        Min,
        /// <summary>
        /// Return the maximum vale for the column
        /// </summary>
        Max,
        /// <summary>
        /// Return the first value for the column, ordered by the INPUT Ordering
        /// </summary>
        First,
        /// <summary>
        /// Return the last value for the column, ordered by the INPUT ordering
        /// </summary>
        Last,
        /// <summary>
        /// Return the Average (Mean)
        /// </summary>
        Average,
        /// <summary>
        /// Calculate the Mode of the values
        /// </summary>
        Mode,
        /// <summary>
        /// Calculate the Median of the values
        /// </summary>
        Median,
        /// <summary>
        /// Return the Variance of the values
        /// </summary>
        Variance,
        /// <summary>
        /// Return the Rang of the values, (Max - Min)
        /// </summary>
        Range,
        /// <summary>
        /// Return the Standard Deviation of the values
        /// </summary>
        StDev,
        /// <summary>
        /// Return an Aggregated String of the values
        /// </summary>
        StringArray,
        /// <summary>
        /// Return an Aggregated String of the values
        /// </summary>
        IntArray
    }
}
