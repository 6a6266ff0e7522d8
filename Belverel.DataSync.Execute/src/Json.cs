/*
 * Wraps JavaScriptSerializer with its length and recursion limits raised to Int32.MaxValue, so
 * large or deeply nested values are not rejected by the default limits. Each call creates a new
 * serializer, and no state is shared between calls.
 */
using System;
using System.Web.Script.Serialization;

namespace Belverel.DataSync.Execute
{
    public static class Json
    {
        public static object Decode(string json)
        {
            return new JavaScriptSerializer
                       {
                           MaxJsonLength = Int32.MaxValue,
                           RecursionLimit = Int32.MaxValue
                       }.Deserialize<object>(json);
        }

        public static string Encode(object value)
        {
            return new JavaScriptSerializer
                       {
                           MaxJsonLength = Int32.MaxValue,
                           RecursionLimit = Int32.MaxValue
                       }.Serialize(value);
        }
    }
}
