/*
 * Declares persistence for settings: load all of them as a string-keyed dictionary, save or delete
 * one, and report the connection string and schema version.
 */
using Belverel.Console.Library.Entities;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Interfaces
{
  public interface ISettingsDataService
  {
    Dictionary<string, Setting> SettingsGet();

    void SettingsSave(Setting value);

    void SettingsDelete(Setting value);

    string DBConnectionString { get; }

    string GetSchemaVersion();
  }
}
