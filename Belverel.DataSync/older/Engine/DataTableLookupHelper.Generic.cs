/*
 * Indexes every row of a DataTableStore by one column's value, converted via typeofJoin and cast
 * to T; the index is filled once in the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Engine
{
    public class DataTableLookupHelper<T> {
        private Dictionary<T, DataTableStoreRow> index;

        public DataTableLookupHelper(DataTableStore dt, string indexColumn, Type typeofJoin) {
            index = new Dictionary<T, DataTableStoreRow>();

            foreach(DataTableStoreRow row in dt.Rows) {
                // Dictionary.Add throws an ArgumentException when two rows convert to the same
                // key, so no key is ever held twice.
                index.Add((T) DataSchemaTypeConverter.ConvertTo(row[indexColumn], typeofJoin), row);
            }
        }

        public Boolean ContainsKey(T key) {
            return index.ContainsKey(key);
        }

        public Boolean TryGetValue(T key, out DataTableStoreRow row) {
            return index.TryGetValue(key, out row);
        }

        public DataTableStoreRow this[T key] {
            get { return index[key]; }
        }
    }
}
