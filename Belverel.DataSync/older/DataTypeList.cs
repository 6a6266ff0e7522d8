/*
 * Supplies two parallel lists of the column data types that can be assigned. One list holds
 * namespace-qualified type names and the other holds bare type names, both built from the same
 * typeof entries in the same order, so an index in one list matches the other. Each call builds a
 * fresh list, so callers may change the result without affecting later calls.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Belverel.DataSync
{
    /// <summary>
    /// Holds only static members, so nothing is kept between calls.
    /// </summary>
    public class DataTypeList
    {
        /// <summary>
        /// This returns a list of datatypes that can be assigned to a column.
        /// </summary>
        public static List<string> GetDataTypeList()
        {
            // FullName gives the namespace-qualified name, for example "System.Int32" for int and
            // "System.Byte[]" for byte[].
            return new List<string>()
            { 
                typeof(byte).FullName,
                typeof(byte[]).FullName, //Blob
                typeof(short).FullName,
                typeof(int).FullName,
                typeof(int[]).FullName,
                typeof(long).FullName,
                typeof(long[]).FullName,
                typeof(string).FullName,
                typeof(string[]).FullName,
                typeof(System.DateTime).FullName,
                typeof(System.DateTimeOffset).FullName,
                typeof(Date).FullName,
                typeof(System.TimeSpan).FullName,
                typeof(float).FullName,
                typeof(double).FullName,
                typeof(decimal).FullName,
                typeof(bool).FullName,
                typeof(System.Guid).FullName,
                typeof(System.Xml.Linq.XElement).FullName,
                typeof(Newtonsoft.Json.Linq.JArray).FullName,
                typeof(Newtonsoft.Json.Linq.JToken).FullName
            };
        }

        /// <summary>
        /// This returns a list with just the type names.
        /// </summary>
        public static List<string> GetDataTypeListShortName()
        {
            // Name drops the namespace, so int yields "Int32" and int[] yields "Int32[]". When
            // adding a type, keep the same order as GetDataTypeList so positions still line up.
            return new List<string>()
            { 
                typeof(byte).Name,
                typeof(byte[]).Name, //Blob
                typeof(short).Name,
                typeof(int).Name,
                typeof(int[]).Name,
                typeof(long).Name,
                typeof(long[]).Name,
                typeof(string).Name,
                typeof(string[]).Name,
                typeof(System.DateTime).Name,
                typeof(System.DateTimeOffset).Name,
                typeof(Date).Name,
                typeof(System.TimeSpan).Name,
                typeof(float).Name,
                typeof(double).Name,
                typeof(decimal).Name,
                typeof(bool).Name,
                typeof(System.Guid).Name,
                typeof(System.Xml.Linq.XElement).Name,
                typeof(JArray).Name,
                typeof(JToken).Name
            };
        }
    }
}
