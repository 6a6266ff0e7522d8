/*
 * Builds an in-memory lookup from one column's values to rows of a DataTableStore. The constructor
 * converts each value to the join type, turns arrays into strings and lower-cases strings.
 * ContainsKey, TryGetValue and the indexer normalize incoming keys the same way, so the keys
 * match. Disposing the helper also disposes the store.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    ///     Join Index for a single column in a DataTableStore.
    /// </summary>
    /// <remarks>
    ///     Column types are inconsistent. Example they can be stored as
    ///     char, string, or char[], and in different cases.
    ///     When Building the join index arrays are converted to strings and strings are lower-cased.
    /// </remarks>
    public class DataTableLookupHelper : IDisposable
    {
        /// <summary>
        /// Keys are normalized column values, each mapped to the first row seen with that key.
        /// </summary>
        private readonly Dictionary<object, DataTableStoreRow> _index;
        private DataTableStore _store;

        private bool disposed;

        /// <summary>
        /// Rows whose column value is null, or converts to null, are left out of the index.
        /// </summary>
        public DataTableLookupHelper(DataTableStore dt, string indexColumn, Type typeofJoin)
        {
            _store = dt;
            _index = new Dictionary<object, DataTableStoreRow>();

            // Build an Index
            foreach (var row in dt.Rows)
            {
                var fromColumn = row[indexColumn];
                if (fromColumn != null)
                {
                    var c = DataSchemaTypeConverter.ConvertTo(fromColumn, typeofJoin);

                    if (c != null)
                    {
                        // Arrays such as char[] compare by reference, so they become strings to
                        // let equal contents match.
                        if (c.GetType().IsArray)
                        {
                            // Convert to String
                            c = DataSchemaTypeConverter.ConvertTo<string>(c);
                        }

                        if (c is string cString)
                        {
                            c = cString.ToLowerInvariant();
                        }

                        // If we don't already contain this key add it to the index.
                        if (ContainsKey(c) == false)
                        {
                            // For example, "ABC" and then "abc" both give the key "abc", so the
                            // second row is skipped and Add never throws on duplicates.
                            _index.Add(c, row);
                        }
                    }
                }
            }
        }

        public bool ContainsKey(object key)
        {
            // Null keys are never stored, so they report absent instead of throwing.
            if (key == null) return false;

            if (key.GetType().IsArray)
            {
                var keyStr = DataSchemaTypeConverter.ConvertTo<string>(key);
                // An array that converts to null is looked up as the raw array, which matches only
                // the same instance.
                return _index.ContainsKey(keyStr != null ? keyStr.ToLowerInvariant() : key);
            }

            return _index.ContainsKey(key is string s ? s.ToLowerInvariant() : key);
        }

        /// <summary>
        /// Keys are not converted to the join type, so callers pass already converted values; a
        /// null key makes the dictionary throw.
        /// </summary>
        public bool TryGetValue(object key, out DataTableStoreRow row)
        {
            if (key != null && key.GetType().IsArray)
            {
                var keyStr = DataSchemaTypeConverter.ConvertTo<string>(key);
                return keyStr != null
                    ? _index.TryGetValue(keyStr.ToLowerInvariant(), out row)
                    : _index.TryGetValue(key, out row);
            }

            return key is string s ? _index.TryGetValue(s.ToLowerInvariant(), out row) : _index.TryGetValue(key, out row);
        }

        /// <summary>
        /// Throws KeyNotFoundException when no row has the normalized key.
        /// </summary>
        public DataTableStoreRow this[object key]
        {
            get
            {
                if (key != null && key.GetType().IsArray)
                {
                    var keyStr = DataSchemaTypeConverter.ConvertTo<string>(key);
                    return keyStr != null
                        ? _index[keyStr.ToLowerInvariant()]
                        : _index[key];
                }

                return key is string s
                    ? _index[s.ToLowerInvariant()]
                    : _index[key];
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the store is disposed only once.
            if (disposed) return;
            if (disposing)
            {
                _index.Clear();
                _store.Dispose();
                _store = null;
            }

            disposed = true;
        }

        #endregion IDisposable
    }
}
