/*
 * Serializable snapshot of a step at a given version. ToStep rebuilds a ProjectStep from it, so a
 * snapshot can be used wherever a ProjectStep is expected, for example in ProjectStep.HasChanges.
 */
using System;
using System.Linq;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class ProjectStepHistory
    {
        public int ID { get; set; }

        /// <summary>
        /// ID of the step this snapshot belongs to. It is kept apart from the snapshot's own ID.
        /// </summary>
        public int StepID { get; set; }

        public int ProjectID { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Version number of this snapshot. It is not carried into the ProjectStep that ToStep
        /// builds.
        /// </summary>
        public int Version { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public RunCondition RunCondition { get; set; }

        public string ConfigurationData { get; set; }

        public string DependencyName { get; set; }

        public int RetryCount { get; set; }

        public bool SaveQueueFailure { get; set; }

        public bool Enabled { get; set; }

        public string Content1 { get; set; }

        public string Content2 { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Updated { get; set; }

        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }

        /// <summary>
        /// StepID becomes the new step's ID. The snapshot's own ID and Version are dropped. Status,
        /// LastInstanceID, LastSuccessfulRun and LastRun keep their defaults because the snapshot
        /// holds none of them.
        /// </summary>
        public ProjectStep ToStep()
        {
            return new ProjectStep
            {
                ID = this.StepID,
                ProjectID = this.ProjectID,
                Index = this.Index,
                Name = this.Name,
                Type = this.Type,
                RunCondition = this.RunCondition,
                ConfigurationData = this.ConfigurationData,
                DependencyName = this.DependencyName,
                RetryCount = this.RetryCount,
                SaveQueueFailure = this.SaveQueueFailure,
                Enabled = this.Enabled,
                Content1 = this.Content1,
                Content2 = this.Content2,
                Created = this.Created,
                Updated = this.Updated,
                CreatedBy = this.CreatedBy,
                UpdatedBy = this.UpdatedBy
            };
        }
    }
}
