using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Belverel.Backup.Wizard
{
    /// <summary>
    /// Starts a run with an empty working folder.
    /// </summary>
    public class Prepare : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            if (Directory.Exists(Global.WorkingDirectory))
                Directory.Delete(Global.WorkingDirectory, true);
            Directory.CreateDirectory(Global.WorkingDirectory);
        }
    }

    /// <summary>
    /// Backs the database up to BackupFileName in the working folder.
    /// </summary>
    public class BackupDatabase : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            string database = Setting(task, "Database");
            string file = Path.Combine(Global.WorkingDirectory, Setting(task, "BackupFileName"));

            using (SqlConnection connection = new SqlConnection(ConnectionString(task, "master")))
            using (SqlCommand command = new SqlCommand("BACKUP DATABASE @database TO DISK = @file WITH INIT", connection))
            {
                command.Parameters.AddWithValue("@database", database);
                command.Parameters.AddWithValue("@file", file);
                command.CommandTimeout = 0;
                connection.Open();
                command.ExecuteNonQuery();
            }
            log.WriteLine("Database {0} backed up to {1}.", database, file);
        }
    }

    /// <summary>
    /// Restores the database from the chosen backup file (a .zip made by the wizard is unpacked
    /// first), replacing the database of that name.
    /// </summary>
    public class RestoreDatabase : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            string database = Setting(task, "Database");
            string file = Path.Combine(Setting(task, "BackupPath"), Setting(task, "BackupFileName"));

            if (string.Equals(Path.GetExtension(file), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                string folder = Path.Combine(Global.WorkingDirectory, "restore");
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                ZipFile.ExtractToDirectory(file, folder);
                file = Directory.GetFiles(folder)[0];
            }

            using (SqlConnection connection = new SqlConnection(ConnectionString(task, "master")))
            using (SqlCommand command = new SqlCommand("RESTORE DATABASE @database FROM DISK = @file WITH REPLACE", connection))
            {
                command.Parameters.AddWithValue("@database", database);
                command.Parameters.AddWithValue("@file", file);
                command.CommandTimeout = 0;
                connection.Open();
                command.ExecuteNonQuery();
            }
            log.WriteLine("Database {0} restored from {1}.", database, file);
        }

        /// <summary>
        /// The name of the database a backup file holds (RESTORE HEADERONLY).
        /// </summary>
        public string GetDatabaseName(SqlConnection connection, string file)
        {
            bool wasOpen = connection.State == ConnectionState.Open;
            if (!wasOpen) connection.Open();
            try
            {
                using (SqlCommand command = new SqlCommand("RESTORE HEADERONLY FROM DISK = @file", connection))
                {
                    command.Parameters.AddWithValue("@file", file);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        return reader.Read() ? Convert.ToString(reader["DatabaseName"]) : string.Empty;
                    }
                }
            }
            finally
            {
                if (!wasOpen) connection.Close();
            }
        }
    }

    /// <summary>
    /// Packs the working folder's backup into ZipFileName and drops the unpacked file.
    /// </summary>
    public class CompressFiles : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            string zip = Path.Combine(Global.WorkingDirectory, Setting(task, "ZipFileName"));
            string file = Path.Combine(Global.WorkingDirectory, Setting(task, "BackupFileName"));

            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
            }
            File.Delete(file);
            log.WriteLine("Compressed to {0}.", zip);
        }
    }

    /// <summary>
    /// Encrypts every file of the working folder with AES under a key made from EncryptKey
    /// (PBKDF2 with a random salt, stored with the IV at the start of the file).
    /// </summary>
    public class EncryptFiles : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            string password = Setting(task, "EncryptKey");

            foreach (string file in Directory.GetFiles(Global.WorkingDirectory))
            {
                byte[] salt = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(salt);

                string encrypted = file + ".enc";
                using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, salt, 10000))
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key.GetBytes(32);
                    aes.GenerateIV();
                    using (FileStream output = File.Create(encrypted))
                    {
                        output.Write(salt, 0, salt.Length);
                        output.Write(aes.IV, 0, aes.IV.Length);
                        using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        using (FileStream input = File.OpenRead(file))
                        {
                            input.CopyTo(crypto);
                        }
                    }
                }
                File.Delete(file);
                File.Move(encrypted, file);
                log.WriteLine("Encrypted {0}.", Path.GetFileName(file));
            }
        }
    }

    /// <summary>
    /// Copies the working folder's files (FileMask, default all) to Destination.
    /// </summary>
    public class CopyFiles : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            string destination = Setting(task, "Destination");
            string mask = Setting(task, "FileMask");
            if (string.IsNullOrEmpty(mask)) mask = "*";

            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(Global.WorkingDirectory, mask))
            {
                string target = Path.Combine(destination, Path.GetFileName(file));
                File.Copy(file, target, true);
                log.WriteLine("Copied to {0}.", target);
            }
        }
    }

    /// <summary>
    /// Writes EventMessage to the application event log under EventSource.
    /// </summary>
    public class EventLogEntry : TaskAction
    {
        public override void Execute(Task task, TextWriter log)
        {
            string source = Setting(task, "EventSource");
            string message = Setting(task, "EventMessage");

            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, "Application");
            EventLog.WriteEntry(source, message, EventLogEntryType.Information);
            log.WriteLine(message);
        }
    }
}
