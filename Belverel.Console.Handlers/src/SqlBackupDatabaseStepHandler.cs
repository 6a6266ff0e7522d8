/*
 * Backs up a SQL Server database to a file path and can then compress that file into a zip archive
 * next to it. Execute first makes sure the target folder exists locally. It then opens a
 * connection from the tokenised connection string and builds a BACKUP DATABASE statement whose
 * optional WITH clause comes from the step data. The database, file path, name and description are
 * passed as parameters rather than written into the text. When zipping is on and the backup file
 * exists at that path from this process, it is copied into a single-entry archive and the original
 * is deleted.
 */
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "SQL DATABASE Backup", Description = "Backup a SQL Server Database.")]
    public class SqlBackupDatabaseStepHandler : StepHandler<SqlBackupDatabaseStepData>
    {
        public override StepExecuteResult Execute(SqlBackupDatabaseStepData data)
        {
            // Only the folder part is created; a bare file name has no directory part, so nothing
            // is created for it.
            if (!string.IsNullOrEmpty(data.BackupToFileName))
            {
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(data.BackupToFileName)) && !Directory.Exists(Path.GetDirectoryName(data.BackupToFileName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(data.BackupToFileName));
            }

            SecureSqlConnectionString connectionString = new SecureSqlConnectionString(SecurityServiceForDataSync, Tokeniser.Expand(data.ConnectionString, Tokens));

            using (SqlConnection connection = new SqlConnection(connectionString.GetConnectionString()))
            {
                if(connection.State != ConnectionState.Open)
                    connection.Open();

                string strBackup = "BACKUP DATABASE @Database TO DISK = @BackupToFileName";
                // optionsFlag stays true until the first option writes " WITH "; optionFlag then
                // makes every later option start with a comma. Example: DIFFERENTIAL plus a backup
                // name gives "... TO DISK = @BackupToFileName WITH DIFFERENTIAL , Name =
                // @BackupName ".
                bool optionFlag = false;
                bool optionsFlag = true;


                if (!string.IsNullOrEmpty(data.BackupOption))
                {
                    // Any value other than DIFFERENTIAL, compared without case, adds nothing, so
                    // the statement stays a full backup.
                    if (data.BackupOption.Equals("DIFFERENTIAL", StringComparison.OrdinalIgnoreCase))
                    {
                        if (optionsFlag)
                        {
                            strBackup += " WITH ";
                            optionsFlag = false;
                        }

                        if (optionFlag)
                            strBackup += ", ";

                        strBackup += "DIFFERENTIAL ";
                        optionFlag = true;
                    }
                }

                if (!string.IsNullOrEmpty(data.BackupName))
                {
                    if (optionsFlag)
                    {
                        strBackup += " WITH ";
                        optionsFlag = false;
                    }

                    if (optionFlag)
                        strBackup += ", ";

                    strBackup += "Name = @BackupName ";
                    optionFlag = true;
                }

                if (!string.IsNullOrEmpty(data.BackupDescription))
                {
                    if (optionsFlag)
                    {
                        strBackup += " WITH ";
                        optionsFlag = false;
                    }

                    if (optionFlag)
                        strBackup += ", ";

                    strBackup += "DESCRIPTION = @BackupDescription ";
                    optionFlag = true;
                }

                // Only OVERWRITE is recognised, and it is written as FORMAT; any other backup set
                // value adds no option.
                if (!string.IsNullOrEmpty(data.BackupSetOption))
                {
                    if (data.BackupSetOption.Equals("OVERWRITE", StringComparison.OrdinalIgnoreCase))
                    {
                        if (optionsFlag)
                        {
                            strBackup += " WITH ";
                            optionsFlag = false;
                        }

                        if (optionFlag)
                            strBackup += ", ";

                        strBackup += "FORMAT ";
                        optionFlag = true;
                    }
                }

                using (SqlCommand cmd = new SqlCommand(strBackup, connection))
                {
                    // CommandTimeOut is text and must parse as a whole number of seconds here, or
                    // Convert throws before the backup runs.
                    cmd.CommandTimeout = Convert.ToInt32(data.CommandTimeOut, CultureInfo.InvariantCulture);
                    cmd.CommandType = CommandType.Text;
                    // All four parameters are added whatever options were chosen; a null value is
                    // sent as DBNull.
                    cmd.Parameters.AddWithValue("@Database", (object)data.Database ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BackupToFileName", (object)data.BackupToFileName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BackupName", (object)data.BackupName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BackupDescription", (object)data.BackupDescription ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }

            if (BooleanHelper.GetBoolValue(data.ZipBackup))
            {
                if (!string.IsNullOrEmpty(data.BackupToFileName))
                {
                    // File.Exists is checked from this process, so if the path the server wrote to
                    // cannot be seen from here, the zip step is skipped without an error.
                    if (File.Exists(data.BackupToFileName))
                    {
                        // Example: D:\Backups\Sales.bak gives the archive D:\Backups\Sales.zip,
                        // holding one entry named Sales.bak.
                        var backupZipFile = Path.Combine(Path.GetDirectoryName(data.BackupToFileName), Path.GetFileNameWithoutExtension(data.BackupToFileName)) + ".zip";
                        var entryFileName = Path.GetFileName(data.BackupToFileName);

                        // The backup file is opened read-only with read sharing, and the stream
                        // stays open until the archive has been fully written and disposed.
                        using (FileStream fileToBackupStream = File.Open(data.BackupToFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // ZipArchiveMode.Create throws if the .zip already exists, so an archive
                            // left by an earlier run with the same file name is replaced.
                            if (File.Exists(backupZipFile))
                                File.Delete(backupZipFile);
                            using (ZipArchive zip = ZipFile.Open(backupZipFile, ZipArchiveMode.Create))
                            {
                                ZipArchiveEntry entry = zip.CreateEntry(entryFileName);

                                using (Stream destination = entry.Open())
                                {
                                    fileToBackupStream.CopyTo(destination);
                                }
                            }
                        }

                        // The uncompressed backup is deleted only after both the archive and the
                        // source stream are closed, which leaves just the .zip.
                        File.Delete(data.BackupToFileName);
                    }
                }
            }

            return StepExecuteResult.Success;
        }
    }
}
