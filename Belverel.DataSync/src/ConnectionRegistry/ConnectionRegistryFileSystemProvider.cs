using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace Belverel.DataSync.ConnectionRegistry
{
    /// <summary>
    /// Connection Registry Evaluator
    /// Provides Simple File Storage Mechanism for Nodes
    /// </summary>
    public class ConnectionRegistryFileSystemProvider: IDataSourceRegistryProvider
    {
        private static readonly object SyncLock = new object();

        #region Constructors

        /// <summary>
        /// Connection Registry Constructor
        /// Initializes the Connections from the specified directory  
        /// </summary>
        public ConnectionRegistryFileSystemProvider()
        {
            Items = new Dictionary<string, ConnectionRegistryItem>(StringComparer.OrdinalIgnoreCase);
            GetConnectionRegistryItems();
        }

        /// <summary>
        /// Connection Registry Constructor
        /// Initializes the Connections from the specified directory  
        /// </summary>
        /// <param name="projectPath">Path to Project Directory evaluated first</param>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public ConnectionRegistryFileSystemProvider(string projectPath)
        {
            Items = new Dictionary<string, ConnectionRegistryItem>(StringComparer.OrdinalIgnoreCase);
            ProjectPath = projectPath;
            GetConnectionRegistryItems();
        }        

        #endregion

        #region Properties

        /// <summary>
        /// Dictionary Of all Items found
        /// </summary>
        public IDictionary<string, ConnectionRegistryItem> Items { get; set; }

        public string ProjectPath { get; set; }

        public string RegistryPath
        {
            get { return ProductInfo.ConnectionRegistryPath; }
        }

        public string RegistryNavigateUrl
        {
            get { return RegistryPath; }
        }

        public string Title
        {
            get { return "File System Connection Store"; }
        }

        #endregion

        #region Private Methods        

        private void GetConnectionRegistryItems()
        {
            var directory = new DirectoryInfo(RegistryPath);

            foreach (var file in directory.GetFiles("*.xml"))
            {
                try
                {
                    var item = GetConnectionRegistryItem(file.FullName);

                    if (item != null && !Items.ContainsKey(item.Key))
                    {
                        Items.Add(item.Key, item);
                    }
                }
                catch (ArgumentException)
                {
                }
            }
        }

        #endregion

        #region IDataSourceRegistryProvider methods

        /// <summary>
        /// Delete an Item from the Registry
        /// </summary>
        /// <param name="item"></param>
        public void Delete(ConnectionRegistryItem item)
        {
            var filename = Path.Combine(RegistryPath, item.Key + ".xml");

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            if (Items.ContainsKey(item.Key))
            {
                Items.Remove(item.Key);
            }
        }

        /// <summary>
        /// Get a DataConnection from the Registry, Uses the Current Project, Application
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ConnectionRegistryItem Get(string key)
        {
            return Get(ProjectPath, key);
        }

        /// <summary>
        /// Get a DataConnection Node from the Registry
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public ConnectionRegistryItem Get(string path, string key)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var filename = Path.Combine(path, key + ".xml");

                if (File.Exists(filename))
                {
                    var node = GetConnectionRegistryItem(filename);

                    if (node != null)
                    {
                        return node;
                    }
                }
            }

            var fullname = Path.Combine(RegistryPath, key + ".xml");

            if (File.Exists(fullname))
            {
                var node = GetConnectionRegistryItem(fullname);

                if (node != null)
                {
                    return node;
                }
            }

            throw new ArgumentException(string.Format("Unable to find the connection '{0}' Registry", key));
        }

        public ConnectionRegistryItem GetConnectionRegistryItem(string fileName)
        {
            lock (SyncLock)
            {
                return ConnectionRegistryItem.FromXmlFile(fileName);
            }
        }

        /// <summary>
        /// Save an Item to the File System and Cache
        /// </summary>
        /// <param name="item"></param>
        public void Save(ConnectionRegistryItem item)
        {
            lock (SyncLock)
            {
                var filename = Path.Combine(RegistryPath, item.Key + ".xml");

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                File.WriteAllText(filename, ConnectionRegistryItem.ToXmlString(item));

                Items[item.Key] = item;
            }
        }

        public void Update(string key, ConnectionRegistryItem item)
        {
            Save(item);
        }        

        #endregion

    }
}
