using System;
using System.Collections.Generic;
using System.IO;
using Belverel.DataSync.Interfaces;
using Newtonsoft.Json;

namespace Belverel.DataSync
{
    /// <summary>
    /// Keeps named values between runs (for example the last run time of an incremental load) in a JSON file.
    /// The file is ValueStore.json in the folder given to the constructor, or in the user's settings folder
    /// when no folder (or a web address) is given.
    /// </summary>
    public class ValueStoreService : IValueStoreService
    {
        private static readonly object SyncRoot = new object();

        public ValueStoreService() : this(null)
        {
        }

        public ValueStoreService(string serviceUrl)
        {
            ServiceUrl = serviceUrl;
        }

        public string ServiceUrl { get; }

        private string FileName
        {
            get
            {
                string folder;
                if (string.IsNullOrEmpty(ServiceUrl) || (Uri.TryCreate(ServiceUrl, UriKind.Absolute, out var uri) && !uri.IsFile))
                    folder = ProductInfo.UserApplicationDirectory;
                else
                    folder = ServiceUrl;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return Path.Combine(folder, "ValueStore.json");
            }
        }

        private Dictionary<string, string> Load()
        {
            var file = FileName;
            if (File.Exists(file))
            {
                var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
                if (values != null)
                    return new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
            }
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private void Save(Dictionary<string, string> values)
        {
            File.WriteAllText(FileName, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public T GetValue<T>(string key)
        {
            return GetValue(key, default(T));
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            lock (SyncRoot)
            {
                return Load().TryGetValue(key, out var value) && value != null
                    ? DataSchemaTypeConverter.ConvertTo<T>(value, System.Globalization.CultureInfo.InvariantCulture)
                    : defaultValue;
            }
        }

        public void SetValue<T>(string key, T value)
        {
            lock (SyncRoot)
            {
                var values = Load();
                values[key] = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Save(values);
            }
        }

        public void DeleteValue(string key)
        {
            lock (SyncRoot)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }
    }

    /// <summary>
    /// The credentials web requests of the core use by default.
    /// </summary>
    public static class WebCredentials
    {
        public static System.Net.ICredentials Credentials { get; set; } = System.Net.CredentialCache.DefaultCredentials;
    }

    public static class SystemArchitecture
    {
        public static string GetSystemArchitecture()
        {
            return Environment.Is64BitProcess ? "x64" : "x86";
        }
    }
}
