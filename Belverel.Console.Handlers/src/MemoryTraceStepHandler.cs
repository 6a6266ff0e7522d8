/*
 * Logs the process working set and virtual memory size, optionally after a forced full collection.
 * It fails the step when the working set passes a limit given in megabytes. Both the log line and
 * the error text format their sizes through GetFriendlyFileSize.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.Diagnostics;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "Memory Use Trace", Description = "Writes the current memory use to the Log.")]
    public class MemoryTraceStepHandler : StepHandler<MemoryTraceStepData>
    {
        public override StepExecuteResult Execute(MemoryTraceStepData data)
        {
            if (BooleanHelper.GetBoolValue(data.RunGC))
            {
                // The collection is forced, blocking and compacting, so the sizes logged next
                // reflect memory after collection.
                GC.Collect(3, GCCollectionMode.Forced, true, true);
            }

            var process = Process.GetCurrentProcess();
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, "", "WorkingSet: " + GetFriendlyFileSize(process.WorkingSet64) + ", VirtualMemorySize: " + GetFriendlyFileSize(process.VirtualMemorySize64));

            // Add Limit Check, int.Parse May throw
            if(long.TryParse(data.Limit, out var limit) && limit > 0)
            {
                // The limit is in megabytes, so "512" gives 536,870,912 bytes. A non-numeric, zero
                // or negative limit skips the check.
                long limitBytes = limit * (1024L * 1024L);

                if (process.WorkingSet64 > limitBytes)
                {
                    return StepExecuteResult.ErrorResult("Memory WorkingSet " + GetFriendlyFileSize(process.WorkingSet64) + " exceeds limit set " + GetFriendlyFileSize(limitBytes));
                }
            }

            return StepExecuteResult.Success;
        }

        private static string GetFriendlyFileSize(long fileSizeInBytes)
        {
            if (fileSizeInBytes == 0)
            {
                return "0.00 MB";
            }

            // value holds megabytes and size holds gigabytes. For example, 1,610,612,736 bytes
            // gives 1536 MB and 1.5, so "1.50 GB", while 500 MB stays "500.00 MB".
            var value = (fileSizeInBytes / 1024d) / 1024d;
            var size = (double)value / 1024d;

            if (size >= 1)
            {
                return $"{size:F2} GB";
            }

            return $"{value:F2} MB";
        }
    }
}
