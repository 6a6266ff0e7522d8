/*
 * Waits out a configured interval, either by polling in place or by returning a requeue result
 * when the remaining time exceeds the DelayThreshold setting, read as seconds. On a first run
 * State is empty, so an absolute UTC end time is computed and carried in the requeue result as
 * file-time ticks. A later run reads a numeric State as that end time, so the delay does not
 * restart.
 */
using System;
using System.Globalization;
using System.Threading;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class DelayStepData
    {
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Delay Interval Time", RequiredField = true)]
        public string Interval { get; set; } = "00:00:05";
    }

    [Designer(DisplayName = "Time Delay", Description = "Pauses the current thread for the time of the Delay.")]
    public class DelayStepHandler : StepHandler<DelayStepData>
    {
        public override StepExecuteResult Execute(DelayStepData data)
        {
            var queueDelayThreshold = Settings.GetSetting<int>(SettingKey.DelayThreshold);

            if (string.IsNullOrEmpty(State))
            {
                var waitTimeSpan = DateTimeHelper.TryGetTimeSpan(data.Interval, TimeSpan.FromSeconds(5));
                var endTime = DateTime.UtcNow.Add(waitTimeSpan);

                var duration = endTime.Subtract(DateTime.UtcNow);

                if (duration > TimeSpan.FromSeconds(queueDelayThreshold))
                {
                    // Invariant formatting keeps the digits readable by long.TryParse below.
                    // Example: a five-second interval requeues under a threshold of 3, but waits
                    // here under 10.
                    return StepExecuteResult.ReQueueResult(endTime.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
                }

                while (DateTime.UtcNow < endTime)
                {
                    ThrowIfCancellationRequested();
                    // Sleeping in 100 ms slices checks cancellation often but can overshoot the
                    // end slightly.
                    Thread.Sleep(100);
                }

                return StepExecuteResult.Success;
            }

            // The state contains the end time for the delay
            if (long.TryParse(State, out long endTimestamp))
            {
                var endTime = DateTime.FromFileTimeUtc(endTimestamp);
                var duration = endTime.Subtract(DateTime.UtcNow);

                if (duration > TimeSpan.FromSeconds(queueDelayThreshold))
                {
                    return StepExecuteResult.ReQueueResult(endTime.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
                }

                while (DateTime.UtcNow < endTime)
                {
                    ThrowIfCancellationRequested();
                    Thread.Sleep(100);
                }
            }

            // A non-numeric State reaches here with no wait at all.
            return StepExecuteResult.Success;
        }
    }
}
