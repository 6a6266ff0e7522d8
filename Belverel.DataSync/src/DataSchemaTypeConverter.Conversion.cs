namespace Belverel.DataSync
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The conversion itself: turns a value read from any data source into the column's data type.
    /// Null, DBNull and blank strings (for non-string types) give null.
    /// </summary>
    public static partial class DataSchemaTypeConverter
    {
        public static object ConvertTo(this object value, Type dataType, CultureInfo culture)
        {
            if (dataType == null)
                return value;

            if (value == null || value == DBNull.Value)
                return null;

            culture = culture ?? CultureInfo.CurrentCulture;
            var target = Nullable.GetUnderlyingType(dataType) ?? dataType;

            if (target == typeof(object))
                return value;

            if (target.IsInstanceOfType(value))
            {
                if (value is decimal d) return RoundDecimal(d);
                return value;
            }

            if (target.IsArray && target != typeof(byte[]))
                return ConvertToArray(value, target.GetElementType(), culture);

            var s = value as string;
            if (s != null)
                return ConvertFromString(s, target, culture);

            if (target == typeof(string))
            {
                if (value is byte[] bytes) return Convert.ToBase64String(bytes);
                if (value is Array list)
                    return string.Join(";", list.Cast<object>().Where(x => x != null).Select(x => (string)ConvertTo(x, typeof(string), culture)));
                if (value is DateTime dt) return dt.ToString("o", CultureInfo.InvariantCulture);
                if (value is IFormattable f) return f.ToString(null, culture);
                return value.ToString();
            }

            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), culture));

            if (target == typeof(Guid) && value is byte[] guidBytes)
                return new Guid(guidBytes);

            if (target == typeof(DateTimeOffset) && value is DateTime dtValue)
                return new DateTimeOffset(dtValue);

            if (target == typeof(DateTime) && value is DateTimeOffset dto)
                return dto.DateTime;

            if (target == typeof(TimeSpan) && value is DateTime time)
                return time.TimeOfDay;

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                var result = Convert.ChangeType(value, target, culture);
                if (result is decimal rd) return RoundDecimal(rd);
                if (result is double rdo) return RoundDouble(rdo);
                if (result is float rf) return RoundFloat(rf);
                return result;
            }

            var converter = TypeDescriptor.GetConverter(target);
            if (converter != null && converter.CanConvertFrom(value.GetType()))
                return converter.ConvertFrom(null, culture, value);

            return ConvertFromString(value.ToString(), target, culture);
        }

        private static object ConvertFromString(string s, Type target, CultureInfo culture)
        {
            if (target == typeof(string))
                return s;

            if (string.IsNullOrWhiteSpace(s))
                return null;

            s = s.Trim();

            if (target == typeof(bool))
                return StringIsBoolean(s);
            if (target == typeof(Guid))
                return new Guid(s);
            if (target == typeof(DateTime))
                return DateTime.Parse(s, culture, DateTimeStyles.RoundtripKind);
            if (target == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(s, culture);
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(s, culture);
            if (target == typeof(byte[]))
                return Convert.FromBase64String(s);
            if (target == typeof(char))
                return s[0];
            if (target.IsEnum)
                return Enum.Parse(target, s, true);
            if (target == typeof(decimal))
                return RoundDecimal(decimal.Parse(s, NumberStyles.Any, culture));
            if (target == typeof(double))
                return RoundDouble(double.Parse(s, NumberStyles.Any, culture));
            if (target == typeof(float))
                return RoundFloat(float.Parse(s, NumberStyles.Any, culture));
            if (target == typeof(int) || target == typeof(long) || target == typeof(short) || target == typeof(byte) ||
                target == typeof(uint) || target == typeof(ulong) || target == typeof(ushort) || target == typeof(sbyte))
            {
                // Whole numbers written with a fraction part (1.0) are accepted when the fraction is zero.
                var number = decimal.Parse(s, NumberStyles.Any, culture);
                return Convert.ChangeType(number, target, culture);
            }

            var converter = TypeDescriptor.GetConverter(target);
            if (converter != null && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromString(null, culture, s);

            return Convert.ChangeType(s, target, culture);
        }

        private static object ConvertToArray(object value, Type elementType, CultureInfo culture)
        {
            IEnumerable<object> items;
            if (value is string)
                items = new[] { value };
            else if (value is System.Collections.IEnumerable e)
                items = e.Cast<object>();
            else
                items = new[] { value };

            if (ObjectIsNull(items))
                return null;

            var list = items.Where(x => x != null).Select(x => ConvertTo(x, elementType, culture)).ToList();
            var array = Array.CreateInstance(elementType, list.Count);
            for (var i = 0; i < list.Count; i++)
                array.SetValue(list[i], i);
            return array;
        }
    }
}
