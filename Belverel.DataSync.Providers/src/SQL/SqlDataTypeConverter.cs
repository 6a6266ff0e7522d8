/*
 * Converts a value to a target type through DataSchemaTypeConverter and, only when the target is
 * string, trims whitespace from the start, the end or both sides as the TextTrimMode asks.
 */
using System;
using Belverel.DataSync;
using Belverel.DataSync.Providers.SQLClient;

namespace Belverel.DataSync.Providers.SQL
{
    internal class SqlDataTypeConverter
    {
        public static object ConvertTo(object value, Type dataType, TextTrimMode mode)
        {
            if (dataType == typeof(string))
            {
                var strValue = DataSchemaTypeConverter.ConvertTo(value, dataType) as string;
                // A null or non-string conversion result becomes null through the as cast and is
                // returned without trimming.
                if (strValue != null)
                {
                    // A mode other than these three returns the string as converted; with Right, "
                    // a " becomes "  a".
                    switch (mode)
                    {
                        case TextTrimMode.Left:
                            strValue = strValue.TrimStart();
                            break;
                        case TextTrimMode.Right:
                            strValue = strValue.TrimEnd();
                            break;
                        case TextTrimMode.Both:
                            strValue = strValue.Trim();
                            break;
                    }
                }

                return strValue;
            }

            return DataSchemaTypeConverter.ConvertTo(value, dataType);
        }
    }
}
