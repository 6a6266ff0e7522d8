/*
 * Returns SQL Server T-SQL text for queue, trigger and step-statistics queries; nothing here
 * connects or executes. Only StepStatisticsGrouped reads an argument. The others return fixed text
 * with @0, @1 placeholders, and the caller must bind them. The queue and trigger batches use
 * locking hints or conditional updates so that a row is claimed by one caller at a time.
 */
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Configuration;

namespace Belverel.Console.Library
{    
    public class SqlServerFullQueryStatementProvider : ISqlQueryStatement
    {        
        public string StepStatisticsGrouped(string filter)
        {
            // The filter is pasted between T1 and GROUP BY, so it must be empty or a whole clause
            // over T1's columns. An instance with no StepStatistics rows survives the LEFT JOIN
            // and falls back to its own project and its own start-to-end span. EndTime is the
            // start plus the summed durations: steps of 1000 and 2500 ms from 10:00:00 give
            // 10:00:03.5.
            return string.Format(@"SELECT 
	                    [ID],
	                    [ProjectID],
	                    [StartTime],
	                    DATEADD(ms, SUM([Duration]), [StartTime]) AS EndTime,
	                    MAX([Result]) AS Result
                    FROM
                    (
                    SELECT 
	                    [Instance].[ID],
                        [Instance].[StartTime],
	                    CASE WHEN [StepStatistics].[ProjectID] IS NULL THEN [Instance].[ProjectID] ELSE [StepStatistics].[ProjectID] END AS [ProjectID],
	                    CASE WHEN [StepStatistics].[EndTime] IS NULL THEN [Instance].[EndTime] ELSE [StepStatistics].[EndTime] END AS [EndTime],
	                    CASE WHEN [StepStatistics].[EndTime] IS NULL THEN DATEDIFF(ms, [Instance].[StartTime], [Instance].[EndTime]) ELSE DATEDIFF(ms, [StepStatistics].[StartTime], [StepStatistics].[EndTime]) END AS [Duration],	
	                    [Instance].[Result] AS [Result]
                    FROM
	                    [Instance]
                    LEFT JOIN [StepStatistics] ON [StepStatistics].[InstanceID] = [Instance].[ID]
                    ) T1
                    {0}
                    GROUP BY [ID], [ProjectID], [StartTime]", filter);
        }

        public string QueueMessagePop(System.Guid QID, string dependencyName, System.DateTime currentTime)
        {
            // Claims the oldest pending row (Status 0) for the dependency, with NULL matching
            // NULL, once its sleep has passed. For example, QueueTime 12:00:00 with SleepTime 30
            // becomes ready when @2 reaches 12:00:30. The claim stamps @0 as QID and sets Status
            // 1, and the outer Status=0 check keeps a row from being claimed twice. The row is
            // read back by QID only if one was claimed; otherwise no rows return.
            return "SET NOCOUNT ON" + System.Environment.NewLine +
               "UPDATE Queue WITH (UPDLOCK) SET QID=@0, PopTime=@2, Status=1 WHERE Status=0 AND ID=(SELECT TOP 1 ID FROM Queue WITH (UPDLOCK) WHERE Status=0 AND (DependencyName = @1 OR (@1 IS NULL AND DependencyName IS NULL)) AND @2 >= DATEADD(ss, SleepTime, QueueTime) ORDER BY ID ASC)" + System.Environment.NewLine +
               "IF (@@ROWCOUNT > 0)" + System.Environment.NewLine +
               "    SELECT TOP 1 ID,QID,ParentInstanceID,InstanceID,ProjectID,BranchName,QueueName,DependencyName,Name,Data,Context,State,QueueTime,PopTime,SleepTime,RetryCount,Status,StatusMessage FROM Queue WHERE QID=@0" + System.Environment.NewLine;
        }

        public string QueueGetLength(System.DateTime currentTime)
        {
            // Counts ready pending messages across all dependency names.
            return "SELECT COUNT([ID]) FROM [Queue] WHERE @0 >= DATEADD(ss, [SleepTime], [QueueTime]) AND [Status]=0";
        }

        public string QueueUniqueMessage(long parentInstanceID, long instanceID, int projectID, string queueName, string depedencyName, string branchName, string Name,
           string data, string context, System.DateTime queueTime, int checkProjectID, string checkQueueName, string checkBranchName)
        {
            // Inserts a message and returns its new identity only when no pending message exists
            // for this project, queue and branch (@10 to @12). UPDLOCK with HOLDLOCK keeps that
            // range locked, so two callers cannot both pass the check. A duplicate yields no
            // result.
            return "SET NOCOUNT ON" + System.Environment.NewLine +
                "IF (NOT EXISTS(SELECT 1 FROM Queue WITH (UPDLOCK, HOLDLOCK) WHERE ProjectID=@10 AND QueueName = @11 AND BranchName=@12 AND Status=0))" + System.Environment.NewLine +
                "BEGIN" + System.Environment.NewLine +
                "INSERT INTO Queue (ParentInstanceID, InstanceID, ProjectID, QueueName, DependencyName, BranchName, Name, Data, Context, QueueTime) VALUES(@0,@1,@2,@3,@4,@5,@6,@7,@8,@9)" + System.Environment.NewLine +
                "SELECT SCOPE_IDENTITY()" + System.Environment.NewLine +
                "END" + System.Environment.NewLine;
        }

        public string QueueUniqueMessage(long parentInstanceID, long instanceID, int projectID, string queueName, string depedencyName, string branchName, string Name,
           string data, string context, System.DateTime queueTime, int checkProjectID, string checkQueueName)
        {
            // Same as above, but the duplicate check matches only pending rows whose BranchName is
            // NULL.
            return "SET NOCOUNT ON" + System.Environment.NewLine +
              "IF (NOT EXISTS(SELECT 1 FROM Queue WITH (UPDLOCK, HOLDLOCK) WHERE ProjectID=@10 AND QueueName = @11 AND BranchName IS NULL AND Status=0))" + System.Environment.NewLine +
              "BEGIN" + System.Environment.NewLine +
              "INSERT INTO Queue (ParentInstanceID, InstanceID, ProjectID, QueueName, DependencyName, BranchName, Name, Data, Context, QueueTime) VALUES(@0,@1,@2,@3,@4,@5,@6,@7,@8,@9)" + System.Environment.NewLine +
              "SELECT SCOPE_IDENTITY()" + System.Environment.NewLine +
              "END" + System.Environment.NewLine;
        }

        public string TriggerUpdateLastRun(int triggerID, System.DateTime lastRun)
        {
            // SELECT @@ROWCOUNT returns 1 only if this call moved LastRun, so a single caller can
            // act on the run.
            return "UPDATE [Triggers] SET [LastRun]=@0 WHERE [ID]=@1 AND ([LastRun] IS NULL OR [LastRun] < @2) SELECT @@ROWCOUNT";
        }

        public string TriggerUpdateLastRun(int triggerID, System.DateTime lastRun, System.TimeSpan window)
        {
            // @2 is a window in seconds: with LastRun 08:00:00 and a 60-second window, the update
            // happens only once @3 is after 08:01:00.
            return "UPDATE [Triggers] SET [LastRun]=@0 WHERE [ID]=@1 AND ([LastRun] IS NULL OR DATEADD(ss, @2, [LastRun]) < @3) SELECT @@ROWCOUNT";
        }

        public string TriggerGetProjectList(System.Guid qid, System.DateTime t)
        {
            // Stamps @0 on active triggers whose CurrentValue has moved past PreviousValue and
            // copies CurrentValue over, so each change is consumed once. It then lists the
            // distinct projects linked to triggers carrying @0.
            return "UPDATE [Triggers] SET [QID]=@0, [LastRun]=@1, [PreviousValue]=[CurrentValue] WHERE [PreviousValue] < [CurrentValue] AND [Triggers].[Status]=0" + System.Environment.NewLine +
                   "SELECT DISTINCT [ProjectTriggers].[ProjectID] FROM [ProjectTriggers] INNER JOIN [Triggers] ON [ProjectTriggers].[TriggerID]=[Triggers].[ID] WHERE([Triggers].[Status]=0 AND [Triggers].[QID]=@0)";
        }

        public string ProjectStatisticsForDashboard(int dashboardID, System.DateTime since)
        {
            // Steps of 2000 and 500 ms with counts 3+1+0 and 0+2+1 give Duration 2500 and
            // RowsAffected 7 for that instance and project.
            return "SELECT [InstanceID], [ProjectID], [Duration]=SUM(DATEDIFF(ms, [StartTime], [EndTime])), [RowsAffected]=SUM([TotalAddCount]+[TotalUpdateCount]+[TotalDeleteCount])" + System.Environment.NewLine +
                   "FROM [StepStatistics]" + System.Environment.NewLine +
                   "INNER JOIN [Projects] ON [StepStatistics].[ProjectID] = [Projects].[ID]" + System.Environment.NewLine +
                   "WHERE [Projects].[Dashboard] = @0 AND [StepStatistics].[StartTime] > @1" + System.Environment.NewLine +
                   "GROUP BY [InstanceID], [ProjectID]";
        }

        public string QueueNextMessage(string dependencyName)
        {
            // Returns the earliest time a pending message for the dependency becomes ready, or
            // NULL when none is pending.
            return "SELECT MIN(DATEADD(ss, SleepTime, QueueTime)) AS QueueTime FROM Queue WHERE Status=0 AND (DependencyName = @0 OR (@0 IS NULL AND DependencyName IS NULL))";
        }
    }
}
