/*
 * Builds the view of one historical version of a step by combining the saved history entry with
 * live data from the current step and project. The history supplies the step's content,
 * configuration and audit fields. The current step supplies the index, last instance, last run
 * times and status, and the project supplies its ID and name. The result is a new StepViewModel
 * over a fresh ProjectStep, so editing it leaves the current step untouched.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepVersionViewModel
    {
        public StepHistoryItemViewModel Item { get; set; }

        public StepViewModel Step { get; set; }

        public DynamicLayoutGroupList StepLayout { get; set; }

        public int NextVersion { get; set; }

        public int PreviousVersion { get; set; }

        public int ProjectID { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// history, project and step must all be non-null. NextVersion, PreviousVersion and
        /// StepLayout are not set here, so the caller must set them after construction.
        /// </summary>
        public StepVersionViewModel(TimeZoneManager timeZoneManager, StepHistoryItemViewModel history, ProjectViewModel project, StepViewModel step)
        {
            Item = history;

            // Item and step give local times, and StepViewModel treats the entity's dates as UTC,
            // so they are handed over in UTC.
            Step = new StepViewModel(timeZoneManager, new ProjectStep
            {
                ID = Item.StepID,
                ProjectID = project.ID,
                Index = step.Index,
                Name = Item.Name,
                ConfigurationData = Item.ConfigurationData,
                DependencyName = Item.DependencyName,
                RunCondition = Item.RunCondition,
                Content1 = Item.Content1,
                Content2 = Item.Content2,
                Type = Item.Type,
                SaveQueueFailure = Item.SaveQueueFailure,
                RetryCount = Item.RetryCount,
                LastInstanceID = step.LastInstanceID,
                LastRun = timeZoneManager.ToUtc(step.LastRun),
                LastSuccessfulRun = timeZoneManager.ToUtc(step.LastSuccessfulRun),
                Status = step.Status,
                Created = timeZoneManager.ToUtc(Item.Created),
                CreatedBy = Item.CreatedBy,
                Updated = timeZoneManager.ToUtc(Item.Updated),
                UpdatedBy = Item.UpdatedBy,
                Enabled = Item.Enabled
            }, project.ToProject());

            // Copied out so the view can link back to the project without going through Step.
            ProjectID = project.ID;
            ProjectName = project.Name;
        }
    }
}
