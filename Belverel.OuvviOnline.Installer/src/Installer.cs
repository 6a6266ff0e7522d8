/*
 * Runs an ordered list of install stages. Each stage goes through Start, PreValidate, Install,
 * PostValidate and End, and the whole run stops at the first stage that fails. A failed stage
 * rolls back only its own changes. InstallerSetup builds two three-stage pipelines, one for the
 * service and one for a shortcut. In each, the middle stage receives the first stage and the last
 * stage receives the middle one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.OuvviOnline.Installer.Install;
using Belverel.OuvviOnline.Installer.Configuration;

namespace Belverel.OuvviOnline.Installer
{
    class Installer
    {
        public List<InstallStage> InstallStages { get; private set; }

        public Installer()
        {
            InstallStages = new List<InstallStage>();
        }

        public Boolean Install()
        {
            // Stages run in list order. Stages that succeeded before a failure are not rolled back
            // here.
            for (var i = 0; i < InstallStages.Count; i++)
            {
                if (!Install(InstallStages[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public Boolean Install(InstallStage stage)
        {
            try
            {
                stage.Start();

                // A false PreValidate or PostValidate leads to Rollback and End(false) without
                // logging anything here. Only an exception gets logged.
                if (stage.PreValidate())
                {
                    stage.Install();

                    if (stage.PostValidate())
                    {
                        stage.End(true);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message key is "Error." plus the stage's type name, for example
                // "Error.InstallServiceStage".
                stage.LogErrorMessage("Error." + stage.GetType().Name, ex.Message);
            }

            // Rollback any changes
            stage.Rollback();
            // An exception thrown by Rollback or End is not caught and leaves this method.
            stage.End(false);
            return false;
        }

        public Boolean UnInstall()
        {
            // Only the last stage is asked to uninstall. Last() throws if the list is empty, and
            // the method reports true whenever it returns.
            InstallStages.Last().UnInstall();
            return true;
        }
    }

    class InstallerSetup
    {
        public static Installer GetServiceInstaller(EnvironmentConfiguration env, TenantConfiguration tenant, Action<InstallStageLogSeverity, String, String> logCallback)
        {
            var install = new Installer();
            // Each stage is handed the stage before it, and they are added in the same order they
            // will run.
            var stageFirst = new FirstStage(logCallback);
            var stageInstallService = new InstallServiceStage(env, tenant, stageFirst, logCallback);
            var stageLast = new LastStage(stageInstallService, logCallback);

            install.InstallStages.Add(stageFirst);
            install.InstallStages.Add(stageInstallService);
            install.InstallStages.Add(stageLast);

            return install;
        }

        public static Installer GetShortcutInstaller(EnvironmentConfiguration env, TenantConfiguration tenant, Action<InstallStageLogSeverity, String, String> logCallback)
        {
            var install = new Installer();
            var stageFirst = new FirstStage(logCallback);
            var stageInstallShortcut = new InstallShortcutStage(env, tenant, stageFirst, logCallback);
            var stageLast = new LastStage(stageInstallShortcut, logCallback);

            install.InstallStages.Add(stageFirst);
            install.InstallStages.Add(stageInstallShortcut);
            install.InstallStages.Add(stageLast);

            return install;
        }
    }
}
