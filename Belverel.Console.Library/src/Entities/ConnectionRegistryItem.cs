/*
 * Serializable entry for a registered connection: a key, a description, two type names and a list
 * of named provider parameters that GetParameter searches by name.
 */
using Belverel.DataSync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class ConnectionRegistryItem
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string BaseType { get; set; }
        public List<ProviderParameter> Parameters { get; set; } = new List<ProviderParameter>();

        /// <summary>
        /// Matches names ordinal and ignoring case. When names repeat it returns the first match,
        /// and it returns null when no name matches.
        /// </summary>
        public ProviderParameter GetParameter(string name)
        {
            return Parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
