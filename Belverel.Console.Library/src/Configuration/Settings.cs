using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Configuration
{
	/// <summary>
	/// Marked serializable, but DataService and LastUpdate are not serialized. A deserialized copy
	/// therefore has no data service and the default DateTime, so it reports itself as not configured.
	/// </summary>
	[Serializable]
	public class Settings : ISettings
	{
		[NonSerialized]
		readonly ISettingsDataService DataService;

		/// <summary>
		/// The Connection String is the database connection string for the Centrl message database
		/// </summary>
		public string DBConnectionString { get; private set; }

		/// <summary>
		/// This lock is static, so every Settings instance shares the same lock around reloading
		/// the cache.
		/// </summary>
		[NonSerialized]
		private static readonly object _lockObject = new object();

		private Dictionary<string, Setting> List { get; set; }

		[NonSerialized]
		private DateTime LastUpdate = DateTimeHelper.Today;

		/// <summary>
		/// Each check asks the data service for the schema version. Every read and write therefore
		/// reaches the database at least once for this check.
		/// </summary>
		public bool IsConfigured => !string.IsNullOrEmpty(DBConnectionString) && DataService?.GetSchemaVersion() != null;

		public string DependencyName { get; private set; }

		/// <summary>
		/// True if this process is launched in interactive mode
		/// </summary>
		public bool IsInteractive { get; private set; }

		public string OuvviServiceUrl { get; private set; }
		public string OuvviUsername { get; private set; }
		public string OuvviPassword { get; private set; }

		public string MessageSignatureKey { get; private set; }

		public string DataSyncInstallPath { get; private set; }

		public Settings(IConnectionStringService connectionStringService, ISettingsDataService service)
		{
			this.OuvviServiceUrl = connectionStringService.OuvviServiceUrl;
			this.OuvviUsername = connectionStringService.OuvviUsername;
			this.OuvviPassword = connectionStringService.OuvviPassword;

			this.DBConnectionString = connectionStringService.DBConnectionString;
			this.DataSyncInstallPath = connectionStringService.DataSyncInstallPath;
			this.MessageSignatureKey = connectionStringService.MessageSignatureKey;

			// Captured once at construction and not refreshed afterwards.
			this.IsInteractive = Environment.UserInteractive;

			this.DataService = service;
		}

		/// <summary>
		/// Reloads the whole list when forced, when nothing is loaded yet, or when the last load is
		/// more than 30 seconds old. For example, a load at 10:00:00 is reused until 10:00:30. Does
		/// nothing until a connection string is set and a schema version is found.
		/// </summary>
		public void Update(bool force)
		{
			if (!IsConfigured)
				return;

			if (force || List == null || DateTime.UtcNow.AddSeconds(-30) > LastUpdate)
			{
				lock (_lockObject)
				{
					List = DataService.SettingsGet();
					LastUpdate = DateTime.UtcNow;
				}
			}
		}

		/// <summary>
		/// Reloads only when the reported change time is newer than the stored one. LastUpdate
		/// takes that change time, so passing the same value again does not reload.
		/// </summary>
		public void Update(bool force, DateTime lastChange)
		{
			if (!IsConfigured)
				return;

			if (force || List == null || lastChange > LastUpdate)
			{
				lock (_lockObject)
				{
					List = DataService.SettingsGet();
					LastUpdate = lastChange;
				}
			}
		}

		/// <summary>
		/// Returns new Setting objects in a list, so callers who change them do not alter the
		/// cached entries.
		/// </summary>
		public IEnumerable<Setting> GetSettings()
		{
			if (List == null)
				return Enumerable.Empty<Setting>();

			var retVal = List.Values.Select(s =>
			{
				return new Setting
				{
					Name = s.Name,
					Description = s.Description,
					Type = s.Type,
					Value = s.Value
				};
			});
			return retVal.ToList();
		}

		public bool ContainsSetting(SettingKey key)
		{
			return ContainsSetting(key.ToString());
		}

		/// <summary>
		/// Returns true if the settings contain the specified key
		/// </summary>
		/// <param name="name">Setting Key to test.</param>
		public bool ContainsSetting(string name)
		{
			return List != null && List.ContainsKey(name);
		}

		public Setting GetSettingObject(string name)
		{
			return GetSettingObject(name, null);
		}

		public Setting GetSettingObject(SettingKey key)
		{
			return GetSettingObject(key, null);
		}

		public Setting GetSettingObject(SettingKey key, Setting defaultValue)
		{
			return GetSettingObject(key.ToString(), defaultValue);
		}

		/// <summary>
		/// Unlike GetSettings, this returns the cached object itself. Changes made to it stay in
		/// the cache until the next reload.
		/// </summary>
		public Setting GetSettingObject(string name, Setting defaultValue)
		{
			// Reads a settings value with a default value
			Update(false);

			if (!this.IsConfigured || string.IsNullOrEmpty(name))
				return defaultValue;

			if (!List.ContainsKey(name))
				return defaultValue;

			return List[name];
		}

		public T GetSetting<T>(SettingKey key)
		{
			return GetSetting<T>(key, default(T));
		}

		public T GetSetting<T>(string name)
		{
			return GetSetting(name, default(T));
		}

		public T GetSetting<T>(SettingKey key, T defaultValue)
		{
			return GetSetting(key.ToString(), defaultValue);
		}

		/// <summary>
		/// Text is parsed with the invariant culture, for example "1.5" for a double. A malformed
		/// int, double, bool or Guid throws. A DateTime that fails to parse falls back to
		/// defaultValue, and so does any other T.
		/// </summary>
		public T GetSetting<T>(string name, T defaultValue)
		{
			// Reads a settings value with a default value
			Update(false);

			// A missing key or an unconfigured state returns defaultValue.
			if (this.IsConfigured && List.TryGetValue(name, out var value))
			{
				if (value != null)
				{
					object rawValue = value.Value;

					if (typeof(T) == typeof(string))
					{
						return (T)rawValue;
					}

					if (typeof(T) == typeof(int))
					{
						// A null stored value gives 0 for int and double and false for bool, not
						// defaultValue.
						return (T)(object)Convert.ToInt32((string)rawValue, CultureInfo.InvariantCulture);
					}

					if (typeof(T) == typeof(double))
					{
						return (T)(object)Convert.ToDouble((string)rawValue, CultureInfo.InvariantCulture);
					}

					if (typeof(T) == typeof(bool))
					{
						return (T)(object)Convert.ToBoolean((string)rawValue, CultureInfo.InvariantCulture);
					}

					if (typeof(T) == typeof(Guid))
					{
						return (T)(object)new Guid((string)rawValue);
					}

					if (typeof(T) == typeof(DateTime))
					{
						// Text without a zone is taken as local time; text with an offset is
						// converted to local time.
						if (DateTime.TryParse((string)rawValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var result))
						{
							return (T)(object)result;
						}
					}
					else if (typeof(T) == typeof(DateTime?))
					{
						if (DateTime.TryParse((string)rawValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var result))
						{
							return (T)(object)result;
						}
					}
				}
			}

			return defaultValue;
		}

		public void DeleteSetting(Setting value)
		{
			DataService.SettingsDelete(value);
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="key">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, SettingKey key, string value)
		{
			// A null description keeps the description already stored.
			SetSetting(type, key.ToString(), null, value);
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="key">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, SettingKey key, string description, string value)
		{
			SetSetting(type, key.ToString(), description, value);
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="key">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, SettingKey key, string description, bool value)
		{
			SetSetting(type, key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="key">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, SettingKey key, string description, double value)
		{
			SetSetting(type, key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="key">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, SettingKey key, string description, int value)
		{
			SetSetting(type, key.ToString(), description, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="key">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, SettingKey key, string description, DateTime value)
		{
			// The "o" round-trip format keeps full precision and the offset, so
			// GetSetting<DateTime> can parse the value back.
			SetSetting(type, key.ToString(), description, value.ToString("o", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="name">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, string name, string value)
		{
			SetSetting(type, name, null, value);
		}

		/// <summary>
		/// Writes a new value to the settings
		/// </summary>
		/// <param name="name">Key of the setting to save.</param>
		/// <param name="value">The value to write</param>
		public void SetSetting(SettingType type, string name, string description, string value)
		{
			// The cached entry is changed before it is saved, so reads see the new value without a
			// reload. When not configured, nothing is cached or saved.
			Update(false);

			if (!this.IsConfigured)
			{
				return;
			}

			if (List.TryGetValue(name, out var setting))
			{
				setting.Value = value;
				setting.Type = type;

				if (description != null)
				{
					setting.Description = description;
				}
			}
			else
			{
				List[name] = new Setting
				{
					Type = type,
					Name = name,
					Description = description,
					Value = value
				};
			}

			DataService.SettingsSave(List[name]);
		}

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

		public void SetSetting(SettingKey key, string description, DateTime value)
		{
			SetSetting(key.ToString(), description, value.ToString("o", CultureInfo.InvariantCulture));
		}

		public void SetSetting(string name, string value)
		{
			SetSetting(name, null, value);
		}

		/// <summary>
		/// Same as the typed overload, except that an existing entry keeps its type and a new one
		/// is created as SettingType.User.
		/// </summary>
		public void SetSetting(string name, string description, string value)
		{
			Update(false);

			if (!this.IsConfigured)
			{
				return;
			}

			if (List.TryGetValue(name, out var setting))
			{
				setting.Value = value;

				if (description != null)
				{
					setting.Description = description;
				}
			}
			else
			{
				List[name] = new Setting
				{
					Type = SettingType.User,
					Name = name,
					Description = description,
					Value = value
				};
			}
			DataService.SettingsSave(List[name]);
		}


		public string GetSchemaVersion()
		{
			// Null when there is no data service, as after deserialization.
			return DataService?.GetSchemaVersion();
		}

	}
}
