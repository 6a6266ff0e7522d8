using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// Holds the state of a compare of Data Source A with Data Source B and the value comparison rules
    /// (<see cref="DataCompareSettings"/>) that decide whether two column values are equal.
    /// </summary>
    public abstract class DataCompareBase : IDisposable
    {
        private bool _disposed;

        public IDataSourceReader SourceObject { get; protected set; }

        public IDataSourceReader DestObject { get; protected set; }

        public DataTableStore TableA { get; protected set; }

        public DataTableStore TableB { get; protected set; }

        public DataSchema Schema { get; protected set; }

        public DataCompareSettings Settings { get; protected set; }

        /// <summary>Rows in A that are not in B (to be added to B).</summary>
        public List<DataCompareItem> Missing { get; protected set; }

        /// <summary>Rows in both A and B whose compared values differ (to be updated in B).</summary>
        public List<DataCompareItem> Changed { get; protected set; }

        /// <summary>Rows in B that are not in A (to be deleted from B).</summary>
        public List<DataCompareItem> Added { get; protected set; }

        public bool HasChanges()
        {
            return (Missing != null && Missing.Count > 0) || (Changed != null && Changed.Count > 0) || (Added != null && Added.Count > 0);
        }

        protected static bool Exists(string columnName, List<DataSchemaItem> columns)
        {
            return columns != null && columns.Exists(c => c.ColumnName == columnName);
        }

        /// <summary>
        /// Returns true when the value of A and the value of B count as equal under the current settings.
        /// </summary>
        protected bool Compare(object a, object b, DataSchemaCompareMode mode)
        {
            var settings = Settings ?? DataCompareSettings.Default;

            if (a == DBNull.Value) a = null;
            if (b == DBNull.Value) b = null;

            if (settings.EmptyStringAndNullAreEqual)
            {
                if (a is string sa && sa.Length == 0) a = null;
                if (b is string sb && sb.Length == 0) b = null;
            }

            if (a == null || b == null)
            {
                return a == null && b == null;
            }

            if (a is string || b is string)
            {
                return CompareString(Convert.ToString(a), Convert.ToString(b), settings);
            }

            if (a is decimal || b is decimal)
            {
                return Math.Round(Convert.ToDecimal(a), settings.DecimalCompareScale) == Math.Round(Convert.ToDecimal(b), settings.DecimalCompareScale);
            }

            if (a is double || a is float || b is double || b is float)
            {
                var scale = Math.Max(0, Math.Min(15, settings.DoubleCompareScale));
                return Math.Round(Convert.ToDouble(a), scale).Equals(Math.Round(Convert.ToDouble(b), scale));
            }

            if (a is DateTime da && b is DateTime db)
            {
                return CompareDateTime(da, db, settings.DateTimeCompareMode);
            }

            if (a is byte[] ba && b is byte[] bb)
            {
                return ba.SequenceEqual(bb);
            }

            if (a.GetType() != b.GetType() && a is IConvertible && b is IConvertible)
            {
                try
                {
                    return a.Equals(Convert.ChangeType(b, a.GetType()));
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return a.Equals(b);
        }

        private static bool CompareString(string a, string b, DataCompareSettings settings)
        {
            if (settings.IgnoreWhiteSpace)
            {
                a = a.Trim();
                b = b.Trim();
            }

            if (settings.IgnoreInvalidXmlChars)
            {
                a = RemoveInvalidXmlChars(a);
                b = RemoveInvalidXmlChars(b);
            }

            if (settings.EmptyStringAndNullAreEqual && (a.Length == 0 || b.Length == 0))
            {
                return a.Length == b.Length;
            }

            return string.Equals(a, b, settings.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private static string RemoveInvalidXmlChars(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (XmlConvert.IsXmlChar(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        private static bool CompareDateTime(DateTime a, DateTime b, DateTimeCompareMode mode)
        {
            switch (mode)
            {
                case DateTimeCompareMode.IgnoreMilliseconds:
                    return a.AddTicks(-(a.Ticks % TimeSpan.TicksPerSecond)) == b.AddTicks(-(b.Ticks % TimeSpan.TicksPerSecond));
                case DateTimeCompareMode.IgnoreSeconds:
                    return a.AddTicks(-(a.Ticks % TimeSpan.TicksPerMinute)) == b.AddTicks(-(b.Ticks % TimeSpan.TicksPerMinute));
                case DateTimeCompareMode.DateOnly:
                    return a.Date == b.Date;
                default:
                    return a == b;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                Missing = null;
                Changed = null;
                Added = null;
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The functions a <see cref="DataCompareItem"/> uses to read its rows from the compared tables.
    /// </summary>
    internal class Accessor
    {
        /// <summary>(rowIndex, targetRowIndex) → the row's columns.</summary>
        public Func<int, int, DataCompareColumnItemList> GetSourceRow { get; set; }

        /// <summary>(rowIndex, targetRowIndex) → the changed columns (before = target, after = source).</summary>
        public Func<int, int, DataCompareColumnItemList> GetTargetRow { get; set; }

        /// <summary>rowIndex → key value.</summary>
        public Func<int, object> GetKeyFunction { get; set; }

        /// <summary>(rowIndex, identifierIndex) → identifier value of the source row.</summary>
        public Func<int, int, object> GetSourceRowDirect { get; set; }

        /// <summary>(rowIndex, identifierIndex) → identifier value of the target row.</summary>
        public Func<int, int, object> GetTargetRowDirect { get; set; }
    }

    /// <summary>
    /// An <see cref="Accessor"/> whose row data is built only when an item asks for it.
    /// </summary>
    internal sealed class DeferredDataCompareItemData : Accessor
    {
        internal DeferredDataCompareItemData(Func<int, int, DataCompareColumnItemList> sourceRow, Func<int, object> keyValue, Func<int, int, object> sourceValue, Func<int, int, object> targetValue)
        {
            GetSourceRow = sourceRow;
            GetKeyFunction = keyValue;
            GetSourceRowDirect = sourceValue;
            GetTargetRowDirect = targetValue;
        }

        internal DeferredDataCompareItemData(Func<int, int, DataCompareColumnItemList> sourceRow, Func<int, int, DataCompareColumnItemList> targetRow, Func<int, object> keyValue, Func<int, int, object> sourceValue, Func<int, int, object> targetValue)
            : this(sourceRow, keyValue, sourceValue, targetValue)
        {
            GetTargetRow = targetRow;
        }
    }

    /// <summary>
    /// The rows to add, update and delete, as tables.
    /// </summary>
    public class DataCompareChangeSet
    {
        public DataTableStore Added { get; set; }
        public DataTableStore Updated { get; set; }
        public DataTableStore Deleted { get; set; }
    }
}
