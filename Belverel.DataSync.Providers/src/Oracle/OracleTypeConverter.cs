/*
 * Maps a .NET column type to the OracleClient parameter type the writer uses when creating
 * parameters. Any type not listed, including null, falls back to NVarChar; bool maps to Int16,
 * long and decimal to Number, and both byte[] and Guid to LongRaw, matching the writer's
 * Guid-to-bytes conversion.
 */
using System;
using System.Data.OracleClient;

namespace Belverel.DataSync.Providers.Oracle
{
	public static class OracleTypeConverter
	{
		public static OracleType ToOracleType(Type dataType)
		{
			if (dataType == typeof(string))
				return OracleType.NVarChar;

			if (dataType == typeof(decimal))
				return OracleType.Number;

			if (dataType == typeof(double))
				return OracleType.Double;

			if (dataType == typeof(byte))
				return OracleType.Byte;

			if (dataType == typeof(int))
				return OracleType.Int32;

			if (dataType == typeof(long))
				return OracleType.Number;

			if (dataType == typeof(DateTime))
				return OracleType.DateTime;

			if (dataType == typeof(short))
				return OracleType.Int16;

			if (dataType == typeof(bool))
				return OracleType.Int16;

			if (dataType == typeof(float))
				return OracleType.Double;

			if (dataType == typeof(byte[]))
				return OracleType.LongRaw;

			if (dataType == typeof(Guid))
				return OracleType.LongRaw;

			return OracleType.NVarChar;
		}
	}
}
