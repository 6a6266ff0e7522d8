/*
 * Serializable trigger definition with status, type, configuration data, dependency name, content,
 * last run time, a current and a previous long value, and audit stamps.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class Trigger
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public TriggerStatus Status { get; set; }

        public string Type { get; set; }

        public string ConfigurationData { get; set; }

        public string DependencyName { get; set; }

        public string Content1 { get; set; }

        public DateTime? LastRun { get; set; }

        /// <summary>
        /// CurrentValue and PreviousValue are plain longs, so both default to 0 rather than null.
        /// </summary>
        public long CurrentValue { get; set; }

        public long PreviousValue { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Updated { get; set; }

        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }
    }
}
