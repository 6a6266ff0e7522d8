/*
 * Takes a snapshot of a DataCompareItem: Sync and Key are read once, and both column lists are
 * rebuilt from new DataCompareColumnItem objects, while identifier lookups still go through a copy
 * of the original item. The extension methods turn a snapshot into case-insensitive dictionaries
 * that map destination column names to values. They use DataSchemaMapping to choose and rename
 * columns and skip read-only ones, and ToJson serializes such a dictionary with Json.NET.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// A read-only version of the DataCompareItem Class 
    /// </summary>
    public class DataCompareItemInvariant
    {
        public DataCompareItemInvariant(DataCompareItem item)
        {
            if (item == null)
                throw new ArgumentNullException();

            Sync = item.Sync;
            Key = item.Key;

            // The list and column objects are new, but the before and after values are the same
            // references.
            SourceRow = new DataCompareColumnItemList(item.SourceRow.Count);

            foreach (var col in item.SourceRow)
            {
                SourceRow.Add(new DataCompareColumnItem(col.ColumnName, col.BeforeColumnValue, col.AfterColumnValue, col.IsKey, col.ReadOnly, col.ColumnDataType));
            }

            Row = new DataCompareColumnItemList(item.Row.Count);

            foreach (var col in item.Row)
            {
                Row.Add(new DataCompareColumnItem(col.ColumnName, col.BeforeColumnValue, col.AfterColumnValue, col.IsKey, col.ReadOnly, col.ColumnDataType));
            }

            // Kept so that the identifier methods read through the accessor delegates at call time
            // rather than from the snapshot lists above.
            _item = item.Copy();
        }

        private readonly DataCompareItem _item;

        private bool _sync;

        public bool Sync
        {
            get { return _sync; }
            set { _sync = value; }
        }

        public DataCompareColumnItemList SourceRow
        {
            get { return _sourceRow; }
            set { _sourceRow = value; }
        }

        public DataCompareColumnItemList Row
        {
            get { return _targetRow; }
            set { _targetRow = value; }
        }

        public object Key
        {
            get { return _key; }
            set { _key = value; }
        }

        private DataCompareColumnItemList _sourceRow;
        private DataCompareColumnItemList _targetRow;
        private object _key;

        public T GetSourceIdentifier<T>()
        {
            return GetSourceIdentifier<T>(0);
        }

        public T GetSourceIdentifier<T>(int index)
        {
            return _item.GetSourceIdentifier<T>(index);
        }

        public T GetTargetIdentifier<T>()
        {
            return GetTargetIdentifier<T>(0);
        }

        public T GetTargetIdentifier<T>(int index)
        {
            return _item.GetTargetIdentifier<T>(index);
        }

        /// <summary>
        /// Returns the stored copy itself, whose Sync is separate from this object's Sync property.
        /// </summary>
        public DataCompareItem ToDataCompareItem()
        {
            return _item;
        }
    }

    public static class DataCompareItemInvariantExtensions
    {
        /// <summary>
        /// Builds insert values from the source row: each mapped, writable column maps its
        /// destination name to BeforeColumnValue. Keys ignore case, so when two names differ only
        /// in case, the later column's value wins.
        /// </summary>
        public static Dictionary<string, object> ToAddItemDictionary(this DataCompareItemInvariant item, DataSchemaMapping mapping)
        {
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (DataCompareColumnItem col in item.SourceRow)
            {
                if (mapping.ColumnMapsToDestination(col))
                {
                    var mapped = mapping.MapColumnToDestination(col);

                    if (col.ReadOnly)
                        continue;

                    d[mapped] = col.BeforeColumnValue;
                }
            }

            return d;
        }

        /// <summary>
        /// Uses the same filtering as ToAddItemDictionary, but reads Row and takes
        /// AfterColumnValue.
        /// </summary>
        public static Dictionary<string, object> ToUpdateItemDictionary(this DataCompareItemInvariant item, DataSchemaMapping mapping)
        {
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (DataCompareColumnItem col in item.Row)
            {
                if (mapping.ColumnMapsToDestination(col))
                {
                    var mapped = mapping.MapColumnToDestination(col);

                    if (col.ReadOnly)
                        continue;

                    d[mapped] = col.AfterColumnValue;
                }
            }

            return d;
        }

        #region Update / Insert 

        /// <summary>
        /// Walks the source row and, for each mapped writable column, uses the update value when
        /// Row produced the same destination name, and otherwise the source BeforeColumnValue;
        /// names found only in Row are left out. Example: source Id=1, Name=Ann and a Row holding
        /// only Name with after value Bob, both mapped unchanged, give {Id: 1, Name: Bob}.
        /// </summary>
        public static Dictionary<string, object> ToItemDictionary(this DataCompareItemInvariant item, DataSchemaMapping mapping)
        {
            var update = ToUpdateItemDictionary(item, mapping);
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (DataCompareColumnItem col in item.SourceRow)
            {
                if (mapping.ColumnMapsToDestination(col))
                {
                    var mapped = mapping.MapColumnToDestination(col);

                    if (col.ReadOnly)
                        continue;

                    d[mapped] = update.ContainsKey(mapped) ? update[mapped] : col.BeforeColumnValue;
                }
            }

            return d;
        }

        #endregion

        /// <summary>
        /// Uses Json.NET's default settings and produces one JSON object whose property names are
        /// the dictionary keys.
        /// </summary>
        public static string ToJson(this Dictionary<string, object> dictionary)
        {
            return JsonConvert.SerializeObject(dictionary);
        }
    }
}
