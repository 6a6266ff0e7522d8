using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Azure
{
    /// <summary>
    /// Reader that lists the blobs of one container as file rows (FullFileName, Path, FileName, dates, Length,
    /// Checksum) and downloads their bodies as the row's blob. Read only: writes go to the null writer.
    /// </summary>
    [ProviderInfo(Name = "Windows Azure Blob Storage", Description = "Download Files from Azure Blob Storage", Group = "Azure")]
    [DataTransformAssemblyReference(AssemblyReference = "Azure.Storage.Common.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Azure.Storage.Blobs.dll")]
    public class AzureBlobDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup, IDataSourceRegistry
    {
        private ConnectionInterface _connectionIf;

        [Category("Connection")]
        [Description("The Azure Account Name")]
        public string AccountName { get; set; }

        internal string AccessKey { get; set; }

        [Category("Container")]
        [Description("The Azure Bucket to Connect")]
        public string ContainerName { get; set; }

        [Category("Settings")]
        [Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths { get; set; }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The identifier is the blob name, which GetBlobData reads back as the download name.
            dt.AddIdentifierColumn(typeof(string));

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();

            foreach (BlobItem blob in GetContainerClient().GetBlobs())
            {
                // Folder markers carry no content.
                if ((blob.Properties.ContentLength ?? 0) == 0)
                {
                    continue;
                }

                string entryName = blob.Name;
                DateTime modified = blob.Properties.LastModified?.UtcDateTime ?? DateTime.MinValue;
                DateTime created = blob.Properties.CreatedOn?.UtcDateTime ?? modified;

                DataTableStoreRow row = dt.NewRow();

                foreach (DataSchemaItem column in columns)
                {
                    switch (mapping.MapColumnToDestination(column))
                    {
                        case "FullFileName":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(WebFriendlyPaths ? entryName : entryName.Replace("/", "\\"), column.DataType);
                            break;
                        case "Path":
                            var path = entryName.LastIndexOf('/') < 0 ? string.Empty : entryName.Substring(0, entryName.LastIndexOf('/'));
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(WebFriendlyPaths ? path : path.Replace("/", "\\"), column.DataType);
                            break;
                        case "FileName":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(entryName.Substring(entryName.LastIndexOf('/') + 1), column.DataType);
                            break;
                        case "DateModified":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(modified, column.DataType);
                            break;
                        case "DateCreated":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(created, column.DataType);
                            break;
                        case "Length":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(blob.Properties.ContentLength ?? 0, column.DataType);
                            break;
                        case "Checksum":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(blob.Properties.ETag?.ToString().Trim('"'), column.DataType);
                            break;
                    }
                }

                if (dt.Rows.AddWithIdentifier(row, blob.Name) == DataTableStore.ABORT)
                {
                    break;
                }
            }

            return dt;
        }

        public override byte[] GetBlobData(DataCompareItem item, int index)
        {
            var name = item.GetSourceIdentifier<string>();

            using (var stream = new MemoryStream())
            {
                GetContainerClient().GetBlobClient(name).DownloadTo(stream);
                return stream.ToArray();
            }
        }

        public override string GetFileName(DataCompareItem item, int index)
        {
            return Path.GetFileName(item.GetSourceIdentifier<string>());
        }

        public override string GetFilePath(DataCompareItem item, int index)
        {
            // Drops any leading slash from the directory part of the blob name.
            return Utility.StripStartSlash(Path.GetDirectoryName(item.GetSourceIdentifier<string>()));
        }

        public override DataSchema GetDefaultDataSchema()
        {
            DataTable table = new DataTable
            {
                TableName = "AzureBlob",
                Columns =
                {
                    new DataColumn("FullFileName", typeof(string)) { MaxLength = 1024, Unique = true, AllowDBNull = false },
                    new DataColumn("Path", typeof(string)) { MaxLength = 1024, AllowDBNull = false },
                    new DataColumn("FileName", typeof(string)) { MaxLength = 260, AllowDBNull = false },
                    new DataColumn("DateCreated", typeof(DateTime)) { AllowDBNull = false },
                    new DataColumn("DateModified", typeof(DateTime)) { AllowDBNull = false },
                    new DataColumn("Length", typeof(long)) { AllowDBNull = false },
                    new DataColumn("Checksum", typeof(string)) { AllowDBNull = false }
                }
            };

            return new DataSchema(table);
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("AccountName", AccountName, GetConfigKey("AccountName")),
                new ProviderParameter("AccessKey", SecurityService.EncryptValue(AccessKey), GetConfigKey("AccessKey")),
                new ProviderParameter("ContainerName", ContainerName, GetConfigKey("ContainerName")),
                new ProviderParameter("WebFriendlyPaths", WebFriendlyPaths.ToString(), GetConfigKey("WebFriendlyPaths"))
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;
                    case "AccountName":
                        AccountName = p.Value;
                        break;
                    case "AccessKey":
                        // Kept encrypted; decrypted only when a client is built.
                        AccessKey = p.Value;
                        break;
                    case "ContainerName":
                        ContainerName = p.Value;
                        break;
                    case "WebFriendlyPaths":
                        if (bool.TryParse(p.Value, out bool webFriendly))
                        {
                            WebFriendlyPaths = webFriendly;
                        }
                        break;
                }
            }
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            Control host = Control.FromHandle(parent);
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = GetRegistryInterface();
            }

            _connectionIf.Font = host.Font;
            _connectionIf.Size = new System.Drawing.Size(host.Width, host.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            host.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            return !string.IsNullOrEmpty(AccountName) && !string.IsNullOrEmpty(ContainerName);
        }

        public IDataSourceReader GetReader() => this;

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                foreach (var p in item.Parameters)
                {
                    switch (p.Name)
                    {
                        case "AccountName":
                            AccountName = p.Value;
                            break;
                        case "AccessKey":
                            AccessKey = p.Value;
                            break;
                    }
                }
            }
        }

        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return this;
            }

            return new AzureBlobDataSourceReaderWithRegistry(this);
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("AccountName", AccountName),
                new ProviderParameter("AccessKey", SecurityService.EncryptValue(AccessKey))
            };
        }

        public static IEnumerable<string> GetContainers(IDataSourceSecurityService securityService, string accountName, string accessKey)
        {
            return AzureTableDataSourceReader.GetContainers(securityService, accountName, accessKey);
        }

        public BlobContainerClient GetContainerClient()
        {
            var service = new BlobServiceClient(
                AzureStorageEndpoint.Blob(AccountName),
                new StorageSharedKeyCredential(AccountName, SecurityService.DecyptValue(AccessKey)));

            return service.GetBlobContainerClient(ContainerName);
        }

        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            // As for the table reader: any configuration at design time, an "Azure" claim at run time.
            if (request.Mode == LicenseValidatorRequestMode.Design)
            {
                return new LicenseValidatorResponse(true);
            }

            if (request.GetClaims("Azure").Count > 0)
                return new LicenseValidatorResponse(true);

            return new LicenseValidatorResponse(false, "Azure", "A Azure Runtime License is required.");
        }
    }
}
