/*
 * Turns the open project into a Windows Task Scheduler job. A dialog collects weekdays and a
 * repeat interval, the task definition is built from them, and a second dialog supplies the
 * current account's password before the task is registered. The task runs this program's
 * executable with the project file name plus -execute and -window:minimize, starting in the
 * project's folder. Any cancel or refusal along the way returns Failure; registration errors are
 * shown in a message box and also return Failure.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    class ActionCreateScheduledTask : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // The dialog starts with the current solution's file name, and its ProjectFileName is
            // read back from the dialog for everything that follows.
            using (var f = new FCreateScheduledTask())
            {
                f.ProjectFileName = state.Solution.SolutionFileName;

                if (f.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    try
                    {
                        state.MainForm.Cursor = Cursors.WaitCursor;

                        // Example: a project at D:\Jobs\Orders.dsprj gives the name "Data Sync Run
                        // Task [Orders]", which is also the key used to find an existing task.
                        var taskName = String.Format("Data Sync Run Task [{0}]", Path.GetFileNameWithoutExtension(f.ProjectFileName));

                        using (var ts = new TaskService())
                        {
                            // Only the root folder is searched; an existing task here must be
                            // deleted first because registration uses TaskCreation.Create, not
                            // update. It is deleted only once the password is confirmed, so
                            // cancelling that dialog leaves it in place.
                            var replace = false;
                            foreach (var task in ts.RootFolder.Tasks)
                            {
                                if (task.Name.Equals(taskName))
                                {
                                    if (MessageBox.Show(state.MainForm,
                                        "There is already a Scheduled Task with the same name\n\nDo you wish to delete the existing task and create a new one?", Global.Instance.ApplicationName,
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        replace = true;
                                    }
                                    else
                                    {
                                        // Declining leaves the existing task untouched and
                                        // registers nothing; the finally block below still
                                        // restores the cursor.
                                        return UIActionResult.Failure;
                                    }
                                }
                            }

                            var taskDefinition = ts.NewTask();
                            taskDefinition.RegistrationInfo.Description = taskName;
                            // The executable path and the project name are quoted so spaces
                            // survive. Only the bare project file name is passed, and it resolves
                            // because the working directory is set to the project's folder.
                            taskDefinition.Actions.Add(new ExecAction(String.Format("\"{0}\"", Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.Run.exe")), String.Format("\"{0}\" -execute -window:minimize", Path.GetFileName(f.ProjectFileName)), Path.GetDirectoryName(f.ProjectFileName)));
                            // Each ticked weekday adds its flag, so ticking Monday and Friday
                            // gives Monday|Friday.
                            DaysOfTheWeek days = 0;
                            if (f.Monday) days |= DaysOfTheWeek.Monday;
                            if (f.Tuesday) days |= DaysOfTheWeek.Tuesday;
                            if (f.Wednesday) days |= DaysOfTheWeek.Wednesday;
                            if (f.Thursday) days |= DaysOfTheWeek.Thursday;
                            if (f.Friday) days |= DaysOfTheWeek.Friday;
                            if (f.Saturday) days |= DaysOfTheWeek.Saturday;
                            if (f.Sunday) days |= DaysOfTheWeek.Sunday;

                            // Fires on the chosen days every week. The repetition below then
                            // reruns the task every Interval minutes for one day, so an Interval
                            // of 30 gives runs at 00:00, 00:30 and so on through the day.
                            WeeklyTrigger trigger = new WeeklyTrigger(days, 1);
                            trigger.Repetition.Duration = TimeSpan.FromDays(1);
                            trigger.Repetition.Interval = TimeSpan.FromMinutes(f.Interval);
                            // A start boundary of today's midnight anchors both the first run and
                            // the repetition times.
                            trigger.StartBoundary = DateTime.Today;
                            taskDefinition.Triggers.Add(trigger);

                            using (var passwordForm = new FCreateScheduledTaskPassword())
                            {
                                if (passwordForm.ShowDialog(state.MainForm) == DialogResult.OK)
                                {
                                    if (replace) ts.RootFolder.DeleteTask(taskName);
                                    ts.RootFolder.RegisterTaskDefinition(taskName, taskDefinition, TaskCreation.Create,
                                                                         String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName), passwordForm.Password,
                                                                         TaskLogonType.Password);

                                    MessageBox.Show(state.MainForm, "Scheduled Task Created Successfully.", Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                else
                                {
                                    return UIActionResult.Failure;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the top-level exception message is shown.
                        MessageBox.Show(state.MainForm, ex.Message, Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return UIActionResult.Failure;
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early Failure returns, so
                        // the wait cursor is reset each time.
                        state.MainForm.Cursor = Cursors.Default;
                    }

                    return UIActionResult.Success;
                }
            }

            // Reached only when the first dialog is not confirmed with OK.
            return UIActionResult.Failure;
        }
    }
}
