/*
 * Declares builders that each return query text as a string instead of running it: queue pop,
 * unique enqueue, length and next-message queries, trigger last-run updates, trigger project
 * lists, and statistics queries.
 */
using System;

namespace Belverel.Console.Library.Interfaces
{
  public interface ISqlQueryStatement
  {
    string StepStatisticsGrouped(string filter);

    string QueueMessagePop(Guid QID, string dependencyName, DateTime currentTime);

    string QueueUniqueMessage(long parentInstanceID, long instanceID, int projectID, string queueName, string depedencyName, string branchName, string Name, string data, string context, DateTime queueTime, int checkProjectID, string checkQueueName, string checkBranchName);

    /// <summary>
    /// This matches the overload above except that it has no trailing checkBranchName parameter.
    /// </summary>
    string QueueUniqueMessage(long parentInstanceID, long instanceID, int projectID, string queueName, string depedencyName, string branchName, string Name, string data, string context, DateTime queueTime, int checkProjectID, string checkQueueName);

    string QueueGetLength(DateTime currentTime);

    string QueueNextMessage(string dependencyName);

    string TriggerUpdateLastRun(int triggerID, DateTime lastRun);

    /// <summary>
    /// This overload adds a TimeSpan window to the last-run update.
    /// </summary>
    string TriggerUpdateLastRun(int triggerID, DateTime lastRun, TimeSpan window);

    string TriggerGetProjectList(Guid qid, DateTime t);

    string ProjectStatisticsForDashboard(int dashboardID, DateTime since);
  }
}
