/*
 * Backs up the SQL Server database to a file through DataService.BackupDatabase and logs the
 * resulting size. The timeout can be given as a TimeSpan string or as a plain number of seconds.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;

namespace Belverel.Console.Handlers
{
    public class OuvviSqlBackupDatabaseStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Backup Timeout", RequiredField = true)]
        public string BackupTimeOut { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Backup Filename", RequiredField = true)]
        public string BackupToFileName { get; set; }

        public OuvviSqlBackupDatabaseStepData()
        {
            // The default timeout string is "00:03:00".
            BackupTimeOut = TimeSpan.FromMinutes(3).ToString();
            BackupToFileName = @"|DataDirectory|Backup\Ouvvi-{{FILEDATE}}-{{FILETIME}}.bck";
        }
    }

    [Designer(DisplayName = "Ouvvi DATABASE Backup", Description = "Backup the Ouvvi SQL Server Database. (For LocalDb)")]
    public class OuvviSqlBackupDatabaseStepHandler : StepHandler<OuvviSqlBackupDatabaseStepData>
    {
        public override StepExecuteResult Execute(OuvviSqlBackupDatabaseStepData data)
        {
            long backupSize = 0;
            // The TimeSpan form is tried first, so "00:03:00" becomes 180 seconds, and the int
            // cast drops any fractional seconds. The integer branch runs only for text that
            // TimeSpan rejects.
            if (TimeSpan.TryParse(data.BackupTimeOut, out var timeout))
            {
                backupSize = DataService.BackupDatabase(data.BackupToFileName, (int)timeout.TotalSeconds);
            }
            else if (int.TryParse(data.BackupTimeOut, out var iTimeout))
            {
                backupSize = DataService.BackupDatabase(data.BackupToFileName, iTimeout);
            }
            else
            {
                // Any other text stops the step with an exception rather than an error result, and
                // no backup is attempted.
                throw new ArgumentException($"Backup Timeout '{data.BackupTimeOut}' is not a valid time span or number of seconds.");
            }

            // A size of zero still returns Success, and only the log
            // message is left out.
            if (backupSize > 0)
            {
                // Integer division means 5,000,000 bytes logs as 4882Kb.
                LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, "OuvviSqlBackupDatabase", "Database backup completed successfully.", $"Backup File size {backupSize / 1024}Kb");
            }

            return StepExecuteResult.Success;
        }
    }
}
