/*
 * Assembles the installer for a service-only tenant. After the first stage it installs the service
 * files, registers the Windows service and configures it, then ends with the last stage; each
 * stage is built on the one before and runs in list order. Unlike the web setup, it has no IIS,
 * database or encryption stage and no .NET Framework or Core branch.
 */
using Belverel.Console.Web.Installer.Configuration;
using Belverel.Console.Web.Installer.Install;
using Belverel.Console.Web.Installer.InstallCore;
using System;
using System.IO;
using System.Reflection;

namespace Belverel.Console.Web.Installer
{
    internal class ServiceInstallerSetup
    {
        public static Installer GetInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            return GetInstaller(environment, tenant, tenant.WebConfiguration, tenant.ServiceConfiguration, tenant.DatabaseConfiguration, logCallback);
        }

        public static Installer GetInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, WebConfiguration web, ServiceConfiguration service, DatabaseConfiguration database, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            var dataSyncPath = environment.DataSyncPath;
            var ouvviDataSyncPath = Path.Combine(dataSyncPath, "Ouvvi");
            // Loading the DataSync Core assembly reads its version and throws when the file is
            // absent from DataSyncPath.
            var dataSyncVersion = Assembly.LoadFile(Path.Combine(dataSyncPath, "Belverel.DataSync.Core.dll")).GetName().Version;

            var installer = new Installer();
            var firstStage = new FirstStage(logCallback);
            var installFiles = new InstallServiceFilesStage(firstStage, logCallback) { SourceFolder = ouvviDataSyncPath, TargetFolder = tenant.TenantPath };
            var installService = new InstallServiceStage(installFiles, logCallback) { TargetFolder = tenant.ServicePath, Name = tenant.Name, ServiceName = service.ServiceName, ServiceUsername = service.Username, ServicePassword = service.Password };
            // The name and credentials come from the service parameter, but the agent name and
            // service URL are read from the tenant. The overload with fewer parameters passes
            // tenant.ServiceConfiguration as that parameter, so both read from the same object.
            var configureService = new ConfigureServiceStage(installService, logCallback) { TargetFolder = tenant.ServicePath, MessageSignatureKey = tenant.MessageSignatureKey, DataSyncFileVersion = dataSyncVersion, ServiceLocation = tenant.ServiceUrl, AgentName = tenant.ServiceConfiguration.AgentName };
            var lastStage = new LastStage(configureService, logCallback);
            installer.InstallStages.Add(firstStage);
            installer.InstallStages.Add(installFiles);
            installer.InstallStages.Add(installService);
            installer.InstallStages.Add(configureService);
            installer.InstallStages.Add(lastStage);
            
            return installer;
        }
    }
}
