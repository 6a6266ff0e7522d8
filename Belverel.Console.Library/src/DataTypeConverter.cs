/*
 * Resolves a type from its name by delegating to DataSync.DataTypeConverter.GetType.
 */
using System;
using Belverel.DataSync;

namespace Belverel.Console.Library
{
    public static class DataTypeConverter
    {
        public static Type GetType(string dataTypeName)
        {
            return DataSync.DataTypeConverter.GetType(dataTypeName);
        }
    }
}
