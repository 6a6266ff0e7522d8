/*
 * Extension methods turn an optional JSON token into a Guid, string, bool, int, long or DateTime,
 * and fall back to a default when the token is null. The non-date methods go through
 * ToObject<object>() and the Convert class, so a string token "42" gives 42 from AsInt.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Belverel.Console.Library
{
    public static class JTokenExtensions
    {
        public static Guid AsGuid(this JToken t)
        {
            if (t != null) return t.ToObject<Guid>();

            return Guid.Empty;
        }

        public static string AsString(this JToken t)
        {
            // A JSON null converts to a null object, which Convert.ToString turns into an empty
            // string, so only a missing token gives null.
            if (t != null) return Convert.ToString(t.ToObject<object>());
            return null;
        }

        public static string AsString(this JToken t, String defaultValue)
        {
            if (t != null)
            {
                var tmp = Convert.ToString(t.ToObject<object>());
                if (!String.IsNullOrEmpty(tmp)) return tmp;
            }

            return defaultValue;
        }

        public static bool AsBool(this JToken t)
        {
            return t != null && Convert.ToBoolean(t.ToObject<object>());
        }

        public static bool AsBool(this JToken t, bool defaultValue)
        {
            // Unlike AsString with a default, a token that is present but fails to convert throws
            // instead of falling back.
            if (t != null) return Convert.ToBoolean(t.ToObject<object>());
            return defaultValue;
        }

        public static int AsInt(this JToken t)
        {
            // Convert.ToInt32 rounds a fractional number to the nearest even integer, so 2.5 gives
            // 2, and it throws on values outside the int range.
            if (t != null) return Convert.ToInt32(t.ToObject<object>());
            return 0;
        }

        public static int AsInt(this JToken t, int defaultValue)
        {
            if (t != null) return Convert.ToInt32(t.ToObject<object>());
            return defaultValue;
        }

        public static long AsInt64(this JToken t)
        {
            if (t != null) return Convert.ToInt64(t.ToObject<object>());
            return 0;
        }

        public static long AsInt64(this JToken t, long defaultValue)
        {
            if (t != null) return Convert.ToInt64(t.ToObject<object>());
            return defaultValue;
        }

        public static DateTime? AsDateTime(this JToken t)
        {
            // Only tokens of type Date qualify; any other token, even date-like text, gives null.
            if (t != null && t.Type == JTokenType.Date)
                return t.ToObject<DateTime>();

            return null;
        }

        public static DateTime AsDateTime(this JToken t, DateTime defaultValue)
        {
            if (t != null && t.Type == JTokenType.Date) return t.ToObject<DateTime>();
            return defaultValue;
        }
    }
}
