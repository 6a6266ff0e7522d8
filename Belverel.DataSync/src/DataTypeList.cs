/*
 * Supplies the fixed set of 21 column data types the library offers, once as full type names and
 * once as short names. Each call builds a new list, so a caller may change the list it gets back.
 * The two lists hold the same types in the same order, so index i names the same type in both.
 */
namespace Belverel.DataSync
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// DataTypeList Helper returns common data types
    /// </summary>
    public class DataTypeList
    {
        /// <summary>
        /// Gets the data type list as their <see cref="System.Type.FullName"/>
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> GetDataTypeList()
        {
            // Each entry's FullName ends with a suffix that DataTypeConverter.GetType matches, so
            // the names round-trip.
            return new List<string>
            {
                typeof(byte).FullName,
                typeof(byte[]).FullName,
                typeof(short).FullName,
                typeof(int).FullName,
                typeof(int[]).FullName,
                typeof(long).FullName,
                typeof(long[]).FullName,
                typeof(string).FullName,
                typeof(string[]).FullName,
                typeof(DateTime).FullName,
                typeof(DateTimeOffset).FullName,
                typeof(Date).FullName,
                typeof(TimeSpan).FullName,
                typeof(float).FullName,
                typeof(double).FullName,
                typeof(decimal).FullName,
                typeof(bool).FullName,
                typeof(Guid).FullName,
                typeof(XElement).FullName,
                typeof(JArray).FullName,
                typeof(JToken).FullName
            };
        }

        /// <summary>
        /// Gets the data type list as their <see cref="System.Type.Name"/>.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> GetDataTypeListShortName()
        {
            // Short names such as Int32 or Byte[] still end with the suffixes that
            // DataTypeConverter.GetType tests, so they map back to the same types. For example,
            // Int32 fails the Byte, Byte[] and Int16 tests and matches the Int32 test, which
            // returns int.
            return new List<string>
            {
                typeof(byte).Name,
                typeof(byte[]).Name,
                typeof(short).Name,
                typeof(int).Name,
                typeof(int[]).Name,
                typeof(long).Name,
                typeof(long[]).Name,
                typeof(string).Name,
                typeof(string[]).Name,
                typeof(DateTime).Name,
                typeof(DateTimeOffset).Name,
                typeof(Date).Name,
                typeof(TimeSpan).Name,
                typeof(float).Name,
                typeof(double).Name,
                typeof(decimal).Name,
                typeof(bool).Name,
                typeof(Guid).Name,
                typeof(XElement).Name,
                typeof(JArray).Name,
                typeof(JToken).Name
            };
        }
    }
}
