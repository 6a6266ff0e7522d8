/*
 * Message payload describing one step: its handler type, project, ID, name and position,
 * configuration data, running status and run condition, change flag, retry settings, trigger time
 * and steps to skip.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class StepMessageData
    {
        public string Type { get; set; }
        public int ProjectID { get; set; }
        public int StepID { get; set; }
        public string StepName { get; set; }
        public int StepIndex { get; set; }
        public string ConfigurationData { get; set; }
        public StepStatus RunningStatus { get; set; }
        public RunCondition RunCondition { get; set; }
        public bool HasChanges { get; set; }
        public int RetryCount { get; set; }
        public bool SaveQueueFailure { get; set; }
        public DateTime TriggerTime { get; set; }
        public string SkipSteps { get; set; }
    }
}
