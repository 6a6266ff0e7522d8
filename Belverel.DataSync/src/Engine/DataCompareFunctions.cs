/*
 * Groups the delegates a data comparison works with: a column comparer and an optional secondary
 * comparer, both taking two ints and returning a DataCompareColumnItemList, a key lookup by one
 * int, and source and target value lookups by two ints. The constructors assign through the
 * properties, not the backing fields.
 */
using System;

namespace Belverel.DataSync.Engine
{
    internal sealed partial class DataCompareFunctions
    {
        private Func<int, int, DataCompareColumnItemList> _columnCompare;

        private Func<int, int, DataCompareColumnItemList> _secondaryColumnCompare;

        private Func<int, object> _keyValue;

        private Func<int, int, object> _sourceValue;

        private Func<int, int, object> _targetValue;

        /// <summary>
        /// Leaves every delegate null until the properties are set.
        /// </summary>
        internal DataCompareFunctions()
        {
        }

        /// <summary>
        /// Leaves SecondaryColumnCompare null.
        /// </summary>
        internal DataCompareFunctions(Func<int, int, DataCompareColumnItemList> columnCompare, Func<int, object> keyValue, Func<int, int, object> sourceValue, Func<int, int, object> targetValue)
        {
            ColumnCompare = columnCompare;
            KeyValue = keyValue;
            SourceValue = sourceValue;
            TargetValue = targetValue;
        }

        /// <summary>
        /// The only constructor that sets the secondary column comparer.
        /// </summary>
        internal DataCompareFunctions(Func<int, int, DataCompareColumnItemList> columnCompare, Func<int, int, DataCompareColumnItemList> secondaryColumnCompare, Func<int, object> keyValue, Func<int, int, object> sourceValue, Func<int, int, object> targetValue)
        {
            ColumnCompare = columnCompare;
            KeyValue = keyValue;
            SecondaryColumnCompare = secondaryColumnCompare;
            SourceValue = sourceValue;
            TargetValue = targetValue;
        }
    }
}
