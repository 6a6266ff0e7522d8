/*
 * Turns text from an OData source into typed values. ConvertTo parses a raw string into a given
 * .NET type, such as one GetDotNetType returns for an Edm type name, and relies on GetBoolValue
 * for booleans. GetIntValue parses integers and falls back to a default. Format failures during
 * conversion are rethrown with the column name and expected type added.
 */
using System;
using System.Globalization;

namespace Belverel.DataSync.Providers.OData
{
    internal static class ODataHelper
    {
        public static bool GetBoolValue(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            // Only the word True, in any letter case, gives true, so "1", "yes" or "true " with a
            // trailing space all give false.
            return value.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        public static int GetIntValue(string value, int defaultVal)
        {
            if (String.IsNullOrEmpty(value))
            {
                return defaultVal;
            }

            // Text that does not parse, such as "12abc" or a number beyond the Int32 range,
            // returns defaultVal instead of throwing.
            if (Int32.TryParse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture, out var temp))
            {
                return temp;
            }

            return defaultVal;
        }

        public static object ConvertTo(string value, Type dataType, string columnName)
        {
            try
            {
                // A null value returns null whatever dataType is, so empty columns pass through
                // unconverted.
                if (value == null) { return value; }

                if (dataType == typeof(string))
                {
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(int))
                {
                    return Int32.Parse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(short))
                {
                    return Int16.Parse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(long))
                {
                    return Int64.Parse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(bool))
                {
                    return GetBoolValue(value);
                }
                if (dataType == typeof(DateTime))
                {
                    // Unlike the other branches, this parse uses the current culture, so how a
                    // date string is read can depend on the machine's settings.
                    return DateTime.Parse(value);
                }
                if (dataType == typeof(Guid))
                {
                    return new Guid(value);
                }
                if (dataType == typeof(decimal))
                {
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(double))
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(float))
                {
                    return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                }
                // Binary data is expected as Base64 text; invalid Base64 throws FormatException,
                // which is rewrapped below.
                if (dataType == typeof(Byte[]))
                {
                    return Convert.FromBase64String(value);
                }
                if (dataType == typeof(SByte))
                {
                    return SByte.Parse(value, CultureInfo.InvariantCulture);
                }
                if (dataType == typeof(Byte))
                {
                    return Byte.Parse(value, CultureInfo.InvariantCulture);
                }

                // Any type not listed, including a null dataType, returns the original string
                // unchanged.
                return value;
            }
            catch (FormatException e)
            {
                // Only format errors are rewrapped; an OverflowException, such as "40000" for a
                // short, escapes unchanged. The message includes the value, the column and the
                // expected type name.
                throw new ArgumentException(
                     string.Format("Input string was not in a correct format. Couldn't convert <{0}> in {1} Column.  Expected type is {2}.",
                        value, columnName, dataType.Name), e);
            }
        }

        /// <summary>
        /// Maps an Edm primitive type name to its .NET type by exact, case-sensitive match.
        /// </summary>
        public static Type GetDotNetType(string value)
        {
            switch (value)
            {
                case "Edm.Binary":
                    return typeof(Byte[]);
                case "Edm.Boolean":
                    return typeof(Boolean);
                case "Edm.Byte":
                    return typeof(Byte);
                case "Edm.DateTime":
                    return typeof(DateTime);
                case "Edm.Decimal":
                    return typeof(Decimal);
                case "Edm.Double":
                    return typeof(Double);
                case "Edm.Single":
                    return typeof(Single);
                case "Edm.Guid":
                    return typeof(Guid);
                case "Edm.Int16":
                    return typeof(Int16);
                case "Edm.Int32":
                    return typeof(Int32);
                case "Edm.Int64":
                    return typeof(Int64);
                case "Edm.SByte":
                    return typeof(SByte);
                default:
                    break;
            }

            // Any name not listed, such as "Edm.String", a lowercase variant or null, falls back
            // to string.
            return typeof(String);
        }
    }
}
