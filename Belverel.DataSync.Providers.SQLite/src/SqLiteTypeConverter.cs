/*
 * Picks the DbType used to bind SQLite command parameters for a column's .NET type. The writer
 * calls it for every value, key and SET column.
 */
using System;
using System.Data;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.SQLite
{
    public static class SqLiteTypeConverter
    {
        /// <summary>
        /// Only exact type matches count, so typeof(int?) is not typeof(int) and falls through to
        /// the final String default.
        /// </summary>
        public static DbType ToSQLiteType(Type dataType)
        {
            if (dataType == typeof(string))
                return DbType.String;

            if (dataType == typeof(decimal))
                return DbType.Decimal;

            if (dataType == typeof(double))
                return DbType.Double;

            if (dataType == typeof(byte))
                return DbType.Byte;

            if (dataType == typeof(int))
                return DbType.Int32;

            if (dataType == typeof(long))
                return DbType.Int64;

            if (dataType == typeof(DateTimeOffset))
                return DbType.DateTimeOffset;

            if (dataType == typeof(DateTime))
                return DbType.DateTime;

            if (dataType == typeof(Date))
                return DbType.Date;

            if (dataType == typeof(TimeSpan))
                return DbType.Time;

            if (dataType == typeof(short))
                return DbType.Int16;

            if (dataType == typeof(bool))
                return DbType.Boolean;

            if (dataType == typeof(float))
                return DbType.Single;

            if (dataType == typeof(byte[]))
                return DbType.Binary;

            // Guid is bound as String, the same result any unlisted type gets below.
            if (dataType == typeof(Guid))
                return DbType.String;

            return DbType.String;
        }
    }
}
