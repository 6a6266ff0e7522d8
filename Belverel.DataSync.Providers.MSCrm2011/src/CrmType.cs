using System;
using System.Linq;
using Microsoft.Xrm.Sdk;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Turns a source value into the SDK value an attribute of the named type takes. Null and
    /// blank values give null, which clears the attribute.
    /// </summary>
    public static class CrmType
    {
        private static bool IsEmpty(object value) => value == null || value == DBNull.Value || (value is string s && string.IsNullOrEmpty(s));

        public static object GuidProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<Guid>(value);

        public static object KeyProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<Guid>(value);

        public static object IntegerProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<int>(value);

        public static object DoubleProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<double>(value);

        public static object DecimalProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<decimal>(value);

        public static object StringProperty(object value) => value == null || value == DBNull.Value ? null : DataSchemaTypeConverter.ConvertTo<string>(value);

        public static object BooleanProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<bool>(value);

        public static object BigIntProperty(object value) => IsEmpty(value) ? null : (object)DataSchemaTypeConverter.ConvertTo<long>(value);

        public static object EntityNameProperty(object value) => StringProperty(value);

        public static object EntityImageProperty(object value) => IsEmpty(value) ? null : DataSchemaTypeConverter.ConvertTo<byte[]>(value);

        /// <summary>
        /// Dates are sent as UTC when the handling is Utc, else as local time.
        /// </summary>
        public static object DateTimeProperty(object value, DateTimeKind handling)
        {
            if (IsEmpty(value))
                return null;

            var date = DataSchemaTypeConverter.ConvertTo<DateTime>(value);
            return handling == DateTimeKind.Utc ? date.ToUniversalTime() : date.ToLocalTime();
        }

        public static object MoneyProperty(object value) => IsEmpty(value) ? null : new Money(DataSchemaTypeConverter.ConvertTo<decimal>(value));

        public static object StateProperty(object value) => PicklistProperty(value);

        public static object StatusProperty(object value) => PicklistProperty(value);

        public static object PicklistProperty(object value) => IsEmpty(value) ? null : new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(value));

        /// <summary>
        /// A reference to the record of the given entity type whose id the value holds.
        /// </summary>
        public static object LookupProperty(string entityName, object value) => IsEmpty(value) ? null : new EntityReference(entityName, DataSchemaTypeConverter.ConvertTo<Guid>(value));

        /// <summary>
        /// The option values of a multi-select option set: an int array, or text with the values
        /// separated by ';' or ','.
        /// </summary>
        public static object MultiSelectPickListValue(object value)
        {
            if (IsEmpty(value))
                return null;

            int[] values;
            if (value is int[] ints)
                values = ints;
            else if (value is string[] strings)
                values = strings.Select(v => DataSchemaTypeConverter.ConvertTo<int>(v.Trim())).ToArray();
            else
                values = DataSchemaTypeConverter.ConvertTo<string>(value).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => DataSchemaTypeConverter.ConvertTo<int>(v.Trim())).ToArray();

            return new OptionSetValueCollection(values.Select(v => new OptionSetValue(v)).ToList());
        }
    }
}
