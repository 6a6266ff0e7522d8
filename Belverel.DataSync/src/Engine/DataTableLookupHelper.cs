/*
 * Builds an in-memory index from one column of a DataTableStore to its rows, then answers lookups
 * against it. The constructor converts each non-null column value to the join type, turns array
 * keys into strings and lowercases string keys. ContainsKey, TryGetValue and the indexer apply the
 * same array and string normalization to the probe key, so string matches are case-insensitive.
 * The helper takes ownership of the table and disposes it in Dispose.
 */
using System;
using System.Collections.Generic;


namespace Belverel.DataSync.Engine
{
    public class DataTableLookupHelper : IDisposable
    {
        /// <summary>
        /// Keys use default object equality, so a boxed int 5 and a boxed long 5 are different
        /// keys. A probe must carry the runtime type that the conversion to the join type produced,
        /// because lookups do not convert it.
        /// </summary>
        readonly Dictionary<object, DataTableStoreRow> _lookupTable;
        DataTableStore _dt;
        bool _disposed;

        public DataTableLookupHelper(DataTableStore dt, string indexColumn, Type typeofJoin)
        {
            this._dt = dt;
            this._lookupTable = new Dictionary<object, DataTableStoreRow>();

            foreach (var r in dt.Rows)
            {
                if (r[indexColumn] != null)
                {
                    // A column value that the converter turns into null is skipped, as is a null
                    // column value, so such rows can never be found.
                    object key = DataSchemaTypeConverter.ConvertTo(r[indexColumn], typeofJoin);

                    if (key != null)
                    {
                        if (key.GetType().IsArray)
                        {
                            // Array keys are stored in their string form because arrays compare by
                            // reference, and a later probe array would never match.
                            key = Belverel.DataSync.DataSchemaTypeConverter.ConvertTo<string>(key);
                        }

                        if (key is string)
                        {
                            key = ((string)key).ToLowerInvariant();
                        }

                        // For duplicate keys after normalization, the first row wins: values "ABC"
                        // and "abc" both become "abc" and map to whichever row came first, and a
                        // later probe of "Abc" finds that row.
                        if (!this.ContainsKey(key))
                        {
                            this._lookupTable.Add(key, r);
                        }
                    }
                }
            }
        }

        public bool ContainsKey(object key)
        {
            if (key == null)
            {
                return false;
            }

            if (key.GetType().IsArray)
            {
                string s = Belverel.DataSync.DataSchemaTypeConverter.ConvertTo<string>(key);
                return this._lookupTable.ContainsKey(s != null ? s.ToLowerInvariant() : key);
            }

            if (key is string)
            {
                string s = key as string;
                return this._lookupTable.ContainsKey(s != null ? s.ToLowerInvariant() : key);
            }

            return this._lookupTable.ContainsKey(key);
        }

        /// <summary>
        /// Unlike ContainsKey, this method does not screen a null key, so the null reaches the
        /// dictionary, which throws ArgumentNullException.
        /// </summary>
        public bool TryGetValue(object key, out DataTableStoreRow row)
        {
            if (key != null && key.GetType().IsArray)
            {
                string s = Belverel.DataSync.DataSchemaTypeConverter.ConvertTo<string>(key);

                if (s == null)
                {
                    return this._lookupTable.TryGetValue(key, out row);
                }

                return this._lookupTable.TryGetValue(s.ToLowerInvariant(), out row);
            }

            if (key is string)
            {
                string s = key as string;

                if (s == null)
                {
                    return this._lookupTable.TryGetValue(key, out row);
                }

                return this._lookupTable.TryGetValue(s.ToLowerInvariant(), out row);
            }

            return this._lookupTable.TryGetValue(key, out row);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the normalized key is absent; use TryGetValue when a
        /// miss is expected.
        /// </summary>
        public DataTableStoreRow this[object key]
        {
            get
            {
                if (key != null && key.GetType().IsArray)
                {
                    string s = Belverel.DataSync.DataSchemaTypeConverter.ConvertTo<string>(key);

                    if (s == null)
                    {
                        return this._lookupTable[key];
                    }

                    return this._lookupTable[s.ToLowerInvariant()];
                }

                if (key is string)
                {
                    string s = key as string;

                    if (s == null)
                    {
                        return this._lookupTable[key];
                    }

                    return this._lookupTable[s.ToLowerInvariant()];
                }

                return this._lookupTable[key];
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing the helper also disposes the table passed to the constructor, so the caller
        /// must not use that table afterwards. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    this._lookupTable.Clear();

                    _dt.Dispose();
                    _dt = null;
                }

                _disposed = true;
            }
        }
    }
}
