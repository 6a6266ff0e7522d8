/*
 * Declares the settings store: typed reads by SettingKey or by name, with or without a fallback
 * value, existence checks, raw Setting access, deletion, and writes of DateTime, bool, double, int
 * or string values. The SetSetting overloads differ by whether a SettingType, a description, and a
 * key or a name are supplied. Update takes a force flag, and one overload also takes a last-change
 * time. Fixed connection, service and credential properties sit beside the keyed values.
 */
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Interfaces
{
  public interface ISettings
  {
    bool IsInteractive { get; }
    string DependencyName { get; }
    string DBConnectionString { get; }
    string OuvviServiceUrl { get; }
    string OuvviUsername { get; }
    string OuvviPassword { get; }
    string MessageSignatureKey { get; }
    /// <summary>
    /// The generic reads let the caller choose the result type, and the overloads taking
    /// defaultValue hand the implementation a value to return in place of a missing setting.
    /// </summary>
    T GetSetting<T>(SettingKey key);
    T GetSetting<T>(SettingKey key, T defaultValue);
    T GetSetting<T>(string name);
    T GetSetting<T>(string name, T defaultValue);
    bool IsConfigured { get; }
    IEnumerable<Setting> GetSettings();
    bool ContainsSetting(string name);
    bool ContainsSetting(SettingKey key);
    Setting GetSettingObject(string name);
    Setting GetSettingObject(SettingKey key);
    Setting GetSettingObject(SettingKey key, Setting defaultValue);
    Setting GetSettingObject(string name, Setting defaultValue);
    void DeleteSetting(Setting value);
    void SetSetting(SettingType type, SettingKey key, string description, DateTime value);
    void SetSetting(SettingType type, SettingKey key, string description, bool value);
    void SetSetting(SettingType type, SettingKey key, string description, double value);
    void SetSetting(SettingType type, SettingKey key, string description, int value);
    void SetSetting(SettingType type, SettingKey key, string description, string value);
    void SetSetting(SettingType type, SettingKey key, string value);
    void SetSetting(SettingType type, string name, string description, string value);
    void SetSetting(SettingType type, string name, string value);
    void SetSetting(SettingKey key, string description, DateTime value);
    void SetSetting(SettingKey key, string description, bool value);
    void SetSetting(SettingKey key, string description, double value);
    void SetSetting(SettingKey key, string description, int value);
    void SetSetting(SettingKey key, string description, string value);
    void SetSetting(SettingKey key, string value);
    void SetSetting(string name, string description, string value);
    void SetSetting(string name, string value);
    /// <summary>
    /// The two Update overloads differ only in the extra lastChange timestamp.
    /// </summary>
    void Update(bool force);
    void Update(bool force, DateTime lastChange);
    string DataSyncInstallPath { get; }
    string GetSchemaVersion();
  }
}
