namespace Belverel.DataSync
{
    using System;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// DataTypeConverter converts known data types if we are using binary serialization we cant save the types as assembly qualified,
    /// so we use this helper to covert them to their manual types.
    /// </summary>
    public static class DataTypeConverter
    {
        /// <summary>
        /// Converts a datatype to a known object type.
        /// </summary>
        /// <param name="dataTypeName">Name of the data type.</param>
        /// <returns>System.Type.</returns>
        public static Type GetType(string dataTypeName)
        {
            // Checks run in order and the first suffix that matches wins. "Byte[]" does not end
            // with "Byte", so its own check below is still reached.
            if (dataTypeName.EndsWith("Byte", StringComparison.Ordinal))
                return typeof(byte);

            if (dataTypeName.EndsWith("Byte[]", StringComparison.Ordinal))
                return typeof(byte[]);

            if (dataTypeName.EndsWith("Int16", StringComparison.Ordinal))
                return typeof(short);

            if (dataTypeName.EndsWith("Int32", StringComparison.Ordinal))
                return typeof(int);

            if (dataTypeName.EndsWith("Int32[]", StringComparison.Ordinal))
                return typeof(int[]);

            if (dataTypeName.EndsWith("Int64", StringComparison.Ordinal))
                return typeof(long);

            if (dataTypeName.EndsWith("Int64[]", StringComparison.Ordinal))
                return typeof(long[]);

            if (dataTypeName.EndsWith("String", StringComparison.Ordinal))
                return typeof(string);

            if (dataTypeName.EndsWith("String[]", StringComparison.Ordinal))
                return typeof(string[]);

            // "DateTimeOffset" does not end with "DateTime", so the later check still catches it.
            if (dataTypeName.EndsWith("DateTime", StringComparison.Ordinal))
                return typeof(DateTime);

            if (dataTypeName.EndsWith("DateTimeOffset", StringComparison.Ordinal))
                return typeof(DateTimeOffset);

            // Any name ending in "Date" that the earlier checks did not catch maps here.
            if (dataTypeName.EndsWith("Date", StringComparison.Ordinal))
                return typeof(Date);

            if (dataTypeName.EndsWith("TimeSpan", StringComparison.Ordinal))
                return typeof(TimeSpan);

            if (dataTypeName.EndsWith("Single", StringComparison.Ordinal))
                return typeof(float);

            if (dataTypeName.EndsWith("Double", StringComparison.Ordinal))
                return typeof(double);

            if (dataTypeName.EndsWith("Decimal", StringComparison.Ordinal))
                return typeof(decimal);

            if (dataTypeName.EndsWith("Boolean", StringComparison.Ordinal))
                return typeof(bool);

            if (dataTypeName.EndsWith("Guid", StringComparison.Ordinal))
                return typeof(Guid);

            if (dataTypeName.EndsWith("JArray", StringComparison.Ordinal))
                return typeof(JArray);

            if (dataTypeName.EndsWith("JToken", StringComparison.Ordinal))
                return typeof(JToken);

            // A name ending in "XDocument" resolves to XElement, not XDocument.
            if (dataTypeName.EndsWith("XDocument", StringComparison.Ordinal))
                return typeof(XElement);

            if (dataTypeName.EndsWith("XElement", StringComparison.Ordinal))
                return typeof(XElement);

            // Names with no known suffix go to Type.GetType, which returns null when the type
            // cannot be found. A null dataTypeName throws at the first EndsWith call.
            return Type.GetType(dataTypeName);
        }

        /// <summary>
        /// Check to see if the data type is Json or Xml.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns><c>true</c> if Json OR Xml <c>false</c> otherwise</returns>
        public static bool IsJsonOrXmlType(this System.Type type)
        {
            return IsJsonType(type) || IsXmlType(type);
        }

        /// <summary>
        /// Check to see if the data type is Json.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns><c>true</c> if Json <c>false</c> otherwise</returns>
        public static bool IsJsonType(Type type)
        {
            // Matching is exact, so a JValue or other JToken subtype counts as not Json.
            return type == typeof(JObject) || type == typeof(JArray) || type == typeof(JToken);
        }

        /// <summary>
        /// Check to see if the data type is Xml.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns><c>true</c> if xml <c>false</c> otherwise</returns>
        public static bool IsXmlType(Type type)
        {
            return type == typeof(XElement);
        }
    }
}
