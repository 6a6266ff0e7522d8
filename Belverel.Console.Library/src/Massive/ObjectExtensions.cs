/*
 * Bridges plain objects and SQL commands. AddParams appends each argument as a positional
 * parameter. ToDictionary flattens a NameValueCollection, a string-keyed dictionary or any
 * object's public properties into a new dictionary. Property values pass through GetValue, which
 * turns DBNull into null and marks DateTime values as UTC.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace Belverel.Console.Library.Massive
{
    public static class ObjectExtensions
    {
        public static void AddParams(this SqlCommand cmd, object[] args)
        {
            Array.ForEach(args, item => AddParam(cmd, item));
        }

        public static void AddParam(this SqlCommand cmd, object item)
        {
            var param = cmd.CreateParameter();
            // Names follow the current parameter count, so the first parameter added is @0 and the
            // next is @1; SQL text must use these positional names in argument order.
            param.ParameterName = $"@{cmd.Parameters.Count}";
            if (item == null) {
                param.Value = DBNull.Value;
            }
            else {
                if (item.GetType() == typeof(Guid)) {
                    param.Value = ((Guid)item);
                    param.DbType = DbType.Guid;
                }
                else if (item.GetType() == typeof(ExpandoObject)) {
                    var d = (IDictionary<string, object>)item;
                    // Only the first value of an ExpandoObject is sent, and an empty one yields a
                    // null value.
                    param.Value = d.Values.FirstOrDefault();
                }
                else if (item.GetType() == typeof(byte[])) {
                    param.DbType = DbType.Binary;
                    param.Value = item;
                }
                else {
                    param.Value = item;
                }

                // String sizes snap to fixed steps: length 300 gets 4000, length 5000 gets 16384,
                // and length 20000 keeps its own length.
                if (item.GetType() == typeof(string)) {
                    if (((string)item).Length > 16384) {
                        param.Size = ((string)item).Length;
                    }
                    else if (((string)item).Length > 4000) {
                        param.Size = 16384;
                    }
                    else {
                        param.Size = 4000;
                    }
                }
            }
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Turns an object into a Dictionary
        /// </summary>
        public static IDictionary<string, object> ToDictionary(this object o)
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (o is NameValueCollection nv) {
                // Each key's value is read with the collection indexer, so a key holding several
                // values arrives as one comma-joined string.
                nv.Cast<string>().Select(key => new KeyValuePair<string, object>(key, nv[key])).ToList().ForEach(i =>result.Add(i));
            }
            else if (o is IDictionary<string, object> d) {
                foreach (var key in d.Keys) {
                    // Null entries become DBNull.Value here, the opposite of the property branch,
                    // where GetValue maps DBNull back to null.
                    result.Add(key, d[key] ?? DBNull.Value);
                }
            }
            else {
                Array.ForEach(o.GetType().GetProperties(), item => result.Add(item.Name, GetValue(item.GetValue(o, null))));
            }
            return result;
        }

        static object GetValue(object value)
        {
            if (value == DBNull.Value) {
                return null;
            }

            if (value == null) {
                return null;
            }

            if (value.GetType() == typeof(DateTime)) {
                // SpecifyKind only relabels the kind without shifting the clock, so 10:00 local
                // stays 10:00, now marked UTC.
                return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            return value;
        }
    }
}
