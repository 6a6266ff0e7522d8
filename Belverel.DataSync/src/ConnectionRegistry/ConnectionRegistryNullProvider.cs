/*
 * Provides a registry that stores nothing. Every lookup returns null, and Save, Update and Delete
 * do nothing. Items starts empty, and this class never adds to it.
 */
using Belverel.DataSync.Interfaces;
using System.Collections;
using System.Collections.Generic;

namespace Belverel.DataSync.ConnectionRegistry
{
    public class ConnectionRegistryNullProvider: IDataSourceRegistryProvider
    {
        #region IDataSourceRegistryProvider Implementation

        /// <summary>
        /// Dictionary of Items
        /// </summary>
        public IDictionary<string, ConnectionRegistryItem> Items { get; } = new Dictionary<string, ConnectionRegistryItem>();

        public string RegistryPath
        {
            get { return null; }
        }

        public string RegistryNavigateUrl
        {
            get { return null; }
        }

        public string Title
        {
            get { return null; }
        }

        public void Delete(ConnectionRegistryItem item)
        {           
        }

        /// <summary>
        /// Returns null for every key instead of throwing, unlike a lookup that finds nothing in
        /// the file-system provider.
        /// </summary>
        public ConnectionRegistryItem Get(string key)
        {
            return null;
        }

        /// <summary>
        /// Discards the item: Items is not updated, so a later Get still returns null.
        /// </summary>
        public void Save(ConnectionRegistryItem item)
        {
        }

        public void Update(string key, ConnectionRegistryItem item)
        {
        }       

        #endregion
    }
}
