using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Massive;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// The connection library kept in the Registry table of the server database.
    /// </summary>
    public class ConnectionLibraryAdminService : IConnectionLibraryAdminService
    {
        private readonly IConnectionStringService ConnectionStringService;
        private readonly ILogService LogService;

        public ConnectionLibraryAdminService(IConnectionStringService connectionStringService, ILogService logService)
        {
            ConnectionStringService = connectionStringService;
            LogService = logService;
        }

        private DynamicModel RegistryModel => new DynamicModel(ConnectionStringService.DBConnectionString, "[Registry]", "ID");

        public IEnumerable<RegistryItem> RegistryListGet()
        {
            try
            {
                return RegistryModel.All("", "[Name]").Select(ToRegistryItem).ToList();
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public RegistryItem RegistryGet(string registryItemName)
        {
            try
            {
                var item = RegistryModel.All("[Name]=@0", "", 1, "*", registryItemName).FirstOrDefault();
                return item == null ? null : ToRegistryItem(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void RegistryAdd(RegistryItem registryItem)
        {
            try
            {
                var result = RegistryModel.Insert(new
                {
                    Name = registryItem.Name,
                    Description = DbHelper.OrDBNullAndTrim(registryItem.Description),
                    DataType = DbHelper.OrDBNullAndTrim(registryItem.DataType),
                    Configuration = DbHelper.OrDBNull(registryItem.Configuration),
                    Created = registryItem.Created ?? DateTimeHelper.UtcNow,
                    CreatedBy = DbHelper.OrDBNullAndTrim(registryItem.CreatedBy),
                    Updated = registryItem.Updated ?? DateTimeHelper.UtcNow,
                    UpdatedBy = DbHelper.OrDBNullAndTrim(registryItem.UpdatedBy ?? registryItem.CreatedBy)
                });

                if (result != null && result != DBNull.Value)
                    registryItem.ID = Convert.ToInt32(result, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void RegistryUpdate(RegistryItem registryItem)
        {
            try
            {
                RegistryModel.Execute("UPDATE [Registry] SET [Description]=@0, [DataType]=@1, [Configuration]=@2, [Updated]=@3, [UpdatedBy]=@4 WHERE [Name]=@5",
                    DbHelper.OrDBNullAndTrim(registryItem.Description),
                    DbHelper.OrDBNullAndTrim(registryItem.DataType),
                    DbHelper.OrDBNull(registryItem.Configuration),
                    registryItem.Updated ?? DateTimeHelper.UtcNow,
                    DbHelper.OrDBNullAndTrim(registryItem.UpdatedBy),
                    registryItem.Name);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void RegistryDelete(string registryKey)
        {
            try
            {
                RegistryModel.Delete(null, "[Name]=@0", registryKey);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName)
        {
            var item = RegistryGet(registryItemName);
            return item == null ? null : ConnectionRegistryProvider.GetConnectionRegistryItem(item);
        }

        private static RegistryItem ToRegistryItem(IDictionary<string, object> value)
        {
            return new RegistryItem
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                Description = (string)value["Description"],
                DataType = (string)value["DataType"],
                Configuration = (string)value["Configuration"],
                Created = (DateTime?)value["Created"],
                CreatedBy = (string)value["CreatedBy"],
                Updated = (DateTime?)value["Updated"],
                UpdatedBy = (string)value["UpdatedBy"]
            };
        }
    }
}
