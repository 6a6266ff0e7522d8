/*
 * Static helpers for moving values between ADO.NET readers or parameters and .NET types, mapping
 * DBNull, null and empty input to a chosen empty form.
 */
using System;
using System.Data;

namespace Belverel.Console.Library
{
    public static class DbHelper
    {
        /// <summary>
        /// DBNull gives default(T), for example 0 for int or null for string. int, long and string
        /// go through Convert, so a smallint or decimal column can still be read as int; every
        /// other T is unboxed directly and must match the column's runtime type exactly.
        /// </summary>
        public static T GetVal<T>(IDataReader reader, string name)
        {
            var val = reader[name];
            if (val == DBNull.Value)
                return default(T);

            if (typeof(T) == typeof(int))
                return (T)(object)Convert.ToInt32(val);
            if (typeof(T) == typeof(long))
                return (T)(object)Convert.ToInt64(val);
            if (typeof(T) == typeof(string))
                return (T)(object)Convert.ToString(val);
            return (T)val;
        }

        public static Object OrNull(this string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        public static Object OrNullAndTrim(this string s)
        {
            return string.IsNullOrEmpty(s) ? (object)null : s.Trim();
        }

        public static Object OrDBNull(this string s)
        {
            return string.IsNullOrEmpty(s) ? (object)DBNull.Value : s;
        }

        public static Object OrDBNullAndTrim(this string s)
        {
            return string.IsNullOrEmpty(s) ? (object)DBNull.Value : s.Trim();
        }

        /// <summary>
        /// Trims before measuring, so "  abcdef " with maxLength 3 gives "abc"; a whitespace-only
        /// string becomes "" rather than DBNull.
        /// </summary>
        public static Object OrDBNullAndTrim(this string s, int maxLength)
        {
            if (string.IsNullOrEmpty(s))
                return DBNull.Value;

            string val = s.Trim();
            if (val.Length > maxLength)
                return val.Substring(0, maxLength);
            return val;
        }

        public static Object OrDBNull(this Guid g)
        {
            return g == Guid.Empty ? (object)DBNull.Value : g;
        }

        /// <summary>
        /// Null and empty arrays both become a new empty array, never DBNull; ByteArrayOrNull maps
        /// the same inputs to null instead.
        /// </summary>
        public static Object OrDBNull(this byte[] b)
        {
            if (b == null)
                return new byte[0];
            if (b.Length == 0)
                return new byte[0];
            return b;
        }

        public static byte[] ByteArrayOrNull(byte[] b)
        {
            if (b == null)
                return null;
            if (b.Length == 0)
                return null;
            return b;
        }

    }
}
