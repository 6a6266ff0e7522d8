/*
 * Describes one column of a schema that is compared between two data sources, A and B. Each item
 * keeps a shared column name, a name and display name for each side, type and constraint flags,
 * lookup settings and a compare mode. Every constructor leaves Mode at TargetNotEqual and
 * TriggerUpdate at true, and the shorter constructors chain into the eight-argument one. Copy and
 * ToLookupColumn build new items through the parameterless constructor plus an object initializer,
 * so anything left out of an initializer keeps that constructor's defaults.
 */
namespace Belverel.DataSync
{
    using System;

    public partial class DataSchemaItem
    {
        private string _ColumnDisplayNameA;
        private string _ColumnDisplayNameB;
        private string _ColumnName;
        private string _ColumnNameA;
        private string _ColumnNameB;
        private bool _AllowNull;
        private Type _DataType;
        private bool _Ignore;
        private bool _Unique;
        private int _Length;
        private bool _ReadOnly;
        private bool _Dynamic;
        private bool _Lookup;
        private string _LookupName;
        private string _LookupColumnName;
        private DataSchemaCompareMode _Mode;
        private bool _TriggerUpdate;

        /// <summary>
        /// Used by the object initializers in Copy and ToLookupColumn, so these two defaults are
        /// set here before the initializer overwrites them.
        /// </summary>
        public DataSchemaItem()
        {
            this.Mode = DataSchemaCompareMode.TargetNotEqual;
            this.TriggerUpdate = true;
        }

        /// <summary>
        /// Uses one name for the shared name and both side names, so the item maps to the same
        /// column on A and B.
        /// </summary>
        public DataSchemaItem(string name, Type dataType, bool unique, bool ignore, bool allowNull, int maxLength) : this(name, name, name, dataType, unique, ignore, allowNull, maxLength)
        {
        }

        /// <summary>
        /// The chained constructor runs first and then both display names are set. With a null or
        /// empty displayName, the display getters fall back to the column names.
        /// </summary>
        public DataSchemaItem(string name, string displayName, Type dataType, bool unique, bool ignore, bool allowNull, int maxLength) : this(name, name, name, dataType, unique, ignore, allowNull, maxLength)
        {
            this.ColumnDisplayNameA = displayName;
            this.ColumnDisplayNameB = displayName;
        }

        /// <summary>
        /// Sets the defaults itself because it does not chain to the parameterless constructor.
        /// </summary>
        public DataSchemaItem(string name, string nameA, string nameB, Type dataType, bool unique, bool ignore, bool allowNull, int maxLength)
        {
            this.Mode = DataSchemaCompareMode.TargetNotEqual;
            this.TriggerUpdate = true;
            this.ColumnName = name;
            this.ColumnNameA = nameA;
            this.ColumnNameB = nameB;
            this.DataType = dataType;
            this.Unique = unique;
            this.Ignore = ignore;
            this.AllowNull = allowNull;
            this.Length = maxLength;
        }

        public string ColumnName
        {
            get => 
                this._ColumnName;
            set => 
                this._ColumnName = value;
        }

        public string ColumnNameA
        {
            get => 
                this._ColumnNameA;
            set => 
                this._ColumnNameA = value;
        }

        public string ColumnNameB
        {
            get => 
                this._ColumnNameB;
            set => 
                this._ColumnNameB = value;
        }

        /// <summary>
        /// The getter returns ColumnNameA while the stored display name is null or empty. Setting
        /// it to empty brings back that fallback.
        /// </summary>
        public string ColumnDisplayNameA
        {
            get => 
                string.IsNullOrEmpty(this._ColumnDisplayNameA) ? this.ColumnNameA : this._ColumnDisplayNameA;
            set => 
                this._ColumnDisplayNameA = value;
        }

        /// <summary>
        /// Falls back to ColumnNameB in the same way the A-side display name falls back to
        /// ColumnNameA.
        /// </summary>
        public string ColumnDisplayNameB
        {
            get => 
                string.IsNullOrEmpty(this._ColumnDisplayNameB) ? this.ColumnNameB : this._ColumnDisplayNameB;
            set => 
                this._ColumnDisplayNameB = value;
        }

        public bool AllowNull
        {
            get => 
                this._AllowNull;
            set => 
                this._AllowNull = value;
        }

        public Type DataType
        {
            get => 
                this._DataType;
            set => 
                this._DataType = value;
        }

        public bool Ignore
        {
            get => 
                this._Ignore;
            set => 
                this._Ignore = value;
        }

        public bool Unique
        {
            get => 
                this._Unique;
            set => 
                this._Unique = value;
        }

        public int Length
        {
            get => 
                this._Length;
            set => 
                this._Length = value;
        }

        public bool ReadOnly
        {
            get => 
                this._ReadOnly;
            set => 
                this._ReadOnly = value;
        }

        public bool Dynamic
        {
            get => 
                this._Dynamic;
            set => 
                this._Dynamic = value;
        }

        public bool Lookup
        {
            get => 
                this._Lookup;
            set => 
                this._Lookup = value;
        }

        public string LookupName
        {
            get => 
                this._LookupName;
            set => 
                this._LookupName = value;
        }

        public string LookupColumnName
        {
            get => 
                this._LookupColumnName;
            set => 
                this._LookupColumnName = value;
        }

        public DataSchemaCompareMode Mode
        {
            get => 
                this._Mode;
            set => 
                this._Mode = value;
        }

        public bool TriggerUpdate
        {
            get => 
                this._TriggerUpdate;
            set => 
                this._TriggerUpdate = value;
        }
        /// <summary>
        /// Keeps the current Length, so calling it is the same as calling Copy(Length).
        /// </summary>
        public DataSchemaItem Copy() => 
            this.Copy(this.Length);

        /// <summary>
        /// Display names are copied through their getters, so a fallback name becomes an explicit
        /// value in the copy. If ColumnNameA is later changed on the copy, ColumnDisplayNameA does
        /// not follow it.
        /// </summary>
        public DataSchemaItem Copy(int length) => 
            new DataSchemaItem { 
                ColumnName = this.ColumnName,
                ColumnNameA = this.ColumnNameA,
                ColumnNameB = this.ColumnNameB,
                ColumnDisplayNameA = this.ColumnDisplayNameA,
                ColumnDisplayNameB = this.ColumnDisplayNameB,
                DataType = this.DataType,
                Unique = this.Unique,
                Ignore = this.Ignore,
                Length = length,
                ReadOnly = this.ReadOnly,
                AllowNull = this.AllowNull,
                Dynamic = this.Dynamic,
                Lookup = this.Lookup,
                LookupName = this.LookupName,
                LookupColumnName = this.LookupColumnName,
                Mode = this.Mode,
                TriggerUpdate = this.TriggerUpdate
            };

        /// <summary>
        /// Uses LookupColumnName as both the shared name and the A-side name and sets only the
        /// A-side display name. ColumnNameB and ColumnDisplayNameB are left unset, so both read as
        /// null. Length is set to -1 instead of being copied, and every other setting is carried
        /// over.
        /// </summary>
        public DataSchemaItem ToLookupColumn() => 
            new DataSchemaItem { 
                ColumnName = this.LookupColumnName,
                ColumnNameA = this.LookupColumnName,
                ColumnDisplayNameA = this.ColumnDisplayNameA,
                DataType = this.DataType,
                Unique = this.Unique,
                Ignore = this.Ignore,
                Length = -1,
                ReadOnly = this.ReadOnly,
                AllowNull = this.AllowNull,
                Dynamic = this.Dynamic,
                Lookup = this.Lookup,
                LookupName = this.LookupName,
                LookupColumnName = this.LookupColumnName,
                Mode = this.Mode,
                TriggerUpdate = this.TriggerUpdate
            };
    }
}
