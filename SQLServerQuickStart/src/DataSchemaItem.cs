/*
 * Describes one column for comparing two sides, A and B: its names per side, display names, type,
 * null and length rules, and comparison mode. Its constructors chain down to the eight-argument
 * one, which first runs the parameterless defaults.
 */
using System;
using System.Linq;

namespace SQLServerQuickStart
{
    public class DataSchemaItem
    {
        /// <summary>
        /// TargetNotEqual is 0, so it is both the enum's default value and the mode set by the
        /// parameterless constructor.
        /// </summary>
        public enum DataSchemaCompareMode
        {
            TargetNotEqual = 0,
            TargetEquals = 1,
            TargetLessThan = 2,
            TargetGreaterThan = 3
        }

        private string _columnDisplayNameA = null;
        private string _columnDisplayNameB = null;

        public string ColumnName { get; set; }
        public string ColumnNameA { get; set; }
        public string ColumnNameB { get; set; }

        public string ColumnDisplayNameA
        {
            // Falls back to ColumnNameA when no display name is set; an empty string counts as
            // unset, so it cannot hide the name.
            get { if (string.IsNullOrEmpty(_columnDisplayNameA)) return ColumnNameA; return _columnDisplayNameA; }
            set { _columnDisplayNameA = value; }
        }

        public string ColumnDisplayNameB
        {
            get { if (string.IsNullOrEmpty(_columnDisplayNameB)) return ColumnNameB; return _columnDisplayNameB; }
            set { _columnDisplayNameB = value; }
        }

        public bool AllowNull { get; set; }
        public Type DataType { get; set; }
        public bool Ignore { get; set; }
        public bool Unique { get; set; }
        public int Length { get; set; }
        public bool ReadOnly { get; set; }
        public bool Dynamic { get; set; }
        public bool Lookup { get; set; }
        public string LookupName { get; set; }
        public string LookupColumnName { get; set; }
        public DataSchemaCompareMode Mode { get; set; }
        public bool TriggerUpdate { get; set; }

        public DataSchemaItem()
        {
            // Every other constructor chains here, so each item starts in TargetNotEqual mode with
            // TriggerUpdate true.
            Mode = DataSchemaCompareMode.TargetNotEqual;
            TriggerUpdate = true;
        }

        public DataSchemaItem(string name, Type dataType, bool unique, bool ignore, bool allowNull, int maxLength)
            : this(name, name, name, dataType, unique, ignore, allowNull, maxLength)
        {
        }

        /// <summary>
        /// Chains with the same name for all three column names, then overrides both display names;
        /// a null or empty displayName leaves them falling back to name.
        /// </summary>
        public DataSchemaItem(string name, string displayName, Type dataType, bool unique, bool ignore, bool allowNull, int maxLength)
            : this(name, name, name, dataType, unique, ignore, allowNull, maxLength)
        {
            this.ColumnDisplayNameA = displayName;
            this.ColumnDisplayNameB = displayName;
        }

        public DataSchemaItem(string name, string nameA, string nameB, Type dataType, bool unique, bool ignore, bool allowNull, int maxLength)
            : this()
        {
            this.ColumnName = name;
            this.ColumnNameA = nameA;
            this.ColumnNameB = nameB;
            this.DataType = dataType;
            this.Unique = unique;
            this.Ignore = ignore;
            this.AllowNull = allowNull;
            this.Length = maxLength;
        }

    }
}
