/*
 * Wraps another registry provider and forwards every member to it unchanged, except Get, which
 * checks the result before returning it. DebuggerStepThrough makes the debugger step over these
 * pass-through calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.ConnectionRegistry
{
    [DebuggerStepThrough]
    public class ConnectionRegistryProvider : IDataSourceRegistryProvider
    {
        private IDataSourceRegistryProvider _registryProvider;

        public ConnectionRegistryProvider(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;
        }
        
        public string Title
        {
            get { return _registryProvider.Title; }
        }

        public string RegistryPath
        {
            get { return _registryProvider.RegistryPath; }
        }

        public string RegistryNavigateUrl
        {
            get { return _registryProvider.RegistryNavigateUrl; }
        }

        public IDictionary<String, ConnectionRegistryItem> Items
        {
            get { return _registryProvider.Items; }
        }

        /// <summary>
        /// A null or empty key returns null without reaching the inner provider. A null result or
        /// an item with zero parameters is rejected with ArgumentException, so callers get either
        /// null for a blank key or an item holding at least one parameter.
        /// </summary>
        public ConnectionRegistryItem Get(string key)
        {
            if (String.IsNullOrEmpty(key))
                return null;

            ConnectionRegistryItem item = _registryProvider.Get(key);

            if (item == null)
            {
                throw new ArgumentException(String.Format(Resources.ConnectionRegistry_GetItem_ItemNotFound, key));
            }
            
            if (item.Parameters.Count == 0)
            {
                throw new ArgumentException(String.Format(Resources.ConnectionRegistry_GetItem_NoParametersFound, key));
            }

            return item;
        }

        public void Update(string key, ConnectionRegistryItem item)
        {
            _registryProvider.Update(key, item);
        }

        public void Save(ConnectionRegistryItem item)
        {
            _registryProvider.Save(item);
        }

        public void Delete(ConnectionRegistryItem item)
        {
            _registryProvider.Delete(item);
        }
    }
}
