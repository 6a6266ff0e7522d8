/*
 * Maps a CLR type to the DbType used for an ADO.NET parameter. Each branch compares the type for
 * exact equality, one at a time, and returns on the first match. Subclasses and nullable forms
 * such as int? therefore match no branch.
 */
using System;
using System.Data;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// Class AdoDbTypeConverter.
    /// </summary>
    static class AdoDbTypeConverter
    {
        /// <summary>
        /// Converts to db type.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>DbType.</returns>
        public static DbType ToDbType(Type dataType)
        {
            if (dataType == typeof(string))
            {
                return DbType.String;
            }

            if (dataType == typeof(decimal))
            {
                // Decimal maps to DbType.Double, the same as double and float.
                return DbType.Double;
            }

            if (dataType == typeof(double))
            {
                return DbType.Double;
            }

            if (dataType == typeof(byte))
            {
                return DbType.Byte;
            }

            if (dataType == typeof(int))
            {
                return DbType.Int32;
            }

            if (dataType == typeof(Int64))
            {
                return DbType.Int64;
            }

            if (dataType == typeof(DateTime))
            {
                return DbType.DateTime;
            }

            if (dataType == typeof(DateTimeOffset))
            {
                // DateTimeOffset maps to DbType.DateTime, the same as DateTime.
                return DbType.DateTime;
            }

            // Check for our custom Date Type.
            if (dataType == typeof(Date))
            {
                return DbType.Date;
            }

            if (dataType == typeof(short))
            {
                return DbType.Int16;
            }

            if (dataType == typeof(bool))
            {
                return DbType.Boolean;
            }

            if (dataType == typeof(float))
            {
                // Float is widened to DbType.Double rather than DbType.Single.
                return DbType.Double;
            }

            if (dataType == typeof (byte[]))
            {
                return DbType.Binary;
            }

            if (dataType == typeof (Guid))
            {
                return DbType.Guid;
            }

            // Any type not listed falls back to DbType.String, including a null argument, because
            // every equality test above fails on null.
            return DbType.String;
        }
    }
}
