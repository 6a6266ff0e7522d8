/*
 * Builds a field list for an entity from a CSV embedded in this assembly. Each non-empty line is
 * split on commas and stripped of quotes, and each row whose first cell matches the entity name
 * adds its second cell. The result maps each field name to itself, with keys compared
 * case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    internal class MSCrmEntityMapHelper
    {
        public static Dictionary<String, String> GetMap(String entityName)
        {
            Dictionary<String, String> extraFields = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

            using (StreamReader streamReader = new StreamReader(typeof(MSCrmEntityMapHelper).Assembly.GetManifestResourceStream("Belverel.DataSync.Providers.MSCrm2011.CrmEntityMap.csv")))
            {
                string line = string.Empty;

                while ((line = streamReader.ReadLine()) != null)
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        string[] cells = line.Split(',');

                        // The match is ordinal and case-sensitive, and the split ignores quoting,
                        // so a comma inside quotes starts a new cell.
                        if (RemoveQuotes(cells[0]) == entityName)
                        {
                            // Repeating a field for the same entity, even in a different case,
                            // makes Add throw ArgumentException.
                            extraFields.Add(RemoveQuotes(cells[1]), RemoveQuotes(cells[1]));
                        }
                    }
                }
            }
            
            return extraFields;
        }
        /// <summary>
        /// Recursively strips every leading quote, then every trailing one, so ""Name" becomes
        /// Name; null or empty input is returned unchanged.
        /// </summary>
        private static string RemoveQuotes(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("\"", StringComparison.Ordinal))
                {
                    return RemoveQuotes(value.Substring(1));
                }

                if(value.EndsWith("\"", StringComparison.Ordinal))
                {
                    return RemoveQuotes(value.Substring(0, value.Length - 1));
                }
            }

            return value;
        }
    }
}
