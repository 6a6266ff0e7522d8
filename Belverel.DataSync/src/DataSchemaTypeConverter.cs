/*
 * Conversion helpers for a partial static class whose main ConvertTo(value, type, culture)
 * overload is not in this file. The generic and culture-less ConvertTo overloads all pass their
 * values to it, with the current culture as the default. The private helpers parse boolean text,
 * test whether a value or sequence holds anything, convert object sequences to typed arrays, and
 * report which numeric types count as supporting null.
 */
namespace Belverel.DataSync
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public static partial class DataSchemaTypeConverter
    {
        /// <summary>
        /// Matched case-insensitively, so "YES" and "On" count as true. This list is checked before
        /// the false list.
        /// </summary>
        private static readonly string[] _datasyncTrue = new string[] { "y", "t", "true", "yes", "on", "1" };
        /// <summary>
        /// Any unlisted text falls through to Convert.ToBoolean, which throws for it.
        /// </summary>
        private static readonly string[] _datasyncFalse = new string[] { "n", "f", "false", "no", "off", "0" };

        /// <summary>
        /// Value must not be null, because the first Equals call dereferences it. For example,
        /// "Off" matches the false list and returns false.
        /// </summary>
        private static bool StringIsBoolean(string value)
        {
            foreach (string trueText in _datasyncTrue)
            {
                if (value.Equals(trueText, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            foreach (string falseText in _datasyncFalse)
            {
                if (value.Equals(falseText, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return Convert.ToBoolean(value);
        }

        private static bool ObjectIsNull(object value)
        {
            // String sequences are tested first, and the numeric sequences get their own checks.
            // This is needed because arrays of value types such as byte[] do not cast to
            // IEnumerable<object>.
            IEnumerable<string> strings = value as IEnumerable<string>;
            if (strings != null)
            {
                return ObjectIsNull(strings);
            }
            IEnumerable<byte> bytes = value as IEnumerable<byte>;
            if (bytes != null)
            {
                return ObjectIsNull(bytes);
            }
            IEnumerable<int> ints = value as IEnumerable<int>;
            if (ints != null)
            {
                return ObjectIsNull(ints);
            }
            IEnumerable<long> longs = value as IEnumerable<long>;
            if (longs != null)
            {
                return ObjectIsNull(longs);
            }
            IEnumerable<object> objects = value as IEnumerable<object>;
            if (objects != null)
            {
                return ObjectIsNull(objects);
            }
            // A value that matches none of the sequence types returns true. This includes null, a
            // number and a plain string.
            return true;
        }

        /// <summary>
        /// Any element at all counts as content, even 0. Only an empty sequence returns true.
        /// </summary>
        private static bool ObjectIsNull(IEnumerable<byte> values)
        {
            foreach (byte num in values)
            {
                return false;
            }
            return true;
        }

        private static bool ObjectIsNull(IEnumerable<int> values)
        {
            foreach (int num in values)
            {
                return false;
            }
            return true;
        }

        private static bool ObjectIsNull(IEnumerable<long> values)
        {
            foreach (long num in values)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null elements are skipped. For example, {null, null} returns true, while {null, ""}
        /// returns false.
        /// </summary>
        private static bool ObjectIsNull(IEnumerable<string> values)
        {
            foreach (string str in values)
            {
                if (str != null)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool ObjectIsNull(IEnumerable<object> values)
        {
            foreach (object item in values)
            {
                if (item != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null items are skipped and each remaining item is converted with ConvertTo&lt;T&gt; in
        /// the current culture. If nothing is left, the method returns null rather than an empty
        /// array.
        /// </summary>
        private static T[] ConvertArrayOfObjects<T>(IEnumerable<object> values)
        {
            List<T> list = new List<T>();
            foreach (object item in values)
            {
                if (item != null)
                {
                    list.Add(ConvertTo<T>(item));
                }
            }
            if (list.Count != 0)
            {
                return list.ToArray();
            }
            return null;
        }

        public static T ConvertTo<T>(this object value) => 
            ((T) ConvertTo(value, typeof(T), CultureInfo.CurrentCulture));

        public static T ConvertTo<T>(this object value, CultureInfo culture) => 
            ((T) ConvertTo(value, typeof(T), culture));

        public static object ConvertTo(this object value, Type dataType) => 
            ConvertTo(value, dataType, CultureInfo.CurrentCulture);

        /// <summary>
        /// Dividing by one keeps the numeric value. Only the decimal's stored scale can change.
        /// </summary>
        private static decimal RoundDecimal(decimal value) => 
            (value / 1.0000000000000000000000000000M);

        private static double RoundDouble(double value) => 
            (value / 1.0);

        private static float RoundFloat(float value) => 
            (value / 1f);

        /// <summary>
        /// True only for int, long, double, decimal and float. Every other type returns false,
        /// including the nullable forms.
        /// </summary>
        private static bool TypeSupportsNull(Type type)
        {
            if (type == typeof(int))
            {
                return true;
            }
            if (type == typeof(long))
            {
                return true;
            }
            if (type == typeof(double))
            {
                return true;
            }
            if (type == typeof(decimal))
            {
                return true;
            }
            if (type == typeof(float))
            {
                return true;
            }
            return false;
        }
    }
}
