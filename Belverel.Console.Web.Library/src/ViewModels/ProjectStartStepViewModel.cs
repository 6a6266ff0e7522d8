/*
 * Wraps a project step for the start-configuration form, passing most properties straight to the
 * step entity. The last run and last successful run are stored in UTC on the entity and shown in
 * local time, with the TimeZoneManager converting in each direction. ExecuteStep is the only value
 * held on the view model itself.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ModelBinders;
using System;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The attribute makes MVC bind this type with TimezoneModelBinder. The type has no
    /// parameterless constructor, so the default binder could not create it.
    /// </summary>
    [ModelBinder(typeof(TimezoneModelBinder<ProjectStartStepViewModel>))]
    public class ProjectStartStepViewModel
    {
        private readonly ProjectStep _Step;
        private readonly TimeZoneManager _TimeZoneManager;

        public int ID
        {
            get { return _Step.ID; }
            set { _Step.ID = value; }
        }

        public int Index
        {
            get { return _Step.Index; }
            set { _Step.Index = value; }
        }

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

        public RunCondition RunCondition
        {
            get { return _Step.RunCondition; }
            set { _Step.RunCondition = value; }
        }

        public bool Enabled
        {
            get { return _Step.Enabled; }
            set { _Step.Enabled = value; }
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

        public bool ExecuteStep { get; set; }

        /// <summary>
        /// Starts from a new, empty step, so values set afterwards land on a fresh entity.
        /// </summary>
        public ProjectStartStepViewModel(TimeZoneManager timeZoneManager)
        {
            this._TimeZoneManager = timeZoneManager;
            this._Step = new ProjectStep();
        }

        /// <summary>
        /// The manager must not be null, because both time properties call it.
        /// </summary>
        public ProjectStartStepViewModel(TimeZoneManager timeZoneManager, ProjectStep step)
        {
            this._TimeZoneManager = timeZoneManager;
            this._Step = step;
        }
    }
}
