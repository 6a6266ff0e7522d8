/*
 * Holds one column of a compared row: its name, its before and after values, its key and read-only
 * flags, and its CLR type. The list type adds case-insensitive lookup by column name. The
 * constructors are internal, so items are created only inside this assembly, but every property
 * stays publicly settable afterwards.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Engine
{
    public class DataCompareColumnItem
    {
        private bool _readOnly;
        private bool _isKey;
        private object _before;
        private object _after;
        private Type _dataType;
        private string _name;

        internal DataCompareColumnItem(string name, object before, object after, bool isKey, bool readOnly, Type dataType)
        {
            ColumnName = name;
            BeforeColumnValue = before;
            AfterColumnValue = after;
            IsKey = isKey;
            ReadOnly = readOnly;
            ColumnDataType = dataType;
        }

        /// <summary>
        /// With a single value, before and after start as the same object until one of the setters
        /// replaces either of them.
        /// </summary>
        internal DataCompareColumnItem(string name, object before, bool isKey, bool readOnly, Type dataType)
        {
            ColumnName = name;
            BeforeColumnValue = before;
            AfterColumnValue = before;
            IsKey = isKey;
            ReadOnly = readOnly;
            ColumnDataType = dataType;
        }

        public bool ReadOnly { get { return _readOnly; } set { _readOnly = value; } }

        public bool IsKey { get { return _isKey; } set { _isKey = value; } }

        public object BeforeColumnValue { get { return _before; } set { _before = value; } }

        public object AfterColumnValue { get { return _after; } set { _after = value; } }

        public Type ColumnDataType { get { return _dataType; } set { _dataType = value; } }

        public string ColumnName { get { return _name; } set { _name = value; } }
    }

    /// <summary>
    /// The capacity argument only presizes the list; it does not limit how many columns can be
    /// added.
    /// </summary>
    public class DataCompareColumnItemList : List<DataCompareColumnItem>
    {
        public DataCompareColumnItemList(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Scans the list in order and returns the first column whose name matches ignoring case,
        /// or null if none does. With duplicate names, only the earliest one is found. An item with
        /// a null ColumnName makes the scan throw.
        /// </summary>
        public DataCompareColumnItem this[string name]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.ColumnName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gives the same result as the string indexer, in method form.
        /// </summary>
        public DataCompareColumnItem Get(string name)
        {
            foreach (var item in this)
            {
                if (item.ColumnName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }
    }
}
