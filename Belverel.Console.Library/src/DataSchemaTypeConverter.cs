/*
 * Forwards value conversions to DataSync.DataSchemaTypeConverter, supplying the current culture
 * when none is given and casting the object result for the generic overloads.
 */
#region

using System;
using System.Globalization;

#endregion

namespace Belverel.Console.Library
{
    public static class DataSchemaTypeConverter
    {
        public static T ConvertTo<T>(object value)
        {
            // The cast throws InvalidCastException for a result of another type, and
            // NullReferenceException when a null result is unboxed to a value type T.
            return (T)ConvertTo(value, typeof(T), CultureInfo.CurrentCulture);
        }

        public static object ConvertTo(object value, Type dataType)
        {
            return ConvertTo(value, dataType, CultureInfo.CurrentCulture);
        }

        public static T ConvertTo<T>(object value, CultureInfo culture)
        {
            return (T)ConvertTo(value, typeof(T), culture);
        }

        public static object ConvertTo(object value, Type dataType, CultureInfo culture)
        {
            return DataSync.DataSchemaTypeConverter.ConvertTo(value, dataType, culture);
        }
    }
}
