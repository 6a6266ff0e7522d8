using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Belverel.Backup.Wizard
{
    /// <summary>
    /// The work one task does. Settings may hold $NAME$ placeholders: each is replaced by the
    /// task's setting of that name (any case), and $DATE$ / $TIME$ by the current date
    /// (yyyyMMdd) and time (HHmmss).
    /// </summary>
    public abstract class TaskAction
    {
        private static readonly Regex placeholder = new Regex(@"\$(\w+)\$");

        public abstract void Execute(Task task, TextWriter log);

        public string ExpandControlCommands(Task task, string text)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;

            return placeholder.Replace(text, delegate(Match m)
            {
                string name = m.Groups[1].Value;
                switch (name.ToUpperInvariant())
                {
                    case "DATE":
                        return DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    case "TIME":
                        return DateTime.Now.ToString("HHmmss", CultureInfo.InvariantCulture);
                }
                NV nv = task.FindParameter(name);
                return nv != null ? nv.GetString() : m.Value;
            });
        }

        protected string Setting(Task task, string name)
        {
            NV nv = task.FindParameter(name);
            return nv != null ? ExpandControlCommands(task, nv.GetString()) : string.Empty;
        }

        /// <summary>
        /// Connection to the chosen server, as Windows (LoginMode "Trusted") or SQL login.
        /// </summary>
        protected string ConnectionString(Task task, string databaseName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = Setting(task, "Server");
            builder.InitialCatalog = databaseName;
            if (Setting(task, "LoginMode") == "Trusted")
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = Setting(task, "Username");
                builder.Password = Setting(task, "Password");
            }
            builder.Pooling = false;
            return builder.ConnectionString;
        }

        /// <summary>
        /// The action a task name stands for.
        /// </summary>
        public static TaskAction Create(string name)
        {
            switch (name)
            {
                case "Prepare": return new Prepare();
                case "BackupDatabase": return new BackupDatabase();
                case "RestoreDatabase": return new RestoreDatabase();
                case "CompressFiles": return new CompressFiles();
                case "EncryptFiles": return new EncryptFiles();
                case "CopyFiles": return new CopyFiles();
                case "EventLog": return new EventLogEntry();
            }
            throw new ArgumentException(string.Format("Unknown task [{0}].", name), "name");
        }
    }

    /// <summary>
    /// Runs a task tree: each task, then, when it succeeded, the tasks chained after it.
    /// </summary>
    public class TaskRunner
    {
        private readonly TextWriter log;

        public TaskRunner(TextWriter log)
        {
            this.log = log;
        }

        public bool Run(Task task)
        {
            try
            {
                log.WriteLine("{0}...", task.Name);
                TaskAction.Create(task.Name).Execute(task, log);
            }
            catch (Exception ex)
            {
                log.WriteLine("{0} failed: {1}", task.Name, ex.Message);
                return false;
            }

            foreach (Task next in task.OnSuccess)
            {
                if (!Run(next))
                    return false;
            }
            return true;
        }
    }
}
