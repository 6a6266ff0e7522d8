/*
 * Builds the Installer that updates a tenant's web site and, when a service configuration is
 * given, its service as well. It reads the version of the core data sync assembly under
 * DataSyncPath and validates the tenant with Helper.Validate. It then creates a first stage, a
 * file copy stage, an IIS application stage and an optional service stage. Every later stage is
 * constructed with the first stage, and all are added to InstallStages in that order.
 */
using Belverel.Console.Web.Installer.Configuration;
using Belverel.Console.Web.Installer.Install;
using Belverel.Console.Web.Installer.Update;
using System;
using System.IO;
using System.Reflection;
namespace Belverel.Console.Web.Installer
{
    class UpdateSetup
    {
        public static Installer GetUpdateInstaller(EnvironmentConfiguration environment, TenantConfiguration tenant, Action<InstallStageLogSeverity, string, string> logCallback)
        {
            // Passes the tenant's own parts, so the service stage is included only when the tenant
            // has a ServiceConfiguration.
            return GetUpdateInstaller(environment, tenant, tenant.WebConfiguration, tenant.ServiceConfiguration, tenant.DatabaseConfiguration, logCallback);
        }

        /// <summary>
        /// An invalid tenant raises NotSupportedException. tenant.WebConfiguration must not be
        /// null, since the files stage reads its Name without a null check. The service stage takes
        /// its location from web.ServiceUrl, so web must not be null whenever service is given.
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

                var updateFirstStage = new UpdateFirstStage(logCallback)
                {
                    SiteName = tenant?.WebConfiguration?.Name,
                    ServiceName = tenant?.ServiceConfiguration?.ServiceName,
                    Version = validTenant.Version
                };

                var updateInstallFilesStage = new UpdateInstallFilesStage(updateFirstStage, logCallback)
                {
                    SiteName = tenant.WebConfiguration.Name,
                    SourceFolder = webSourcePath,
                    TargetFolder = tenant.TenantPath
                };

                var updateIISAppStage = new UpdateConfigureIISAppStage(updateFirstStage, logCallback)
                {
                    SiteName = tenant?.WebConfiguration?.Name,
                    SourceFolder = Path.Combine(webSourcePath, "Web"),
                    TargetFolder = tenant.WebPath,
                    DataSyncFileVersion = versionNumber
                };



                installer.InstallStages.Add(updateFirstStage);
                installer.InstallStages.Add(updateInstallFilesStage);
                installer.InstallStages.Add(updateIISAppStage);

                // The service argument only decides whether this stage exists. Its folders and
                // version come from the tenant and from the assembly read above.
                if (service != null)
                {
                    var updateConfigureServiceStage = new UpdateConfigureServiceStage(updateFirstStage, logCallback)
                    {
                        SourceFolder = Path.Combine(webSourcePath, "Service"),
                        TargetFolder = tenant.ServicePath,
                        DataSyncFileVersion = versionNumber,
                        ServiceLocation = web.ServiceUrl
                    };

                    installer.InstallStages.Add(updateConfigureServiceStage);
                }

                return installer;
            }
            else
            {
                throw new NotSupportedException("Cannot update an invalid configuration.");
            }
        }
    }

}
