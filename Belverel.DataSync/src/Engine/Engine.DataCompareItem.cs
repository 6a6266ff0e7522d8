/*
 * Describes one compared row by its source row number and, when matched, a destination row number,
 * and fetches everything else through delegates held in an Accessor. The row lists, the key and
 * the typed identifiers are computed from those delegates on each access, and identifiers are
 * converted with DataSchemaTypeConverter. Sync starts true for every item.
 */
using System;

namespace Belverel.DataSync.Engine
{
    public class DataCompareItem
    {
        private readonly int _index;
        private readonly int _targetIndex;

        private Accessor _accessor;
        private bool _sync;

        internal DataCompareItem(int row, Accessor accessor)
        {
            Sync = true;
            _index = row;
            // -1 marks no destination row, and this -1 is what the target delegates receive for
            // this item.
            _targetIndex = -1;
            _accessor = accessor;
        }

        internal DataCompareItem(int sourceRow, int destinationRow, Accessor accessor)
        {
            Sync = true;
            _index = sourceRow;
            _targetIndex = destinationRow;
            _accessor = accessor;
        }

        public bool Sync
        {
            get { return _sync; }
            set { _sync = value; }
        }

        public DataCompareColumnItemList SourceRow
        {
            // Passes -1 as the second argument rather than _targetIndex.
            get { return _accessor.GetSourceRow(_index, -1); }
        }

        public DataCompareColumnItemList Row
        {
            // With no target-row delegate, an empty list is returned instead of invoking a null
            // delegate.
            get { return _accessor.GetTargetRow == null ? new DataCompareColumnItemList(0) : _accessor.GetTargetRow(_index, _targetIndex); }
        }

        public object Key
        {
            get { return _accessor.GetKeyFunction(_index); }
        }

        internal Func<int, int, object> GetTargetRowFn()
        {
            return _accessor.GetTargetRowDirect;
        }

        internal void SetTargetRowFn(Func<int, int, object> accessor)
        {
            // Builds a new Accessor that copies the other four delegates, so only
            // GetTargetRowDirect changes, and only for this item.
            _accessor = new Accessor() 
            {
                GetSourceRowDirect = _accessor.GetSourceRowDirect,
                GetSourceRow = _accessor.GetSourceRow,
                GetKeyFunction = _accessor.GetKeyFunction, 
                GetTargetRow = _accessor.GetTargetRow,
                GetTargetRowDirect = accessor 
            };
        }

        public DataCompareItem Copy()
        {
            // The copy shares this accessor and both indexes, so it reads the same data; Sync is
            // carried over by value.
            return new DataCompareItem(_index, _targetIndex, _accessor) {Sync = Sync};
        }

        public T GetSourceIdentifier<T>()
        {
            return GetSourceIdentifier<T>(0);
        }

        public T GetSourceIdentifier<T>(int index)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(_accessor.GetSourceRowDirect(_index, index));
        }

        public T GetTargetIdentifier<T>()
        {
            return GetTargetIdentifier<T>(0);
        }

        public T GetTargetIdentifier<T>(int index)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(_accessor.GetTargetRowDirect(_targetIndex, index));
        }
    }
}
