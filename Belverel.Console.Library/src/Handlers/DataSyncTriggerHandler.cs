/*
 * Makes a trigger handler that also serves as the DataSync registry provider and security service,
 * so DataSync code can read, write and delete connection entries and encrypt values through this
 * console's services. Lookups read from the connection library and convert the result to the
 * DataSync item type by an XML round trip. Adds, updates and deletes go to the data service
 * registry, and encryption goes to SecurityServiceForDataSync. All of these use services that the
 * base class Init stores, so Init has to run first.
 */
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.TokenStore;
using System;
using System.Collections.Generic;
using ConnectionRegistryItem = Belverel.DataSync.ConnectionRegistryItem;

namespace Belverel.Console.Library.Handlers
{
    public abstract class DataSyncTriggerHandler : TriggerHandler, IDataSourceRegistryProvider, IDataSourceSecurityService
    {
        public IDictionary<string, ConnectionRegistryItem> Items
        {
            // A new empty dictionary is built on every read, so anything added to it is lost on
            // the next read.
            get { return new Dictionary<string, ConnectionRegistryItem> { }; }
        }

        public string RegistryPath
        {
            get { return null; }
        }

        public string RegistryNavigateUrl
        {
            get { return Settings.OuvviServiceUrl; }
        }

        public string Title
        {
            get { return null; }
        }

        public string ServiceUrl
        {
            get { return Settings.OuvviServiceUrl; }
        }

        /// <summary>
        /// Only SetConnectionLibrary assigns this; Get, Update, Save and Delete do not read it.
        /// </summary>
        public string Key { get; private set; }

        private ITokenStoreService tokenStoreService;
        public ITokenStoreService TokenStoreService
        {
            get
            {
                // A FileTokenStoreService is created on the first read, and that same instance is
                // returned after that.
                return tokenStoreService ?? (tokenStoreService = new FileTokenStoreService());
            }
        }

        public Belverel.DataSync.Interfaces.IDataSourceSecurityService DataSyncSecurityService
        {
            get { return this; }
        }

        public void SetConnectionLibrary(string name)
        {
            Key = name;
        }

        public ConnectionRegistryItem Get(string key)
        {
            // A null or empty key returns null, while a non-empty key that is absent from the
            // library throws ArgumentException.
            if (string.IsNullOrEmpty(key)) return null;

            var result = ConnectionLibrary.ConnectionRegistryItemGet(key);
            if (result != null)
            {
                // Yuck - Not sure why we have 2 ConnectionRegistryItem classes really..
                // This should really be the same class.
                return Belverel.DataSync.ConnectionRegistryItem.FromXmlString(ConnectionRegistryProvider.ToXmlString(result));
            }

            throw new ArgumentException(string.Format("Connection Library Item '{0}' not found in Library.", key));
        }

        public void Update(string key, ConnectionRegistryItem item)
        {
            // Update uses the key argument as both Name and Key, whereas Save takes both from
            // item.Key. In each case the whole item is stored as XML in Configuration.
            var registry = new RegistryItem
            {
                Name = key,
                Key = key,
                Description = item.Description,
                DataType = item.DataType,
                Configuration = Belverel.DataSync.ConnectionRegistryItem.ToXmlString(item)
            };
            DataService.RegistryUpdate(registry);
        }

        public void Save(ConnectionRegistryItem item)
        {
            var registry = new RegistryItem
            {
                Name = item.Key,
                Key = item.Key,
                Description = item.Description,
                DataType = item.DataType,
                Configuration = Belverel.DataSync.ConnectionRegistryItem.ToXmlString(item)
            };

            DataService.RegistryAdd(registry);
        }

        public void Delete(ConnectionRegistryItem item)
        {
            DataService.RegistryDelete(item.Key);
        }

        public string EncryptValue(string plainText)
        {
            return SecurityServiceForDataSync.EncryptString(plainText);
        }

        public string DecyptValue(string cipherText)
        {
            return SecurityServiceForDataSync.GetEncryptedString(cipherText);
        }
    }
}
