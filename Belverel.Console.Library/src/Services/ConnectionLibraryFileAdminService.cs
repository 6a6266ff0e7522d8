using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// The connection library kept as a folder of "{key}.dsreg" files, each holding one Connection element.
    /// </summary>
    public class ConnectionLibraryFileAdminService : IConnectionLibraryAdminService
    {
        private readonly string LibraryPath;

        public ConnectionLibraryFileAdminService(string libraryPath)
        {
            LibraryPath = libraryPath;
        }

        private string GetFileName(string key) => Path.Combine(LibraryPath, $"{key}.dsreg");

        private static RegistryItem ToRegistryItem(FileInfo file)
        {
            var configuration = File.ReadAllText(file.FullName);
            var connection = ConnectionRegistryProvider.GetConnectionRegistryItem(configuration);

            return new RegistryItem
            {
                Name = connection.Key ?? Path.GetFileNameWithoutExtension(file.Name),
                Description = connection.Description,
                DataType = connection.DataType,
                Configuration = configuration,
                Created = file.CreationTimeUtc,
                Updated = file.LastWriteTimeUtc
            };
        }

        public IEnumerable<RegistryItem> RegistryListGet()
        {
            if (!Directory.Exists(LibraryPath))
                return new List<RegistryItem>();

            return new DirectoryInfo(LibraryPath).GetFiles("*.dsreg").Select(ToRegistryItem).OrderBy(r => r.Name).ToList();
        }

        public RegistryItem RegistryGet(string registryItemName)
        {
            var file = new FileInfo(GetFileName(registryItemName));
            return file.Exists ? ToRegistryItem(file) : null;
        }

        public void RegistryAdd(RegistryItem registryItem)
        {
            Directory.CreateDirectory(LibraryPath);
            File.WriteAllText(GetFileName(registryItem.Name), registryItem.Configuration ?? string.Empty);
        }

        public void RegistryUpdate(RegistryItem registryItem)
        {
            RegistryAdd(registryItem);
        }

        public void RegistryDelete(string registryKey)
        {
            var fileName = GetFileName(registryKey);
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        public ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName)
        {
            var item = RegistryGet(registryItemName);
            return item == null ? null : ConnectionRegistryProvider.GetConnectionRegistryItem(item);
        }
    }
}
