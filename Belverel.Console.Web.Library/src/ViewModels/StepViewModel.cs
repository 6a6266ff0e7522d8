/*
 * Wraps a ProjectStep entity, optionally with its Project, for the step pages, and reads and
 * writes the step's fields straight through to the entity. Date properties go through the
 * TimeZoneManager, so the entity holds UTC while callers see local time. Model binding for this
 * type goes through TimezoneModelBinder. Display-only properties build the status text, a tooltip
 * and the created and updated labels from those local dates. ToStep hands back the wrapped entity
 * itself, so every change made through the setters is already on it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ModelBinders;

namespace Belverel.Console.Web.Library.ViewModels
{
    [ModelBinder(typeof(TimezoneModelBinder<StepViewModel>))]
    public class StepViewModel
    {
        /// <summary>
        /// Converts between the entity's UTC dates and local time. Every date-based property needs
        /// it, including the labels and the tooltip.
        /// </summary>
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly ProjectStep _Step;
        /// <summary>
        /// Only the three-argument constructor sets this. Otherwise it stays null, and ProjectName
        /// returns null.
        /// </summary>
        private readonly Project _Project;

        public int ID
        {
            get { return _Step.ID; }
            set { _Step.ID = value; }
        }

        public int ProjectID
        {
            get { return _Step.ProjectID; }
            set { _Step.ProjectID = value; }
        }

        public int Index
        {
            get { return _Step.Index; }
            set { _Step.Index = value; }
        }

        [Required]
        [Display(Name = "Step Name")]
        [MaxLength(255)]
        public string Name
        {
            get { return _Step.Name; }
            set { _Step.Name = value; }
        }

        public StepStatus Status
        {
            get { return _Step.Status; }
            set { _Step.Status = value; }
        }

        public string Type
        {
            get { return _Step.Type; }
            set { _Step.Type = value; }
        }

        [Display(Name = "Run Condition")]
        public RunCondition RunCondition
        {
            get { return _Step.RunCondition; }
            set { _Step.RunCondition = value; }
        }

        public string ConfigurationData
        {
            get { return _Step.ConfigurationData; }
            set { _Step.ConfigurationData = value; }
        }

        [Display(Name = "Execute On")]
        public string DependencyName
        {
            get { return _Step.DependencyName; }
            set { _Step.DependencyName = value; }
        }
        
        [Display(Name = "Retry Count")]
        public int RetryCount
        {
            get { return _Step.RetryCount; }
            set { _Step.RetryCount = value; }
        }

        [Display(Name = "Save Failures")]
        public bool SaveQueueFailure
        {
            get { return _Step.SaveQueueFailure; }
            set { _Step.SaveQueueFailure = value; }
        }

        [Display(Name = "Enabled")]
        public bool Enabled
        {
            get { return _Step.Enabled; }
            set { _Step.Enabled = value; }
        }

        [AllowHtml]
        public string Content1
        {
            get { return _Step.Content1; }
            set { _Step.Content1 = value; }
        }

        public string Content2
        {
            get { return _Step.Content2; }
            set { _Step.Content2 = value; }
        }

        /// <summary>
        /// A local time set here is stored as UTC, and a read converts it back to local. Updated,
        /// LastSuccessfulRun and LastRun follow the same pattern.
        /// </summary>
        public DateTime? Created
        {
            get { return _TimeZoneManager.ToLocal(_Step.Created); }

            set { _Step.Created = _TimeZoneManager.ToUtc(value); }
        }

        public DateTime? Updated
        {
            get { return _TimeZoneManager.ToLocal(_Step.Updated); }

            set { _Step.Updated = _TimeZoneManager.ToUtc(value); }
        }

        public string CreatedBy
        {
            get { return _Step.CreatedBy; }
            set { _Step.CreatedBy = value; }
        }

        public string UpdatedBy
        {
            get { return _Step.UpdatedBy; }
            set { _Step.UpdatedBy = value; }
        }

        public long? LastInstanceID
        {
            get { return _Step.LastInstanceID; }
            set { _Step.LastInstanceID = value; }
        }

        public DateTime? LastSuccessfulRun
        {
            get { return _TimeZoneManager.ToLocal(_Step.LastSuccessfulRun); }

            set { _Step.LastSuccessfulRun = _TimeZoneManager.ToUtc(value); }
        }

        public DateTime? LastRun
        {
            get { return _TimeZoneManager.ToLocal(_Step.LastRun); }

            set { _Step.LastRun = _TimeZoneManager.ToUtc(value); }
        }

        /// <summary>
        /// The checks run in order. A missing LastRun gives NeverRun before Status is looked at, so
        /// a step that has never run reads as never run whatever its status. Next, Running, Idle
        /// and Skipped each map to their own resource. Any other status value falls through to
        /// Failed.
        /// </summary>
        public string RunStatusText
        {
            get
            {
                if (!LastRun.HasValue)
                {
                    return Resources.GetResource("NeverRun");
                }

                if (Status == StepStatus.Running)
                {
                    return Resources.GetResource("Running");
                }

                if (Status == StepStatus.Idle)
                {
                    return Resources.GetResource("Idle");
                }

                if (Status == StepStatus.Skipped)
                {
                    return Resources.GetResource("Skipped");
                }

                return Resources.GetResource("Failed");
            }
        }

        /// <summary>
        /// Produces for example "Created By: admin, &lt;date&gt; ". A "&lt;br/&gt;Modified By: ..."
        /// part follows only when UpdatedBy is non-empty; otherwise a trailing space is left. Dates
        /// are formatted with the invariant culture, and the markup means the text is meant to be
        /// rendered as HTML.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Created By: {0}, {1} {2}",
                    CreatedBy, Created, !string.IsNullOrEmpty(UpdatedBy) ? string.Format(CultureInfo.InvariantCulture,"<br/>Modified By: {0}, {1}", UpdatedBy, Updated) : null);
            }
        }

        public string ProjectName
        {
            get
            {
                if (_Project != null)
                {
                    return _Project.Name;
                }

                return null;
            }
        }

        /// <summary>
        /// Null when there is no created date. Otherwise it gives "&lt;CreatedBy&gt; on
        /// &lt;Created&gt;", formatted with the current culture, unlike ToolTip.
        /// </summary>
        public string CreatedLabelTitle
        {
            get
            {
                if (!Created.HasValue)
                {
                    return null;
                }

                return string.Format("{0} on {1}", CreatedBy, Created);
            }
        }

        /// <summary>
        /// Short date string of the local created time in the current culture, or null when there
        /// is no date.
        /// </summary>
        public string CreatedLabel
        {
            get
            {
                if (!Created.HasValue)
                {
                    return null;
                }

                return Created.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Same pattern as CreatedLabelTitle, using the updater and the local update time.
        /// </summary>
        public string UpdatedLabelTitle
        {
            get
            {
                if (!Updated.HasValue)
                {
                    return null;
                }

                return string.Format("{0} on {1}", UpdatedBy, Updated);
            }
        }

        public string UpdatedLabel
        {
            get
            {
                if (!Updated.HasValue)
                {
                    return null;
                }

                return Updated.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Starts with an empty ProjectStep and no project, so ProjectName is null.
        /// </summary>
        public StepViewModel(TimeZoneManager timeZoneManager)
        {
            _TimeZoneManager = timeZoneManager;
            _Step = new ProjectStep();
        }

        /// <summary>
        /// Wraps the given step without copying it, and step must not be null.
        /// </summary>
        public StepViewModel(TimeZoneManager timeZoneManager, ProjectStep step)
        {
            _TimeZoneManager = timeZoneManager;
            _Step = step;
        }

        public StepViewModel(TimeZoneManager timeZoneManager, ProjectStep step, Project project)
        {
            _TimeZoneManager = timeZoneManager;
            _Step = step;
            _Project = project;
        }

        /// <summary>
        /// Returns the wrapped instance, not a copy, so the caller and this view model share one
        /// entity.
        /// </summary>
        public ProjectStep ToStep()
        {
            return _Step;
        }

        /// <summary>
        /// An empty step that keeps the entity's default RunCondition and has no project.
        /// </summary>
        public static StepViewModel NewStep(TimeZoneManager timeZoneManager)
        {
            return new StepViewModel(timeZoneManager, new ProjectStep { });
        }

        public static StepViewModel NewStep(TimeZoneManager timeZoneManager, ProjectViewModel project)
        {
            // A new step for a project starts with RunCondition OnSuccess and carries the project,
            // so ProjectName is available. project must not be null.
            return new StepViewModel(timeZoneManager, new ProjectStep { RunCondition = RunCondition.OnSuccess }, project.ToProject());
        }
    }
}
