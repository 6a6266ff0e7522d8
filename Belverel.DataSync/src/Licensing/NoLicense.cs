/*
 * Evaluation license used when no valid subscription is found. It caps synchronisation size and
 * mode, and limits the trial to a fixed period after installation, judged by the uninstaller's
 * file time.
 */
using System;
using System.IO;
using Belverel.DataSync;
using Belverel.DataSync.Engine;

namespace Belverel.Licensing
{
    internal class NoLicense : StdEditionLicense
    {
        private const int ROW_LIMIT = 5000;
        private const int COLUMN_LIMIT = 30;
        private const int INSTALL_DAYS = 60;

        public override bool MaintenanceExpired => false;

        public NoLicense(DateTime expires)
            : base("EVALUATION", expires, expires, 1)
        {
            IsUnlicensed = true;
        }
        
        /// <summary>
        /// Exceeds the limits when incremental A-to-B sync is requested, when either table has more
        /// than 5000 rows (5000 passes, 5001 fails), or when more than 30 columns are included.
        /// </summary>
        public override bool DoesExceedLicenseLimits(SynchronisationOption syncMode, DataCompare dataCompare)
        {
            if (syncMode == SynchronisationOption.SyncAtoBIncremental)
            {
                return true;
            }

            if (dataCompare.TableA.Rows.Count > ROW_LIMIT)
            {
                return true;
            }
            if (dataCompare.TableB.Rows.Count > ROW_LIMIT)
            {
                return true;
            }
            if (dataCompare.Schema.GetIncludedColumns().Count > COLUMN_LIMIT)
            {
                return true;
            }

            return false;
        }

        public override bool DoesExceedLicenseInstallPeriod()
        {
            // A missing uninstaller counts as exceeded. Otherwise the trial is allowed for 60 days
            // from its last write time: a file written on day 0 passes until the same time on day
            // 60.
            var uninstaller = new FileInfo(Path.Combine(ProductInfo.ApplicationDirectory, "unins000.exe"));
            if (uninstaller.Exists)

            {
                if (DateTime.Now < uninstaller.LastWriteTime.AddDays(INSTALL_DAYS))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
