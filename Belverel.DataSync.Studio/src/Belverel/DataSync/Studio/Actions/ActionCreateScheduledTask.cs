/*
 * Lets the user schedule the current project to run automatically by registering a Windows Task
 * Scheduler task that starts the sync runner executable against the project file. The flow is
 * strictly ordered: the schedule dialog, a name clash check in the root task folder, building the
 * task definition with one exec action and one weekly trigger, the password dialog, and finally
 * registration. Success is returned only after registration. Every cancel, declined replacement or
 * exception ends in Failure. The wait cursor set inside the try block is reset on every exit path.
 */
using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    using Belverel.DataSync.Studio.Wizards.CreateSharePointList.Pages;
    using Microsoft.Win32.TaskScheduler;
    using System.IO;

    class ActionCreateScheduledTask : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // The dialog starts from the current project's file name and hands back the days,
            // interval and file name that the rest of the method reads.
            using (FCreateScheduledTask dialog = new FCreateScheduledTask())
            {
                dialog.ProjectFileName = Project.Current.FileName;

                if (dialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    try
                    {
                        state.MainForm.Cursor = Cursors.WaitCursor;

                        // The name depends only on the project file's base name, so
                        // "C:\Jobs\orders.dsp" gives "Data Sync Task [orders]", and a project of
                        // the same name in another folder hits the replace prompt.
                        string sTaskName = String.Format("Data Sync Task [{0}]", Path.GetFileNameWithoutExtension(dialog.ProjectFileName));

                        using (TaskService ts = new TaskService())
                        {
                            // Only the root task folder is searched, and the comparison is
                            // case-sensitive. Declining the replacement returns Failure before
                            // anything is created; an accepted one deletes the old task only once
                            // the password is confirmed.
                            bool replace = false;
                            foreach (Microsoft.Win32.TaskScheduler.Task bTask in ts.RootFolder.Tasks)
                            {
                                if (bTask.Name.Equals(sTaskName))
                                {
                                    if (MessageBox.Show(state.MainForm,
                                        "There is already a Scheduled Task with the same name\n\nDo you wish to delete the existing task and create a new one?",
                                        Properties.Resources.CreateScheduledTask,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        replace = true;
                                    }
                                    else
                                    {
                                        return UIActionResult.Failure;
                                    }
                                }
                            }

                            TaskDefinition td = ts.NewTask();
                            td.RegistrationInfo.Description = sTaskName;

                            // The runner path and the argument are each quoted so that spaces
                            // survive. The argument carries only the file name, which resolves
                            // against the project directory passed as the working directory.
                            td.Actions.Add(new ExecAction(
                                String.Format("\"{0}\"", Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.Run.exe")),
                                String.Format("\"{0}\" -execute -window:minimize", Path.GetFileName(dialog.ProjectFileName)), Path.GetDirectoryName(dialog.ProjectFileName))
                            );

                            // The mask starts empty and gains one flag per ticked box, so ticking
                            // Monday and Friday gives Monday | Friday.
                            DaysOfTheWeek DayOfWeek = default(DaysOfTheWeek);

                            if (dialog.Monday) { DayOfWeek |= DaysOfTheWeek.Monday; }
                            if (dialog.Tuesday) { DayOfWeek |= DaysOfTheWeek.Tuesday; }
                            if (dialog.Wednesday) { DayOfWeek |= DaysOfTheWeek.Wednesday; }
                            if (dialog.Thursday) { DayOfWeek |= DaysOfTheWeek.Thursday; }
                            if (dialog.Friday) { DayOfWeek |= DaysOfTheWeek.Friday; }
                            if (dialog.Saturday) { DayOfWeek |= DaysOfTheWeek.Saturday; }
                            if (dialog.Sunday) { DayOfWeek |= DaysOfTheWeek.Sunday; }

                            // A weeks interval of 1 fires on the chosen days of every week.
                            WeeklyTrigger wt = new WeeklyTrigger(DayOfWeek, 1);

                            // Each day's firing repeats for 24 hours. An Interval of 30 reruns the
                            // project every 30 minutes across that day.
                            wt.Repetition.Duration = TimeSpan.FromDays(1);
                            wt.Repetition.Interval = TimeSpan.FromMinutes(dialog.Interval);

                            // DateTime.Today is local midnight, so the repetitions on each chosen
                            // day are counted from 00:00.
                            wt.StartBoundary = DateTime.Today;
                            td.Triggers.Add(wt);

                            using (FCreateScheduledTaskPassword fp = new FCreateScheduledTaskPassword())
                            {
                                if (fp.ShowDialog(state.MainForm) == DialogResult.OK)
                                {
                                    if (replace) ts.RootFolder.DeleteTask(sTaskName);
                                    ts.RootFolder.RegisterTaskDefinition(sTaskName, td,
                                        TaskCreation.Create,
                                        String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName),
                                        fp.Password, TaskLogonType.Password);

                                    MessageBox.Show(state.MainForm, "Scheduled Task Created Successfully.", Properties.Resources.CreateScheduledTask,
                                           MessageBoxButtons.OK, MessageBoxIcon.Information);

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
                        // Any exception raised in the try block, including one from the scheduler
                        // during registration, is shown to the user and reported as Failure.
                        MessageBox.Show(state.MainForm, ex.Message, Properties.Resources.CreateScheduledTask,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return UIActionResult.Failure;
                    }
                    finally
                    {
                        // This also runs on the early Failure returns inside the try block, so the
                        // cursor never stays as a wait cursor.
                        state.MainForm.Cursor = Cursors.Default;
                    }

                    return UIActionResult.Success;
                }
            }

            // Reached only when the schedule dialog is not confirmed with OK.
            return UIActionResult.Failure;
        }
    }
}
