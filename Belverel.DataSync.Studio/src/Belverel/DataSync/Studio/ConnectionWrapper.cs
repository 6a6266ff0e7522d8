using System;
using System.Collections.Generic;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// A connection dragged from the connection library (or made from a dropped file): the
    /// library item plus extra parameters that override the item's own.
    /// </summary>
    internal class ConnectionWrapper
    {
        public string Name { get; set; }

        public ConnectionRegistryItem Item { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        /// <summary>
        /// False for query nodes whose menu offers no Preview.
        /// </summary>
        public bool Preview { get; set; } = true;

        /// <summary>
        /// Points the wrapper's item at another reader type and returns the wrapper.
        /// </summary>
        public ConnectionWrapper WithDataType(string dataType)
        {
            Item.DataType = dataType;
            return this;
        }

        /// <summary>
        /// Creates the item's reader ("Type, Assembly"), initialises it with the services and the
        /// merged parameters, and applies the library entry when the reader names one.
        /// </summary>
        public IDataSourceReader GetReader(ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService, IDataSourceRegistryProvider registry, IValueStoreService valueStoreService, List<ProjectProperty> projectProperties)
        {
            var typeNameParts = Item.DataType.Split(',');
            var reader = (IDataSourceReader)Activator.CreateInstance(typeNameParts[1].Trim(), typeNameParts[0].Trim()).Unwrap();

            var parameters = new List<ProviderParameter>();
            foreach (var p in Item.Parameters)
            {
                if (!Parameters.ContainsKey(p.Name))
                    parameters.Add(new ProviderParameter(p.Name, p.Value, p.ConfigKey));
            }
            foreach (var p in Parameters)
            {
                parameters.Add(new ProviderParameter(p.Key, p.Value));
            }

            reader.Initialize(tokenStoreService);
            reader.Initialize(securityService);
            reader.Initialize(valueStoreService);
            reader.Initialize(projectProperties);
            reader.Initialize(parameters);

            if (reader is IDataSourceRegistry regitem && !string.IsNullOrEmpty(regitem.RegistryKey) && registry != null && registry.Items.ContainsKey(regitem.RegistryKey))
            {
                regitem.InitializeFromRegistry(registry);
            }

            return reader;
        }

        public override string ToString() => Name ?? Item?.Key;
    }
}
