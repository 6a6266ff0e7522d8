/*
 * Serializable name/value parameter with optional inner XML text and a config key. The
 * constructors set the name and value, and optionally the config key.
 */
using Belverel.DataSync;
using System;
using System.Security.Cryptography;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class ProviderParameter
    {
        /// <summary>
        /// Leaves every property null until it is assigned.
        /// </summary>
        public ProviderParameter()
        {
        }
        public ProviderParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public ProviderParameter(string name, string value, string configKey)
        {
            this.Name = name;
            this.Value = value;
            this.ConfigKey = configKey;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public string InnerXml { get; set; }
        public string ConfigKey { get; set; }
    }
}
