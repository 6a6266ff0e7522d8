/*
 * Base class for automation scripts that run around a compare and sync between data source A and
 * data source B. It holds both readers, the project settings and two lookup caches. SetDataSourceA
 * and SetDataSourceB also build SourceMapping and TargetMapping from SchemaMap, so SchemaMap has
 * to be assigned before the readers for those mappings to exist. The virtual hooks do nothing
 * here, and subclasses override the ones they need. LOOKUPA and LOOKUPB load a whole lookup table
 * once per column, source and key-column set, then answer later calls from memory. The INCREMENTAL
 * variants instead fetch one value per distinct set of key values and keep each result. Neither
 * cache is ever cleared by this class, so cached values last as long as the object.
 */
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Belverel.DataSync
{
    public class ProjectAutomationBase
    {
        /// <summary>
        /// Internal so that ProjectAutomation&lt;A,B&gt; can cast it. It is set through
        /// SetDataSourceA and read by GetDataSchema and the A lookups.
        /// </summary>
        internal IDataSourceReader _dataSourceA;

        internal IDataSourceReader _dataSourceB;

        private ITraceWriter _trace;

        /// <summary>
        /// Maps a cache key of the form "A:" or "B:", then the column, "|", the source name, its
        /// Config values and the bracketed key-column names, to a table. That table maps a row key
        /// built by BuildKey to the looked-up value. Key values are not part of the outer key, so
        /// one loaded table answers every value combination.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _lookupCache =
            new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Keyed by side, column, source and every key name with its value, so each distinct
        /// condition set gets its own entry. A null result is stored too, so that condition set is
        /// never queried again.
        /// </summary>
        private readonly Dictionary<string, object> _lookupCacheIncremental = new Dictionary<string, object>();

        /// <summary>
        /// Must be non-null before GetPropertyValue or GetPropertyValueOrValueStoreValue is called,
        /// because both call ContainsKey on it directly.
        /// </summary>
        private Dictionary<string, string> _properties;

        private bool _isInteractive;

        private string _projectName;

        private DataSchema _schemaMap;

        private IValueStoreService _valueStoreService;

        private DataSchemaMapping _sourceMapping;

        private DataSchemaMapping _targetMapping;

        private bool _autoSchemaMap;

        private ProjectAutomationBase.SyncModeEnum _syncMode;

        public ITraceWriter Trace
        {
            get
            {
                return this._trace;
            }
            set
            {
                this._trace = value;
            }
        }

        public Dictionary<string, string> Properties
        {
            get
            {
                return this._properties;
            }
            set
            {
                this._properties = value;
            }
        }

        public bool IsInteractive
        {
            get
            {
                return this._isInteractive;
            }
            set
            {
                this._isInteractive = value;
            }
        }

        public string ProjectName
        {
            get
            {
                return this._projectName;
            }
            set
            {
                this._projectName = value;
            }
        }

        public DataSchema SchemaMap
        {
            get
            {
                return this._schemaMap;
            }
            set
            {
                this._schemaMap = value;
            }
        }

        public IValueStoreService ValueStoreService
        {
            get
            {
                return this._valueStoreService;
            }
            set
            {
                this._valueStoreService = value;
            }
        }

        /// <summary>
        /// Set only as a side effect of SetDataSourceA when both SchemaMap and the reader are
        /// non-null. Otherwise it keeps whatever value it had before.
        /// </summary>
        public DataSchemaMapping SourceMapping
        {
            get
            {
                return this._sourceMapping;
            }
        }

        private void _setSourceMapping(DataSchemaMapping map)
        {
            this._sourceMapping = map;
        }

        public DataSchemaMapping TargetMapping
        {
            get
            {
                return this._targetMapping;
            }
        }

        private void _setTargetMapping(DataSchemaMapping map)
        {
            this._targetMapping = map;
        }

        public bool AutoSchemaMap
        {
            get
            {
                return this._autoSchemaMap;
            }
            set
            {
                this._autoSchemaMap = value;
            }
        }

        public ProjectAutomationBase.SyncModeEnum SyncMode
        {
            get
            {
                return this._syncMode;
            }
            set
            {
                this._syncMode = value;
            }
        }

        public ProjectAutomationBase()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void BeforeCompare(ProjectAutomationLoadResult loadResult)
        {
        }

        public virtual void AfterCompare(ProjectAutomationCompareResult compareResult)
        {
        }

        public virtual void BeforeSynchronisation(ProjectAutomationCompareResult compareResult)
        {
        }

        public virtual void End(ProjectAutomationResult result)
        {
        }

        public virtual void Error(ProjectAutomationException e)
        {
        }

        /// <summary>
        /// Returns the argument unchanged unless AutoSchemaMap is set. When it is set, the argument
        /// is ignored and a map is built from the default maps of both readers, so both readers
        /// must already be assigned.
        /// </summary>
        public virtual DataSchema GetDataSchema(DataSchema schema)
        {
            if (!this.AutoSchemaMap)
            {
                return schema;
            }
            return this._dataSourceA.GetDefaultMap().ToAutoMap(this._dataSourceB.GetDefaultMap());
        }

        /// <summary>
        /// Stores the reader and, if SchemaMap is already set, builds SourceMapping for the
        /// reader's side. Assigning SchemaMap afterwards does not rebuild the mapping.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetDataSourceA(IDataSourceReader reader)
        {
            this._dataSourceA = reader;
            if (this.SchemaMap != null && reader != null)
            {
                this._setSourceMapping(new DataSchemaMapping(this.SchemaMap, reader.Side));
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetDataSourceB(IDataSourceReader reader)
        {
            this._dataSourceB = reader;
            if (this.SchemaMap != null && reader != null)
            {
                this._setTargetMapping(new DataSchemaMapping(this.SchemaMap, reader.Side));
            }
        }

        public virtual void BeforeAddItem(object sender, DataCompareItemInvariant item, object identity)
        {
        }

        public virtual void AfterAddItem(object sender, DataCompareItemInvariant item, object identity)
        {
        }

        public virtual void BeforeUpdateItem(object sender, DataCompareItemInvariant item, object identity)
        {
        }

        public virtual void AfterUpdateItem(object sender, DataCompareItemInvariant item, object identity)
        {
        }

        public virtual void BeforeDeleteItem(object sender, DataCompareItemInvariant item, object identity)
        {
        }

        public virtual void AfterDeleteItem(object sender, DataCompareItemInvariant item, object identity)
        {
        }

        public virtual void ErrorItem(object sender, DataCompareItemInvariant item, object identity, Exception e)
        {
        }

        /// <summary>
        /// The default is returned only when the key is absent. A present key is passed to
        /// DataSchemaTypeConverter, so Properties["BatchSize"] = "50" with
        /// GetPropertyValue&lt;int&gt;("BatchSize", 10) gives the converted 50 rather than 10.
        /// </summary>
        public T GetPropertyValue<T>(string key, T defaultValue)
        {
            if (this.Properties.ContainsKey(key))
            {
                return DataSchemaTypeConverter.ConvertTo<T>(this.Properties[key]);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the vallue of a project property or if empty try the value store.
        /// This is ment just as a convenience method to make it easier to get settings.
        /// </summary>
        public string GetPropertyValueOrValueStoreValue(string key)
        {
            // A key present in Properties wins even if its value is empty or null. The value store
            // is asked only when the key is missing altogether.
            if (this.Properties.ContainsKey(key))
                return this.Properties[key];

            // ValueStoreService must be non-null here. It is consulted only when its ServiceUrl is
            // non-empty, and otherwise the result is null.
            if (!string.IsNullOrEmpty(this.ValueStoreService.ServiceUrl))
            {
                var value = this.ValueStoreService.GetValue<string>(key);
                if (value != null)
                    return value;
            }

            return null;
        }

        /// <summary>
        /// Returns an object which has the values that Ouvvi is expecting.
        /// If any values are invalid, the defaults will be returned.  This 
        /// is a helper method used to make External Tools interaction easier.
        /// </summary>
        public ProjectAutomationOuvviProperties GetOuvviProperties()
        {
            // Builds a new parsed snapshot of the current Properties on every call. A null
            // Properties makes the constructor throw ArgumentNullException.
            return new ProjectAutomationOuvviProperties(Properties);
        }

        #region Lookup Helper Functions

        /// <summary>
        /// Treats null as equal only to null. When the runtime types differ, b is converted to a's
        /// type and the comparison recurses, so a = 5 (int) and b = "5" compare as 5 against 5 and
        /// are equal. Two strings go to the case-insensitive overload, and anything else uses
        /// Equals.
        /// </summary>
        private bool CompareValuesAreEqualWeak(object a, object b)
        {
            /*
			 * Compares 2 values, converting b to the type of a when the types differ
			 */

            if (a == null && b != null)
                return false;

            if (a != null && b == null)
                return false;

            if (a == null && b == null)
                return true;

            if (a.GetType() != b.GetType())
                return this.CompareValuesAreEqualWeak(a, DataSchemaTypeConverter.ConvertTo(b, a.GetType()));

            if (a is string && b is string)
                return this.CompareValuesAreEqualWeak(a as string, b as string);

            return a.Equals(b);
        }

        /// <summary>
        /// Null-safe ordinal comparison that ignores case, so "abc" and "ABC" are equal.
        /// </summary>
        private bool CompareValuesAreEqualWeak(string a, string b)
        {
            /*
			 * Compares 2 strings ignoring case
			 */

            if (a == null && b != null)
                return false;

            if (a != null && b == null)
                return false;

            if (a == null && b == null)
                return true;

            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds one condition for the LOOKUP methods. In LOOKUPA and LOOKUPB the key is cast to
        /// string as a column name, so a non-string key throws InvalidCastException there.
        /// </summary>
        public ProjectAutomationBase.KVAL WHEN(object key, object value)
        {
            return new ProjectAutomationBase.KVAL
            {
                Key = key,
                Value = value
            };
        }

        public object LOOKUPA(string columnName,string from, params KVAL[] keyValues)
        {
            return LOOKUPA(columnName, new LFROM() { Name = from }, keyValues);
        }

        /// <summary>
        /// Builds the cache key from the column, the source name with its Config values and the
        /// key-column names. For example, column "Name", source "Customers" with one Config value
        /// "x" and WHEN("ID", 5) give "A:Name|Customers|x[ID]". On a cache miss it loads the lookup
        /// table from reader A, indexes each row by BuildKey over the key columns and caches the
        /// result. It then looks up BuildKey of the caller's values, which for the example is "5".
        /// It throws InvalidLookupException when reader A is unset or does not implement
        /// IDataSourceLookup.
        /// </summary>
        public object LOOKUPA(string columnName, LFROM from, params KVAL[] keyValues)
        {
            string fromName = from.Name;
            foreach (var k in from.Config.Keys)
            {
                fromName = fromName + "|" + from.Config[k];
            }

            string cacheKey = "A:" + columnName + "|" + fromName;
            foreach (var kv in keyValues)
            {
                cacheKey += string.Format("[{0}]", kv.Key);
            }

            if (!_lookupCache.ContainsKey(cacheKey))
            {
                if (_dataSourceA != null)
                {
                    var schemaMappingLookup = _dataSourceA as IDataSourceLookup;

                    if (schemaMappingLookup != null)
                    {
                        var columns = new List<string>() { columnName };

                        // Requests the value column plus each key column that is not already a
                        // ColumnDisplayNameA in the reader's SchemaMap. The reader's SchemaMap
                        // must therefore be non-null.
                        columns.AddRange(keyValues.Where(x => _dataSourceA.SchemaMap.Map.FindIndex(m => m.ColumnDisplayNameA == (string)x.Key) == -1)
                            .Select(x => (string)x.Key));

                        var lookupSource = new DataLookupSource() { Name = from.Name };
                        foreach (var k in from.Config.Keys)
                        {
                            lookupSource.Config.Add(k, from.Config[k]);
                        }

                        // Case-insensitive, so a row key "ABC" matches a lookup value "abc".
                        Dictionary<string, object> lookupValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        
                        // The table is disposed once its values are copied. The cache entry is
                        // added even when the table is null or lacks the value column, so that
                        // empty result is cached and later calls return null without querying
                        // again.
                        using (var table = schemaMappingLookup.GetLookupTable(lookupSource, columns))
                        {
                            if (table != null)
                            {
                                int valueColumn = table.Columns.IndexOfDisplayName(columnName);

                                if (valueColumn != -1)
                                {
                                    foreach (DataTableStoreRow row in table.Rows)
                                    {
                                        var indexKey = ProjectAutomationBase.BuildKey(keyValues, row);

                                        // When several rows build the same key, the first row's
                                        // value is the one kept.
                                        if (!lookupValues.ContainsKey(indexKey))
                                        {
                                            lookupValues.Add(indexKey, row[valueColumn]);
                                        }
                                    }
                                }    
                            }
                          
                            _lookupCache.Add(cacheKey, lookupValues);
                        }
                    }
                    else
                    {
                        throw new InvalidLookupException($"{_dataSourceA.GetType().Name} does not support SchemaMappingLookup");
                    }

                }
                else
                {
                    throw new InvalidLookupException("You can only use LOOKUPA in an automation where the context is a SchemaMap e.g. Schema Mapping Pre/Post Sync Script");
                }
            }

            if (_lookupCache.ContainsKey(cacheKey))
            {
                var cachedValues = _lookupCache[cacheKey];

                if (cachedValues != null)
                {
                    // Caller values must format the same way as the row values did. An int 5 and a
                    // string "5" both become "5", but a DateTime is turned into its file time.
                    var key = ProjectAutomationBase.BuildKey(keyValues);

                    if(cachedValues.ContainsKey(key))
                    {
                        return cachedValues[key];
                    }
                }
            }
            
            // Returned when no row matched, which looks the same as a matched row whose value is
            // null.
            return null;
        }

        public object LOOKUPB(string columnName, string from, params KVAL[] keyValues)
        {
            return LOOKUPB(columnName, new LFROM() { Name = from }, keyValues);
        }

        /// <summary>
        /// Same flow as LOOKUPA but uses reader B and ColumnDisplayNameB. The "B:" prefix keeps B
        /// entries apart from A entries in the shared cache.
        /// </summary>
        public object LOOKUPB(string columnName, LFROM from, params KVAL[] keyValues)
        {
            string fromName = from.Name;
            foreach (var k in from.Config.Keys)
            {
                fromName = fromName + "|" + from.Config[k];
            }

            string cacheKey = "B:" + columnName + "|" + fromName;
            foreach (var kv in keyValues)
            {
                cacheKey += string.Format("[{0}]", kv.Key);
            }

            if (!_lookupCache.ContainsKey(cacheKey))
            {
                if (_dataSourceB != null)
                {
                    var schemaMappingLookup = _dataSourceB as IDataSourceLookup;

                    if (schemaMappingLookup != null)
                    {
                        var columns = new List<string>() {columnName};

                        columns.AddRange(keyValues.Where(x => _dataSourceB.SchemaMap.Map.FindIndex(m => m.ColumnDisplayNameB == (string)x.Key) == -1)
                            .Select(x => (string)x.Key));

                        var lookupSource = new DataLookupSource() { Name = from.Name };
                        foreach (var k in from.Config.Keys)
                        {
                            lookupSource.Config.Add(k, from.Config[k]);
                        }
                        Dictionary<string, object> lookupValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                        using (var table = schemaMappingLookup.GetLookupTable(lookupSource, columns))
                        {
                            if (table != null)
                            {
                                int valueColumn = table.Columns.IndexOfDisplayName(columnName);

                                if (valueColumn != -1)
                                {
                                    foreach (DataTableStoreRow row in table.Rows)
                                    {
                                        var indexKey = ProjectAutomationBase.BuildKey(keyValues, row);

                                        if (!lookupValues.ContainsKey(indexKey))
                                        {
                                            lookupValues.Add(indexKey, row[valueColumn]);
                                        }
                                    }
                                }
                            }

                            _lookupCache.Add(cacheKey, lookupValues);
                        }
                    }
                    else
                    {
                        throw new InvalidLookupException($"{_dataSourceB.GetType().Name} does not support SchemaMappingLookup");
                    }
                }
                else
                {
                    throw new InvalidLookupException("You can only use LOOKUPB in an automation where the context is a SchemaMap e.g. Schema Mapping Pre/Post Sync Script");
                }
            }

            if (_lookupCache.ContainsKey(cacheKey))
            {
                var cachedValues = _lookupCache[cacheKey];

                if (cachedValues != null)
                {
                    var key = ProjectAutomationBase.BuildKey(keyValues);

                    if (cachedValues.ContainsKey(key))
                    {
                        return cachedValues[key];
                    }
                }
            }

            return null;
        }

        public object LOOKUPAINCREMENTAL(string columnName, string from, params KVAL[] keyValues)
        {
            return LOOKUPAINCREMENTAL(columnName, new LFROM() {Name = from }, keyValues);
        }

        /// <summary>
        /// Unlike LOOKUPA, the key values themselves go into the cache key, with no separators
        /// between pairs. For example, WHEN("ID", 5) on column "Name" and source "Customers" gives
        /// "A:Name|CustomersID:5". Each uncached combination costs one GetLookupValue call on
        /// reader A. The cache is consulted only after reader A is confirmed to be set.
        /// </summary>
        public object LOOKUPAINCREMENTAL(string columnName, LFROM from, params KVAL[] keyValues)
        {
            string fromName = from.Name;
            foreach (var k in from.Config.Keys)
            {
                fromName = $"{fromName}|{from.Config[k]}";
            }

            string key = $"A:{columnName}|{fromName}";
            foreach (var kv in keyValues)
            {
                key += $"{kv.Key}:{kv.Value}";
            }

            if (_dataSourceA != null)
            {
                if(_lookupCacheIncremental.ContainsKey(key))
                {
                    return _lookupCacheIncremental[key];
                }

                var dataSourceReaderSourceA = _dataSourceA as IDataSourceLookupIncremental;

                if (dataSourceReaderSourceA != null)
                {
                    var lookupSource = new DataLookupSource() { Name = from.Name };
                    foreach (var k in from.Config.Keys)
                    {
                        lookupSource.Config.Add(k, from.Config[k]);
                    }

                    Dictionary<string, object> conditions = new Dictionary<string, object>();

                    foreach (var kv in keyValues)
                    {
                        // Keys go in by ToString(), so a later pair with the same key name
                        // replaces an earlier one.
                        conditions[kv.Key.ToString()] = kv.Value;
                    }

                    var value = dataSourceReaderSourceA.GetLookupValue(lookupSource, columnName, conditions);

                    _lookupCacheIncremental[key] = value;

                    return value;


                }

                throw new InvalidLookupException($"{_dataSourceA.GetType().Name} does not support SchemaMappingLookup");
            }

            throw new InvalidLookupException("You can only use LOOKUPAINCREMENTAL in an automation where the context is a SchemaMap e.g. Schema Mapping Pre/Post Sync Script");
        }

        public object LOOKUPBINCREMENTAL(string columnName, string from, params KVAL[] keyValues)
        {
            return LOOKUPBINCREMENTAL(columnName, new LFROM() { Name = from }, keyValues);
        }

        /// <summary>
        /// Mirror of LOOKUPAINCREMENTAL against reader B, with a "B:" prefix so its entries share
        /// _lookupCacheIncremental without meeting the A entries.
        /// </summary>
        public object LOOKUPBINCREMENTAL(string columnName, LFROM from, params KVAL[] keyValues)
        {
            string fromName = from.Name;
            foreach (var k in from.Config.Keys)
            {
                fromName = $"{fromName}|{from.Config[k]}";
            }

            string key = $"B:{columnName}|{fromName}";

            foreach (var kv in keyValues)
            {
                key += $"{kv.Key}:{kv.Value}";
            }

            if (_dataSourceB != null)
            {
                if (_lookupCacheIncremental.ContainsKey(key))
                {
                    return _lookupCacheIncremental[key];
                }

                var dataSourceReaderSourceB = _dataSourceB as IDataSourceLookupIncremental;

                if (dataSourceReaderSourceB != null)
                {
                    var lookupSource = new DataLookupSource() { Name = from.Name };
                    foreach (var k in from.Config.Keys)
                    {
                        lookupSource.Config.Add(k, from.Config[k]);
                    }

                    Dictionary<string, object> conditions = new Dictionary<string, object>();

                    foreach (var kv in keyValues)
                    {
                        conditions[kv.Key.ToString()] = kv.Value;
                    }

                    var value = dataSourceReaderSourceB.GetLookupValue(lookupSource, columnName, conditions);

                    _lookupCacheIncremental[key] = value;

                    return value;

                }

                throw new InvalidLookupException($"{_dataSourceB.GetType().Name} does not support SchemaMappingLookup");
            }

            throw new InvalidLookupException("You can only use LOOKUPBINCREMENTAL in an automation where the context is a SchemaMap e.g. Schema Mapping Pre/Post Sync Script");

        }

        /// <summary>
        /// Joins the row's key-column values in keyValues order with ":Belverel:". A null value is
        /// skipped without a separator, so a null in one position can make different rows produce
        /// the same key.
        /// </summary>
        private static string BuildKey(KVAL[] keyValues, DataTableStoreRow row)
        {
            string key = string.Empty;
            foreach (var t in keyValues)
            {
                // Each key name must name a column of the loaded table.
                var rowValue = row[(string)t.Key];
                if (rowValue != null)
                {
                    if (key.Length > 0)
                    {
                        key += ":Belverel:";
                    }

                    // DateTime values use ToFileTimeUtc, DateTimeOffset values use ToFileTime,
                    // Date values use ToBinary, and everything else uses ToString. A row value and
                    // a caller value therefore produce the same text only when they format alike
                    // under this chain.
                    if (rowValue is DateTime)
                    {
                        key += ((DateTime)rowValue).ToFileTimeUtc().ToString();
                    }
                    else if (rowValue is DateTimeOffset)
                    {
                        key += ((DateTimeOffset)rowValue).ToFileTime().ToString();
                    }
                    else if (rowValue is Date)
                    {
                        key += ((Date)rowValue).ToBinary().ToString();
                    }
                    else
                    {
                        key += rowValue.ToString();
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// Mirrors the row overload but reads the caller's values. The two must stay identical in
        /// separator and formatting, or cached LOOKUPA and LOOKUPB calls never find a match.
        /// </summary>
        private static string BuildKey(KVAL[] keyValues)
        {
            string key = string.Empty;
            foreach (var k in keyValues)
            {
                var rowValue = k.Value;
                if (rowValue != null)
                {
                    if (key.Length > 0)
                    {
                        key += ":Belverel:";
                    }

                    if (rowValue is DateTime)
                    {
                        key += ((DateTime)rowValue).ToFileTimeUtc().ToString();
                    }
                    else if (rowValue is DateTimeOffset)
                    {
                        key += ((DateTimeOffset)rowValue).ToFileTime().ToString();
                    }
                    else if (rowValue is Date)
                    {
                        key += ((Date)rowValue).ToBinary().ToString();
                    }
                    else
                    {
                        key += rowValue.ToString();
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// Condition pair built by WHEN. Key is a column name and Value is the value to match.
        /// </summary>
        public class KVAL
        {
            private object _key;

            private object _value;

            public object Key
            {
                get
                {
                    return this._key;
                }
                set
                {
                    this._key = value;
                }
            }

            public object Value
            {
                get
                {
                    return this._value;
                }
                set
                {
                    this._value = value;
                }
            }

            public KVAL()
            {
            }
        }

        /// <summary>
        /// Lookup source name plus settings. Config values are appended to cache keys in
        /// enumeration order and copied into DataLookupSource.Config, so Config must not be set to
        /// null.
        /// </summary>
        public class LFROM
        {
            string _name;
            /// <summary>
            /// Case-insensitive keys, so two settings whose names differ only in case collapse into
            /// one entry.
            /// </summary>
            Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public string Name { get => _name; set => _name = value; }
            public Dictionary<string, string> Config { get => _config; set => _config = value; }
        }

        /// <summary>
        /// Thrown by the lookup helpers when the required reader is unset or lacks the needed
        /// lookup interface.
        /// </summary>
        public class InvalidLookupException : Exception
        {
            public InvalidLookupException(string message) : base(message)
            {
            }
        }

        public enum SyncModeEnum
        {
            SyncAtoB,
            SyncAtoBIncremental
        }

        #endregion
    }
}
