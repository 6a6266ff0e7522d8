/*
 * Typed reads from a NameValueCollection such as a query string or form. A missing or empty entry
 * returns the default; string, bool, int, long and double are converted; any other type returns
 * the default.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Belverel.Console.Library;

namespace Belverel.Console.Web.Library
{
    public static class NameValueCollectionExtensions
    {
        public static T GetValue<T>(this NameValueCollection col, string name)
        {
            return GetValue(col, name, default(T));
        }

        public static T GetValue<T>(this NameValueCollection col, string name, T defaultValue)
        {
            // A key that occurs more than once reads as its values joined by commas, so "a=1&a=2"
            // gives "1,2" and the int branch throws FormatException.
            var value = col[name];

            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }

            if (typeof(T) == typeof(bool))
            {
                // Unlike HttpContextHelper.GetQueryStringValue, bool parsing here is left to
                // BooleanHelper.GetBoolValue.
                return (T)Convert.ChangeType(BooleanHelper.GetBoolValue(value), typeof(T));
            }

            if (typeof(T) == typeof(int))
            {
                return (T)Convert.ChangeType(Convert.ToInt32(value, CultureInfo.InvariantCulture), typeof(T));
            }

            if (typeof(T) == typeof(long))
            {
                return (T)Convert.ChangeType(Convert.ToInt64(value, CultureInfo.InvariantCulture), typeof(T));
            }

            if (typeof(T) == typeof(double))
            {
                return (T)Convert.ChangeType(Convert.ToDouble(value, CultureInfo.InvariantCulture), typeof(T));
            }

            return defaultValue;
        }
    }
}
