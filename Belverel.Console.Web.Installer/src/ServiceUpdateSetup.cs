/*
 * Builds a three-stage Installer that updates a tenant's service files and service configuration
 * from the data sync source folder. Each stage is constructed with the stage before it and given
 * source folders under DataSyncPath and the tenant's target paths. The stages are added to
 * InstallStages in that order. The version of the core data sync assembly is read first and handed
 * to the configure stage. The tenant must pass Helper.Validate before any stage is built.
 */
using Belverel.Console.Web.Installer.Configuration;
using Belverel.Console.Web.Installer.Install;
using Belverel.Console.Web.Installer.Update;
using System;
using System.IO;
using System.Reflection;

namespace Belverel.Console.Web.Installer
{
    class ServiceUpdateSetup
    {
        public static Installer GetUpdateInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            // Takes the web, service and database parts from the tenant itself.
            return GetUpdateInstaller(environment, tenant, tenant.WebConfiguration, tenant.ServiceConfiguration, tenant.DatabaseConfiguration, logCallback);
        }

        /// <summary>
        /// Assembly.LoadFile loads the core assembly into the current process and throws if the
        /// file is absent, and this happens before validation runs. An invalid tenant raises
        /// NotSupportedException. tenant.ServiceConfiguration must not be null, because its
        /// ServiceName is read without a check.
        /// </summary>
        public static Installer GetUpdateInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, WebConfiguration web, ServiceConfiguration service, DatabaseConfiguration database, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            var dataSyncSourcePath = environment.DataSyncPath;
            var webSourcePath = Path.Combine(dataSyncSourcePath, "Ouvvi");

            var assemblyFile = Assembly.LoadFile(Path.Combine(dataSyncSourcePath, "Belverel.DataSync.Core.dll"));
            var versionNumber = assemblyFile.GetName().Version;

            var validTenant = Helper.Validate(tenant);

            if (validTenant.IsValid)
            {
                var installer = new Installer();

                var updateFirstStage = new UpdateServiceFirstStage(logCallback)
                {
                    ServiceName = tenant.ServiceConfiguration.ServiceName,
                    Version = validTenant.Version
                };

                var updateInstallFilesStage = new UpdateInstallServiceFilesStage(updateFirstStage, logCallback)
                {
                    SourceFolder = webSourcePath,
                    TargetFolder = tenant.TenantPath
                };

                var updateConfigureServiceStage = new UpdateConfigureServiceStage(updateInstallFilesStage, logCallback)
                {
                    SourceFolder = Path.Combine(webSourcePath, "Service"),
                    TargetFolder = tenant.ServicePath,
                    DataSyncFileVersion = versionNumber,
                    ServiceLocation = tenant.ServiceUrl
                };


                installer.InstallStages.Add(updateFirstStage);
                installer.InstallStages.Add(updateInstallFilesStage);
                installer.InstallStages.Add(updateConfigureServiceStage);

                return installer;
            }
            else
            {
                throw new NotSupportedException("Cannot update an invalid configuration.");
            }
        }
    }

}
