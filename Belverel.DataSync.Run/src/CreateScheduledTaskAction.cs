// imports
using System;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Forms;
using System.IO;
using Belverel.DataSync.Run.Actions;
using System.Reflection;

/// <summary>
/// CreateScheduledTaskAction
/// </summary>
internal sealed class CreateScheduledTaskAction : UiAction
{
    /// <summary>
    /// Run the Action
    /// </summary>
    public override ActionResult Execute(IUIContext context)
    {
        // The options dialog is disposed when the using block ends, on every return path,
        // including the early Cancel returns inside it.
        using (SyncOptionsForm form = new SyncOptionsForm())
        {
            //Load Configuration
            form.SetFilePath(context.Solution.SolutionFileName);

            // Any result other than OK from the options dialog skips all task work and falls
            // through to the final Cancel.
            if (form.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                try
                {
                    context.MainForm.Cursor = Cursors.WaitCursor;

                    // The task name comes from the chosen file's name without extension, so
                    // C:\Data\Orders.xml gives DataSyncRun-Orders-, and files with the same base
                    // name in different folders share one task name.
                    string name = "DataSyncRun-" + Path.GetFileNameWithoutExtension(form.GetFilePath()) + "-";
                    // By default the task goes under the \Belverel folder, giving
                    // \Belverel\DataSyncRun-Orders-; this path is replaced by the existing task's
                    // own path when one is found.
                    string path = System.IO.Path.Combine(@"\Belverel", name);

                    using (TaskService ts = new TaskService())
                    {
                        //Does the Task already exist
                        Task exitingTask = ts.FindTask(name, true);

                        // When a task with that name exists, the new definition reuses its path so
                        // it takes the old task's place, and the user must confirm the
                        // replacement.
                        if (exitingTask != null)
                        {
                            path = exitingTask.Path;
                            // Deletion waits until the credentials dialog is confirmed, so
                            // cancelling it leaves the existing task in place.
                            if (MessageBox.Show(context.MainForm,
                                                @"Scheduled Task already exists, do you want to replace it?",
                                                AppEnvironment.Current().GetProductCode(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
                                DialogResult.Yes)
                                return ActionResult.Cancel;
                        }

                        TaskDefinition td = ts.NewTask();

                        td.RegistrationInfo.Description = name;

                        // The task runs this executable with the quoted file name plus -s,
                        // starting in the file's folder so the bare file name resolves, e.g.
                        // "Orders.xml" -s in C:\Data.
                        td.Actions.Add(new ExecAction("\"" + Assembly.GetExecutingAssembly().Location + "\"", "\"" + Path.GetFileName(form.GetFilePath()) + "\" -s", Path.GetDirectoryName(form.GetFilePath())));

                        // Starts from no days; each checked option ORs in one weekday, option one
                        // Monday through option seven Sunday, so options one and three give Monday
                        // | Wednesday.
                        DaysOfTheWeek t = default(DaysOfTheWeek);

                        if (form.IsOptionOne())
                        {
                            t = t | DaysOfTheWeek.Monday;
                        }
                        if (form.IsOptionTwo())
                        {
                            t = t | DaysOfTheWeek.Tuesday;
                        }
                        if (form.IsOptionThree())
                        {
                            t = t | DaysOfTheWeek.Wednesday;
                        }
                        if (form.IsOptionFour())
                        {
                            t = t | DaysOfTheWeek.Thursday;
                        }
                        if (form.IsOptionFive())
                        {
                            t = t | DaysOfTheWeek.Friday;
                        }
                        if (form.IsOptionSix())
                        {
                            t = t | DaysOfTheWeek.Saturday;
                        }
                        if (form.IsOptionSeven())
                        {
                            t = t | DaysOfTheWeek.Sunday;
                        }

                        // The interval of 1 makes the trigger fire every week on the chosen days.
                        WeeklyTrigger wt = new WeeklyTrigger(t, 1);

                        // On each run day the trigger repeats for one day at the interval chosen
                        // in minutes, so 30 gives a run every half hour.
                        wt.Repetition.Duration = TimeSpan.FromDays(1);
                        wt.Repetition.Interval = TimeSpan.FromMinutes(form.GetSelectedInterval());
                        // DateTime.Today is midnight of the current day, so the schedule starts
                        // today and repetitions count from midnight.
                        wt.StartBoundary = DateTime.Today;

                        //Add the Trigger
                        td.Triggers.Add(wt);

                        using (CredentialsDialog td2 = new CredentialsDialog())
                        {
                            if (td2.ShowDialog(context.MainForm) == DialogResult.OK)
                            {
                                if (exitingTask != null)
                                    exitingTask.Folder.DeleteTask(exitingTask.Name, true);
                                //Register the new task in the Belverel directory
                                ts.RootFolder.RegisterTaskDefinition(path, td, TaskCreation.Create, Environment.UserDomainName + "\\" + Environment.UserName, td2.GetPassword(), TaskLogonType.Password, null);
                                MessageBox.Show(context.MainForm, "Scheduled Task Created", AppEnvironment.Current().GetProductCode(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                                return ActionResult.Cancel;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while building or registering the task is shown with its message
                    // and reported as Cancel.
                    MessageBox.Show(context.MainForm, e.Message, AppEnvironment.Current().GetProductCode(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return ActionResult.Cancel;
                }
                finally
                {
                    // The wait cursor set above is restored whether the task was created,
                    // cancelled or failed.
                    context.MainForm.Cursor = Cursors.Default;
                }

                // Reached only after the credentials dialog was confirmed and registration
                // succeeded.
                return ActionResult.OK;
            }
        }

        // Reached when the options dialog is not confirmed with OK.
        return ActionResult.Cancel;
    }
}
