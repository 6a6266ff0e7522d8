namespace Belverel.SQLTools.Explorer.TaskScheduler
{
    /// <summary>
    /// HRESULT success codes from the task scheduler, compared against returned status integers.
    /// They are not in numeric order: Disabled is 0x41302 and NeverRun is 0x41303.
    /// </summary>
    enum TaskStatus : int
    {
        Ready = 0x41300, // (SCHED_S_TASK_READY) The task is ready to be executed.
        Running = 0x41301, // (SCHED_S_TASK_RUNNING) The task is currently running.
        NotScheduled = 0x41305, // (SCHED_S_TASK_NOT_SCHEDULED)
        NeverRun = 0x41303, // (SCHED_S_TASK_HAS_NOT_RUN) The task has not yet run.
        Disabled = 0x41302, // (SCHED_S_TASK_DISABLED) The task will not run at the scheduled times because it has been disabled.
        NoMoreRuns = 0x41304, // (SCHED_S_TASK_NO_MORE_RUNS) There are no more runs scheduled for this task.
        Terminated = 0x41306, // (SCHED_S_TASK_TERMINATED) The last run of the task was terminated by the user.
        NoTriggers = 0x41307, // (SCHED_S_TASK_NO_VALID_TRIGGERS) Either the task has no triggers or the existing triggers are disabled or not set.
        NoTriggerTime = 0x41308 // (SCHED_S_EVENT_TRIGGER) Event triggers don't have set run times.
    };
}
