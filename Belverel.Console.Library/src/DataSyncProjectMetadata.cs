/*
 * Holds per-provider display rules, loaded from a repository at construction, and answers three
 * questions for a provider type and parameter: its display name, whether to show a parameter
 * value, and how to transform the value for display. Provider types are matched ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library
{
    public class DataSyncProjectMetadata
    {
        public IDictionary<string, DataSyncProjectProviderInfo> Providers = new Dictionary<string, DataSyncProjectProviderInfo>(StringComparer.OrdinalIgnoreCase);

        public DataSyncProjectMetadata(DataSyncProjectMetadataRepository repository)
        {
            // The repository fills Providers during construction, so a read or parse error there
            // is thrown from the constructor.
            repository.Load(this);
        }

        public string GetDisplayName(string type)
        {
            if(type != null && Providers.ContainsKey(type))
            {
                return Providers[type].Name;
            }

            // Unknown or null types are returned unchanged as their own display name.
            return type;
        }

        public bool ShowParameter(string type, string parameter, string value)
        {
            // Empty values are hidden before any provider lookup; past this check a null type
            // makes ContainsKey throw ArgumentNullException.
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            if (Providers.ContainsKey(type))
            {
                foreach (var item in Providers[type].HideParameters)
                {
                    // A matching hide rule without When hides the parameter for any value; with
                    // When it hides only that value, ignoring case, so When "false" hides "False"
                    // but not "0".
                    if (item.Name.Equals(parameter, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!String.IsNullOrEmpty(item.When))
                        {
                            if (item.When.Equals(value, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                        }
                        else 
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public string ApplyTransform(string type, string parameter, string value)
        {
            if (!String.IsNullOrEmpty(value) && Providers.ContainsKey(type))
            {
                foreach (var item in Providers[type].TransformParameters)
                {
                    if (item.Name.Equals(parameter, StringComparison.OrdinalIgnoreCase))
                    {
                        // A rule whose transform name is not listed here is skipped and the loop
                        // goes on, so the first matching rule with a known transform wins; with
                        // none, the value comes back unchanged.
                        switch (item.Transform)
                        {
                            case "ODBCConnectionStringPassword":
                                return StringHelper.AsODBCConnectionStringForDisplay(value);
                            case "ConnectionStringPassword":
                                return StringHelper.AsDBConnectionStringForDisplay(value);
                            case "FormatXml":
                                return StringHelper.TryFormatXml(value);
                        }
                    }
                }
            }

            return value;
        }
    }
}
