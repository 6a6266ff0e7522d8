/*
 * Maps a CLR type to an EfzType by testing for exact type equality one case at a time. A type that
 * matches no case falls through to Char, the same result as string, so typeof(uint) or
 * typeof(TimeSpan) both yield Char. A null argument matches nothing and also returns Char.
 */
using System;
using System.Data.EffiProz;

namespace Belverel.DataSync.Providers.EffiProz
{
    class EffiProzTypeConverter
    {
        public static EfzType ToEfzType(Type dataType)
        {
            if (dataType == typeof(string))
            {
                return EfzType.Char;
            }
            if (dataType == typeof(decimal))
            {
                return EfzType.Decimal;
            }
            if (dataType == typeof(double))
            {
                return EfzType.Double;
            }
            // Only the unsigned Byte matches here; sbyte is not listed and so falls through to
            // Char.
            if (dataType == typeof(Byte))
            {
                return EfzType.TinyInt;
            }
            if (dataType == typeof(Int32))
            {
                return EfzType.Integer;
            }
            if (dataType == typeof(Int64))
            {
                return EfzType.BigInt;
            }
            if (dataType == typeof(DateTime))
            {
                return EfzType.DateTime;
            }
            if (dataType == typeof(Int16))
            {
                return EfzType.SmallInt;
            }
            if (dataType == typeof(bool))
            {
                return EfzType.Bit;
            }
            // There is no separate case for float, so it widens to Double: typeof(float) and
            // typeof(double) both give EfzType.Double.
            if (dataType == typeof(float))
            {
                return EfzType.Double;
            }

            if (dataType == typeof(byte[]))
            {
                return EfzType.Binary;
            }

            if (dataType == typeof(Guid))
            {
                return EfzType.Guid;
            }

            return EfzType.Char;
        }
    }
}
