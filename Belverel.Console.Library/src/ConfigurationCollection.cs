/*
 * Reads typed values from a string-to-string settings dictionary. The overloads taking enum keys
 * use the key's name as the setting name, those without a default use default(T), and all of them
 * end in GetSetting(name, defaultValue), which hands a present, non-null string to GetValue for
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library
{
    public class ConfigurationCollection
    {
        private readonly IDictionary<string, string> _SettingsList;

        public ConfigurationCollection(IDictionary<string,string> settings)
        {
            // The dictionary is kept by reference, so later changes to it show through here.
            _SettingsList = settings;
        }

        public T GetSetting<T>(Configuration.SettingKey key)
        {
            return GetSetting(key, default(T));
        }

        public T GetSetting<T>(SystemSettingKey key)
        {
            return GetSetting(key, default(T));
        }

        public T GetSetting<T>(string name)
        {
            return GetSetting(name, default(T));
        }

        public T GetSetting<T>(Configuration.SettingKey key, T defaultValue)
        {
            return GetSetting(key.ToString(), defaultValue);
        }

        public T GetSetting<T>(SystemSettingKey key, T defaultValue)
        {
            return GetSetting(key.ToString(), defaultValue);
        }

        public T GetSetting<T>(string name, T defaultValue)
        {
            // A missing key or a null value yields the default; an empty string is still converted
            // and throws FormatException for int or double.
            if (_SettingsList.ContainsKey(name) && _SettingsList[name] != null)
            {
                return GetValue(_SettingsList[name], defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Conversions use the invariant culture, so "1.5" parses as 1.5 for double whatever the
        /// machine's locale; int, double, bool and Guid throw on malformed text instead of falling
        /// back to the default.
        /// </summary>
        public static T GetValue<T>(object value, T defaultValue)
        {
            if (typeof(T) == typeof(string))
            {
                return (T)value;
            }

            if (typeof(T) == typeof(int))
            {
                return (T)(object)System.Convert.ToInt32((String)value, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(double))
            {
                return (T)(object)System.Convert.ToDouble((string)value, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(bool))
            {
                // Convert.ToBoolean accepts only "True" or "False" in any case, unlike
                // BooleanHelper.GetBoolValue, so "Yes" or "1" throws here.
                return (T)(object)System.Convert.ToBoolean((string)value, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(Guid))
            {
                return (T)((object)new Guid((string)value));
            }

            if (typeof(T) == typeof(DateTime))
            {
                DateTime dt;
                // Unparseable dates fall through to the default, and text without a zone is read
                // as local time.
                if (DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt))
                {
                    return (T)((object)dt);
                }
            }
            else if (typeof(T) == typeof(DateTime?))
            {
                DateTime dt;
                if (DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt))
                {
                    return (T)((object)dt);
                }
            }
            else if (typeof(T).IsEnum)
            {
                // Enum names are matched ignoring case, and an unknown name throws
                // ArgumentException.
                return (T)Enum.Parse(typeof(T), value.ToString(), true);
            }

            // Any other T, such as long or decimal, returns the default even when a value is
            // present.
            return defaultValue;
        }
    }
}
