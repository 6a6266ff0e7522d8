/*
 * Supplies the fixed set of type names offered as column data types, given as CLR full names such
 * as System.Int32 and System.Byte[].
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Studio
{
    class DataTypeList
    {
        /// <summary>
        /// Get a list of data types
        /// </summary>
        public static List<string> GetDataTypeList()
        {
            // A new list is built on each call, so a caller may change it without affecting later
            // callers.
            return new List<string>() 
                {
                    typeof(byte).FullName, 
                    typeof(short).FullName, 
                    typeof(int).FullName, 
                    typeof(long).FullName, 
                    typeof(string).FullName, 
                    typeof(DateTime).FullName, 
                    typeof(float).FullName, 
                    typeof(double).FullName, 
                    typeof(decimal).FullName, 
                    typeof(byte[]).FullName,
                    typeof(bool).FullName,
                    typeof(Guid).FullName,
                };
        }
    }
}
