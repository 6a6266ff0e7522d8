/*
 * Runs an ordered list of install stages and stops at the first that fails. Each stage is started,
 * pre-validated, installed and post-validated. A false check or an exception logs the message,
 * rolls back that stage only and ends it as failed.
 */
using Belverel.Console.Web.Installer.Install;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.Console.Web.Installer
{
    internal class Installer
    {
        public List<InstallStage> InstallStages { get; private set; }

        public Installer()
        {
            InstallStages = new List<InstallStage>();
        }

        public bool Install()
        {
            for (int i = 0; i < this.InstallStages.Count; i++)
            {
                if(!Install(this.InstallStages[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Install(InstallStage stage)
        {
            try
            {
                stage.Start();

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
            catch(Exception ex)
            {
                stage.LogErrorMessage($"Error.{stage.GetType().Name}", ex.Message);
            }

            stage.Rollback();
            stage.End(false);

            return false;            
        }

        /// <summary>
        /// Only the last stage is asked to uninstall, and the result is always true; an empty stage
        /// list makes Last throw.
        /// </summary>
        public bool UnInstall()
        {
            InstallStages.Last().UnInstall();
            return true;
        }
    }
}
