/*
 * Keeps connection registry entries as .dsreg XML files in one directory and mirrors them in a
 * case-insensitive dictionary keyed by each item's Key. The path constructor scans the directory
 * once; the parameterless one leaves RegistryPath null, so nothing is loaded. Get reads the file
 * from disk on every call instead of consulting Items, while Save and Delete change both the file
 * and Items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.ConnectionRegistry
{
    public class ConnectionRegistryOuvviSolutionProvider : IDataSourceRegistryProvider
    {
        /// <summary>
        /// Static, so reads and writes are serialized across all provider instances, not just calls
        /// on one instance.
        /// </summary>
        private static readonly object LockObject = new object();

        private IDictionary<String, ConnectionRegistryItem> _items;
        private string _registryPath;

        public ConnectionRegistryOuvviSolutionProvider()
        {
            Items = new Dictionary<String, ConnectionRegistryItem>(StringComparer.OrdinalIgnoreCase);
            LoadAll();
        }

        public ConnectionRegistryOuvviSolutionProvider(string path)
        {
            Items = new Dictionary<String, ConnectionRegistryItem>(StringComparer.OrdinalIgnoreCase);
            RegistryPath = path;
            LoadAll();
        }

        public IDictionary<String, ConnectionRegistryItem> Items
        {
            get { return this._items; }
            set { this._items = value; }
        }

        public string RegistryPath
        {
            get { return this._registryPath; }
            set { this._registryPath = value; }
        }

        public string RegistryNavigateUrl
        {
            get { return RegistryPath; }
        }

        public string Title
        {
            get { return "Ouvvi Solution"; }
        }

        private void LoadAll()
        {
            if (RegistryPath == null)
                return;

            DirectoryInfo directoryInfo = new DirectoryInfo(RegistryPath);

            // Files that fail to parse raise ArgumentException from ConnectionRegistryItem.FromXml
            // and are skipped. When two files carry the same key, the first one enumerated stays
            // and later ones are dropped.
            foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.dsreg"))
            {
                try
                {
                    ConnectionRegistryItem provider = GetConnectionRegistryItem(fileInfo.FullName);

                    if (provider != null && !Items.ContainsKey(provider.Key))
                    {
                        Items.Add(provider.Key, provider);
                    }
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public void Delete(ConnectionRegistryItem item)
        {
            // The file name comes from item.Key. A missing file or an absent key is ignored, so
            // deleting the same item twice does not throw.
            String filePath = Path.Combine(RegistryPath, String.Format("{0}.dsreg", item.Key));

            if (File.Exists(filePath))
                File.Delete(filePath);

            if ( Items.ContainsKey(item.Key) )
                Items.Remove(item.Key);
        }

        public ConnectionRegistryItem Get(string key)
        {
            // The path is built by plain concatenation, so RegistryPath needs a trailing directory
            // separator for the file to be found inside the directory. A missing file ends in the
            // ArgumentException below.
            String filePath = String.Format("{0}{1}.dsreg", RegistryPath, key);

            if (File.Exists(filePath))
            {//Load From Xml
                ConnectionRegistryItem item = GetConnectionRegistryItem(filePath);

                if (item != null)
                {
                    return item;
                }
            }
            throw new ArgumentException(String.Format(Resources.RegistryProviderNoItemFound, key));
        }

        public ConnectionRegistryItem GetConnectionRegistryItem(String fileName)
        {
            lock (LockObject)
            {
                return ConnectionRegistryItem.FromXmlFile(fileName);
            }
        }

        public void Save(ConnectionRegistryItem item)
        {
            lock (LockObject)
            {
                string filePath = String.Format("{0}{1}.dsreg", RegistryPath, item.Key);

                // The old file is removed before writing. If the write then throws, that file is
                // already gone and Items is left unchanged.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                
                File.WriteAllText(filePath, ConnectionRegistryItem.ToXmlString(item));

                // Add this to the in memory items
                Items[item.Key] = item;
            }
        }

        /// <summary>
        /// The key argument is not used; the item is saved under its own Key.
        /// </summary>
        public void Update(string key, ConnectionRegistryItem item)
        {
            Save(item);
        }
    }
}
