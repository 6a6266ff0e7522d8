using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using static Belverel.Console.Library.HttpWebRequestHelper;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Agent Setting Provider gets settings from the the Ouvvi portal.
    /// </summary>
    public class AgentSettingsService : ISettings
    {
        /// <summary>
        /// Web Request to use for Ouvvi REST API Access
        /// </summary>
        private readonly HttpWebRequestHelper WebRequestHelper;

        /// <summary>
        /// Get or Set Configuration from Ouvvi Portal
        /// </summary>
        /// <param name="configuration">Service Configuration / Connection Strings / Parameters</param>
        /// <param name="oauthConfigurationService">OAuth Configuration</param>
        public AgentSettingsService(
            IConnectionStringService configuration,
            IOAuthConfigurationService oauthConfigurationService)
        {
            // Requests use the process's Windows identity by default. Explicit credentials below
            // replace that when a username is configured.
            WebRequestHelper = new HttpWebRequestHelper
            {
                UseDefaultCredentials = true,
                KeepAlive = false
            };
            
            // An empty username means the process identity is used.
            if(!string.IsNullOrEmpty(configuration.OuvviUsername))
            {
                WebRequestHelper.Credentials = new NetworkCredential(
                    configuration.OuvviUsername,
                    configuration.OuvviPassword
                );
            }

            if (oauthConfigurationService.IsConfigured)
            {
                WebRequestHelper.OAuth2Settings = new OAuth2Configuration()
                {
                    AuthoriseUrl = oauthConfigurationService.AuthoriseUrl,
                    TokenUrl = oauthConfigurationService.TokenUrl,
                    ClientId = oauthConfigurationService.ClientId,
                    ClientSecret = oauthConfigurationService.ClientSecret,
                    Resource = oauthConfigurationService.Resource,
                    RedirectUrl = oauthConfigurationService.RedirectUrl,
                    Code = oauthConfigurationService.Code,
                    Scope = oauthConfigurationService.Scope,
                    GrantType = oauthConfigurationService.GrantType,
                    AccessToken = oauthConfigurationService.AccessToken,
                    RefreshToken = oauthConfigurationService.RefreshToken,
                    TokenExpires = oauthConfigurationService.TokenExpires,
                    TokenType = oauthConfigurationService.TokenType,
                    OnValidateToken = () =>
                    {
                        // Before each token check, the current tokens are copied from the
                        // configuration service into the request helper, so the helper uses the
                        // stored values.
                        WebRequestHelper.OAuth2Settings.AccessToken = oauthConfigurationService.AccessToken;
                        WebRequestHelper.OAuth2Settings.RefreshToken = oauthConfigurationService.RefreshToken;
                        WebRequestHelper.OAuth2Settings.TokenExpires = oauthConfigurationService.TokenExpires;
                    },
                    OnTokenRefresh = () =>
                    {
                        // After a refresh, the new tokens are copied back and saved with the
                        // service URL, so the stored configuration holds the latest tokens.
                        oauthConfigurationService.AccessToken = WebRequestHelper.OAuth2Settings.AccessToken;
                        oauthConfigurationService.RefreshToken = WebRequestHelper.OAuth2Settings.RefreshToken;
                        oauthConfigurationService.TokenExpires = WebRequestHelper.OAuth2Settings.TokenExpires;
                        oauthConfigurationService.Save(configuration.OuvviServiceUrl);
                    }
                };
            }

            // These must be set before the first Update, which builds its request URL from
            // OuvviServiceUrl.
            OuvviServiceUrl = configuration.OuvviServiceUrl;
            OuvviUsername = configuration.OuvviUsername;
            OuvviPassword = configuration.OuvviPassword;
            DBConnectionString = configuration.DBConnectionString;
            MessageSignatureKey = configuration.MessageSignatureKey;
            DataSyncInstallPath = configuration.DataSyncInstallPath;
            // This is false when the process runs without a desktop session, such as under a
            // Windows service.
            IsInteractive = Environment.UserInteractive;
            // This placeholder is replaced by the load on the next line. It still sets the
            // case-insensitive lookup that reloads also use.
            List = new Dictionary<string, Setting>(StringComparer.OrdinalIgnoreCase);
            // Loads all settings at construction, so a failed request makes the constructor throw.
            Update(true);
        }

        /// <summary>
        /// Get a setting value by SettingKey, default to null if not found
        /// </summary>
        /// <typeparam name="T">Setting Value Type</typeparam>
        /// <param name="key">Configuration Name</param>
        /// <returns>Setting Value for T</returns>
        public T GetSetting<T>(SettingKey key)
        {
            // For value types default(T) is 0, false or Guid.Empty, not null, so a missing setting
            // is indistinguishable from a stored zero or false.
            return GetSetting<T>(key, default(T));
        }

        /// <summary>
        /// Get a setting value by name, default to null if not found
        /// </summary> 
        /// <param name="name">Configuration Name</param>
        /// <typeparam name="T">Setting Value Type</typeparam>
        /// <returns>Setting Value for T</returns>
        public T GetSetting<T>(string name)
        {
            return GetSetting<T>(name, default(T));
        }

        /// <summary>
        /// Gets the specified setting of the specified key with the specified default value.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The setting.</returns>
        public T GetSetting<T>(SettingKey key, T defaultValue)
        {
            return GetSetting(key.ToString(), defaultValue);
        }

        /// <summary>
        /// Gets the specified setting of the specified name with the specified default value.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The setting.</returns>
        public T GetSetting<T>(string name, T defaultValue)
        {
            Update(false);

            // A missing name or a null entry returns defaultValue. The lookup ignores case.
            if (IsConfigured && List.TryGetValue(name, out Setting setting) && setting != null)
            {
                object value = setting.Value;

                // Values are held as strings. Numbers and booleans are parsed with the invariant
                // culture, so "1.5" reads the same on any machine locale. Text that is not a valid
                // int, double, bool or Guid throws. DateTime and DateTime? use TryParse, so bad
                // text falls back to defaultValue. Any other T also returns defaultValue.
                if (typeof(T) == typeof(string)) return (T)value;
                else if (typeof(T) == typeof(int)) return (T)((object)Convert.ToInt32((string)value, CultureInfo.InvariantCulture));
                else if (typeof(T) == typeof(double)) return (T)((object)Convert.ToDouble((string)value, CultureInfo.InvariantCulture));
                else if (typeof(T) == typeof(bool)) return (T)((object)Convert.ToBoolean((string)value, CultureInfo.InvariantCulture));
                else if (typeof(T) == typeof(Guid)) return (T)((object)new Guid((string)value));
                else if (typeof(T) == typeof(DateTime) && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime outValue)) return (T)((object)outValue);
                else if (typeof(T) == typeof(DateTime?) && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime outValue2)) return (T)((object)outValue2);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is configured.
        /// </summary>
        public bool IsConfigured => true;

        /// <summary>
        /// Gets a value indicating whether this instance is online.
        /// </summary>
        public bool IsOnline => true;

        /// <summary>
        /// Gets the list.
        /// </summary>
        private Dictionary<string, Setting> List { get; set; }

        private DateTime LastUpdate { get; set; } = DateTime.Today;

        /// <summary>
        /// Is Interactive Mode
        /// </summary>
        public bool IsInteractive { get; private set; }

        /// <summary>
        /// Dependency Name
        /// </summary>
        public string DependencyName { get; private set; }

        /// <summary>
        /// Database Connection String 
        /// </summary>
        public string DBConnectionString { get; private set; }

        public string OuvviServiceUrl { get;private set; }

        public string OuvviAccessToken { get; private set; }

        public string OuvviUsername { get; private set; }

        public string OuvviPassword { get; private set; }

        public string MessageSignatureKey { get; private set; }

        public string DataSyncInstallPath { get; private set; }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <returns>The settings.</returns>
        public IEnumerable<Setting> GetSettings()
        {
            // Returns copies, so callers cannot change the cached settings through the result.
            // Unlike GetSetting, it reads the cache without refreshing it.
            return List.Values.Select(s => new Setting()
                    {
                        Name = s.Name,
                        Description = s.Description,
                        Type = s.Type,
                        Value = s.Value
                    }
            ).ToList();
        }

        /// <summary>
        /// Contains the setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>A value indicating whether the setting exists.</returns>
        public bool ContainsSetting(SettingKey key)
        {
            return ContainsSetting(key.ToString());
        }

        /// <summary>
        /// Contains the setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A value indicating whether the setting exists.</returns>
        public bool ContainsSetting(string name)
        {
            // Checks only the cached list and does not trigger a refresh.
            return List != null && List.ContainsKey(name);
        }

        /// <summary>
        /// Gets the setting object by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The setting object, does not throw if the setting is not found</returns>
        public Setting GetSettingObject(string name)
        {
            return GetSettingObject(name, null);
        }

        /// <summary>
        /// Gets the setting object by key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The setting object, does not throw if the setting is not found</returns>
        public Setting GetSettingObject(SettingKey key)
        {
            return GetSettingObject(key, null);
        }

        /// <summary>
        /// Gets the setting object by key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// The setting object, does not throw if the setting is not found
        /// </returns>
        public Setting GetSettingObject(SettingKey key, Setting defaultValue)
        {
            return GetSettingObject(key.ToString(), defaultValue);
        }

        /// <summary>
        /// Gets the setting object by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The setting object, does not throw if the setting is not found</returns>
        public Setting GetSettingObject(string name, Setting defaultValue)
        {
            if (string.IsNullOrEmpty(name)) return defaultValue;

            // Returns the cached instance itself, not a copy. Changes to it alter the cache until
            // the next reload replaces it.
            if (List.TryGetValue(name, out Setting setting))
                return setting;

            return defaultValue;
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update(bool force)
        {
            // Refreshes when forced or when more than 30 seconds have passed since LastUpdate. For
            // example, with LastUpdate at 10:00:00 a call at 10:00:31 reloads, and a call at
            // 10:00:20 uses the cache.
            if (List == null | force || DateTime.UtcNow.AddSeconds(-30) > LastUpdate)
            {
                // Passes force and the current UTC time, so the reload always runs and LastUpdate
                // becomes the moment of this fetch.
                Update(true, DateTime.UtcNow);
            }
        }

        public void Update(bool force, DateTime lastChange)
        {
            // Unless forced, reloads only when the given change time is newer than the last load.
            // This lets a caller that knows when the portal data changed skip needless fetches.
            if (List == null | force || lastChange > LastUpdate)
            {
                // The new values are built in a separate dictionary and swapped in only after
                // every page has loaded, so readers never see a half-filled list. Names match
                // case-insensitively, as in the constructor.
                Dictionary<string, Setting> updateList = new Dictionary<string, Setting>(StringComparer.OrdinalIgnoreCase);

                // The portal pages its results. Each response carries "nextpage", and the loop
                // stops when it is 0 or less. For example, page 1 returns nextpage 2, page 2
                // returns nextpage 0, and the loop ends after two requests.
                int takePage = 1;
                do
                {
                    JToken result = WebRequestHelper.GetRequestAsJson(
                        WebRequestHelper.CombinePaths(OuvviServiceUrl, $"/api/list/configuration?columns=Type,Name,Value&page={takePage}"));

                    // Get the next page
                    takePage = result["nextpage"].ToObject<int>();
                   
                    foreach (var setting in result["data"])
                    {
                        Setting o = setting.ToObject<Setting>();
                        // Uses the indexer rather than Add, so if a name appears twice across
                        // pages the last one wins instead of throwing.
                        updateList[o.Name] = o;
                    }

                } while (takePage > 0);

                // The list and timestamp change only after every request succeeds. If a request
                // throws, the old list and LastUpdate stay, and the next call tries again.
                List = updateList;
                LastUpdate = lastChange;
            }
        }

        public void SetSetting(SettingType type, SettingKey key, string value)
        {
            SetSetting(type, key.ToString(), null, value);
        }

        public void SetSetting(SettingType type, SettingKey key, string description, string value)
        {
            SetSetting(type, key.ToString(), description, value);
        }

        public void SetSetting(SettingType type, SettingKey key, string description, bool value)
        {
            // Formatted with the invariant culture so that GetSetting can parse it back on any
            // locale.
            SetSetting(type, key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSetting(SettingType type, SettingKey key, string description, double value)
        {
            SetSetting(type, key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSetting(SettingType type, SettingKey key, string description, int value)
        {
            SetSetting(type, key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="type">The type of setting.</param>
        /// <param name="key">The setting key.</param>
        /// <param name="description">The setting description.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(SettingType type, SettingKey key, string description, DateTime value)
        {
            // The "o" round-trip format keeps the full date, time and offset, and
            // DateTime.TryParse with the invariant culture reads it back.
            SetSetting(type, key.ToString(), description, value.ToString("o", CultureInfo.InvariantCulture));
        }

        public void SetSetting(SettingType type, string name, string value)
        {
            SetSetting(type, name, null, value);
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(SettingType type, string name, string description, string value)
        {
            // Refreshes first if the cache is older than 30 seconds, so the change is applied to
            // current data.
            Update(false);

            if (IsConfigured)
            {
                if (List.TryGetValue(name, out Setting setting))
                {
                    // The cache is updated before the PUT. Only name and value are sent, so type
                    // and description changes stay local and are lost when the next reload
                    // replaces the list with portal data.
                    setting.Value = value;
                    setting.Type = type;
                    if (description != null) setting.Description = description;
                }
                else
                {
                    List[name] = new Setting()
                    {
                        Type = type,
                        Name = name,
                        Description = description,
                        Value = value
                    };
                }

                // If this request throws, the cache already holds the new value until the next
                // reload.
                WebRequestHelper.PutRequestAsJson(new
                {
                    data = new[]
                    {
                        new Dictionary<string, object>()
                        {
                            { "Name", name },
                            { "Value", value }
                        }
                    }
                }, WebRequestHelper.CombinePaths(OuvviServiceUrl, "/api/list/configuration"));
            }
        }
               
        public void DeleteSetting(Setting value)
        {
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="key">The Setting Key</param>
        /// <param name="value">The value.</param>
        public void SetSetting(SettingKey key, string value)
        {
            SetSetting(key.ToString(), null, value);
        }

        public void SetSetting(SettingKey key, string description, string value)
        {
            SetSetting(key.ToString(), description, value);
        }

        public void SetSetting(SettingKey key, string description, bool value)
        {
            SetSetting(key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSetting(SettingKey key, string description, double value)
        {
            SetSetting(key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSetting(SettingKey key, string description, int value)
        {
            SetSetting(key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="key">The setting key.</param>
        /// <param name="description">The setting description.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(SettingKey key, string description, DateTime value)
        {
            // Uses the same round-trip format as the typed overload, so values written either way
            // parse alike.
            SetSetting(key.ToString(), description, value.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(string name, string value)
        {
            SetSetting(name, null, value);
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(string name, string description, string value)
        {
            Update(false);

            if (IsConfigured)
            {
                // An existing setting keeps its type, and a null description leaves the current
                // one unchanged.
                if (List.TryGetValue(name, out Setting setting))
                {
                    setting.Value = value;
                    if (description != null) setting.Description = description;
                }
                else
                {
                    // Settings first created through this overload are typed String. Existing
                    // settings keep their type.
                    List[name] = new Setting()
                    {
                        Type = SettingType.String,
                        Name = name,
                        Description = description,
                        Value = value
                    };
                }


                WebRequestHelper.PutRequestAsJson(new
                {
                    data = new[]
                    {
                        new Dictionary<string, object>()
                        {
                            { "Name", name },
                            { "Value", value }
                        }
                    }
                }, WebRequestHelper.CombinePaths(OuvviServiceUrl, "/api/list/configuration"));
            }
        }

        public string GetSchemaVersion() => SchemaVersion.Version;

    }
}
