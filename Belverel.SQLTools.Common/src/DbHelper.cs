using System;
using System.Data;
using System.Data.Common;


namespace Belverel.SQLTools.Common
{
    public class DbHelper
    {
        public static T GetValue<T>(IDataReader reader, string name)
        {
            return GetValue<T>(reader, name, default(T));
        }

        public static T GetValue<T>(IDataReader reader, string name, T defaultValue)
        {
            if (reader[name] == DBNull.Value)
            {
                return defaultValue;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)Convert.ToString(reader[name]);
            }

            if (typeof(T) == typeof(int))
            {
                return (T)(object)Convert.ToInt32(reader[name]);
            }

            if (typeof(T) == typeof(bool))
            {
                return (T)(object)Convert.ToBoolean(reader[name]);
            }

            return (T)reader[name];
        }

        public static T GetValue<T>(DataRow reader, string name)
        {
            return GetValue<T>(reader, name, default(T));
        }

        public static T GetValue<T>(DataRow reader, string name, T defaultValue)
        {
            if (reader[name] == DBNull.Value)
            {
                return defaultValue;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)Convert.ToString(reader[name]);
            }

            if (typeof(T) == typeof(int))
            {
                return (T)(object)Convert.ToInt32(reader[name]);
            }

            if (typeof(T) == typeof(bool))
            {
                return (T)(object)Convert.ToBoolean(reader[name]);
            }

            return (T)reader[name];
        }
    }
}
