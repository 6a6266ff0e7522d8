/*
 * Assembles the installer for a web tenant. It reads the DataSync Core assembly version, builds a
 * chain of stages in which each stage's constructor receives the one before it, and adds the
 * stages to the installer's list, whose order is the run order. Each stage copies its settings
 * from the tenant, web, service and database configurations when it is built. The .NET Framework
 * build adds stages for IIS configuration, the database, an optional service and Web.config
 * encryption. The other build uses the Core variants and ends after the database stage.
 */
using Belverel.Console.Web.Installer.Configuration;
using Belverel.Console.Web.Installer.Install;
using Belverel.Console.Web.Installer.InstallCore;
using System;
using System.IO;
using System.Reflection;

namespace Belverel.Console.Web.Installer
{
    internal class InstallerSetup
    {
        /// <summary>
        /// Convenience overload that takes the web, service and database parts from the tenant
        /// itself.
        /// </summary>
        public static Installer GetInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            return GetInstaller(environment, tenant, tenant.WebConfiguration, tenant.ServiceConfiguration, tenant.DatabaseConfiguration, logCallback);
        }

        public static Installer GetInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, WebConfiguration web, ServiceConfiguration service, DatabaseConfiguration database, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            var dataSyncPath = environment.DataSyncPath;
            var ouvviDataSyncPath = Path.Combine(dataSyncPath, "Ouvvi");
            // Assembly.LoadFile loads the DataSync Core library into this process to read its
            // assembly version. It throws if the file is missing, so the environment's
            // DataSyncPath must hold that file.
            var dataSyncVersion = Assembly.LoadFile(Path.Combine(dataSyncPath, "Belverel.DataSync.Core.dll")).GetName().Version;

            var installer = new Installer();
            var firstStage = new FirstStage(logCallback);
            // Files are copied from the Ouvvi folder of the DataSync install into the tenant
            // folder.
            var installFiles = new InstallFilesStage(firstStage, logCallback) { SourceFolder = ouvviDataSyncPath, TargetFolder = tenant.TenantPath };
            var installIIS = new InstallIISAppStage(installFiles, logCallback) { Name = web.Name, TCPPort = web.Port, HostHeader = web.HostHeader, WebFolder = tenant.WebPath, AppPoolUsername = web.Username, AppPoolPassword = web.Password, AuthMode = tenant.AuthMode };

            // If we are running a install for Net Core SDK then we run a slightly different set of commands
            if (EnvironmentConfiguration.NET48)
            {
                var configureIIS                    = new ConfigureIISAppStage(installIIS, logCallback) { TargetFolder = tenant.WebPath,  MessageSignatureKey = tenant.MessageSignatureKey, DataSyncFileVersion = dataSyncVersion, AuthMode = tenant.AuthMode };
                // The database login granted is the application pool account from the web
                // configuration, separate from the SQL credentials used to connect.
                var installDB                       = new InstallDatabaseStage(configureIIS, logCallback) { ServerName = database.ServerName, DatabaseName = database.DatabaseName, LoginName = web.Username, Username = database.Username, Password = database.Password, Encrypt = database.Encrypt, TrustServerCertificate = database.TrustServerCertificate };
                var configureDatabase               = new ConfigureDatabaseStage(installDB, logCallback) { TargetFolder = tenant.TenantPath, ConnectionString = database.GetConnectionString() };

                // A null service configuration leaves out the service stages; the rest of the
                // sequence is unchanged.
                if (service != null) 
                {
                    // This stage's constructor receives configureIIS, while the list runs it after
                    // configureDatabase; the run order follows the list.
                    var installService = new InstallServiceStage(configureIIS, logCallback) { TargetFolder = tenant.ServicePath, Name = tenant.Name, ServiceName = service.ServiceName, ServiceUsername = service.Username, ServicePassword = service.Password };
                    // The service is pointed at the web configuration's ServiceUrl.
                    var configureService = new ConfigureServiceStage(installService, logCallback) { TargetFolder = tenant.ServicePath, MessageSignatureKey = tenant.MessageSignatureKey, DataSyncFileVersion = dataSyncVersion, ServiceLocation = web.ServiceUrl };
                    var encryptWeb = new EncryptIISAppStage(configureService, logCallback) { TargetFolder = tenant.WebPath, EncryptWebConfig = tenant.EncryptWebConfig };
                    var lastStage = new LastStage(encryptWeb, logCallback);

                    installer.InstallStages.Add(firstStage);
                    installer.InstallStages.Add(installFiles);
                    installer.InstallStages.Add(installIIS);
                    installer.InstallStages.Add(configureIIS);
                    installer.InstallStages.Add(installDB);
                    installer.InstallStages.Add(configureDatabase);
                    installer.InstallStages.Add(installService);
                    installer.InstallStages.Add(configureService);
                    installer.InstallStages.Add(encryptWeb);
                    installer.InstallStages.Add(lastStage);                
                }
                else
                {
                    // Without a service, the encryption stage follows the database configuration
                    // directly.
                    var encryptWeb = new EncryptIISAppStage(configureDatabase, logCallback) { TargetFolder = tenant.WebPath, EncryptWebConfig = tenant.EncryptWebConfig };
                    var lastStage = new LastStage(encryptWeb, logCallback);

                    installer.InstallStages.Add(firstStage);
                    installer.InstallStages.Add(installFiles);
                    installer.InstallStages.Add(installIIS);
                    installer.InstallStages.Add(configureIIS);
                    installer.InstallStages.Add(installDB);
                    installer.InstallStages.Add(configureDatabase);
                    installer.InstallStages.Add(encryptWeb);
                    installer.InstallStages.Add(lastStage);
                }
            }
            else 
            {
                // The Core branch uses Core variants for IIS and database configuration. It adds
                // no service or encryption stage, even when a service configuration is passed.
                var configureIIS = new ConfigureIISCoreAppStage(installIIS, logCallback) { TargetFolder = tenant.WebPath, MessageSignatureKey = tenant.MessageSignatureKey, DataSyncFileVersion = dataSyncVersion, AuthMode = tenant.AuthMode };
                var installDB = new InstallDatabaseStage(configureIIS, logCallback) { ServerName = database.ServerName, DatabaseName = database.DatabaseName, LoginName = web.Username, Username = database.Username, Password = database.Password, Encrypt = database.Encrypt, TrustServerCertificate = database.TrustServerCertificate};
                var configureDatabase = new ConfigureDatabaseCoreStage(installDB, logCallback) { TargetFolder = tenant.TenantPath, ConnectionString = database.GetConnectionString() };
                var lastStage = new LastStage(configureDatabase, logCallback);

                installer.InstallStages.Add(firstStage);
                installer.InstallStages.Add(installFiles);
                installer.InstallStages.Add(installIIS);
                installer.InstallStages.Add(configureIIS);
                installer.InstallStages.Add(installDB);
                installer.InstallStages.Add(configureDatabase);
                installer.InstallStages.Add(lastStage);
            }
            return installer;
        }
    }
}
