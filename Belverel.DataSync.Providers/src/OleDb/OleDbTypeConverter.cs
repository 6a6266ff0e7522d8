/*
 * Maps a .NET type to an OleDbType by testing it against a fixed list of types in turn and
 * returning the first match. Matches use exact type identity. Nullable forms such as int?, derived
 * types and any type not listed all fall through to VarWChar, the same result as string.
 */
using System;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.OleDb
{
    public static class OleDbTypeConverter
    {
        /// <summary>
        /// A null dataType matches none of the tests, because comparing a Type with null is false,
        /// so it returns VarWChar without throwing.
        /// </summary>
        public static System.Data.OleDb.OleDbType ToOleDBType(Type dataType)
        {
            if (dataType == typeof(string))
            {
                return System.Data.OleDb.OleDbType.VarWChar;
            }

            if (dataType == typeof(Decimal)) // SQLDecimal Maps Here
            {
                return System.Data.OleDb.OleDbType.Decimal;
            }

            if (dataType == typeof(Double))
            {
                return System.Data.OleDb.OleDbType.Double;
            }

            if (dataType == typeof(byte))
            {
                return System.Data.OleDb.OleDbType.UnsignedTinyInt;
            }

            if (dataType == typeof(Int32))
            {
                return System.Data.OleDb.OleDbType.Integer;
            }

            if (dataType == typeof(Int64))
            {
                return System.Data.OleDb.OleDbType.BigInt;
            }

            // DateTimeOffset and DateTime both give DBTimeStamp, so the OleDb type alone does not
            // carry the offset.
            if (dataType == typeof(DateTimeOffset))
            {
                return System.Data.OleDb.OleDbType.DBTimeStamp;
            }

            if (dataType == typeof(DateTime))
            {
                return System.Data.OleDb.OleDbType.DBTimeStamp;
            }

            if (dataType == typeof(Date))
            {
                return System.Data.OleDb.OleDbType.DBDate;
            }

            if (dataType == typeof(TimeSpan))
            {
                return System.Data.OleDb.OleDbType.DBTime;
            }

            if (dataType == typeof(Int16))
            {
                return System.Data.OleDb.OleDbType.SmallInt;
            }

            if (dataType == typeof(Boolean))
            {
                return System.Data.OleDb.OleDbType.Boolean;
            }

            if (dataType == typeof(float))
            {
                return System.Data.OleDb.OleDbType.Single;
            }

            // Only byte[] itself matches here, and any other byte collection falls through to
            // VarWChar.
            if (dataType == typeof(byte[]))
            {
                return System.Data.OleDb.OleDbType.Binary;
            }
            if (dataType == typeof(Guid))
            {
                return System.Data.OleDb.OleDbType.Guid;
            }

            return System.Data.OleDb.OleDbType.VarWChar;
        }

    }
}
