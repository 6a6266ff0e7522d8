/*
 * A serializable name/value parameter with an optional configuration key; Browsable(false) keeps
 * ConfigKey out of property grids, while Name and Value appear under the Parameter category.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers
{
    [Serializable]
    public class ProviderParameter
    {
        public ProviderParameter()
        {
        }

        /// <summary>
        /// The two-argument form leaves ConfigKey null.
        /// </summary>
        public ProviderParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public ProviderParameter(string name, string value, string configKey)
        {
            Name = name;
            Value = value;
            ConfigKey = configKey;
        }

        [Category("Parameter")] public string Name { get; set; }

        [Category("Parameter")] public string Value { get; set; }

        [Browsable(false)] public string ConfigKey { get; set; }
    }
}
