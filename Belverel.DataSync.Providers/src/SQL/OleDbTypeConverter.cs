/*
 * Maps a CLR type to an OleDbType by checking exact type equality in a fixed order and returning
 * on the first match. Any type not listed, including nullable forms such as int?, falls through to
 * VarWChar.
 */
using System;
using System.Data.OleDb;

namespace Belverel.DataSync.Providers.SQL
{
    public static class OleDbTypeConverter
    {
        public static OleDbType ToOleDBType(Type dataType)
        {
            if (dataType == (typeof(string)))
                return OleDbType.VarWChar;
            if (dataType == typeof(decimal))
                return OleDbType.Decimal;
            if (dataType == (typeof(double)))
                return OleDbType.Double;
            if (dataType == (typeof(byte)))
                return OleDbType.UnsignedTinyInt;
            if (dataType == (typeof(int)))
                return OleDbType.Integer;
            if (dataType == (typeof(long)))
                return OleDbType.BigInt;
            // DateTimeOffset and DateTime both map to DBTimeStamp, so the result alone does not
            // tell them apart.
            if (dataType == (typeof(DateTimeOffset)))
                return OleDbType.DBTimeStamp;
            if (dataType == (typeof(DateTime)))
                return OleDbType.DBTimeStamp;
            if (dataType == (typeof(Date)))
                return OleDbType.DBDate;
            if (dataType == (typeof(TimeSpan)))
                return OleDbType.DBTime;
            if (dataType == (typeof(short)))
                return OleDbType.SmallInt;
            if (dataType == (typeof(Boolean)))
                return OleDbType.Boolean;
            if (dataType == (typeof(float)))
                return OleDbType.Single;
            if (dataType == (typeof(byte[])))
                return OleDbType.Binary;
            if (dataType == (typeof(Guid)))
                return OleDbType.Guid;

            // Unlisted types default to VarWChar, the same result as string; for example, char or
            // uint yields VarWChar.
            return OleDbType.VarWChar;
        }
    }
}
