using System;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// One compared row, held as indexes into the source and target data plus an Accessor that
    /// reads the rows on demand.
    /// </summary>
    public class DataCompareItem
    {
        private readonly int _index;
        private readonly int _targetIndex;

        private Accessor _a;
        private bool _sync;

        internal DataCompareItem(int row, Accessor accessor)
        {
            Sync = true;
            _index = row;
            // -1 marks a row with no matching target row, as for an insert.
            _targetIndex = -1;
            _a = accessor;
        }

        internal DataCompareItem(int sourceRow, int destinationRow, Accessor accessor)
        {
            Sync = true;
            _index = sourceRow;
            _targetIndex = destinationRow;
            _a = accessor;
        }

        public bool Sync
        {
            get { return _sync; }
            set { _sync = value; }
        }

        public DataCompareColumnItemList SourceRow
        {
            get { return _a.GetSourceRow(_index, -1); }
        }

        public DataCompareColumnItemList Row
        {
            // With no target-row reader, this returns an empty list instead of throwing, so
            // callers can always enumerate Row.
            get { return _a.GetTargetRow == null ? new DataCompareColumnItemList(0) : _a.GetTargetRow(_index, _targetIndex); }
        }

        public object Key
        {
            get { return _a.GetKeyFunction(_index); }
        }

        internal Func<int, int, object> GetTargetRowFn()
        {
            return _a.GetTargetRowDirect;
        }

        /// <summary>
        /// Builds a new Accessor, which leaves any Accessor shared by copies of this item
        /// unchanged; only the direct target reader is swapped.
        /// </summary>
        internal void SetTargetRowFn(Func<int, int, object> accessor)
        {
            _a = new Accessor() 
            {
                GetSourceRowDirect = _a.GetSourceRowDirect,
                GetSourceRow = _a.GetSourceRow,
                GetKeyFunction = _a.GetKeyFunction, 
                GetTargetRow = _a.GetTargetRow,
                GetTargetRowDirect = accessor 
            };
        }

        public DataCompareItem Copy()
        {
            // The copy shares the same Accessor and indexes, so it reads the same underlying rows;
            // only Sync is carried across explicitly.
            return new DataCompareItem(_index, _targetIndex, _a) {Sync = Sync};
        }

        public T GetSourceIdentifier<T>()
        {
            return GetSourceIdentifier<T>(0);
        }

        public T GetSourceIdentifier<T>(int index)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(_a.GetSourceRowDirect(_index, index));
        }

        public T GetTargetIdentifier<T>()
        {
            return GetTargetIdentifier<T>(0);
        }

        public T GetTargetIdentifier<T>(int index)
        {
            // With _targetIndex still -1, the target reader is called with -1.
            return DataSchemaTypeConverter.ConvertTo<T>(_a.GetTargetRowDirect(_targetIndex, index));
        }
    }
}
