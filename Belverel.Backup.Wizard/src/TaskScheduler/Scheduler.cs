using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Win = Microsoft.Win32.TaskScheduler;

namespace Belverel.Backup.Wizard.TaskScheduler
{
    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// The Windows Task Scheduler (through the TaskScheduler library): its tasks by name.
    /// </summary>
    public class Scheduler
    {
        private readonly Win.TaskService service = new Win.TaskService();
        private readonly TaskList tasks;

        public Scheduler()
        {
            tasks = new TaskList(service);
        }

        public TaskList Tasks
        {
            get { return tasks; }
        }
    }

    public class TaskList
    {
        private readonly Win.TaskService service;

        internal TaskList(Win.TaskService service)
        {
            this.service = service;
        }

        /// <summary>The registered task of this name, or null.</summary>
        public Task this[string name]
        {
            get
            {
                Win.Task task = service.GetTask(name);
                return task == null ? null : new Task(service, name, task.Definition);
            }
        }

        public void Delete(string name)
        {
            service.RootFolder.DeleteTask(name, false);
        }

        public Task NewTask(string name)
        {
            return new Task(service, name, service.NewTask());
        }
    }

    /// <summary>
    /// A scheduled task: the program it starts, with its arguments and folder, and its triggers.
    /// Save registers it.
    /// </summary>
    public class Task
    {
        private readonly Win.TaskService service;
        private readonly string name;
        private readonly Win.TaskDefinition definition;
        private readonly List<Trigger> triggers = new List<Trigger>();
        private string account;
        private string password;

        internal Task(Win.TaskService service, string name, Win.TaskDefinition definition)
        {
            this.service = service;
            this.name = name;
            this.definition = definition;
        }

        public string ApplicationName { get; set; }
        public string Parameters { get; set; }
        public string Comment { get; set; }
        public string WorkingDirectory { get; set; }

        public List<Trigger> Triggers
        {
            get { return triggers; }
        }

        /// <summary>
        /// The account the task runs as; an empty account means the local system account.
        /// </summary>
        public void SetAccountInformation(string account, string password)
        {
            this.account = account;
            this.password = password;
        }

        /// <summary>
        /// Shows what will be scheduled and asks to confirm it.
        /// </summary>
        public bool DisplayPropertySheet()
        {
            string text = string.Format("Scheduled task: {0}\n\nProgram: {1} {2}\nFolder: {3}\nRuns as: {4}\n\n{5}\n\nCreate this scheduled task?",
                name, ApplicationName, Parameters, WorkingDirectory, string.IsNullOrEmpty(account) ? "SYSTEM" : account,
                string.Join("\n", triggers.ConvertAll(t => t.ToString()).ToArray()));
            return MessageBox.Show(text, name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void Save()
        {
            definition.RegistrationInfo.Description = Comment;
            definition.Actions.Clear();
            definition.Actions.Add(new Win.ExecAction(ApplicationName, Parameters, WorkingDirectory));
            definition.Triggers.Clear();
            foreach (Trigger t in triggers)
                definition.Triggers.Add(t.ToTrigger());

            if (string.IsNullOrEmpty(account))
                service.RootFolder.RegisterTaskDefinition(name, definition, Win.TaskCreation.CreateOrUpdate, "SYSTEM", null, Win.TaskLogonType.ServiceAccount);
            else
                service.RootFolder.RegisterTaskDefinition(name, definition, Win.TaskCreation.CreateOrUpdate, account, password, Win.TaskLogonType.Password);
        }
    }

    public abstract class Trigger
    {
        internal abstract Win.Trigger ToTrigger();
    }

    /// <summary>
    /// Every week on the given days at hour:minute.
    /// </summary>
    public class WeeklyTrigger : Trigger
    {
        private readonly short hour;
        private readonly short minutes;
        private readonly DaysOfTheWeek days;

        public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek days)
        {
            this.hour = hour;
            this.minutes = minutes;
            this.days = days;
        }

        internal override Win.Trigger ToTrigger()
        {
            Win.WeeklyTrigger trigger = new Win.WeeklyTrigger((Win.DaysOfTheWeek)days, 1);
            trigger.StartBoundary = DateTime.Today.AddHours(hour).AddMinutes(minutes);
            return trigger;
        }

        public override string ToString()
        {
            return string.Format("Weekly on {0} at {1:00}:{2:00}", days, hour, minutes);
        }
    }
}
