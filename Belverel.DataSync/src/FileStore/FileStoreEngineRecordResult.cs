/*
 * Value type that pairs a record's data values with its key values as two object arrays. Both
 * start null, and copies of the struct share the same arrays.
 */
using Belverel.DataSync;

namespace Belverel.DataSync.FileStore
{
    public struct FileStoreEngineRecordResult
    {
        object[] _values;
        object[] _keyValues;

        public object[] Data
        {
            get { return _values; }
            set { _values = value;}
        }

        public object[] KeyData
        {
            get { return _keyValues; }
            set { _keyValues = value; }
        }
    }
}
