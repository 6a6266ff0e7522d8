/*
 * Serializable project record holding identity and group, credentials text, status, execution
 * context, two content fields, audit stamps, last-run details, start mode, an enabled flag and an
 * optional dashboard reference.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class Project
    {
        public int ID { get; set; }

        public int Index { get; set; }

        public string Group { get; set; }

        public string Name { get; set; }

        public string Credentials { get; set; }

        public ProjectStatus Status { get; set; }

        public string ExecutionContext{ get; set; }

        public string Content1 { get; set; }

        public string Content2 { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Updated { get; set; }

        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }

        public long? LastInstanceID { get; set; }

        public DateTime? LastSuccessfulRun { get; set; }

        public DateTime? LastRun { get; set; }

        public ProjectStartMode StartMode { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Nullable int, so a project can have no dashboard reference.
        /// </summary>
        public int? Dashboard { get; set; }
    }
}
