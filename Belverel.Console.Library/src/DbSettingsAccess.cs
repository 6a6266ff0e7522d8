/*
 * Reads and writes the Configuration table through the DynamicModels helpers, using the connection
 * string from the injected service. It provides a cached schema-version lookup, a load of all
 * settings keyed by name, an insert-or-update by name and a delete by name.
 */
using System;
using System.Collections.Generic;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Massive;
using System.Data.Common;

namespace Belverel.Console.Library
{
    public class DbSettingsAccess : ISettingsDataService
    {
        private readonly IConnectionStringService connectionStringService;

        public DbSettingsAccess(IConnectionStringService connectionStringService)
        {
            this.connectionStringService = connectionStringService;
        }
        
        /// <summary>
        /// The query first checks that a user table named Configuration exists and selects null if
        /// it doesn't. A DbException, such as an unreachable server, is swallowed, so the result is
        /// then null. The predicate handed to the cache holds only when the value equals
        /// SchemaVersion.Version exactly.
        /// </summary>
        public string GetSchemaVersion()
        {
            return Cache.GetCacheItem("DbSettingsAccess/GetSchemaVersion",
                () => {
                        try
                        {
                            var schemaVersion = DynamicModels.Any(connectionStringService)
                                .Scalar("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'[Configuration]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) SELECT [Value] FROM [Configuration] WHERE [Name]='SchemaVersion' ELSE SELECT null") as string;
                        
                            if (schemaVersion != null)
                                return schemaVersion;
                        }
                        catch (DbException)
                        {
                            // ignored
                        }

                        return null;
                    },
                v => v != null && string.Equals(v, SchemaVersion.Version));
        }

        public Dictionary<string, Setting> SettingsGet()
        {
            // Name lookups ignore case, so rows whose names differ only in case collapse into the
            // last one read.
            var settings = new Dictionary<string, Setting>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in DynamicModels.ConfigurationModel(connectionStringService).All())
            {
                var name = (string)item["Name"];
                settings[name] = new Setting
                {
                    Type = (SettingType)(int)item["Type"],
                    Name = name,
                    Description = (string)item["Description"],
                    Value = (string)item["Value"]
                };
            }
            return settings;
        }

        public void SettingsSave(Setting value)
        {
            var cm = DynamicModels.ConfigurationModel(connectionStringService);
            // Whether a row exists is decided by Name alone: a match updates the row with that ID,
            // otherwise a new row is inserted. Value is trimmed, and null or empty is stored as
            // DBNull.
            var id = cm.Scalar("SELECT [ID] FROM [Configuration] WHERE [Name]=@0", value.Name);
            if (id != null) {
                cm.Update(new { Type = (int)value.Type, value.Name, value.Description, Value = value.Value.OrDBNullAndTrim() }, id);
            }
            else {
                cm.Insert(new { Type = (int)value.Type, value.Name, value.Description, Value = value.Value.OrDBNullAndTrim() });
            }
        }

        public void SettingsDelete(Setting value)
        {
            DynamicModels.ConfigurationModel(connectionStringService).Delete(null, "[Name]=@0", value.Name);
        }
        public string DBConnectionString
        {
            get { return connectionStringService.DBConnectionString; }
        }
    }
}
